/*
 * Finds application server instances through the Windows service registry and updates the shared
 * session manager's config. Service names are picked from HKLM\SYSTEM\CurrentControlSet\services
 * by a name pattern. Their ImagePath values are then matched against the fixed
 * ASServer\bin\Release\AsServer.exe layout, either to recover instance folders or to find the
 * service for a given executable, which AsConfig.Load does together with IsServiceStartupTypeAuto.
 * AsSeanceManagerConfig writes the instance list from MpsGlobals into ASSeanceManager.exe.config,
 * so MpsGlobals.asConfigList and MpsGlobals.akce must be set before it runs.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using MaPSetup.CodeBehind.Classes;

namespace MaPSetup.CodeBehind.Classes
{
    public class AsInstalace
    {

        /// <summary>
        /// True when all configs share one Path by case-sensitive ==; null, empty or a single-item
        /// list counts as shared.
        /// </summary>
        public static bool IsSharedRoot(List<AsConfig> configs)
        {
            if (configs == null || configs.Count == 0 || configs.Count == 1) { return true; }

            string compare = configs[0].Path;
            return configs.TrueForAll(c => c.Path == compare);
        }

        /// <summary>
        /// Prohleda reg HKLM:SYSTEM\CurrentControlSet\services a vrati vsechny subkeys, ktere nazev ASServer nebo ASServerXX kde XX je cislo
        /// </summary>
        /// <returns>list nazvu servicemi registrovany jako AS</returns>
        public static List<string> GetAsServiceNamesFromServices()
        {
            List<string> lst = new List<string>();

            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services");
            string[] sk = key.GetSubKeyNames();
            foreach (string s in sk)
            {
                if (s.Equals("ASServer", StringComparison.OrdinalIgnoreCase))
                {
                    lst.Add(s);
                }
                else
                {
                    // short.TryParse also accepts a sign, so ASServer-1 is listed too.
                    short lastPart;
                    // The suffix must parse as a short. "ASServer2" matches, while "ASServerNew"
                    // and "ASServer70000" do not. Case is ignored, as service names are, since
                    // Mono's registry gives key names in lower case.
                    if (s.StartsWith("ASServer", StringComparison.OrdinalIgnoreCase) && short.TryParse(s.Substring(8), out lastPart))
                    {
                        lst.Add(s);
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Vrati list AS instanci pod kterymi je registrovany AS server v registrech >> HKLM:SYSTEM\CurrentControlSet\services\ImagePath
        /// </summary>
        public static void GetAsPathsFromServices(ref List<string> result)
        {
            List<string> serviceNames = AsInstalace.GetAsServiceNamesFromServices();

            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services");
            foreach (string sn in serviceNames)
            {
                RegistryKey rkSubkey = key.OpenSubKey(sn);
                object imagePath = rkSubkey.GetValue("ImagePath");
                if (imagePath != null && imagePath is string)
                {
                    string execString = (string)imagePath;

                    if (!string.IsNullOrWhiteSpace(execString))
                    {
                        // Surrounding quotes are removed only when both ends carry one, as in
                        // "C:\AS\Inst1\ASServer\bin\Release\AsServer.exe".
                        if (execString.StartsWith("\"") && execString.EndsWith("\""))
                        {
                            execString = execString.Substring(1, execString.Length - 2);
                        }

                        // Lower-casing makes the match case-insensitive; for the example above the
                        // suffix starts at index 11, so asPath is C:\AS\Inst1, the instance folder
                        // form that AsConfig.Load splits into Path and Name.
                        int execIndex = execString.ToLower().IndexOf(@"\asserver\bin\release\asserver.exe");
                        // An index above 1 requires at least two characters before the suffix,
                        // such as a drive letter and colon.
                        if (execIndex > 1)
                        {
                            string asPath = execString.Substring(0, execIndex);
                            // Only existing folders are added, each once by case-sensitive
                            // Contains; the caller's list is appended to, not cleared.
                            if (Directory.Exists(asPath))
                            {
                                if (!result.Contains(asPath))
                                {
                                    result.Add(asPath);
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Returns the first pattern-matched service whose ImagePath, without surrounding quotes,
        /// equals binPath ignoring case; it returns null when none matches or when any registry or
        /// string error occurs, and a stored path followed by arguments does not match.
        /// </summary>
        public static string GetInstaledServiceNameByExe(string binPath)
        {
            try
            {
                List<string> serviceNames = GetAsServiceNamesFromServices();

                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services");
                foreach (string sn in serviceNames)
                {
                    RegistryKey rkSubkey = key.OpenSubKey(sn);
                    object imagePath = rkSubkey.GetValue("ImagePath");
                    if (imagePath != null && imagePath is string)
                    {
                        string execString = (string)imagePath;

                        if (execString.StartsWith("\"") && execString.EndsWith("\""))
                        {
                            execString = execString.Substring(1, execString.Length - 2);
                        }

                        if (!string.IsNullOrWhiteSpace(execString))
                        {
                            if (binPath.ToLower() == execString.ToLower())
                            {
                                return sn;
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
                //nic to nevyhazuje
            }
            return null;
        }

        /// <summary>
        /// True only when the service key exists and has a non-blank string ImagePath; a missing
        /// key or a non-string value ends in the catch and gives false.
        /// </summary>
        public static bool IsServiceInstaled(string serviceName)
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + serviceName);
                string image = (string)key.GetValue("ImagePath");

                return !string.IsNullOrWhiteSpace(image);
            }
            catch (Exception)
            {
                //nic to nevyhazuje
            }
            return false;
        }

        /// <summary>
        /// A Start value of 2 means automatic start; manual, disabled or boot types, a missing key,
        /// or a missing or non-integer value all give false.
        /// </summary>
        public static bool IsServiceStartupTypeAuto(string serviceName)
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + serviceName);
                int start = (int)key.GetValue("Start");

                return (start == 2);
            }
            catch (Exception)
            {
                //nic to nevyhazuje
            }
            return false;
        }

        /// <summary>
        /// Updates ASSeanceManager\ASSeanceManager.exe.config under sharedFolder, building it from
        /// the .default.config when it is absent, and returns whether it was saved; errors are
        /// reported through MpsGlobals.Error and give false.
        /// </summary>
        public static bool AsSeanceManagerConfig(string sharedFolder)
        {
            bool result = false;
            try
            {
                string path = Path.Combine(sharedFolder, "ASSeanceManager");
                XmlDocument doc = new XmlDocument();
                bool noConfig = File.Exists(path + "\\ASSeanceManager.exe.config") == false;
                if (noConfig == false) //existuje exe.config - proto nove instalace je vsechno true
                {
                    doc.Load(path + "\\ASSeanceManager.exe.config");
                }
                else
                {
                    doc.Load(path + "\\ASSeanceManager.exe.default.config");
                }

                // The instance list is rewritten on a fresh install or when no config existed; on
                // an update with an existing config, only the template merge below can change the
                // file.
                if (MpsGlobals.akce == MaPSetup.CodeBehind.Enums.EAkce.Instalace || noConfig)
                {
                    result = true;

                    XmlF.SetAppSetings(doc, "MaPExpert", "1");
                    int new_as_count = MpsGlobals.asConfigList.Count;

                    int old_as_count;
                    // A missing or non-numeric AS_Count parses as 0, so no stale entries are
                    // cleared.
                    int.TryParse(XmlF.GetAppSetings(doc, "AS_Count"), out old_as_count);

                    XmlF.SetAppSetings(doc, "AS_Count", new_as_count.ToString());

                    //aktualizace i instalace - nahradi clean value
                    for (int i = 0; i < new_as_count; i++)
                    {
                        string newAsPath = System.IO.Path.Combine(MpsGlobals.asConfigList[i].Path, MpsGlobals.asConfigList[i].Name);
                        // Keys are numbered from 1 with three digits, e.g. two instances give
                        // AS_Path_001 and AS_Path_002, each holding Path\Name.
                        XmlF.SetAppSetings(doc, "AS_Path_" + (i + 1).ToString("D3"), newAsPath);
                    }

                    //uvolni pripadne nadbytecne cesty
                    if (old_as_count > new_as_count)
                    {
                        // Blanks leftover keys rather than removing them, e.g. an old count of 3
                        // and a new count of 2 empties AS_Path_003.
                        for (int i = new_as_count; i < old_as_count; i++)
                        {
                            XmlF.SetAppSetings(doc, "AS_Path_" + (i + 1).ToString("D3"), "");
                        }
                    }
                }

                //pokud exe.config existuje, doplni se z default.config
                if (!noConfig)
                {
                    XmlDocument doc_default = new XmlDocument();
                    doc_default.Load(path + "\\ASSeanceManager.exe.default.config");

                    // Here nsmgr belongs to the template and nsmgrd to the current file, the
                    // reverse of the names in AsConfig.Kontrola; the calls pass each with its own
                    // document.
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc_default.NameTable);
                    XmlNamespaceManager nsmgrd = new XmlNamespaceManager(doc.NameTable);
                    if (XmlF.ReplaceNode(doc_default, nsmgr, doc, nsmgrd, "/configuration/startup/supportedRuntime"))
                    {
                        result = true;
                    }

                    //runtime/assemblyBinding

                    nsmgrd.AddNamespace("ab", "urn:schemas-microsoft-com:asm.v1");
                    nsmgr.AddNamespace("ab", "urn:schemas-microsoft-com:asm.v1");

                    if (XmlF.ReplaceNode(doc_default, nsmgr, doc, nsmgrd, "/configuration/runtime/ab:assemblyBinding"))
                    {
                        result = true;
                    }
                }

                // Saving always targets exe.config, so a config built from the template becomes
                // the real file.
                if (result)
                {
                    doc.Save(path + "\\ASSeanceManager.exe.config");
                }
            }
            catch (Exception ex)
            {
                MpsGlobals.Error("Při úpravě ASSeanceManager.exe.config došlo k chybě", ex);
                result = false;
            }
            return result;
        }


    }
}
