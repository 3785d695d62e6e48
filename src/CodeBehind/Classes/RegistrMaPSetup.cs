/*
 * Reads and writes installer settings for several products, keeping them primarily in the InfoTxt
 * parameter store with the Windows registry under HKLM as a fallback. Registry paths use '/'
 * separators and are walked one subkey at a time with OpenSubKey; a missing subkey yields null,
 * and later steps are then skipped. MpsGlobals.mimoRegistry switches registry access off, leaving
 * InfoTxt. On top of this, the class lists application server instance directories, registers and
 * locates the desktop application path, and lists ODBC data source names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using MaPSetup.CodeBehind.Enums;

namespace MaPSetup.CodeBehind.Classes
{
    public class RegistrMaPSetup
    {
        public const String AlriDorRegistr = "AlriDor";
        public String WkPath { get; set; }
        public String WkPath2 { get; set; }
        public String AsPath { get; set; }
        public String TkVerze { get; set; }
        public String WkVerze { get; set; }

        /// <summary>
        /// Copies both portal instance paths from InfoTxt into the globals; nothing is read from
        /// the registry.
        /// </summary>
        public static void Prtl_Load()
        {
            MpsGlobals.wkPath1 = InfoTxt.GetParam(EProdukt.Portal, "InstancePortalu_01");
            MpsGlobals.wkPath2 = InfoTxt.GetParam(EProdukt.Portal, "InstancePortalu_02");
        }

        /// <summary>
        /// Writes both instance paths and the version. The &amp;&amp; chain stops at the first
        /// failed write, leaving later parameters unwritten, and returns false.
        /// </summary>
        public bool Prtl_Save()
        {
            if (InfoTxt.SetParam(EProdukt.Portal, "InstancePortalu_01", WkPath)
                && InfoTxt.SetParam(EProdukt.Portal, "InstancePortalu_02", WkPath2)
                && InfoTxt.SetParam(EProdukt.Portal, "WKVerze", WkVerze)) return true;
            return false;
        }

        /// <summary>
        /// Does nothing unless vynutZRegistru is true and the registry is in use. Otherwise it
        /// opens each segment writable and creates the next segment below it when missing. Errors
        /// only go to the log.
        /// </summary>
        private static void createKeyInRegistr(RegistryKey rootKey, String path, bool vynutZRegistru = false)
        {
            try
            {
                if (MpsGlobals.mimoRegistry || !vynutZRegistru) return;
                string[] arrayOfKeys = path.Split(new[] { '/' });
                RegistryKey key = rootKey;
                for (int i = 0; i < arrayOfKeys.Length; i++)
                {
                    var RegKey = arrayOfKeys[i];
                    if (key != null)
                    {
                        key = key.OpenSubKey(RegKey, true); // open the key
                        if (i + 1 != arrayOfKeys.Length)
                            createSubKeyReg(subKeyName: arrayOfKeys[i + 1], key: key);
                    }
                }

            }
            catch (Exception e)
            {
                MaPSetupLog.Write(e);
            }
        }

        public static void InsertValueToRegistr(EProdukt produkt, RegistryKey root_key, String path, String name, String value)
        {
            try
            {
                // The version name TKVerze is stored under the name Build.
                if (name == "TKVerze") name = "Build";

                // A successful InfoTxt write ends the call. The registry is written only when that
                // write fails and the registry is in use.
                if (InfoTxt.SetParam(produkt, name, value)) return;
                if (MpsGlobals.mimoRegistry) return;
                string[] arrayOfKeys = path.Split(new[] { '/' });
                RegistryKey key = root_key;
                for (int i = 0; i < arrayOfKeys.Length; i++)
                {
                    var RegKey = arrayOfKeys[i];
                    if (key != null)
                    {
                        key = key.OpenSubKey(RegKey, true); // open the key
                        // Only the last segment receives the value. A blank value is passed on as
                        // an empty string, which setValueToRegKey writes to InfoTxt but not to the
                        // registry.
                        if (i + 1 == arrayOfKeys.Length)
                        {
                            if (Encryptor.NullToEmptyElseToString(value).Trim().Length > 0)
                                setValueToRegKey(produkt, uzel: key, key: name, value: value);
                            else setValueToRegKey(produkt, uzel: key, key: name, value: "");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
            }
        }

        /// <summary>
        /// InfoTxt takes precedence, and a non-null value from it is returned without touching the
        /// registry. Otherwise the value comes from the last path segment, and is null when any
        /// segment or the value is missing. On an exception the path and name are logged and the
        /// value reached so far, normally null, is returned.
        /// </summary>
        public static String GetValueFromRegistr(EProdukt produkt, RegistryKey root, String path, String key)
        {
            String value = null;
            try
            {
                value = InfoTxt.GetParam(produkt, key);
                if (value != null) return value;
                if (MpsGlobals.mimoRegistry) return value;
                string[] arrayOfKeys = path.Split(new[] { '/' });
                RegistryKey registryKey = root;
                for (int i = 0; i < arrayOfKeys.Length; i++)
                {
                    if (registryKey != null)
                    {
                        registryKey = registryKey.OpenSubKey(arrayOfKeys[i]); // open the key
                        if (i + 1 == arrayOfKeys.Length && registryKey != null)
                        {
                            Object o = registryKey.GetValue(key); // get the Value for the name
                            if (o != null)
                            {
                                value = o.ToString();
                            }
                        }
                    }
                }

                return value;
            }
            catch (Exception e)
            {
                MpsGlobals.Error("Nepodařilo se načíst " + path + "/" + key, e);
                return value;
            }
        }

        /// <summary>
        /// Maps every value name under the key at path to the ToString of its data. Gives an empty
        /// dictionary when the key is missing and null after an error. This reads the registry even
        /// when mimoRegistry is set.
        /// </summary>
        private static Dictionary<string, string> getValuesFromRegistr(RegistryKey root, String path)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                String[] arrayOfKeys = path.Split(new[] { '/' });
                RegistryKey key = root;
                for (int i = 0; i < arrayOfKeys.Length; i++)
                {
                    var regKey = arrayOfKeys[i];
                    if (key != null)
                    {
                        key = key.OpenSubKey(regKey); // open the key
                    }
                    if (i + 1 == arrayOfKeys.Length)
                    {
                        if (key != null)
                        {
                            var valueNames = key.GetValueNames(); // get the names of all registry values
                            foreach (string valueName in valueNames)  // enumerate through valueNames
                            {
                                var value = key.GetValue(valueName).ToString();
                                dic.Add(valueName, value);
                            }
                        }
                    }
                }
                return dic;
            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
                return null;
            }

        }

        /// <summary>
        /// Overwrites every value under the key at path with setTo, through one setValueToRegKey
        /// call per name.
        /// </summary>
        private static void setAllSame(EProdukt produkt, RegistryKey root, String path, String setTo)
        {
            try
            {
                if (MpsGlobals.mimoRegistry) return;
                string[] arrayOfKeys = path.Split(new[] { '/' });
                RegistryKey key = root;
                for (int i = 0; i < arrayOfKeys.Length; i++)
                {
                    var RegKey = arrayOfKeys[i];
                    if (key != null)
                    {
                        key = key.OpenSubKey(RegKey, true); // open the key
                        if (i + 1 == arrayOfKeys.Length && key != null)
                        {
                            var names = key.GetValueNames();
                            foreach (var name in names)
                            {
                                setValueToRegKey(produkt, uzel: key, key: name, value: setTo);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);

            }
        }

        /// <summary>
        /// Creates subKeyName under key only when it is not already there; a null key is ignored.
        /// </summary>
        private static void createSubKeyReg(RegistryKey key, string subKeyName)
        {
            try
            {
                if (MpsGlobals.mimoRegistry) return;
                if (key != null && !key.GetSubKeyNames().Contains(subKeyName)) key.CreateSubKey(subKeyName); //add the key to the registry
            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
            }
        }

        /// <summary>
        /// Every path leaves through the catch. The exception "MIMO" is thrown when the registry is
        /// off, and again after the registry write whenever toInfoTxtToo is true, so the value also
        /// lands in InfoTxt. The registry gets the value only when node, name and a non-blank value
        /// are all present. The catch logs only exceptions other than "MIMO".
        /// </summary>
        private static void setValueToRegKey(EProdukt produkt, RegistryKey uzel, String key, String value, bool toInfoTxtToo = true)
        {
            try
            {
                if (MpsGlobals.mimoRegistry) throw new Exception("MIMO");
                if (uzel != null)
                    if (value != null)
                        if (value.Trim().Length > 0)
                            if (key != null)
                                uzel.SetValue(key, value); //add the key to the registry
                if (toInfoTxtToo) throw new Exception("MIMO");
            }
            catch (Exception e)
            {
                InfoTxt.SetParam(produkt, key, value);
                if (e.Message != "MIMO") MpsGlobals.Error(e);
            }
        }

        /// <summary>
        /// Replaces the whole list of application server directories in InfoTxt. The first block
        /// clears the old parent entry and the numbered entries up to the old AS_Count. Any error
        /// there, such as a missing or non-numeric count, is swallowed and stops the clearing.
        /// </summary>
        public static bool As_Save(List<AsConfig> configList)
        {
            try
            {
                InfoTxt.SetParam(EProdukt.AplikacniServer, "Adresar_KSAS", null);
                var asCount = Convert.ToInt32(Encryptor.NullToEmptyElseToString(InfoTxt.GetParam(EProdukt.AplikacniServer, "AS_Count")));
                for (int i = 0; i < asCount; i++)
                {
                    InfoTxt.SetParam(EProdukt.AplikacniServer, "Adresar_KSAS_" + i.ToString(), null);
                }
            }
            catch
            {
            }
            StringBuilder infoList = new StringBuilder();
            // &= runs every write even after one fails, so the result is true only if each write
            // succeeded. Entries are numbered from 0, which the reading loop in
            // GetListAsPathsFromRegistr expects.
            var result = InfoTxt.SetParam(EProdukt.AplikacniServer, "AS_Count", configList.Count.ToString());
            for (int i = 0; i < configList.Count; i++)
            {
                result &= InfoTxt.SetParam(EProdukt.AplikacniServer, "Adresar_KSAS_" + i.ToString(), Encryptor.NullToEmptyElseToString(Path.Combine(configList[i].Path, configList[i].Name)));
            }
            result &= InfoTxt.SetParam(EProdukt.AplikacniServer, "ASVerze", Encryptor.NullToEmptyElseToString(MpsGlobals.verze));
            return result;
        }

        /// <summary>
        /// An empty path, or the MaP folder in the temp directory compared case-insensitively,
        /// counts as success with nothing written. On installation with the registry in use, the
        /// path is registered for main.exe under App Paths. Installation or update also records the
        /// path and version in InfoTxt and clears Build. Failure to create the event log source
        /// returns false.
        /// </summary>
        public static bool UpdateRegistrTk(String cesta, string verze)
        {
            try
            {
                if (String.IsNullOrEmpty(cesta) || cesta.Trim().ToLower() == Path.Combine(Path.GetTempPath(), "MaP").ToLower()) return true;
                if (MpsGlobals.akce == EAkce.Instalace && !MpsGlobals.mimoRegistry
                    && cesta != null && cesta.Trim().Length > 0 && cesta.Trim() != Path.Combine(Path.GetTempPath(), "MaP"))
                {
                    RegistryKey root_key_cu = Registry.LocalMachine;
                    String path_cu = "SOFTWARE/Microsoft/Windows/CurrentVersion/App Paths/main.exe";
                    createKeyInRegistr(root_key_cu, path_cu);
                    // The unnamed default value holds the full executable path, which GetTkPath
                    // later cuts back to the folder.
                    InsertValueToRegistr(produkt: EProdukt.DesktopovaAplikace, root_key: root_key_cu, path: path_cu,
                        name: "", value: Path.Combine(cesta, "MAIN.EXE"));
                    InsertValueToRegistr(produkt: EProdukt.DesktopovaAplikace, root_key: root_key_cu, path: path_cu, name: "PATH", value: cesta);
                }
                if (MpsGlobals.akce == EAkce.Instalace || MpsGlobals.akce == EAkce.Aktualizace)
                {
                    InfoTxt.SetParam(EProdukt.DesktopovaAplikace, "PATH", cesta);
                    InfoTxt.SetParam(EProdukt.DesktopovaAplikace, "Verze", verze);
                    InfoTxt.SetParam(EProdukt.DesktopovaAplikace, "Build", null);

                    try
                    {
                        // Vytvoření zdroje pro aplikační log
                        if (!EventLog.SourceExists("AlriDor: C/S klient"))
                        {
                            EventLog.CreateEventSource("AlriDor: C/S klient", "Application");
                            EventLog.WriteEntry("AlriDor: C/S klient", "Inicializován log přes MaPSetup", EventLogEntryType.Information);
                        }
                    }
                    catch (Exception exception)
                    {
                        MaPSetupLog.Write("Nepodařilo se vytvořit zdroj v prohlížeči události", exception);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Builds one AsConfig per directory found, in the order GetListAsPathsFromRegistr returns
        /// them.
        /// </summary>
        public static List<AsConfig> GetAsConfigs()
        {
            var result = new List<AsConfig>();
            var asPaths = GetListAsPathsFromRegistr();
            for (int i = 0, length = asPaths.Count; i < length; i++)
            {
                var ac = new AsConfig();
                ac.Load(asPaths[i]);
                result.Add(ac);
            }
            return result;
        }


        /// <summary>
        /// Merges instance directories from three sources: numbered Instance-NNN folders under a
        /// parent directory, stored numbered paths, and paths AsInstalace finds from services. Only
        /// existing directories are added, and stored paths already listed are skipped.
        /// </summary>
        private static List<String> GetListAsPathsFromRegistr()
        {
            var mn = MaPSetupLog.GetCurrentMethod();
            List<string> list = new List<string>();
            try
            {
                var root_key = Registry.LocalMachine;
                var path = "/SOFTWARE/AlriDor/MaP Setup";


                int i = 0;
                String asPath;

                int asCount = 0;
                string asCountStr = null;
                asCountStr = Encryptor.NullToEmptyElseToString(GetValueFromRegistr(produkt: EProdukt.AplikacniServer, root: root_key, path: path,
                key: "AS_Count"));

                // Without a stored count, neither the count nor the parent directory is used. If
                // parsing fails the count stays 0, and only a log entry records it.
                if (!string.IsNullOrEmpty(asCountStr))
                {
                    bool success = int.TryParse(asCountStr, out asCount);
                    if (!success) MaPSetupLog.Write("Chyba při převodu hodnoty na datový typ int v metodě \"" + mn + "\"", ESeverity.Error);

                    String asParentDir = null;
                    asParentDir = Encryptor.NullToEmptyElseToString(GetValueFromRegistr(produkt: EProdukt.AplikacniServer, root: root_key, path: path,
                        key: "Adresar_KSAS"));

                    if (!string.IsNullOrWhiteSpace(asParentDir))
                    {
                        var asName = "Instance-";
                        i = 0;
                        // Probes Instance-001, Instance-002 and so on, continuing while the folder
                        // exists or the number is at most asCount. With asCount 2 and only 001 and
                        // 003 present: 1 is added, 2 is missing but within the count, 3 is added,
                        // and 4 is missing and beyond the count, which ends the loop.
                        do
                        {
                            i++;
                            asPath = Path.Combine(asParentDir, asName + $"{i:D3}");
                            if (Directory.Exists(asPath)) list.Add(asPath);
                        }
                        while (Directory.Exists(asPath) || i <= asCount);
                    }
                }

                i = 0;

                // Reads Adresar_KSAS_0, _1 and so on, stopping once a read value is blank and the
                // index has reached asCount; a failed read counts as blank. A stored path that no
                // longer exists is skipped but does not end the loop.
                do
                {
                    try
                    {
                        asPath = Encryptor.NullToEmptyElseToString(GetValueFromRegistr(produkt: EProdukt.AplikacniServer, root: root_key, path: path,
                            key: "Adresar_KSAS_" + i.ToString()));
                        if (Directory.Exists(asPath) && !list.Contains(asPath))
                        {
                            list.Add(asPath);
                        }
                    }
                    catch
                    {
                        //pokud by došlo k chybě, pouze se nepřidá hodnota do listu
                        asPath = null;
                    }
                    i++;
                } while (!String.IsNullOrWhiteSpace(asPath) || i < asCount);

                // AsInstalace adds paths found from services to the same list, which is passed by
                // ref.
                AsInstalace.GetAsPathsFromServices(ref list);
            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
            }
            return list;
        }

        /// <summary>
        /// Takes the default value of the main.exe App Paths key and cuts it at the last slash or
        /// backslash: "C:\App\MAIN.EXE" gives "C:\App". A separator at index 0 leaves the value
        /// unchanged. When the registry gives nothing or fails, the PATH parameter from InfoTxt is
        /// used instead.
        /// </summary>
        public static String GetTkPath()
        {
            string val = "";

            try
            {
                val = Encryptor.NullToEmptyElseToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\main.exe", "", ""));
                if (!string.IsNullOrEmpty(val))
                {
                    var p = val.LastIndexOfAny(new[] { '\\', '/' });
                    if (p > 0) val = val.Substring(0, p);
                }

            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
            }
            if (String.IsNullOrEmpty(val)) val = InfoTxt.GetParam(EProdukt.DesktopovaAplikace, "PATH");
            return val;
        }

        /// <summary>
        /// Returns only the value names under ODBC Data Sources, not their data, in dictionary
        /// order. Returns null after any error, including a failed read that left the dictionary
        /// null.
        /// </summary>
        public static String[] GetOdbcStrings()
        {
            try
            {
                RegistryKey rootKey = Registry.LocalMachine;
                String path = "SOFTWARE/ODBC/ODBC.INI/ODBC Data Sources";
                var dic = getValuesFromRegistr(rootKey, path);
                var list = new String[dic.Count];
                int i = 0;
                foreach (KeyValuePair<string, string> keyValuePair in dic)
                {
                    list[i++] = keyValuePair.Key;

                }
                return list;
            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
                return null;
            }
        }
    }


}
