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

    public static class Extend
    {
        /// <summary>
        /// Display name for each platform; ODBC, which has none here, and a value outside the
        /// declared members yield an empty string.
        /// </summary>
        public static string PlatformToString(this EPlatforma p_platform)
        {
            switch (p_platform)
            {
                case EPlatforma.Informix:
                    return "Informix";
                case EPlatforma.MicrosoftSql:
                    return "Microsoft SQL";
                case EPlatforma.Oracle:
                    return "ORACLE";
            }

            return "";
        }
    }
}
