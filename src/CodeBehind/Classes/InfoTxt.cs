/*
 * Reads and writes per-product parameter files of "KEY: value" lines kept in a folder under the
 * common application data directory. LoadAll maps a product to its file and parses each line into
 * a dictionary with uppercased keys. SaveToDisk rewrites a file without the given key's lines and
 * then appends the new pair. SetParam and DeleteParam both route to SaveToDisk, and DeleteParam
 * passes a null value so nothing is appended. GetParam reads through LoadAll and, for the desktop
 * application only, falls back to the older INFO.TXT. Read and write errors go to MpsGlobals.Error
 * rather than to the caller, except the unknown-product exception in LoadAll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MaPSetup.CodeBehind.Enums;

namespace MaPSetup.CodeBehind.Classes
{
    public static class InfoTxt
    {
        /// <summary>
        /// Every parameter file path below is combined with this folder once, when the type is
        /// first used.
        /// </summary>
        private static readonly string infoDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlriDor");
        /// <summary>
        /// The older desktop file. It is read only when LoadAll is called with useOldInfoTxt set,
        /// and SaveToDisk never writes it.
        /// </summary>
        private static readonly string filenameTkOldInfo = Path.Combine(infoDir, "INFO.TXT");
        private static readonly string filenameTkInfo = Path.Combine(infoDir, "INFOTK.TXT");
        private static readonly string filenameAsInfo = Path.Combine(infoDir, "INFOAS.TXT");
        private static readonly string filenameWkInfo = Path.Combine(infoDir, "INFOWK.TXT");
        private static readonly string filenameMsInfo = Path.Combine(infoDir, "INFOMS.TXT");

        /// <summary>
        /// Returns an empty dictionary when the file does not exist. Throws for a product with no
        /// file mapped. On a read error it logs and returns whatever was parsed before the failure.
        /// </summary>
        public static Dictionary<string, string> LoadAll(EProdukt produkt, bool useOldInfoTxt = false)
        {
            Dictionary<string, string> rs = new Dictionary<string, string>();

            string filename;
            switch (produkt)
            {
                case EProdukt.DesktopovaAplikace:
                    if (useOldInfoTxt)
                        filename = filenameTkOldInfo;
                    else
                        filename = filenameTkInfo;
                    break;
                case EProdukt.Portal:
                    filename = filenameWkInfo;
                    break;
                case EProdukt.AplikacniServer:
                    filename = filenameAsInfo;
                    break;
                case EProdukt.MaPSetup:
                    filename = filenameMsInfo;
                    break;
                default:
                    // Thrown before the try block, so it reaches the caller instead of being
                    // logged.
                    throw new Exception("Není definován název souboru s parametry pro produkt " + produkt);
            }

            try
            {
                if (File.Exists(filename))
                {
                    string[] lines = File.ReadAllLines(filename);
                    foreach (string line in lines)
                    {
                        // Split is used only to find the key. The value is cut from the whole line
                        // after the first colon, so values holding colons stay intact: "PATH:
                        // C:\X" splits into three pieces, but val becomes "C:\X".
                        string[] ln=line.Split(':');
                        string key=null;
                        string val=null;
                        // Split always yields at least one piece, so key is always set. A line
                        // with no colon becomes a key with a null value.
                        if(ln.Length>=1)
                            key=ln[0];
                        if (ln.Length >= 2)
                            val = line.Substring(ln[0].Length + 1).Trim();
                        // Blank keys are skipped. Keys are uppercased but not trimmed, so "PATH :
                        // x" is stored under "PATH " with a trailing space.
                        if (!String.IsNullOrWhiteSpace(key))
                        {
                            key=key.ToUpper();
                            // On duplicate keys the last line in the file wins.
                            if (rs.ContainsKey(key))
                                rs[key] = val;
                            else
                                rs.Add(key, val);
                        }
                    } // for lines
                }
            }
            catch (Exception e)
            {
                MpsGlobals.Error("Při načítání parametrů z " + filename + " došlo k chybě", e);
            }
            return rs;
        } // LoadAll

        /// <summary>
        /// Rewrites the file without every line that starts with "par:", then appends "par: val"
        /// unless val is null. The match ignores case, as LoadAll uppercases keys. INFO.TXT
        /// is never written. Returns false for an unknown product or an IO error.
        /// </summary>
        public static bool SaveToDisk(EProdukt produkt, string par, string val)
        {
            string filename;
            switch (produkt)
            {
                case EProdukt.DesktopovaAplikace:
                    filename=filenameTkInfo;
                    break;
                case EProdukt.Portal:
                    filename = filenameWkInfo;
                    break;
                case EProdukt.AplikacniServer:
                    filename = filenameAsInfo;
                    break;
                case EProdukt.MaPSetup:
                    filename = filenameMsInfo;
                    break;
                default:
                    return false;
            }

            try
            {
                StringBuilder sb = new StringBuilder();
                // The folder and an empty file are created first so that ReadAllLines succeeds on
                // the very first save.
                if(!Directory.Exists(infoDir))
                    Directory.CreateDirectory(infoDir);
                if (!File.Exists(filename))
                    File.Create(filename).Close();
                string[] lines = File.ReadAllLines(filename);
                foreach (string line in lines)
                {
                    // A line is dropped only when par is directly followed by a colon, so a line
                    // such as "PAR : x" survives. Every matching line is dropped, which collapses
                    // duplicates.
                    if (!line.StartsWith(par + ":", StringComparison.OrdinalIgnoreCase))
                        sb = sb.AppendLine(line);
                }

                // The new pair always goes to the end of the file, so changing a key moves it
                // after the other lines.
                if (val != null)
                    sb = sb.AppendLine(par + ": " + val);

                File.WriteAllText(filename, sb.ToString());
                return true;
            }
            catch (Exception e)
            {
                MpsGlobals.Error("Při ukládání parametru do " + filename + " došlo k chybě", e);
                return false;
            }
        } // SaveToDisk

        /// <summary>
        /// Passing a null value deletes the key.
        /// </summary>
        public static bool SetParam(EProdukt produkt, string param, string value)
        {
            return SaveToDisk(produkt, param, value);
        } // SetParam

        public static bool DeleteParam(EProdukt produkt, string param)
        {
            return SetParam(produkt, param, null);
        } // DeleteParam

        /// <summary>
        /// Returns null when the key is missing from both files, when its line has no colon, or
        /// when any error is logged. A null param fails at ToUpper, is logged, and gives null.
        /// </summary>
        public static string GetParam(EProdukt produkt, string param)
        {
            string res = null;
            try
            {
                param = param.ToUpper();

                Dictionary<string, string> par = LoadAll(produkt);
                if (par.ContainsKey(param))
                {
                    res = par[param];
                }
                else
                {
                    // zkusi se jeste stary INFO.TXT
                    if (produkt == EProdukt.DesktopovaAplikace)
                    {
                        // The old INFO.TXT is consulted only when INFOTK.TXT lacks the key.
                        par = LoadAll(produkt, true) ?? new Dictionary<string, string>();
                        if (par.ContainsKey(param))
                        {
                            // PATH in the old file points at the executable, so the case-sensitive
                            // "MAIN.EXE" is stripped to leave the folder: "C:\App\MAIN.EXE"
                            // becomes "C:\App\".
                            if (param == "PATH") return par[param].Replace("MAIN.EXE", "");
                            return par[param];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MpsGlobals.Error("Při čtení parametru " + param + " došlo k chybě", e);
            }
            return res;
        } // GetParam
    } // class
} // namespace
