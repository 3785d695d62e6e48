/*
 * Holds the installer's process-wide state as static fields: the wizard forms, product type flags,
 * and paths and options set from command-line switches. SetInstruction handles standalone
 * switches, and SetParameters stores the value for a named key. KontrolaTransakcnosti checks
 * whether every file in a directory tree can be opened for writing, and UnZip extracts an archive
 * into a directory, stopping at the first failing entry. The Error, Info and Warning methods log
 * through MaPSetupLog, then print to the console when isSilent is set, or show a message box and
 * repeat the text in form4 when it exists. Error also counts calls, and ErrorInc shuts the process
 * down past fixed counts.
 */
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.Base;
using MaPSetup.GUI.General;
using MaPSetup.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;

namespace MaPSetup.CodeBehind.Classes
{
    class MpsGlobals
    {
        public const string TypTk = "VALSANO mzdy PROFi";
        public const string TypWk = "VALSANO portál";
        public const string TypAs = "Aplikační server";
        public const int RbToLblVAlign = 2; // vertikální odsazení textu v labelu pro RadioButton na MaPSetup\GUI\Base\SettingsExtendedForm.cs (z optického posouzení)

        public static bool? isInApp = null;

        public static SettingsExtendedForm baseForm;        
        public static Form1 form1;
        public static FormPre2As formPre2As;
        public static Form2 form2;
        public static bool isTk = false;
        public static bool isWk = false;
        public static bool isAs = false;
        /// <summary>
        /// Stays Neurcena until SetInstruction sees an action switch; a later action switch
        /// overwrites an earlier one.
        /// </summary>
        public static EAkce akce = EAkce.Neurcena;
        public static FormAs3Expert formAs3Expert;
        public static FormWk3 formWk3;
        public static Form4 form4;
        public static List<string> zipFilenames;
        public static string TkPath;
        public static string wkPath1, wkPath2;
        /// <summary>
        /// A new list is built on each read from the non-blank paths, wkPath1 before wkPath2;
        /// changing the returned list does not touch the fields. With wkPath1 blank and wkPath2
        /// set, the list holds only wkPath2.
        /// </summary>
        public static List<string> wkPaths
        {
            get
            {
                List<string> result = new List<string>();
                if (!string.IsNullOrWhiteSpace(wkPath1)) result.Add(wkPath1);
                if (!string.IsNullOrWhiteSpace(wkPath2)) result.Add(wkPath2);
                return result;
            }
        }
        public static string verze;
        public static List<PrirazeneVerze> relaceVerzeIco;
        public static string icKlienta;
        /// <summary>
        /// Set by the VERSION or FORCEVERSION keys in SetParameters and by the FORCEVERSION switch
        /// in SetInstruction.
        /// </summary>
        public static bool forceVersion = false;
        /// <summary>
        /// When true, every reporting method here and the error path of MaPSetupLog.Write print to
        /// the console instead of showing message boxes.
        /// </summary>
        public static bool isSilent = false;
        public static bool forceCloseRunning = false;
        public static string aktualizovatZ;
        public static string runapp;
        public static string runargs;
        public static string serverSourcePath;
        public static string serverDestPath;
        public static List<AsConfig> asConfigList;
        public static bool noCheck = false;
        public static bool hasTarget = false;
        public static bool toEnd = false;
        public static bool registerDllExplicit = false;
        public static string explicitPathToDll;
        public static bool isSingle = false;
        public static bool isAutomat = false;
        public static bool isLocal = false;
        public static bool setProxy = false;
        public static bool viaProxy = false;
        public static bool mimoRegistry = false;
        public static DateTime? newMapSetupDateTime;

