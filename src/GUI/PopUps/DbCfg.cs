using MaPSetup.CodeBehind.Enums;

namespace MaPSetup.GUI.PopUps
{
    /// <summary>
    /// Struktura konfiguračních údajů připojení k databázi
    /// </summary>
    public struct DbCfg
    {
        /// <summary>
        /// Connection string
        /// </summary>
        public string ConnectionString;

        /// <summary>
        /// Poskytovatel
        /// </summary>
        public EPlatforma Platforma;

        /// <summary>
        /// Driver / provider
        /// </summary>
        public string Provider;
    }

}
