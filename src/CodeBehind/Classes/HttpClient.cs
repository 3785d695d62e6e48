/*
 * Declares an empty public class with no fields, properties or methods.
 */
namespace MaPSetup.CodeBehind.Classes
{
    public class HttpClient
    {
    }
}