        /// <summary>
        /// Checks subdirectories recursively before the files of each directory, and stops at the
        /// first failure. It returns false with name set to the failing path and error to a
        /// message. On success it returns true with name null and error empty, which also happens
        /// when destinationPath does not exist.
        /// </summary>
        public static bool KontrolaTransakcnosti(string destinationPath, out string name, out string error)
        {
            try
            {                
                DirectoryInfo di = new DirectoryInfo(destinationPath);
                if (di.Exists)
                {                    
                    foreach (DirectoryInfo subdirectory_info in di.GetDirectories())
                    {
                        try
                        {
                            // The recursive call has already filled name and error, so returning
                            // false passes them up unchanged.
                            if (!KontrolaTransakcnosti(subdirectory_info.FullName, out name, out error))
                            {
                                return false;
                            }
                        }
                        catch (Exception exc)
                        {
                            MaPSetupLog.Write(exc);
                            name = subdirectory_info.FullName;
                            error = exc.Message;
                            return false;
                        }
                    }

                    foreach (FileInfo file in di.GetFiles())
                    {
                        try
                        {
                            // Upper-casing makes the test case-insensitive, so any file whose name
                            // ends in MAPSETUP.EXE is not probed.
                            if (!file.FullName.ToUpper().EndsWith("MAPSETUP.EXE"))
                            {
                                // Opened and closed at once only to test write access; OpenWrite
                                // does not truncate, so contents are left as they were.
                                FileStream filestream = File.OpenWrite(file.FullName);
                                filestream.Close();
                            }
                        }
                        catch (Exception exc)
                        {
                            MaPSetupLog.Write(exc);
                            name = file.FullName;
                            error = exc.Message;
                            // The raw message is kept when it already starts with either checked
                            // prefix. Otherwise a sharing violation with this HResult or an
                            // UnauthorizedAccessException gets its own wording naming the file,
                            // and any other exception keeps its message.
                            if (!error.StartsWith("Proces nemůže") && !error.StartsWith("Přístup"))
                            {
                                if (exc is IOException && exc.HResult == -2147024864)
                                {
                                    // Proces nemůže získat přístup k souboru, protože tento soubor využívá jiný proces                                    
                                    error = "Soubor " + name + " je využíván jiným procesem.";
                                }
                                else if (exc is UnauthorizedAccessException)
                                {
                                    error = "Nemáte oprávnění měnit soubor " + name + ".";
                                }
                            }
                            return false;
                        }
                    }
                }
                name = null;
                error = "";
                return true;
            }
            catch (Exception exc)
            {
                // If listing this directory throws, it counts as a failure of this directory.
                MaPSetupLog.Write(exc);
                name = destinationPath;
                error = exc.Message;
                return false;
            }
        }

        public static void UnZip(string zipFilepathname, string destination)
        {            
            // pokud je cíl v adresáři "Program files" (v rámci XP) je od 10.6.35.17053 prováděn "hack" - pokud nelze "mazat rozbité" (nejé-li možné zavolat soubor na zápis), je vše přesunuto do Virtual stora.
            if (destination.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)))
            {
                // Substring(3) drops a three-character drive root such as "C:\", so C:\Program
                // Files\X maps to the VirtualStore folder under local application data plus
                // "Program Files\X".
                string vstore = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\VirtualStore\\" + destination.Substring(3);
                if (Directory.Exists(vstore)) 
                {
                    MaPSetupLog.Write("Mažu " + vstore, ESeverity.Information);
                    // The second argument is an empty list passed to Objects.DeleteDirectory
                    // together with the path.
                    Objects.DeleteDirectory(vstore, new List<string>()); 
                }
            }

