/*
 * Entry point of a setup tool that runs in two stages. A copy started outside %TEMP%\MaP parses
 * its arguments and may show the proxy form, copy a server folder and launch another program, or
 * relaunch itself from %TEMP%\MaP after saving its arguments to param.dat, using a newer build
 * from the server or a copy of its own executable; otherwise it runs in place. The copy inside
 * %TEMP%\MaP reads param.dat when present, or else its own arguments. Run then opens the form
 * chosen by the flags that GetParams stored in MpsGlobals. On exit, removal of %TEMP%\MaP is
 * attempted.
 */
using MaPSetup.CodeBehind;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.Extra;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MaPSetup
{
  public static class Program
  {
    /// <summary>
    /// _parametersArray holds the non-empty lines of param.dat, and _parametersString holds the
    /// same text with its line breaks removed.
    /// </summary>
    private static String _parametersString;
    private static String[] _parametersArray;

    /// <summary>
    /// cesta k umístění MaPSetup.
    /// </summary>
    public static string pathOfMapSetup;

    /// <summary>
    /// Main sets this to a plain Form, and Run replaces it with the form it chooses before use.
    /// </summary>
    private static Form _run;

    /// <summary>
    /// Set in Main to the temp folder plus MaP. The relaunched copy runs from here, downloaded
    /// archives are unpacked here, and the exit handler deletes it.
    /// </summary>
    public static string tempdir;
    /// <summary>
    /// Returns whether the file existed before any change. It deletes only when the file existed
    /// and p_delete is set, and creates an empty file only when it did not exist and p_create is
    /// set, so passing both flags deletes or creates but never both.
    /// </summary>
    public static bool ExistsFile(string p_filename, bool p_delete, bool p_create)
    {
      bool result = File.Exists(p_filename);
      if (result & p_delete)
      {
        File.Delete(p_filename);
      }
      if (!result & p_create)
      {
        File.Create(p_filename).Close();
      }
      return result;
    }

    private static void ReadParams()
    {
      try
      {
        // Reads the argument list written by SaveParams, one token per non-empty line, starting
        // with /RUNNER and the user name, and passes it to GetParams just like command-line
        // arguments.
        using (StreamReader sr = new StreamReader(Path.Combine(tempdir, "param.dat")))
        {
          _parametersString = sr.ReadToEnd();
          _parametersArray = _parametersString.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
          _parametersString = _parametersString.Replace("\r", "").Replace("\n", "").Replace("\r\n", "");
        }
        GetParams(_parametersArray);
      }
      catch (Exception ex)
      {
        MpsGlobals.Error("Chyba při čtení souborů s parametry", ex);
      }
      finally
      {
        // Deletes param.dat by a relative path in the working directory, even after a read error,
        // so that a later start does not reuse stale parameters; the interactive relaunch sets the
        // working directory to tempdir.
        ExistsFile("param.dat", true, false);
      }
    }
    [STAThread]
    private static void Main(string[] p_args)
    {
      try
      {
        // Handlers are attached before any form exists, and CatchException mode sends UI-thread
        // exceptions to the ThreadException handler instead of the default crash dialog.
        Application.ThreadException += Application_ThreadException;
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // The exit handler deletes tempdir; it also runs after the Application.Exit in SetProxy.
        Application.ApplicationExit += Application_ApplicationExit;

        MaPSetupLog.Umisteni = ELogTarget.Soubor;
        // The log lies directly in the temp folder, outside tempdir, so it survives the cleanup on
        // exit.
        MaPSetupLog.DetailUmisteni = Path.GetTempPath() + "logMaPSetup.txt";
        MaPSetupLog.Write($"------------{Application.ProductVersion}------------", ESeverity.Information);
        _run = new Form();

        // GetTempPath already ends with a separator, so MaP is appended directly.
        tempdir = System.IO.Path.GetTempPath() + "MaP";
        DirectoryInfo tempdirAdr = new System.IO.DirectoryInfo(tempdir);
        if (!tempdirAdr.Exists)
        {
          tempdirAdr.Create();
        }

        pathOfMapSetup = Path.GetDirectoryName(Application.ExecutablePath);
        // True when the executable runs from any folder other than tempdir, compared
        // case-insensitively: started from Program Files it is true, and as the relaunched copy in
        // tempdir it is false.
        MpsGlobals.isInApp = pathOfMapSetup != null && pathOfMapSetup.ToUpper() != tempdir.ToUpper();
        // Set before any server access below, both the update check and the file list fetched in
        // Run.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //jinak to nefugnuje
        if (MpsGlobals.isInApp.Value)
        {
          // The first stage parses its own arguments here, so setProxy, isSingle and isSilent are
          // known before branching.
          GetParams(p_args);
          if (MpsGlobals.setProxy)
          {
            SetProxy();
          }
          else if (!string.IsNullOrEmpty(MpsGlobals.runapp) && !string.IsNullOrEmpty(MpsGlobals.runargs) && !string.IsNullOrEmpty(MpsGlobals.serverSourcePath) && !string.IsNullOrEmpty(MpsGlobals.serverDestPath))
          {
            KopirujServerAdresare(MpsGlobals.serverSourcePath, MpsGlobals.serverDestPath);
            RunAppArgs(MpsGlobals.runapp, MpsGlobals.runargs);
          }
          else if (!MpsGlobals.isSingle)
          {
            bool dalsiInstace = false;
            // A successful download and unpack is also a reason to relaunch, even when the program
            // was not started from Program Files.
            if (AktualizujMapSetup(p_args))
            {
              dalsiInstace = true;
              MaPSetupLog.Write("Spouštím 2. instanci MaPSetupu staženou z webu", ESeverity.Information);
            }
            else
            if (Encryptor.NullToEmptyElseToString(Application.ExecutablePath).StartsWith(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)))
            {
              MaPSetupLog.Write("Kopíruji MaPSetup.exe do %TEMP%/MaP", ESeverity.Information);
              File.Copy(Application.ExecutablePath, Path.Combine(tempdir, "MaPSetup.exe"), true);
              dalsiInstace = true;
              MaPSetupLog.Write("Spouštím 2. instanci MaPSetupu z %TEMP%/MaP", ESeverity.Information);
            }
            if (dalsiInstace)
            {
              /*Nové spuštění z %TEMP%/MaP*/
              ExistsFile("param.dat", true, false);
              // The relaunch starts without arguments, so they must be written to param.dat first;
              // the second stage finds that file and calls ReadParams.
              SaveParams(p_args);
              Process proc;
              if (MpsGlobals.isSilent)
              {
                CodeBehind.COMRetroactive.ProcessUtil.RunCommandAs($"{Path.Combine(tempdir, "MaPSetup.exe")}", tempdir); //aby nenadával, že nejsou práva na smazání souboru
              }
              else
              {
                proc = new Process();
                // Starts tempdir\MaPSetup.exe, which is either the unpacked download or the copied
                // executable.
                proc.StartInfo.FileName = $"{Path.Combine(tempdir, "MaPSetup.exe")}";
                proc.StartInfo.Arguments = "";

                // With tempdir as the working directory, the relative param.dat checks in the
                // second stage resolve to the saved file.
                proc.StartInfo.WorkingDirectory = tempdir;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.Verb = "runas";
                if (proc.Start())
                {
                }
              }
            }
            else
            {
              // No newer build and not under Program Files, so the setup runs in this process.
              Run();
            }

          }
          else
          {
            Run();
          }
        }
        else if (!MpsGlobals.isInApp.Value)
        {
          if (MpsGlobals.setProxy)
          {
            SetProxy();
          }
          else
          {
            // A pure existence check, since both flags are false; the path is relative to the
            // working directory.
            bool exists = ExistsFile("param.dat", false, false);
            if (!exists)
            {
              // Started directly in tempdir without a first stage, so its own arguments are used.
              GetParams(p_args);
            }
            else
            {
              ReadParams(); //načtení parametrů získaných od verze v %PROGRAMFILES%
            }

            Run(); //spuštění setupu
          }
        }
      }
      catch (Exception e)
      {
        // Errors from any branch end here, and the closing log line is written in every case.
        MpsGlobals.Error(e);
      }
      finally
      {
        MaPSetupLog.Write("====== Aplikace ukončena ======", ESeverity.Information);
      }
    }

    /// <summary>
    /// Returns true only when a newer MaPSetup archive was downloaded and unpacked into tempdir.
    /// Every other outcome returns false: no server list, no matching file, a local build that is
    /// new enough, a declined prompt, or a failed download or unpack.
    /// </summary>
    public static bool AktualizujMapSetup(String[] p_args)
    {
      MaPSetupLog.Write("Kontrola nové verze instalačního souboru MaPSetup", ESeverity.Information);
      bool stahnuto = false;
      string mapsetupzip = "MaPSetup.zip";
      bool test = false;
      for (int i = 0; i < p_args.Length; i++)
      {
        // /TEST switches to the MaPSetupTEST.zip archive and later bypasses the date check.
        if (p_args[i] == "/TEST")
        {
          mapsetupzip = "MaPSetupTEST.zip";
          test = true;
        }
      }
      List<string> zipFilenamesMaPSetups = new List<string>();
      List<string> zipFilenames = KsDownload.GetZipFilenames();
      if (zipFilenames.Count == 0)
      {
        MpsGlobals.Info("Nepodařilo se zjistit seznam ZIP souborů na serveru.", "Kontrola nové verze instalačního souboru MaPSetup");
      }
      else
      {
        for (int i = 0; i < zipFilenames.Count; i++)
        {
          // The match ignores case, and the loop stops at the first hit, so the list holds at most
          // one name.
          if (mapsetupzip.ToLower() == zipFilenames[i].ToLower())
          {
            zipFilenamesMaPSetups.Add(zipFilenames[i]);
            break;
          }
        }
        if (zipFilenamesMaPSetups.Count == 0)
        {
          MpsGlobals.Info("Aktuální verze instalačního souboru MaPSetup není k dispozici.", "Kontrola nové verze instalačního souboru MaPSetup");
        }
        else
        {
          if (zipFilenamesMaPSetups.Count == 1)
          {
            DialogResult odpoved;
            if (!test && MpsGlobals.newMapSetupDateTime.HasValue)
            {
              string executovaneMapSetup = Application.ExecutablePath;
              DateTime copyDTAktualniMapSetup = File.GetLastWriteTime(executovaneMapSetup);
              // The offer is skipped unless the local last-write time plus one hour and a further
              // 30 minutes is still before newMapSetupDateTime. Example: a local time of 10:00
              // gives 11:30, so a server time of 11:00 returns false, while 12:00 goes on to the
              // offer.
              copyDTAktualniMapSetup = copyDTAktualniMapSetup.AddHours(1);
              if (copyDTAktualniMapSetup.AddMinutes(30) >= MpsGlobals.newMapSetupDateTime.Value)
              {
                return false;
              }
            }

            // Silent mode accepts without asking.
            odpoved = MpsGlobals.isSilent ? DialogResult.Yes : MessageBox.Show("Je k dispozi novější verze MaPSetup.exe, starší verze nemusí nainstalovat vše správně! Stáhnout a spustit novou verzi?", "Nová verze MaPSetup", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (odpoved == DialogResult.Yes)
            {
              stahnuto = KsDownload.DownloadFromKs(zipFilenamesMaPSetups[0]);
              if (stahnuto)
              {
                try
                {
                  // Unpacks into tempdir, from which Main starts MaPSetup.exe; an unpack error
                  // clears the result, so Main treats the update as not done.
                  MpsGlobals.UnZip(Path.Combine(tempdir, zipFilenamesMaPSetups[0]), tempdir);
                }
                catch (Exception ex)
                {
                  MpsGlobals.Error("Při rozbalování souboru " + zipFilenamesMaPSetups[0] + " došlo k chybě", ex);
                  stahnuto = false;
                }
              }
            }
          }
        }
      }
      return stahnuto;
    }

    /// <summary>
    /// Copies only the top-level files of serverSourcePath into serverDestPath, overwriting
    /// existing ones; subfolders are not copied.
    /// </summary>
    private static void KopirujServerAdresare(string serverSourcePath, string serverDestPath)
    {
      try
      {
        if (serverDestPath.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)))
        {
          // Substring(3) drops the drive prefix, so C:\Program Files\App maps to the
          // LocalApplicationData folder plus VirtualStore\Program Files\App; that mirror is wiped
          // with an empty exception list, so no file is spared.
          string virtualstore = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\VirtualStore\\" + serverDestPath.Substring(3); //na W7, Vista je potřeba to uvolnit ke smazání starého obsahu
          if (Directory.Exists(virtualstore))
          {
            Objects.DeleteDirectory(virtualstore, new List<string>());
          }
        }
        string[] filenames = Directory.GetFiles(serverSourcePath);
        if (!Directory.Exists(serverDestPath))
        {
          Directory.CreateDirectory(serverDestPath);
        }

        foreach (string sourceFileName in filenames)
        {
          string fileNameFromSource = Path.GetFileName(sourceFileName);
          string destFileName = Path.Combine(serverDestPath, fileNameFromSource);
          string destFileDir = Path.GetDirectoryName(destFileName);
          if (!Directory.Exists(destFileDir))
          {
            Directory.CreateDirectory(destFileDir);
          }
          File.Copy(sourceFileName, destFileName, true);
        }

        // seznam.txt lists the full source paths, one per line, and is written last, so it
        // replaces any copied file of that name.
        string destFilenames = Path.Combine(serverDestPath, "seznam.txt");
        File.WriteAllLines(destFilenames, filenames);
      }
      catch (IOException ex)
      {
        // Only IOException is caught here; other errors, such as denied access, reach Main's
        // handler and skip RunAppArgs.
        MpsGlobals.Error(ex);
      }
    }

    private static void RunAppArgs(string runapp, string runargs)
    {
      try
      {
        ProcessStartInfo processStart = new ProcessStartInfo();
        // Single quotes become double quotes, so 'C:\a b.txt' reaches the program as "C:\a b.txt".
        processStart.Arguments = runargs.Replace('\'', '"');
        processStart.FileName = runapp;
        // The launched program is not waited on, and Main finishes right after the launch.
        Process.Start(processStart);
      }
      catch (Exception ex)
      {
        MpsGlobals.Error("Nelze spustit program", ex);
      }
    }

    private static void SetProxy()
    {
      ProxySetting proxyForm = new ProxySetting();
      // Blocks until the proxy form closes; the Exit that follows raises ApplicationExit, whose
      // handler removes tempdir.
      Application.Run(proxyForm);
      Application.Exit();
    }

    static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
      // Thanks to CatchException mode, UI-thread exceptions are logged here and the application
      // keeps running.
      MpsGlobals.Error("V aplikaci došlo k chybě", e.Exception);
    }
    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {

    }

    private static void SaveParams(string[] p_args)
    {
      try
      {
        StringBuilder parametry = new StringBuilder();
        foreach (string s in p_args)
        {
          // Each argument becomes its own trimmed line, so ReadParams can split them back on line
          // breaks; empty lines are dropped there.
          parametry = parametry.AppendLine(s.Trim());
        }

        System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
        // The /RUNNER line and the user name come first, and GetParams reads them as the
        // instruction RUNNER followed by its value.
        string pomocny = $"/RUNNER\r\n{identity.Name}\r\n{parametry}";
        string file_name = Path.Combine(tempdir, "param.dat");
        // If the file existed it is only deleted, otherwise an empty file is created; either way
        // the StreamWriter then writes it from scratch.
        ExistsFile(file_name, true, true); //smazání a znovuvytvoření
        using (StreamWriter file = new StreamWriter(file_name))
        {
          file.WriteLine(pomocny);
          file.Close();
        }
      }
      catch (Exception ex)
      {
        MpsGlobals.Error("Nepodařilo se uložit parametry", ex);
      }
    }

    /// <summary>
    /// Walks the tokens in pairs: param1 always holds the previous token in its processed form, so
    /// each value is tied to the keyword before it.
    /// </summary>
    private static void GetParams(string[] p_args)
    {
      try
      {
        string param1 = "";
        string param2 = "";
        int pocetP = 0;
        for (int i = 0; i < p_args.Length; i++)
        {
          string param = p_args[i].Trim(new[] { ' ' });
          bool xmlParametr = false;
          if (param1.ToUpper() == "WAIT")
          {
            // A number after WAIT is a pause in milliseconds; a non-numeric value throws and is
            // logged, and the remaining tokens are not parsed.
            Thread.Sleep(int.Parse(param));
          }
          // After these keywords the next token is always a value, even when it starts with a
          // slash, so a path such as \\srv\dir after /TARGET is not read as an instruction.
          if (!(param1.ToUpper() == "RUNARGS" || param1.ToUpper() == "RUNAPP" || param1.ToUpper() == "SOURCEDIR" || param1.ToUpper() == "TARGETDIR" || param1.ToUpper() == "AKTUALIZOVAT_Z" || param1.ToUpper() == "TARGET" || param1.ToUpper() == "DLL" || param1.ToUpper() == "INSTANCE1" || param1.ToUpper() == "INSTANCE2"))
          {
            xmlParametr = (param != param.TrimStart(new[] { '/', '\\' }));
          }

          if (xmlParametr)
          {
            pocetP++;
            // Leading slashes and backslashes are stripped and the rest is uppercased; that form
            // becomes param1, so /target followed by C:\X gives the instruction TARGET and then
            // SetParameters("TARGET", "C:\X").
            param = param.TrimStart(new[] { '/', '\\' }).ToUpper();
            MpsGlobals.SetInstruction(param);
            param2 = param2 + " " + param;
          }
          else
          {
            // Any other token is passed with the previous token as its key; for the first token
            // that key is empty.
            MpsGlobals.SetParameters(param1, param);
            // Only the value after PASSWORD is masked in the log.
            if (param1.ToUpper() == "PASSWORD")
            {
              param2 = param2 + " ***";
            }
            else
            {
              param2 = param2 + " " + param;
            }
          }
          param1 = param;
        }
        // The count covers instructions only, not values.
        string logtext = string.Format("Spuštěn MaPSetup s {0} parametry", pocetP);
        if (!string.IsNullOrEmpty(param2))
        {
          logtext += ":" + param2;
        }
        else
        {
          logtext += ".";
        }
        MaPSetupLog.Write(logtext, ESeverity.Information);
      }
      catch (Exception ex)
      {
        MpsGlobals.Error("Nepodařilo se namapovat parametry", ex);
      }
    }
    private static void Run()
    {
      try
      {
        // The server zip list is fetched for every action except DLL registration and deletion.
        if (MpsGlobals.akce != EAkce.RegistraceDll && MpsGlobals.akce != EAkce.Smazani)
        {
          MpsGlobals.zipFilenames = KsDownload.GetZipFilenames();
        }
        if (MpsGlobals.akce == EAkce.RegistraceDll)
        {
          if (string.IsNullOrWhiteSpace(MpsGlobals.TkPath))
          {
            MpsGlobals.TkPath = CodeBehind.Classes.RegistrMaPSetup.GetTkPath();
          }
          // On this path no form is passed to Application.Run.
          GUI.General.Form2.WrapperRegisterDll();
        }
        else
        {
          // Neurcena combined with any product flag opens Form2 interactively.
          if (MpsGlobals.akce == EAkce.Neurcena && (MpsGlobals.isTk || MpsGlobals.isWk || MpsGlobals.isAs))
          {/*původní neaktuální MaPSetup*/
              _run = new GUI.General.Form2();
            // toEnd is set by the ApplicationExit handler, so if exit was requested while the form
            // was being created, no message loop is started.
            if (MpsGlobals.toEnd) return;
            Application.Run(_run);
          }
          else
          {
            /*probíhala aktualizace prvků - je nastavena v param.dat*/
            if (MpsGlobals.isTk || MpsGlobals.isWk || MpsGlobals.isAs)
            { //pokud je start ze zástupce ve Startu->MaPSoftware, tak vynutí, že je co instalovat!

              if (MpsGlobals.isSilent && MpsGlobals.akce != EAkce.Aktualizace)
              { //pokud není připraven seznam objektů v param.dat, tak v tichém režimu nic nedělá
                MpsGlobals.isSilent = false;
              }
              if (MpsGlobals.isTk && string.IsNullOrWhiteSpace(MpsGlobals.TkPath))
              {
                MpsGlobals.TkPath = CodeBehind.Classes.RegistrMaPSetup.GetTkPath();
              }
              if (MpsGlobals.isWk)
              {
                // Adresář nemusi být k dispozici, je nutné prohledat i konfigurační soubor
                if (String.IsNullOrWhiteSpace(MpsGlobals.wkPath1) && String.IsNullOrWhiteSpace(MpsGlobals.wkPath2))
                {
                  CodeBehind.Classes.RegistrMaPSetup.Prtl_Load();
                }

                // If neither path is set even after Prtl_Load, silent mode is dropped and FormWk3
                // is shown.
                if (String.IsNullOrWhiteSpace(MpsGlobals.wkPath1) && String.IsNullOrWhiteSpace(MpsGlobals.wkPath2))
                {
                  MpsGlobals.isSilent = false;
                  _run = new GUI.General.FormWk3();
                }
                else
                {
                  _run = new GUI.General.Form4();
                }
              }
              else
              {
                _run = new GUI.General.Form4();
              }
              if (MpsGlobals.toEnd) return;
              // Silent mode with Form4 runs the command-line job on a hidden form without
              // Application.Run; any other form, including FormWk3, is shown normally.
              if (MpsGlobals.isSilent && _run is GUI.General.Form4)
              {
                _run.Visible = false;
                ((GUI.General.Form4)_run).ProvedZPrikazoveRadky();
              }
              else
              {
                Application.Run(_run);
              }
            }
            else
            {
              // With no product flag, Form1 is shown.
              Application.Run(new GUI.General.Form1());
            }
          }
        }
      }
      catch (Exception ex)
      {
        MpsGlobals.Error("Chyba při spouštění grafického rozhraní", ex);
      }
    }

    static void Application_ApplicationExit(object p_sender, EventArgs p_e)
    {
      // toEnd is set first so that Run starts no further forms; silent mode then pauses 2 seconds
      // before a recursive delete of tempdir, and any failure there is ignored.
      MpsGlobals.toEnd = true;
      MaPSetupLog.Write("Aplikace se ukončuje.", ESeverity.Information);
      if (MpsGlobals.isSilent)
      {
        Thread.Sleep(2000);
      }
      try
      {
        if (!string.IsNullOrEmpty(tempdir))
        {
          Directory.Delete(tempdir, true); //na vlastním debugu jsem už měl nastavené, že ve složce %TEMP%/MaP je i tento projekt a vymazalo mi to projekt. Musel jsem zvořit nový projekt.
        }
      }
      catch (Exception)
      {
      }
    }
  }
}
