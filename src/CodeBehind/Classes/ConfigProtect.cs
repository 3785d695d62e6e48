/*
 * Encrypts, decrypts or checks one named section of a configuration file given by path. Each
 * method opens the file on its own through an exe-file mapping and looks the section up by name.
 * Protect and Unprotect save the whole file back only when the section's current state allows the
 * change.
 */
using System;
using System.Configuration;

namespace MaPSetup.CodeBehind.Classes
{
    public class ConfigProtect
    {
        public static void Protect(string aFilePath, string aSection)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = aFilePath };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            ConfigurationSection section = config.GetSection(aSection);
            // Acts only when the section exists, is writable, is not yet protected and is not
            // locked; otherwise nothing is written or printed, so a second call does nothing.
            if (section != null && !section.IsReadOnly() && !section.SectionInformation.IsProtected && !section.ElementInformation.IsLocked)
            {
                section.SectionInformation.ProtectSection("RsaProtectedConfigurationProvider");
                // ForceSave makes Save write the section even though none of its settings changed;
                // Full mode writes every property.
                section.SectionInformation.ForceSave = true;
                section.SectionInformation.RequirePermission = false; // Friendly for non-administrators users.
                config.Save(ConfigurationSaveMode.Full);

                Console.WriteLine("Sekce {0} je nyní chráněna přes {1}", section.SectionInformation.Name, section.SectionInformation.ProtectionProvider.Name);
            }
        }

        public static void Unprotect(string aFilePath, string aSection)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = aFilePath };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            ConfigurationSection section = config.GetSection(aSection);
            // Mirrors Protect: it proceeds only for an existing, writable, unlocked section that
            // is currently protected.
            if (section != null && !section.IsReadOnly() && section.SectionInformation.IsProtected && !section.ElementInformation.IsLocked)
            {
                section.SectionInformation.UnprotectSection();
                section.SectionInformation.ForceSave = true;
                config.Save(ConfigurationSaveMode.Full);

                Console.WriteLine("Sekce {0} je nyní nechráněna", section.SectionInformation.Name);
            }
        }

        public static bool IsProtected(string aFilePath, string aSection)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = aFilePath };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            ConfigurationSection section = config.GetSection(aSection);
            // A section that is missing from the file counts as not protected.
            return (section != null && section.SectionInformation.IsProtected);
        }
    }
}
