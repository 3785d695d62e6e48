/*
 * Pairs display text with any value; ToString returns Text for list controls.
 */
namespace MaPSetup.CodeBehind.Classes
{
    public class ComboboxItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