            // An empty destination means the current directory. A trailing separator is added so
            // the prefix test below cannot match a sibling folder: with root C:\App\, C:\AppOld\f
            // fails while C:\App\f passes.
            string destinationRoot = Path.GetFullPath(string.IsNullOrEmpty(destination) ? "." : destination);
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destinationRoot += Path.DirectorySeparatorChar;
            }

            using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipFilepathname))
            {
                foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
                {
                    try
                    {                        
                        // Zip entry names use '/', which is turned into '\\' here; an entry name
                        // ending in '/' therefore ends in '\\' and is handled as a directory
                        // below.
                        string destinationFilepathName = Path.Combine(destination, entry.FullName.Replace("/", "\\"));
                        // An entry whose full path resolves outside destinationRoot, for example
                        // through "..\\" segments, raises IOException, which the catch reports and
                        // rethrows, ending the extraction.
                        if (!Path.GetFullPath(destinationFilepathName).StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException("Položka archivu '" + entry.FullName + "' směřuje mimo cílový adresář " + destination + ".");
                        }
                        // Skips an entry that would land on the running executable's own path,
                        // compared case-insensitively.
                        if (Encryptor.NullToEmptyElseToString(System.Windows.Forms.Application.ExecutablePath).ToUpper() == destinationFilepathName.ToUpper())
                        {
                            continue;
                        }
                        // If an existing MAPSETUP.EXE cannot be opened for writing, the entry is
                        // written as MaPSetup_NEW.EXE in the same folder instead; 12 is the length
                        // of "MAPSETUP.EXE".
                        if (destinationFilepathName.ToUpper().EndsWith("MAPSETUP.EXE") && File.Exists(destinationFilepathName))
                        {
                            try
                            {
                                FileStream filestream = File.OpenWrite(destinationFilepathName);
                                filestream.Close();
                            }
                            catch (Exception exc)
                            {
                                MaPSetupLog.Write(exc);
                                destinationFilepathName = destinationFilepathName.Substring(0, destinationFilepathName.Length - 12) + "MaPSetup_NEW.EXE";
                            }
                        }
                        if (destinationFilepathName.EndsWith("\\"))
                        {
                            System.IO.Directory.CreateDirectory(destinationFilepathName);
                        }
                        else
                        {
                            // Parent folders are created on demand because a file entry may come
                            // before, or without, an entry for its directory.
                            string directory = Path.GetDirectoryName(destinationFilepathName);
                            if (!Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }                            
                            // The true argument overwrites an existing file at that path.
                            System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, destinationFilepathName, true);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Error counts toward ErrorInc's limits and reports the message; the
                        // rethrow then stops the loop, so entries after the failing one are not
                        // extracted.
                        Error(exception);
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Stores the value for a named key; keys are matched exactly and case-sensitively, and
        /// unknown keys are ignored. Any exception is passed to Error, which counts it.
        /// </summary>
        internal static void SetParameters(string p_last_arg, string p_arg)
        {
            try
            {
                if (p_last_arg == "TYPE")
                {
                    // The value is trimmed and upper-cased, and all three flags are reassigned, so
                    // at most one ends true; an unknown type clears all three.
                    isTk = p_arg.ToUpper().Trim() == "TK";
                    isWk = p_arg.ToUpper().Trim() == "WK";
                    isAs = p_arg.ToUpper().Trim() == "AS";
                }
                else if (p_last_arg == "TARGET")
                {
                    hasTarget = true;
                    // Trailing slashes and backslashes are trimmed, so "D:\\App\\" becomes
                    // "D:\\App".
                    TkPath = p_arg.TrimEnd(new char[] { '\\', '/' });
                }
                else if (p_last_arg == "INSTANCE1")
                {
                    wkPath1 = p_arg.TrimEnd(new char[] { '\\', '/' });
                }
                else if (p_last_arg == "INSTANCE2")
                {
                    wkPath2 = p_arg.TrimEnd(new char[] { '\\', '/' });
                }
                else if (p_last_arg == "VERSION" || p_last_arg == "FORCEVERSION")
                {
                    // Both keys store the version and set forceVersion.
                    forceVersion = true;
                    verze = p_arg;
                }
                else if (p_last_arg == "ICO")
                {
                    icKlienta = p_arg;
                }
                else if (p_last_arg == "AKTUALIZOVAT_Z")
                {
                    aktualizovatZ = p_arg;
                }
                else if (p_last_arg == "RUNAPP")
                {
                    runapp = p_arg;
                }
                else if (p_last_arg == "RUNARGS")
                {
                    runargs = p_arg;
                }
                else if (p_last_arg == "SOURCEDIR")
                {
                    serverSourcePath = p_arg;
                }
                else if (p_last_arg == "TARGETDIR")
                {
                    serverDestPath = p_arg;
                }                
                else if (p_last_arg == "DLL")
                {
                    // Sets the flag together with the path; the DLL switch in SetInstruction sets
                    // the action.
                    registerDllExplicit = true;
                    explicitPathToDll = p_arg;
                }
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        /// <summary>
        /// Maps a standalone switch to a flag or an action. Matching is exact and case-sensitive,
        /// unknown switches are ignored, and flags once set are never cleared here.
        /// </summary>
        internal static void SetInstruction(string p_instruction)
        {
            try
            {
                switch (p_instruction)
                {
                    case "INSTALL":
                        akce = EAkce.Instalace;
                        break;
                    case "UPDATE":
                        akce = EAkce.Aktualizace;
                        break;
                    case "REMOVE":
                    case "DELETE":
                    case "UNINSTALL":
                        akce = EAkce.Smazani;
                        break;
                    case "SILENT":
                        isSilent = true;
                        break;
                    case "NOLOG":
                        // Turns logging off for every later MaPSetupLog.Write call in the process.
                        MaPSetupLog.Umisteni = ELogTarget.Nelogovat;
                        break;
                    case "FORCEVERSION":
                        forceVersion = true;
                        break;
                    case "FORCECLOSE":
                        forceCloseRunning = true;
                        break;
                    case "NOCHECK":
                        noCheck = true;
                        break;
                    case "REGISTER":
                        akce = EAkce.RegistraceDll;
                        break;
                    // Unlike REGISTER, DLL also sets registerDllExplicit; the path comes from the
                    // DLL key in SetParameters.
                    case "DLL":
                        akce = EAkce.RegistraceDll;
                        registerDllExplicit = true;
                        break;
                    case "SINGLE":
                        isSingle = true;
                        break;
                    case "AUTOMAT":
                        isAutomat = true;
                        break;
                    case "AUTO":
                        isAutomat = true;
                        break;
                    case "LOCAL":
                        // LOCAL implies isSingle.
                        isLocal = true;
                        isSingle = true;
                        break;
                    case "SETPROXY":
                        setProxy = true;
                        break;
                    case "PROXY":
                        // viaProxy stays true even when ProxyConfig.Make reports no data; that
                        // result only decides whether an error is reported.
                        viaProxy = true;
                        bool data_found = ProxyConfig.Make();
                        if (!data_found) Error("Nepodařilo se získat nastavení proxy");
                        break;
                    case "MIMO":
                        mimoRegistry = true;
                        break;
                }
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        /// <summary>
        /// Returns null rather than false when the identity cannot be checked, so callers can tell
        /// an unknown result from a non-administrator.
        /// </summary>
        public static bool? IsAdministrator()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception exc)
            {
                MaPSetupLog.Write(exc);
            }
            return null;
        }
        /// <summary>
        /// Counts every Error call for the life of the process and is never reset.
        /// </summary>
        private static int ErrorCount;
        /// <summary>
        /// Escalates on each error. Counts 101 to 105 ask the WinForms message loop to exit, 106 to
        /// 110 call Environment.Exit(0), and from 111 on the process is killed, for cases where the
        /// earlier steps leave code still running and reporting.
        /// </summary>
        private static void ErrorInc()
        {
            ErrorCount++;
            if (ErrorCount > 110)
            {
                Process.GetCurrentProcess().Kill();
            }
            else if (ErrorCount > 105)
            {
                Environment.Exit(0);
            }
            else if (ErrorCount > 100)
            {
                System.Windows.Forms.Application.Exit();
            }
        }
        /// <summary>
        /// Counts the error first, then logs it at Error severity, and either prints it or shows a
        /// modal box and repeats it in form4 when that form exists.
        /// </summary>
        public static void Error(string text)
        {
            ErrorInc();
            MaPSetupLog.Write(text, ESeverity.Error);
            if (isSilent) Console.WriteLine("ERROR: " + text);
            else
            {
                System.Windows.Forms.MessageBox.Show(text, "CHYBA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (form4 != null)
                {
                    form4.ZobrazInfo("CHYBA: " + text, "");
                }
            }
        }
        /// <summary>
        /// The caption is joined before the text in the log, console and form4 output, while the
        /// message box shows it in the title.
        /// </summary>
        public static void Error(string text, string caption)
        {
            ErrorInc();
            MaPSetupLog.Write(caption + " - " + text, ESeverity.Error);
            if (isSilent) Console.WriteLine("ERROR: " + caption + " - " + text);
            else
            {
                System.Windows.Forms.MessageBox.Show(text, "CHYBA - " + caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (form4 != null)
                {
                    form4.ZobrazInfo("CHYBA: " + caption + " - " + text, "");
                }
            }
        }
        /// <summary>
        /// The log receives the whole exception chain with stack traces, but the console, box and
        /// form4 show only the outer message.
        /// </summary>
        public static void Error(Exception exc)
        {
            ErrorInc();
            MaPSetupLog.Write(exc);
            if (isSilent) Console.WriteLine("ERROR: " + exc.Message);
            else
            {
                System.Windows.Forms.MessageBox.Show(exc.Message, "CHYBA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (form4 != null)
                {
                    form4.ZobrazInfo("CHYBA: " + exc.Message, "");
                }
            }
        }
        /// <summary>
        /// The log entry comes from MaPSetupLog.Write(exc) alone, so text appears only in the
        /// console, box and form4 output.
        /// </summary>
        public static void Error(string text, Exception exc)
        {
            ErrorInc();
            MaPSetupLog.Write(exc);
            if (isSilent) Console.WriteLine("ERROR: " + text + ": " + exc.Message);
            else
            {
                System.Windows.Forms.MessageBox.Show(text + ": " + exc.Message, "CHYBA", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (form4 != null)
                {
                    form4.ZobrazInfo("CHYBA: " + text + ": " + exc.Message, "");
                }
            }
        }
        /// <summary>
        /// Same output pattern as Error, but without ErrorInc, so informational messages do not
        /// count toward shutdown.
        /// </summary>
        public static void Info(string text)
        {
            MaPSetupLog.Write(text, ESeverity.Information);
            if (isSilent) Console.WriteLine("INFO: " + text);
            else
            {
                System.Windows.Forms.MessageBox.Show(text, "Oznámení", MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (form4 != null)
                {
                    form4.ZobrazInfo("INFO: " + text, "");
                }
            }
        }
        public static void Info(string text, string caption)
        {
            MaPSetupLog.Write(caption + ": " + text, ESeverity.Information);
            if (isSilent) Console.WriteLine("INFO: " + caption + ": " + text);
            else
            {
                System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (form4 != null)
                {
                    form4.ZobrazInfo("INFO: " + caption + ": " + text, "");
                }
            }
        }
        /// <summary>
        /// Logged at Warning severity and, like Info, not counted by ErrorInc.
        /// </summary>
        public static void Warning(string text)
        {
            MaPSetupLog.Write(text, ESeverity.Warning);
            if (isSilent) Console.WriteLine("POZOR: " + text);
            else
            {
                System.Windows.Forms.MessageBox.Show(text, "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                if (form4 != null)
                {
                    form4.ZobrazInfo("POZOR: " + text, "");
                }
            }
        }
        public static void Warning(string text, string caption)
        {
            MaPSetupLog.Write(caption + ": " + text, ESeverity.Warning);
            if (isSilent) Console.WriteLine("POZOR: " + caption + ": " + text);
            else
            {
                System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                if (form4 != null)
                {
                    form4.ZobrazInfo("POZOR: " + caption + ": " + text, "");
                }
            }
        }
    }

    /// <summary>
    /// Pairs a Verze string with an IcoList; MpsGlobals.relaceVerzeIco holds a list of these.
    /// </summary>
    public class PrirazeneVerze
    {
        public string Verze { get; set; }
        public List<string> IcoList { get; set; }
    }
}
