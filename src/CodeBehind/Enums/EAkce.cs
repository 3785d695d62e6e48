/*
 * Five named constants, 0 to 4; Neurcena is the default zero value.
 */
namespace MaPSetup.CodeBehind.Enums
{
    public enum EAkce
    {
        Neurcena,
        Instalace,
        Aktualizace,
        Smazani,
        RegistraceDll
    }
}
