/*
 * Maintains the web application installed in up to two folders, MpsGlobals.wkPath1 and wkPath2.
 * StopInstance and StartInstance find the IIS application pool serving a folder and stop or start
 * it. WkZapisDoRegistru saves the version and paths, WkPripravaPredRozbalenim empties or creates
 * the folders, and WkRozbaleniSouboru unpacks the same archives into each folder. WkUpravConfig
 * then merges selected sections of each folder's web.default.config into its web.config, so it
 * needs that template file in place. All methods share the static form4 for progress messages and
 * MpsGlobals for the current action, version and paths. The pool methods and WkUpravConfig log and
 * swallow errors, while the others rethrow.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.General;
using Microsoft.Web.Administration;

namespace MaPSetup.CodeBehind.Classes
{
    public class WkInstalace
    {
        /// <summary>
        /// Progress output target. Only StopInstance and StartInstance check it for null, so every
        /// other method needs it set before being called.
        /// </summary>
        public static Form4 form4;

        /// <summary>
        /// Takes the pool of the first application with a virtual directory whose physical path
        /// equals physicalPath, ignoring case, and stops that pool if it is Started. Paths are
        /// compared as plain text, so "C:\Web\" does not match "C:\Web". When nothing matches,
        /// nothing happens.
        /// </summary>
        public static void StopInstance(string physicalPath)
        {
            var apPoolName = string.Empty;
            try
            {
                var SrvMgr = new ServerManager();
                var eWebSites = SrvMgr.Sites;
                var ePools = SrvMgr.ApplicationPools;

                //najde AppPool této instance Mapotéky
                foreach (Site WebSite in eWebSites)
                {
                    foreach (Application WebAppl in WebSite.Applications)
                    {
                        foreach (VirtualDirectory WebVDir in WebAppl.VirtualDirectories)
                        {
                            if (WebVDir.PhysicalPath.ToLower().Equals(physicalPath.ToLower()))
                            {
                                apPoolName = WebAppl.ApplicationPoolName;
                                // This break leaves only the innermost loop. The two checks below
                                // carry the exit outward so the first match wins.
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(apPoolName)) break;
                    }
                    if (!string.IsNullOrEmpty(apPoolName)) break;
                }

                if (!string.IsNullOrEmpty(apPoolName))
                {
                    //dohleda pripadne dalsi instance mapotéky, ktere pouzivaji stejny pool (sdili)
                    var shares = physicalPath;
                    foreach (Site WebSite in eWebSites)
                    foreach (Application WebAppl in WebSite.Applications)
                        if (WebAppl.ApplicationPoolName == apPoolName && WebAppl.VirtualDirectories.Count > 0 && WebAppl.VirtualDirectories[0].PhysicalPath.ToLower() != physicalPath.ToLower())
                            shares = shares + ", " + WebAppl.VirtualDirectories[0].PhysicalPath;

                    //najde pool aplikace a zastavi ho
                    foreach (ApplicationPool pool in ePools)
                    {
                        if (apPoolName.Equals(pool.Name))
                        {
                            // A pool that is stopping, stopped or in an unknown state is left
                            // alone.
                            if (pool.State != ObjectState.Started) break;

                            if (form4 != null) form4.ZobrazInfo("Zastavuji fond aplikace " + apPoolName + " pro instanci " + shares
                            , "");

                            pool.Stop();

                            break;
                        }
                    } //foreach pools
                } //!string.IsNullOrEmpty(apPoolName)
            }
            catch (Exception e)
            {
                // Failures are only logged, so setup continues with the pool in whatever state it
                // reached.
                MpsGlobals.Error("Chyba: Zastavit fond aplikace " + apPoolName + " pro instanci " + physicalPath + " se nezdařilo", e);
            }
        }

        /// <summary>
        /// Uses the same pool lookup as StopInstance. The pool is started only when it is Stopped
        /// and AutoStart is set, so a pool configured not to start automatically stays down.
        /// </summary>
        public static void StartInstance(string physicalPath)
        {
            var apPoolName = string.Empty;
            try
            {
                var SrvMgr = new ServerManager();
                var eWebSites = SrvMgr.Sites;
                var ePools = SrvMgr.ApplicationPools;

                //najde AppPool této instance Mapotéky
                foreach (Site WebSite in eWebSites)
                {
                    foreach (Application WebAppl in WebSite.Applications)
                    {
                        foreach (VirtualDirectory WebVDir in WebAppl.VirtualDirectories)
                        {
                            if (WebVDir.PhysicalPath.ToLower().Equals(physicalPath.ToLower()))
                            {
                                apPoolName = WebAppl.ApplicationPoolName;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(apPoolName)) break;
                    }
                    if (!string.IsNullOrEmpty(apPoolName)) break;
                }
                if (!string.IsNullOrEmpty(apPoolName))
                {
                    foreach (ApplicationPool pool in ePools)
                    {
                        if (apPoolName.Equals(pool.Name))
                        {
                            if (pool.State != ObjectState.Stopped || !pool.AutoStart) break;

                            if (form4 != null) form4.ZobrazInfo("Spouštím fond aplikace " + apPoolName + " pro instanci " + physicalPath, "");
                            pool.Start();
                            break;
                        }
                    } //foreach pools
                } //!string.IsNullOrEmpty(apPoolName)
            }
            catch (Exception e)
            {
                MpsGlobals.Error("Chyba: Spustit fond aplikace " + apPoolName + " pro instanci " + physicalPath + " se nezdařilo",
                    e);
            }
        } //StartInstance

        /// <summary>
        /// For Instalace and Aktualizace, copies the version and both paths into a new
        /// RegistrMaPSetup. Other actions save it as constructed. A false result or any exception
        /// is logged through MaPSetupLog and replaced by a generic exception, so the original
        /// details appear only in the log.
        /// </summary>
        public static void WkZapisDoRegistru()
        {
            RegistrMaPSetup registr = new RegistrMaPSetup();
            switch (MpsGlobals.akce)
            {
                case EAkce.Instalace:
                case EAkce.Aktualizace:
                    registr.WkVerze = MpsGlobals.verze;
                    registr.WkPath = MpsGlobals.wkPath1;
                    registr.WkPath2 = MpsGlobals.wkPath2;
                    break;
            }

            form4.ZobrazInfo("Zapisují se parametry do ProgramData", "Zapisují se parametry do ProgramData");
            try
            {
                // zapis do registru
                if (registr.Prtl_Save())
                    form4.ZobrazInfo("Zápis parametrů úspěšně dokončen.", null);
                else
                    throw new Exception("Zápis parametrů skončil neúspěchem.");
            }
            catch (Exception ex)
            {
                MaPSetupLog.Write(ex);
                throw (new Exception("Zápis parametrů skončil neúspěchem."));
            }
        } //WkZapisDoRegistru

        /// <summary>
        /// Unpacks the same archive list into each configured folder in turn. Errors are logged and
        /// rethrown, so the caller stops the setup.
        /// </summary>
        public static void WkRozbaleniSouboru(List<string> zipSoubory)
        {
            try
            {
                // A folder whose path converts to "" through Encryptor.NullToEmptyElseToString is
                // skipped, here and in the other methods.
                if (Encryptor.NullToEmptyElseToString(MpsGlobals.wkPath1) != "")
                {
                    form4.guiRozbal(zipSoubory, MpsGlobals.wkPath1);
                }

                if (Encryptor.NullToEmptyElseToString(MpsGlobals.wkPath2) != "")
                {
                    form4.guiRozbal(zipSoubory, MpsGlobals.wkPath2);
                }

                form4.ZobrazInfo("Rozbalení úspěšně dokončeno.", null);
            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
                throw;
            }
        } //WkRozbaleniSouboru

        /// <summary>
        /// Runs only for Instalace and Aktualizace. An existing folder is emptied by WkSmazAdresar
        /// and a missing one is created, so unpacking always lands in an existing, cleared folder.
        /// </summary>
        public static void WkPripravaPredRozbalenim()
        {
            try
            {
                if (MpsGlobals.akce == EAkce.Instalace || MpsGlobals.akce == EAkce.Aktualizace)
                {
                    if (Encryptor.NullToEmptyElseToString(MpsGlobals.wkPath1) != "")
                    {
                        DirectoryInfo info1 = new DirectoryInfo(MpsGlobals.wkPath1);
                        if (info1.Exists)
                        {
                            WkSmazAdresar(info1.FullName);
                        }
                        else
                        {
                            form4.ZobrazInfo("Vytváření adresáře " + MpsGlobals.wkPath1 + ".\r\n", null);
                            Directory.CreateDirectory(MpsGlobals.wkPath1);
                        }
                    }
                    if (Encryptor.NullToEmptyElseToString(MpsGlobals.wkPath2) != "")
                    {
                        DirectoryInfo info2 = new DirectoryInfo(MpsGlobals.wkPath2);
                        if (info2.Exists)
                        {
                            WkSmazAdresar(info2.FullName);
                        }
                        else
                        {
                            form4.ZobrazInfo("Vytváření adresáře " + MpsGlobals.wkPath2 + ".\r\n", null);
                            Directory.CreateDirectory(MpsGlobals.wkPath2);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
                throw;
            }
        } //WkPripravaPredRozbalenim

        /// <summary>
        /// Smažou se v target_dir všechny soubory a adresáře vyjma složek v ignoreList a souborů v ignoreFilenameList.
        /// </summary>
        private static void WkSmazAdresar(string p_target_dir)
        {
            try
            {
                List<String> ignoreFilenameList = new List<string>();
                List<String> ignoreFolderNameList = new List<string>();

                // Any action other than a fresh Instalace keeps the listed config files and the
                // Images, ImagesN, Logs and Temp folders, so site settings and stored data
                // survive. A fresh install clears everything.
                if (MpsGlobals.akce != EAkce.Instalace)
                {
                    string[] fileNames = new string[5];
                    fileNames[0] = "web.config";
                    fileNames[1] = "web.backup.config";
                    fileNames[2] = "web.config.bak";
                    fileNames[3] = "web - kopie.config";
                    fileNames[4] = "appsettings.config";
                    ignoreFilenameList = Objects.MakeUpperCaseList(fileNames);
                    string[] folderNames = new string[] { "Images", "ImagesN", "Logs", "Temp" };
                    ignoreFolderNameList = Objects.MakeUpperCaseList(folderNames);
                    form4.ZobrazInfo("Mazání obsahu adresáře " + p_target_dir + " (kromě web.config, Images, ImagesN, Logs a Temp).\r\n", null);
                }
                else
                {
                    form4.ZobrazInfo("Mazání obsahu adresáře " + p_target_dir + ".\r\n", null);
                }

                Objects.DeleteDirectory(p_target_dir, ignoreFilenameList, ignoreFolderNameList);
            }
            catch (Exception e)
            {
                MpsGlobals.Error(e);
                throw;
            }
        } //WkSmazAdresar

        /// <summary>
        /// Runs only for Aktualizace. For each folder it loads web.config, decrypting appSettings
        /// in a temporary copy when protected, then aligns chosen keys, attributes and sections
        /// with web.default.config. It saves and backs up only when something changed. Because one
        /// try wraps the whole loop, an error in the first folder skips the second.
        /// </summary>
        public static void WkUpravConfig()
        {
            try
            {
                if (MpsGlobals.akce == EAkce.Aktualizace)
                {
                    form4.ZobrazInfo("Kontrola web.config souboru:", null);
                    List<String> seznamWk = new List<String>();
                    if (Encryptor.NullToEmptyElseToString(MpsGlobals.wkPath1) != "")
                    {
                        seznamWk.Add(MpsGlobals.wkPath1);
                    }

                    if (Encryptor.NullToEmptyElseToString(MpsGlobals.wkPath2) != "")
                    {
                        seznamWk.Add(MpsGlobals.wkPath2);
                    }

                    foreach (string wk in seznamWk)
                    {
                        bool iUpd = false;
                        string configWk = wk + "\\web.config";
                        // The file name is printed only when there are two folders, so their
                        // messages can be told apart.
                        if (seznamWk.Count > 1)
                        {
                            form4.ZobrazInfo(configWk + ":", null);
                        }
                        if (!File.Exists(configWk))
                        {
                            // A folder without web.config is reported and skipped, not treated as
                            // fatal.
                            MpsGlobals.Error("Aktuální web.config nenalezen !!!");
                            continue;
                        }

                        //Nacteni web.config
                        XmlDocument cil = new XmlDocument();
                        bool isLoaded = false, isCrypted = false;
                        try
                        {
                            // If the protection check throws, the section is treated as
                            // unprotected and the user is told it cannot be decrypted without
                            // administrator rights.
                            isCrypted = ConfigProtect.IsProtected(configWk, "appSettings");
                        }
                        catch
                        {
                            isCrypted = false;
                            form4.ZobrazInfo(" - zašifrovanou sekci appSettings nelze dešifrovat, nejste administrátor.", null);
                        }
                        
                        if (isCrypted)
                        {
                            try
                            {
                                // Decryption works on a ".decrypted" copy so the file on disk
                                // stays protected. Any stale copy is removed first because
                                // File.Copy does not overwrite. The finally block deletes the
                                // plaintext copy whether or not decryption worked.
                                if (File.Exists(configWk + ".decrypted"))
                                    File.Delete(configWk + ".decrypted");

                                File.Copy(configWk, configWk + ".decrypted");
                                ConfigProtect.Unprotect(configWk + ".decrypted", "appSettings");
                                cil.Load(configWk + ".decrypted");
                                isLoaded = true;
                            }
                            catch
                            {
                                // Clearing isCrypted means the save below will not re-protect. The
                                // original file is loaded instead, still encrypted.
                                isCrypted = false; // ignorujeme, popsano jinde
                            }
                            finally
                            {
                                if (File.Exists(configWk + ".decrypted"))
                                    File.Delete(configWk + ".decrypted");
                            }
                        }
                        // When the decrypted copy was not loaded, appSettings keeps its
                        // configProtectionProvider attribute, so the IsCrypted check below skips
                        // the key updates.
                        if (!isLoaded)
                            cil.Load(configWk);

                        //Nacteni web.config vzorov
                        XmlDocument vzor = new XmlDocument();
                        // A missing template throws here, which ends processing of all remaining
                        // folders.
                        vzor.Load(wk + "\\web.default.config");

                        XmlNamespaceManager cil_nsmgr = new XmlNamespaceManager(cil.NameTable);
                        XmlNamespaceManager vzor_nsmgr = new XmlNamespaceManager(vzor.NameTable);

                        //Úprava IsCrypted
                        string node_path = "/configuration/appSettings";
                        if (XmlF.IsCrypted(cil, node_path))
                        {
                            form4.ZobrazInfo(" - zašifrovaná sekce " + node_path + " nebude kontrolována.", null);
                        }
                        else
                        {
                            //Úprava UnobtrusiveValidationMode
                            string[] keys =
                            {
                                "ValidationSettings:UnobtrusiveValidationMode",
                                "Telerik.Web.UI.RenderMode",
                                "Telerik.Skin",
                                "Telerik.ScriptManager.TelerikCdn",
                                "Telerik.StyleSheetManager.TelerikCdn",
                                "Telerik.EnableEmbeddedSkins",
                                "ChartImageHandler"
                            };
                            // For each key, ReplaceNode copies the template's add element over
                            // web.config's, adds it when missing, or removes it when the template
                            // lacks it.
                            foreach (string key in keys)
                            {
                                if (XmlF.ReplaceNode(vzor, vzor_nsmgr, cil, cil_nsmgr, node_path + "/add[@key=\"" + key + "\"]"))
                                {
                                    iUpd = true;
                                    form4.ZobrazInfo(" - proběhla úprava " + node_path + " - " + key + ".", null);
                                }
                            }
                        }

                        //Úprava targetFramework
                        if (XmlF.ReplaceAttribute(vzor, vzor_nsmgr, cil, cil_nsmgr,
                            "/configuration/system.web/httpRuntime", "targetFramework"))
                        {
                            // Only targetFramework is copied, and other httpRuntime attributes
                            // stay. A missing httpRuntime element is copied whole from the
                            // template.
                            iUpd = true;
                            form4.ZobrazInfo(" - proběhla úprava " +
                                             "/configuration/system.web/httpRuntime[targetFramework]" + ".", null);
                        }

                        //Úprava Compilation
                        if (XmlF.ReplaceNode(vzor, vzor_nsmgr, cil, cil_nsmgr,
                            "/configuration/system.web/compilation"))
                        {
                            iUpd = true;
                            form4.ZobrazInfo(
                                " - proběhla úprava " +
                                "/configuration/system.web/compilation" + ".", null);
                        }

                        //Úprava /configuration/system.web/authorization
                        XmlNode auth = cil.SelectSingleNode("/configuration/system.web/authorization");
                        // A missing or empty authorization section is replaced wholesale by the
                        // template's.
                        if (auth == null || !auth.HasChildNodes)
                        {
                            if (XmlF.ReplaceNode(vzor, vzor_nsmgr, cil, cil_nsmgr,
                                "/configuration/system.web/authorization"))
                            {
                                iUpd = true;
                                form4.ZobrazInfo(" - proběhla úprava " +
                                                 "/configuration/system.web/authorization" + " - deny users=? .", null);
                            }
                        }
                        else
                        {
                            // A deny users="?" rule is put first when the first child, a comment
                            // too, is neither a deny element nor has users="?". ASP.NET applies the
                            // first rule that matches, so the position matters.
                            if (auth.FirstChild.Name != "deny" && (auth.FirstChild.Attributes?["users"] == null ||
                                auth.FirstChild.Attributes["users"].Value != "?"))
                            {
                                XmlElement deny = cil.CreateElement("deny");
                                deny.SetAttribute("users", "?");

                                auth.InsertBefore(deny, auth.FirstChild);
                                iUpd = true;
                                form4.ZobrazInfo(" - proběhla úprava " +
                                                 "/configuration/system.web/authorization" + " - deny users=? .", null);
                            }
                        }

                        //doplneni chybejicich sekci ze vzoru
                        string[] paths =
                        {
                            "/configuration/system.web.extensions/scripting/webServices/jsonSerialization",
                            "/configuration/location[@path=\"Public\"]",
                            "/configuration/location[@path=\"WebServices\"]",
                            "/configuration/location[@path=\"Telerik.Web.UI.WebResource.axd\"]",
                            "/configuration/location[@path=\"api\"]"
                        };
                        foreach (string path in paths)
                        {
                            // These sections are only added when absent. An existing one is left
                            // untouched, unlike the ReplaceNode calls above.
                            XmlNode node = cil.SelectSingleNode(path);
                            if (node != null) continue;
                            if (!XmlF.ReplaceNode(vzor, vzor_nsmgr, cil, cil_nsmgr, path)) continue;
                            iUpd = true;
                            form4.ZobrazInfo(@" - přidána sekce " + path + ".", null);
                        }

                        //Úprava Binding
                        cil_nsmgr.AddNamespace("ab", "urn:schemas-microsoft-com:asm.v1");
                        vzor_nsmgr.AddNamespace("ab", "urn:schemas-microsoft-com:asm.v1");
                        if (XmlF.ReplaceNode(vzor, vzor_nsmgr, cil, cil_nsmgr,
                            "/configuration/runtime/ab:assemblyBinding"))
                        {
                            iUpd = true;
                            form4.ZobrazInfo(" - proběhla úprava " +
                                             "/configuration/runtime/assemblyBinding" + ".", null);
                        }

                        // The backup copies the file still on disk, which is the unmodified,
                        // possibly encrypted original. Any older backup is replaced first because
                        // File.Copy does not overwrite.
                        if (iUpd)
                        {
                            if (File.Exists(wk + "\\web.backup.config"))
                                File.Delete(wk + "\\web.backup.config");

                            File.Copy(wk + "\\web.config", wk + "\\web.backup.config");
                            form4.ZobrazInfo(" - vytvořen záložní web.backup.config.", null);

                            cil.Save(configWk);

                            // The saved file holds plaintext appSettings when it was decrypted, so
                            // protection is applied again right after saving.
                            if (isCrypted)
                                ConfigProtect.Protect(configWk, "appSettings");
                        }
                        else
                        {
                            form4.ZobrazInfo(" - beze změn.", null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MpsGlobals.Error("Při úpravě web.config došlo k chybě", e);
            }
        } //WkUpravConfig
    } //class
} //namespace
