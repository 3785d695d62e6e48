/*
 * Declares an empty internal class that has no members.
 */
namespace MaPSetup.CodeBehind.Classes
{
    class AsOldMethods
    {
    }
}
