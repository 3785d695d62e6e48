namespace MaPSetup.CodeBehind.Enums
{
    public enum EPlatforma
    {
        Informix,
        MicrosoftSql,
        Oracle,
    }

    public static class Extend
    {
        /// <summary>
        /// Display name for each platform; a value outside the three declared members yields an
        /// empty string.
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
