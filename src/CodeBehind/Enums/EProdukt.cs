/*
 * Four named constants, 0 to 3; DesktopovaAplikace is the default zero value.
 */
namespace MaPSetup.CodeBehind.Enums
{
    /// <summary>
    /// Výčet Produktů
    /// </summary>
    public enum EProdukt
    {
        DesktopovaAplikace,
        Portal,
        AplikacniServer,
        MaPSetup
    }
}
