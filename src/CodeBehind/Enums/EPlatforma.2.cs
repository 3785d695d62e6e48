namespace MaPSetup.CodeBehind.Enums
{
    /// <summary>
    /// Výčet platformami DB serveru
    /// </summary>    
    public enum EPlatforma
    {
        /// <summary>
        /// Microsoft SQL Server
        /// </summary>
        MicrosoftSql,
        /// <summary>
        /// Oracle
        /// </summary>
        Oracle,
        /// <summary>
        /// Informix
        /// </summary>
        Informix,
        /// <summary>
        /// ODBC
        /// </summary>
        ODBC
    }
}
