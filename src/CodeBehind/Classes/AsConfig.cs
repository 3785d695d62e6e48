/*
 * Holds the settings of one application server instance and moves them between the instance's XML
 * config file, the Windows service registry and sc command scripts. Load splits an instance folder
 * into Path and Name. It then reads the connection string, provider and port from
 * ASServer.exe.config and asks AsInstalace whether a service already runs that executable. Save
 * writes ConnectionString, Provider and Port back into the same file. Kontrola merges sections
 * from a .default.config template lying next to that file and keeps a backup. Every file and
 * script method builds on BinPath, so Path and Name must be set, by Load or by the caller, before
 * any of them runs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using MaPSetup.CodeBehind.Enums;

namespace MaPSetup.CodeBehind.Classes
{
    public class AsConfig
    {
        /// <summary>
        /// Action chosen for this instance; Load always sets it to Aktualizace.
        /// </summary>
        public EAkce Akce { get; set; }
        /// <summary>
        /// Text form of Akce, mapped both ways over exactly three values; any other enum value on
        /// get or any other string on set throws, so a bound control must offer only these three
        /// strings.
        /// </summary>
        public string AkceString
        {
            get
            {
                switch (Akce)
                {
                    case EAkce.Aktualizace:
                        return "Aktualizovat";
                    case EAkce.Instalace:
                        return "Instalovat";
                    case EAkce.Smazani:
                        return "Smazat";
                    default:
                        throw new Exception("Nepodařilo se převést systémový typ na název akce");

                }
            }
            set
            {
                switch (value)
                {
                    case "Aktualizovat":
                        Akce = EAkce.Aktualizace;
                        break;
                    case "Instalovat":
                        Akce = EAkce.Instalace;
                        break;
                    case "Smazat":
                        Akce = EAkce.Smazani;
                        break;
                    default:
                        throw new Exception("Nepodařilo se převést akci na systémový typ");
                }
            }
        }

        [DisplayName("Port WS")]
        public int Port { get; set; }
        [DisplayName("Název")]
        public string Name { get; set; }
        [DisplayName("Cesta")]
        public string Path { get; set; }
        [DisplayName("DB Platforma")]
        public string Platforma { get; set; }
        /// <summary>
        /// Holds the providerName attribute as read; Platforma is derived from it only in Load, so
        /// setting Provider alone leaves Platforma unchanged.
        /// </summary>
        [DisplayName("DB Provider")]
        //odkazuje na name providerName
        public string Provider { get; set; }

        /// <summary>
        /// Load sets this to the Encoded form produced by ConnectionStringSecured, and Save writes
        /// it unchanged into the connectionString attribute; Database also parses it.
        /// </summary>
        [DisplayName("Připojovací řetězec")]
        public string ConnectionString { get; set; }
        /// <summary>
        /// Second form of the connection string from the same ConnectionStringSecured object; Load
        /// fills it but Save never writes it.
        /// </summary>
        [DisplayName("Připojovací řetězec 2")]
        public string ConnectionStringHesloSHvezdickama { get; set; }
        /// <summary>
        /// Decides whether InstallBatSequence adds the automatic start, start and trigger commands;
        /// Load reads it from the registry only when a matching service exists, otherwise it keeps
        /// its previous value.
        /// </summary>
        [DisplayName("Spouštět automaticky")]
        public bool Auto { get; set; }

        /// <summary>
        /// Builds Path\Name\ASServer\bin\Release\AsServer.exe, e.g. Path "C:\AS" and Name "Inst1"
        /// give "C:\AS\Inst1\ASServer\bin\Release\AsServer.exe"; Save, Kontrola and
        /// GetAppSettingsValue open this path plus a suffix, and the service lookup compares
        /// registry ImagePath values with it.
        /// </summary>
        public string BinPath()
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(Path, Name), @"ASServer\bin\Release\AsServer.exe");
        }

        /// <summary>
        /// Returns CRLF-terminated sc commands that create the service and set its description,
        /// and, when Auto is set, also start it and register network triggers.
        /// </summary>
        public string InstallBatSequence(string serviceName)
        {
            string ret = "";
            string auto = "";
            if (Auto == true)
            {
                auto = "start= auto";
            }
            // The executable path is wrapped in escaped quotes inside the quoted binPath argument,
            // e.g. binPath= "\"C:\AS\Inst1\ASServer\bin\Release\AsServer.exe\"", so a path with
            // spaces stays one argument; with Auto off the line ends in a trailing space instead
            // of start= auto.
            string firstLine = "sc create " + serviceName + " binPath= \"\\\"" + BinPath() + "\\\"\" " + auto;
            // Database() parses ConnectionString, so Load or the caller must have set it before
            // this runs.
            string description = "AlriDor-AS (Application Server) pro DB " + Database();

            ret += firstLine;
            ret += "\r\n";
            ret += "sc description " + serviceName + " \"" + description + "\"";
            ret += "\r\n";
            if (Auto == true)
            {
                // Arguments after the service name are handed to the service at start, here a
                // protocol and localhost:Port/WCFService, e.g. http localhost:8444/WCFService.
                ret += $"sc start {serviceName} http localhost:{Port}/WCFService";
                ret += "\r\n";
                // Makes the service start when a network becomes available and stop when none is.
                ret += "sc triggerinfo " + serviceName + " start/networkon stop/networkoff";
                ret += "\r\n";
            }
            return ret;
        }
       
        /// <summary>
        /// Stops the service, then deletes it; unlike the install sequence, the result has no
        /// trailing CRLF.
        /// </summary>
        public string UninstallBatSequence(string serviceName)
        {
            string ret = "sc stop " + serviceName;
            ret += "\r\n";
            ret += "sc delete " + serviceName;
            return ret;
        }

        /// <summary>
        /// path is the instance folder. For example, "C:\AS\Inst1" gives Path "C:\AS" and Name
        /// "Inst1". The path must contain a directory separator, otherwise Substring throws. A
        /// trailing separator leaves Name empty.
        /// </summary>
        public void Load(string path)
        {
            Path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));  //před koncem
            Name = path.Substring(path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
          
            // Loading an existing instance always means an update; the caller can change Akce
            // afterwards.
            Akce = EAkce.Aktualizace;
            // doc.Load throws if this file is missing or is not well-formed XML, and by then Path,
            // Name and Akce have already been changed.
            string configPath = System.IO.Path.Combine(path, @"ASServer\bin\Release\ASServer.exe.config");
            XmlDocument doc = new XmlDocument();
            doc.Load(configPath);

            // Cleared first so that a failed lookup below leaves no values from an earlier Load;
            // the entry named "default" is preferred, "vyplatni_listky" is the fallback, and if
            // neither exists the method throws.
            ConnectionString = null;
            ConnectionStringHesloSHvezdickama = null;
            var node_tmp = doc.SelectSingleNode("/configuration/connectionStrings/add[@name=\"default\"]");
            if (node_tmp == null)
            {
                //alternativni nazev uzlu
                node_tmp = doc.SelectSingleNode("/configuration/connectionStrings/add[@name=\"vyplatni_listky\"]");
            }
            if (node_tmp == null)
            {
                throw new Exception("Nenalezen element /configuration/connectionStrings/add[@name=\"default\"] v " + path);
            }

            if (node_tmp != null)
            {
                string csu_tmp = node_tmp.Attributes["connectionString"]?.Value;
                // A missing, empty or whitespace-only attribute also throws, after
                // ConnectionString has already been cleared.
                if (string.IsNullOrWhiteSpace(csu_tmp))
                {
                    throw new Exception("connectionString je nevyplněn - v " + path);
                }

                var csu = new ConnectionStringSecured(csu_tmp);
                ConnectionString = csu.Encoded;
                ConnectionStringHesloSHvezdickama = csu.Hvezdicky;
            }

            string platforma = null;
            string provider = null;
            if (node_tmp != null)
            {
                provider = node_tmp.Attributes["providerName"]?.Value;
                // Maps the ADO.NET provider name to a display platform; an unknown or missing
                // provider leaves Platforma null while Provider keeps the raw value.
                switch (provider)
                {
                    case "System.Data.SqlClient":
                        platforma = "MS SQL";
                        break;
                    case "System.Data.OracleClient":
                        platforma = "Oracle";
                        break;
                    case "IBM.Data.Informix":
                        platforma = "Informix";
                        break;
                    case "System.Data.Odbc":
                        platforma = "ODBC";
                        break;
                }
            }
            Provider = provider;
            Platforma = platforma;

            // Port stays 0 when no service node, base address or parseable port is found.
            int port = 0;
            string endpoint = null;
            //novejsi
            var serviceNode = doc.SelectSingleNode($"/configuration/system.serviceModel/services/service[@name=\"AlriDor.AS.WCF.KSWebAPI\"]");
            if (serviceNode == null)
            {
                //starsi
                serviceNode = doc.SelectSingleNode($"/configuration/system.serviceModel/services/service[@name=\"AlriDor.AS.WCF.WCFService\"]");
            }
            if (serviceNode != null)
            {
                XmlNode serviceAddrNode = serviceNode.SelectSingleNode("host/baseAddresses/add");
                if (serviceAddrNode != null)
                {
                    endpoint = serviceAddrNode.Attributes["baseAddress"]?.Value;
                }

                if (endpoint != null)
                {
                    //https://localhost:8444/WCFService
                    Regex reg = new Regex(@"(https?://.*):([0-9]*)/(.*)");
                    var match = reg.Match(endpoint);
                    if (match.Success)
                    {
                        string portString = match.Groups[2].Value;
                        int.TryParse(portString, out port);
                    }
                }
            }
            Port = port;

            // Auto is refreshed from the registry: the service whose ImagePath equals this exe
            // path, ignoring case, decides it, and IsServiceStartupTypeAuto is true only for start
            // type 2.
            string path_po_instalaci = BinPath();
            string serviceName = AsInstalace.GetInstaledServiceNameByExe(path_po_instalaci);
            if (!string.IsNullOrWhiteSpace(serviceName))
            {
                this.Auto = AsInstalace.IsServiceStartupTypeAuto(serviceName);
            }
        }

        /// <summary>
        /// Writes ConnectionString, Provider, a default temp path and the port back into BinPath()
        /// + ".config"; values such as Platforma and Auto are not written.
        /// </summary>
        public void Save()
        {
            string PathToName = System.IO.Path.Combine(Path, Name); //   \test\ASServer
            string configPath = BinPath() + ".config";

            XmlDocument doc = new XmlDocument();
            doc.Load(configPath);

            var node_tmp = doc.SelectSingleNode("/configuration/connectionStrings/add[@name=\"default\"]");
            if (node_tmp == null)
            {
                //alternativni nazev uzlu
                node_tmp = doc.SelectSingleNode("/configuration/connectionStrings/add[@name=\"vyplatni_listky\"]");
            }
            if (node_tmp == null)
            {
                throw new Exception("Nenalezen element /configuration/connectionStrings/add[@name=\"default\"] v " + configPath);
            }
            // The element must already carry a connectionString attribute, because the indexer
            // returns null otherwise; SetAttribute, in contrast, adds providerName when it is
            // absent.
            node_tmp.Attributes["connectionString"].Value = ConnectionString;
            ((XmlElement)node_tmp).SetAttribute("providerName", Provider);

            // tempPath gets Path\Name\Temp only when the key exists and its value is blank; a
            // value already set is kept, and a missing key is not added.
            var tempNewPath = System.IO.Path.Combine(PathToName, "Temp");
            XmlNode node_tmp2 = doc.SelectSingleNode("/configuration/appSettings/add[@key=\"tempPath\"]");
            if (node_tmp2 != null)
            {
                string curTempValue = node_tmp2.Attributes["value"]?.Value;
                if (string.IsNullOrWhiteSpace(curTempValue))
                {
                    //pokud v konfiguraku neni nastaveno temp, nastavime to
                    node_tmp2.Attributes["value"].Value = tempNewPath;
                }
            }

            // A Port of 0, which Load leaves when it finds none, keeps the addresses as they are;
            // the older and the newer service name are each updated when present.
            if (this.Port > 0)
            {
                //https://localhost:8444/WCFService
                var serviceNode = doc.SelectSingleNode($"/configuration/system.serviceModel/services/service[@name=\"AlriDor.AS.WCF.WCFService\"]");
                if (serviceNode != null)
                {
                    XmlNode serviceAddrNode = serviceNode.SelectSingleNode("host/baseAddresses/add");
                    if (serviceAddrNode != null)
                    {
                        string endpoint = serviceAddrNode.Attributes["baseAddress"]?.Value;
                        if (endpoint != null)
                        {
                            Regex reg = new Regex(@"(https?://.*):([0-9]*)/(.*)");
                            var match = reg.Match(endpoint);
                            if (match.Success)
                            {
                                endpoint = reg.Replace(endpoint, $"$1:{this.Port}/$3");
                                serviceAddrNode.Attributes["baseAddress"].Value = endpoint;
                            }
                        }
                    }
                }
                //novej
                serviceNode = doc.SelectSingleNode($"/configuration/system.serviceModel/services/service[@name=\"AlriDor.AS.WCF.KSWebAPI\"]");
                if (serviceNode != null)
                {
                    XmlNode serviceAddrNode = serviceNode.SelectSingleNode("host/baseAddresses/add");
                    if (serviceAddrNode != null)
                    {
                        string endpoint = serviceAddrNode.Attributes["baseAddress"]?.Value;
                        if (endpoint != null)
                        {
                            Regex reg = new Regex(@"(https?://.*):([0-9]*)/(.*)");
                            var match = reg.Match(endpoint);
                            if (match.Success)
                            {
                                endpoint = reg.Replace(endpoint, $"$1:{this.Port}/$3");
                                serviceAddrNode.Attributes["baseAddress"].Value = endpoint;
                            }
                        }
                    }
                }
            }

            // Saves in place with no backup, unlike Kontrola.
            doc.Save(configPath);
        }

        /// <summary>
        /// Merges template sections from AsServer.exe.default.config into AsServer.exe.config and
        /// reports the changes in change_info, which is reset to empty first and stays empty when
        /// no counted change happens.
        /// </summary>
        public void Kontrola(ref string change_info)
        {
            //vezmes default.config a vypocitej nahradu za nektery elementy pokud jsou v defaultu
            //vzdy v default configu musi byt vzor pro - runtime/assemblyBinding/dependentAssembly
            bool save_new = false;
            change_info = "";
            string path_po = BinPath();

            XmlDocument doc = new XmlDocument();
            doc.Load(path_po + ".config");

            XmlDocument doc_default = new XmlDocument();
            // Both files must exist; a missing template throws before anything is written.
            doc_default.Load(path_po + ".default.config");


            //configuration/startup/supportedRuntime
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            XmlNamespaceManager nsmgrd = new XmlNamespaceManager(doc_default.NameTable);
            // Each ReplaceNode call that returns true marks the document for saving and adds a
            // message to change_info.
            if (XmlF.ReplaceNode(doc_default, nsmgrd, doc, nsmgr, "/configuration/startup/supportedRuntime"))
            {
                save_new = true;
                change_info += " - proběhla úprava /configuration/startup/supportedRuntime.";
            }

            //runtime/assemblyBinding

            nsmgr.AddNamespace("ab", "urn:schemas-microsoft-com:asm.v1");
            // The assemblyBinding elements sit in the asm.v1 namespace, so both managers need a
            // prefix for it; without the prefix these XPath queries would match nothing.
            nsmgrd.AddNamespace("ab", "urn:schemas-microsoft-com:asm.v1");

            var defaultNodeParent = doc_default.SelectSingleNode("/configuration/runtime/ab:assemblyBinding", nsmgrd);

            var curNodeParent = doc.SelectSingleNode("/configuration/runtime/ab:assemblyBinding", nsmgr);

            //musi se nejdrive nahradit dependent assembly - nutno vymazat z aktualniho, jinak se to pri replacementu nahradi jen to co tam je, ale uz to nebude smazane
            XmlF.ReplaceNode(doc, nsmgr, doc_default, nsmgrd, "/configuration/runtime/ab:assemblyBinding/ab:dependentAssembly[ab:assemblyIdentity[@name=\"Confluent.Kafka\"]]");

            // This call passes doc_default first, the same order as the supportedRuntime call,
            // while the dependentAssembly call just above passes doc first and its result does not
            // count towards saving.
            if (XmlF.ReplaceNode(doc_default, nsmgrd, doc, nsmgr, "/configuration/runtime/ab:assemblyBinding"))
            {
                save_new = true;
                // Messages are joined with CRLF only when one already exists, so a single change
                // gives one line with no leading break.
                if (!string.IsNullOrEmpty(change_info)) { change_info += "\r\n"; }
                change_info += " - proběhla úprava /configuration/runtime/assemblyBinding.";
            }

            if (save_new)
            {
                // The old backup is deleted because File.Copy without overwrite throws when the
                // target exists; copying before Save leaves the pre-merge contents in
                // .backup.config.
                if (File.Exists(path_po + ".backup.config"))
                {
                    File.Delete(path_po + ".backup.config");
                }
                File.Copy(path_po + ".config", path_po + ".backup.config");
                doc.Save(path_po + ".config");
            }
        }


        /// <summary>
        /// Returns true at the first node whose OuterXml compares equal by culture-sensitive
        /// CompareTo; an empty list gives false.
        /// </summary>
        private bool XmlChildExists(XmlNodeList list, string outerXml)
        {
            foreach (XmlNode node in list)
            {
                if (outerXml.CompareTo(node.OuterXml) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the database name from ConnectionString through ConnectionStringSecured;
        /// InstallBatSequence puts it in the service description.
        /// </summary>
        public string Database()
        {
            return ConnectionStringSecured.DatabaseName(ConnectionString);
        }

        /// <summary>
        /// Replaces at text level: it finds &lt;add name="con_name" connectionString=" and the next
        /// "/&gt;" after it, then rebuilds that whole element from the given values, e.g. con_name
        /// default yields &lt;add name="default" connectionString="..." providerName="..."/&gt;; it
        /// needs exactly this attribute order and spacing, and returns the input unchanged when
        /// there is no match or no closing "/&gt;".
        /// </summary>
        private string AsReplaceConnectionString(string config_content, string con_name, string conn_str, string provider)
        {
            int s = config_content.IndexOf("<add name=\"" + con_name + "\" connectionString=\"");
            if (s >= 0)
            {
                int e = config_content.IndexOf("/>", s);
                if (e > 0)
                {
                    return config_content.Substring(0, s) + "<add name=\"" + con_name + "\" connectionString=\"" + conn_str + "\" providerName=\"" + provider + "\"/>" + config_content.Substring(e + 2);
                }
            }

            return config_content;
        }

        /// <summary>
        /// For each of the two marker pairs, drops a double quote directly before the first marker
        /// and collapses a doubled quote after the second; text without the markers comes back
        /// unchanged.
        /// </summary>
        private static string RepairUvozovkyBug(string fileText)
        {
            //http://forums.asp.net/t/1907301.aspx?Xml+Transformation+double+quote+problem
            fileText = fileText.Replace("\"!!!KSAS1!!!", "!!!KSAS1!!!");
            fileText = fileText.Replace("!!!KSAS2!!!\"\"", "!!!KSAS2!!!\"");

            fileText = fileText.Replace("\"!K1!", "!K1!");
            fileText = fileText.Replace("!K2!\"\"", "!K2!\"");
            return fileText;
        }

        /// <summary>
        /// Reads one appSettings value from BinPath() + ".config" through System.Configuration; a
        /// missing key or a null value gives an empty string.
        /// </summary>
        public string GetAppSettingsValue(string key)
        {
            string ret = string.Empty;
            string configPath = BinPath() + ".config";

            var fileMap = new System.Configuration.ExeConfigurationFileMap()
            {
                ExeConfigFilename = configPath
            };
            var configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(fileMap,
                                    System.Configuration.ConfigurationUserLevel.None);
            var keyValueElement = configuration.AppSettings.Settings[key];
            if (keyValueElement != null) { ret = keyValueElement.Value; }

            if (ret != null) { return ret; }

            return string.Empty;
        }

    }
}
