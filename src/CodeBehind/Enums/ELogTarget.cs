/*
 * Three named constants, 0 to 2; Nelogovat is the default zero value.
 */
namespace MaPSetup.CodeBehind.Enums
{
    public enum ELogTarget
    {
        Nelogovat,
        Soubor,
        EventLog
    }
}
