/*
 * Information is 0 and Fatal is 3, so numeric order follows declaration order.
 */
namespace MaPSetup.CodeBehind.Enums
{
    public enum ESeverity
    {
        Information,
        Warning,
        Error,
        Fatal
    }
}
