/*
 * Finds which installation packages are available and fetches them into Program.tempdir, either
 * from the directory MaPSetup runs in or from a web download listing. GetZipFilenames collects zip
 * names, reads the version-to-IČO list into MpsGlobals.relaceVerzeIco and sets MpsGlobals.verze
 * for installations and updates. The web path tries the configured base URL first and then the
 * same path on the host's resolved IP address. The URL that worked is kept in the static
 * downloadUrl, which DownloadFromKs reuses for later files. Failures are logged through
 * MpsGlobals.Error or MaPSetupLog and reported as false, null or an empty list rather than thrown.
 */
using MaPSetup.CodeBehind.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;

namespace MaPSetup.CodeBehind.Classes
{
    public class KsDownload
    {
        /// <summary>
        /// The MAPSETUP_WEB_URL environment variable overrides the default. The value needs a
        /// trailing slash because relative WebClient requests and Path.Combine append file names
        /// directly to it.
        /// </summary>
        public static string WebBaseUrl => Environment.GetEnvironmentVariable("MAPSETUP_WEB_URL") ?? "https://download.vendor.example/download/";

        public static string WebIpUrl
        {
            get
            {
                string http = "https://";
                string ksweb = "/download/";
                // A DNS lookup runs on every read of this property, so each use may resolve the
                // host again.
                string ip = getKsServerIP();
                return http + ip + ksweb;
            }
        }

        private static string getKsServerIP()
        {
            string ip = "";

            try
            {
                // Only the first resolved address is used. When the lookup fails or returns
                // nothing, the MAPSETUP_KS_IP variable or the built-in address is used instead.
                IPAddress[] addresslist = Dns.GetHostAddresses("download.vendor.example");

                if (addresslist.Length > 0)
                {
                    ip = addresslist[0].ToString();
                }
                else
                {
                    // Chyba při zjišťování IP
                    MaPSetupLog.Write("Nepodařilo se zjistit IP adresu serveru download.vendor.example", ESeverity.Error);
                }
            }
            catch (Exception ex)
            {

                MaPSetupLog.Write("Chyba při zjišťování IP adresy serveru download.vendor.example", ex);
            }

            if (ip == "") ip = Environment.GetEnvironmentVariable("MAPSETUP_KS_IP") ?? "203.0.113.10";

            return ip;
        }

        public static bool ParseMapSetupListTXT2VerzeICO(string obsah_prirazenych_verzi)
        {
            try
            {
                // Empty input throws into the catch below before the global list is replaced, so
                // the previous list stays and the method returns false.
                if (string.IsNullOrWhiteSpace(obsah_prirazenych_verzi)) 
                    throw new Exception("Obsah souboru MAPSETUPLIST.TXT je prázdný");

                MpsGlobals.relaceVerzeIco = new List<PrirazeneVerze>();

                // Each non-empty line is a version, a tab and a comma-separated IČO list; e.g.
                // "12345\t111,ALL" gives Verze 12345 with IcoList [111, ALL]. RemoveEmptyEntries
                // below makes repeated tabs count as one.
                string[] lines = obsah_prirazenych_verzi.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    string[] values = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length < 2) continue; // a line without a tab releases the version to no IČO

                    var prirazeneVerze = new PrirazeneVerze() { Verze = values[0] };

                    // IČO values are stored exactly as split, without trimming, and
                    // GetNewestVersionByIc compares them by exact match.
                    string[] icoList = values[1].Split(',');
                    if (icoList.Length > 0)
                    {
                        if (prirazeneVerze.IcoList == null) prirazeneVerze.IcoList = new List<string>(icoList.Length);
                        prirazeneVerze.IcoList.AddRange(icoList);
                    }

                    MpsGlobals.relaceVerzeIco.Add(prirazeneVerze);
                } // Všechny řádky seznamu přiřazených verzí A ICO

                return true;
            }
            catch (Exception ex)
            {
                MpsGlobals.Error("Při parsování souboru MAPSETUPLIST.TXT došlo k chybě", ex);
                
                return false;
            }
        }

        static public List<string> GetZipFilenames()
        {
            // This flag is set only when a version list was parsed and it gates the version choice
            // at the end, so the local guess from file names below is kept when no list exists.
            bool porovnat_verzi = false;
            List<string> zipFilenames = new List<string>();

            // Zjištění verzí a PrirazenychVerzi
            if (MpsGlobals.isLocal)
            {
                // LOKÁLNÍ - seznam zip souborů v adresáři, ve kterém se MaPSetup spouští
                DirectoryInfo dirInfo = new DirectoryInfo(Directory.GetCurrentDirectory());

                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    // Group 2 is the name after the last path separator; only names containing
                    // .zip in any case are collected.
                    MatchCollection mc = Regex.Matches(fileInfo.FullName, (@"(.*[\\/])(.*\.zip)"), RegexOptions.IgnoreCase);

                    foreach (Match match in mc)
                    {
                        zipFilenames.Add(match.Groups[2].Value);
                    } // Všechny položky obsahující .ZIP v adresáři, ve kterém se spouští MaPSetup
                }  // Všechny soubory v adresáři, ve kterém se spouští MaPSetup

                // Pokud existuje místní kopie souboru MAPSETUPLIST.TXT, použije se
                string localListMapSetuplTxt = Directory.GetCurrentDirectory() + "\\MAPSETUPLIST.TXT";

                // A local list goes through the same parser as a downloaded one. Without it, the
                // version is guessed from package names unless a forced version was already given.
                if (File.Exists(localListMapSetuplTxt))
                {
                    string obsah_prirazenych_verzi = File.ReadAllText(localListMapSetuplTxt);

                    porovnat_verzi = ParseMapSetupListTXT2VerzeICO(obsah_prirazenych_verzi);
                }
                else if (!MpsGlobals.forceVersion || MpsGlobals.verze == null)
                {
                    foreach (string line in zipFilenames)
                    {
                        // A name must be exactly 12 characters, e.g. PBD12345.ZIP, where
                        // Substring(3, 5) yields build 12345. Each later match overwrites verze,
                        // so the last matching file in directory order wins.
                        if (line.Length == 12)
                        {
                            if (line.ToUpper().EndsWith(".ZIP"))
                            {
                                var build = line.Substring(3, 5);

                                // When none of isTk, isWk and isAs is set, all three branches
                                // accept their prefix. The prefix test is case-sensitive, while
                                // the extension test is not.
                                if ((MpsGlobals.isTk || (!MpsGlobals.isWk && !MpsGlobals.isAs)) && line.StartsWith("PBD"))
                                { MpsGlobals.verze = build; }
                                else if ((MpsGlobals.isWk || (!MpsGlobals.isTk && !MpsGlobals.isAs)) && line.StartsWith("PRT"))
                                { MpsGlobals.verze = build; }
                                else if ((MpsGlobals.isAs || (!MpsGlobals.isTk && !MpsGlobals.isWk)) && line.StartsWith("APS"))
                                { MpsGlobals.verze = build; }
                            }
                        }
                    } // Všechny položky v seznamu souborů

                }
            }
            else
            {
                // WEB.
                try
                {
                    string seznam_souboru = null;

                    WebClient client = null;
                    // The base URL is tried first and the IP form only when that listing cannot be
                    // fetched. If both fail, an empty list is returned and downloadUrl keeps its
                    // previous value.
                    if (CreateWebClient(ref client, WebBaseUrl, ref seznam_souboru))
                    {
                        downloadUrl = WebBaseUrl;
                    }
                    else if (CreateWebClient(ref client, WebIpUrl, ref seznam_souboru))
                    {
                        downloadUrl = WebIpUrl;
                    }
                    else
                    {
                        return zipFilenames;
                    }

                    // formát řádku souboru ze serveru
                    //	"	<tr>	
                    //		<td><a href="1SETUP15.zip">1SETUP15.zip</a></td>
                    //		<td>28.47 MB</td>
                    //		<td align="right">2017-06-20 07:14</td>
                    //		<td><span class="glyphicon glyphicon-level-up" aria-hidden="true"></span></td>
                    //	</tr>"
                    foreach (Match match in Regex.Matches(seznam_souboru, (@"(<tr>.*href=\"")(.*zip)(\"".*</tr>)"), RegexOptions.IgnoreCase))
                    {
                        // Without RegexOptions.Singleline, '.' stops at line breaks, so a row is
                        // found only when <tr>, the link and </tr> share one line. Group 2 is the
                        // href value ending in zip.
                        zipFilenames.Add(match.Groups[2].Value);
                    } //all lines

                    // Načtení data
                    GetMaPSetupDateTime(seznam_souboru);

                    // MapSetuplist.txt
                    string obsah_prirazenych_verzi = null;
                    try
                    {
                        // The client keeps the BaseAddress set in CreateWebClient, so this
                        // relative name is fetched from the same server that served the listing.
                        obsah_prirazenych_verzi = client.DownloadString("MAPSETUPLIST.TXT");
                    }
                    catch (Exception ex)
                    {
                        MpsGlobals.Error("Nepodařilo se stáhnout soubor MAPSETUPLIST.TXT", ex);
                        return zipFilenames;
                    }

                    porovnat_verzi = ParseMapSetupListTXT2VerzeICO(obsah_prirazenych_verzi);

                    // A parse failure is reported, but the zip list is still returned and
                    // MpsGlobals.verze is left untouched.
                    if (!porovnat_verzi) 
                        MpsGlobals.Error("Načtení dostupných verzí se nezdařilo");
                }
                catch (Exception ex)
                {
                    MpsGlobals.Error("Načtení dostupných verzí se nezdařilo", ex);
                    return zipFilenames;
                }
            }


            ////////////////////
            // Settings


            if (porovnat_verzi)
            {
                MaPSetupLog.Write("Načtení dostupných verzí úspěšně načteno", ESeverity.Information);
                // Nastavení čísla verze na těch stažených

                string icKlienta = Encryptor.ToNullableString(MpsGlobals.icKlienta);
                string verze = null;

                // Only installation and update pick a version; for any other action verze ends up
                // null, overwriting any value set earlier.
                switch (MpsGlobals.akce)
                {
                    case EAkce.Instalace:
                    case EAkce.Aktualizace:
                        verze = GetNewestOrRequestedVersionByIc(icKlienta);
                        break;
                    default:
                        break;
                }
                MpsGlobals.verze = verze;
            }

            return zipFilenames;
        }

        private static bool CreateWebClient(ref WebClient client, string url, ref string seznam_souboru)
        {
            // The listing is reset first, so callers see an empty string after a failure. The
            // client is assigned before the request, so on false it may still hold a new instance.
            seznam_souboru = "";

            try
            {
                client = new WebClient() { BaseAddress = url };

                // The proxy from ProxyConfig is applied only when MpsGlobals.viaProxy is set, and
                // credentials are added only if the proxy requires them.
                if(MpsGlobals.viaProxy)
                {
                    WebProxy proxy = new WebProxy(ProxyConfig.uri);

                    if (ProxyConfig.requiresAuthentication)
                    {
                        proxy.Credentials = new NetworkCredential(ProxyConfig.username, ProxyConfig.password);
                    }

                    client.Proxy = proxy;
                }

                // Downloading the empty relative address fetches the base URL itself, which is the
                // HTML listing that GetZipFilenames parses.
                seznam_souboru = client.DownloadString("");
                return true;
            }
            catch (WebException ex)
            {
                MpsGlobals.Error("Webové úložiště " + url + " je pravděpodobně nedostupné", ex);
            }
            catch (Exception ex)
            {
                MpsGlobals.Error("Při stahování " + url + " došlo k chybě", ex);
            }

            return false;
        }

        private static void GetMaPSetupDateTime(string seznam_souboru)
        {
            try
            {
                // formát datumu
                //<td align="right">2017-06-20 07:14</td>
                foreach (Match match in Regex.Matches(seznam_souboru, (@"(<tr>.*href=\"")(.*zip)(\"".*)(<td align=\""right\"">)(\d{4}-\d{2}-\d{2}\s\d{2}:\d{2})(.*</tr>)"), RegexOptions.IgnoreCase))
                {
                    // Only the row for mapsetup.zip, compared in lower case, sets
                    // MpsGlobals.newMapSetupDateTime. Group 5 is the yyyy-MM-dd HH:mm stamp from
                    // the right-aligned cell.
                    string zipname = match.Groups[2].Value;
                    if (zipname.ToLower() == "mapsetup.zip")
                    {
                        string datetimeStr = match.Groups[5].Value;

                        // Fixed offsets 0, 5, 8, 11 and 14 read year, month, day, hour and minute
                        // from the 16-character stamp, and seconds are set to 0. An out-of-range
                        // value throws and is logged by the catch, and the previous date is kept.
                        int year = int.Parse(datetimeStr.Substring(0, 4));
                        int month = int.Parse(datetimeStr.Substring(5, 2));
                        int day = int.Parse(datetimeStr.Substring(8, 2));
                        int hours = int.Parse(datetimeStr.Substring(11, 2));
                        int minutes = int.Parse(datetimeStr.Substring(14, 2));
                        DateTime dt = new DateTime(year, month, day, hours, minutes, 0);

                        MpsGlobals.newMapSetupDateTime = dt;
                    }
                }
            }
            catch (Exception ex)
            {
                MpsGlobals.Error("Nepodařilo se zjistit datum modifikace souboru MaPSetup.exe", ex);
            }
        }

        private static string GetNewestOrRequestedVersionByIc(string ic)
        {
            string verze;
            // A forced version wins over the list. If forcing is requested without a version, the
            // newest released version is used and an error is still reported.
            if (MpsGlobals.forceVersion)
            {
                verze = MpsGlobals.verze; // vynucená verze
                if (verze != null)
                {
                    MaPSetupLog.Write("Verze: striktně požadována verze " + verze, ESeverity.Information);
                }
                else
                {
                    verze = GetNewestVersionByIc(ic);
                    MpsGlobals.Error("Verze: Je zadán argument FORCEVERSION, ale není zadán argument VERSION!");
                }
            }
            else
            {
                verze = GetNewestVersionByIc(ic);
                if (verze != null)
                {
                    MaPSetupLog.Write("Verze: Pro IČO " + ic + " je uvolněna verze " + verze, ESeverity.Information);
                }
                else
                {
                    MpsGlobals.Error("Verze: Pro IČO " + ic + " se nepodařilo určit nejnovější uvolněná verze");
                }
            }

            return verze;
        }

        public static string GetNewestVersionByIc(string p_ic)
        {
            try
            {
                // Versions sort as strings, newest first. This matches numeric order only while
                // all versions have the same length, such as the 5-character builds.
                var VsechnyVerzeSeSvymiIco = MpsGlobals.relaceVerzeIco.OrderByDescending(x => x.Verze);
                foreach (var verzeSeSvymiIco in VsechnyVerzeSeSvymiIco)
                {
                    // The first version whose IcoList is null, contains the exact IČO or contains
                    // ALL is returned. If none qualifies, or the query throws because
                    // relaceVerzeIco is null, the result is null.
                    if (verzeSeSvymiIco.IcoList == null || verzeSeSvymiIco.IcoList.Contains(p_ic) || verzeSeSvymiIco.IcoList.Contains("ALL"))
                    {
                        // Uvolněná verze pro tento řádek (ICO) obsahuje ZADANÉ IČO nebo obsahuje ALL
                        // Je to uvolněná verze pro zadané ICO.
                        return verzeSeSvymiIco.Verze;
                    }
                }
            }
            catch (Exception ex)
            {
                MpsGlobals.Error(ex);
            }

            return null;
        }

        static bool DownloadViaWebClient(string ks_server, string filename, out Exception exception)
        {
            bool result = false;
            exception = null;

            try
            {
                WebClient myWebClient = new WebClient();

                var logline = "";
                try
                {
                    // Path.Combine appends the name to the server URL, and the trailing slash of
                    // WebBaseUrl and WebIpUrl keeps this a normal URL path. The file lands in
                    // Program.tempdir under the same name.
                    string remoteUri = Path.Combine(ks_server, filename);
                    logline += "DownloadViaWebClient - Při stahování " + remoteUri;
                    string localfile = Path.Combine(Program.tempdir, filename);
                    logline += " do " + localfile;

                    // Pokud je použit proxy server
                    if (MpsGlobals.viaProxy)
                    {
                        logline += " přes proxy " + (ProxyConfig.uri?.ToString());

                        WebProxy proxy = new WebProxy(ProxyConfig.uri);

                        if (ProxyConfig.requiresAuthentication)
                        {
                            proxy.Credentials = new NetworkCredential(ProxyConfig.username, ProxyConfig.password);
                        }

                        myWebClient.Proxy = proxy;
                    }

                    MaPSetupLog.Write("DownloadViaWebClient(" + remoteUri + ")", ESeverity.Information);
                    // result becomes true only after DownloadFile completes. Any failure is
                    // returned through exception and logged with the built-up description of
                    // source, target and proxy.
                    myWebClient.DownloadFile(new Uri(remoteUri), localfile);
                    result = true;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    logline = logline + " nastala chyba: ";
                    MaPSetupLog.Write(logline, ex);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures before the inner try, such as creating the
                // WebClient.
                exception = ex;
                MaPSetupLog.Write(ex);
            }

            return result;
        }

        /// <summary>
        /// Empty until a listing or a download succeeds; after that, DownloadFromKs uses only this
        /// URL and does not fall back to the other one.
        /// </summary>
        public static string downloadUrl = "";

        public static bool DownloadFromKs(string filename)
        {
            bool result = false;
            string server_url_val = "";
            Exception exception = null;

            if (MpsGlobals.isLocal)
            {
                server_url_val = Directory.GetCurrentDirectory();
                // In local mode the file is copied from the working directory, and a missing file
                // gives false with a null exception.
                result = DownloadVersionFromActualDir(filename, out exception);
            }
            else
            {
                // On the first web download WebBaseUrl is tried, then WebIpUrl, and whichever
                // succeeds is cached.
                if (string.IsNullOrEmpty(KsDownload.downloadUrl))
                {
                    server_url_val = WebBaseUrl;
                    result = DownloadViaWebClient(server_url_val, filename, out exception);

                    if (result)
                    {
                        KsDownload.downloadUrl = server_url_val;
                    }
                    else
                    {
                        // Pokud to v DNS zaznamu nejde, tak zkusit IP adresu
                        server_url_val = WebIpUrl;
                        result = DownloadViaWebClient(server_url_val, filename, out exception);
                        if (result)
                        {
                            KsDownload.downloadUrl = server_url_val;
                        }
                    }
                }
                else
                {
                    server_url_val = KsDownload.downloadUrl;
                    result = DownloadViaWebClient(KsDownload.downloadUrl, filename, out exception);
                }
            }

            if (!result)
            {
                // The message names the last location tried and its exception, which may be null.
                MpsGlobals.Error("Stažení souboru " + filename + " z " + server_url_val + " se nepovedlo", exception);
            }

            return result;
        }

        private static bool DownloadBigFile(string filename, int maxInterupts = 5)
        {
            string remoteUri = Path.Combine(WebBaseUrl, filename);
            string localfile = Path.Combine(Program.tempdir, filename);

            // Each request opens the file in append mode, so an earlier copy must be removed first
            // or its bytes would stay at the start of the result.
            if (File.Exists(localfile))
                File.Delete(localfile);

            long downloaded = 0;
            long contentLength = 0;

            long written_to_file;
            int requestNum = 0;

            // Runs at least once. requestNum rises only after a response arrives, so failures
            // before the first response keep the loop going until maxInterupts runs out.
            while (requestNum == 0 || downloaded < contentLength)
            {
                HttpWebRequest httpRequest;
                httpRequest = (HttpWebRequest)WebRequest.Create(remoteUri);

                if (MpsGlobals.viaProxy)
                {
                    WebProxy proxy = new WebProxy(ProxyConfig.uri);
                    if (ProxyConfig.requiresAuthentication)
                    {
                        proxy.Credentials = new NetworkCredential(ProxyConfig.username, ProxyConfig.password);
                    }

                    httpRequest.Proxy = proxy;
                }
                else if (httpRequest.Proxy != null && httpRequest.Proxy.Credentials == null)
                {
                    // Without a configured proxy, a default proxy that has no credentials gets the
                    // current user's default network credentials.
                    httpRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }

                // If at least one byte was transferred, request a range of unreaded bytes
                if (downloaded > 0)
                {
                    // AddRange(n) asks the server for the bytes from offset n to the end,
                    // continuing right after the bytes already written.
                    httpRequest.AddRange(downloaded);
                    Console.WriteLine("Try to get range of file from {0} bytes", downloaded);
                }

                try
                {
                    // Get a response
                    var httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                    Console.WriteLine("=============== Request #{0} ==================", ++requestNum);
                    // Display some response parameters
                    if (httpResponse.Headers.Count > 0)
                    {
                        if (httpResponse.Headers.AllKeys.Contains("Content-Length"))
                        {
                            Console.WriteLine("Content-Length: {0}", httpResponse.Headers["Content-Length"]);
                        }
                        if (httpResponse.Headers.AllKeys.Contains("Content-Range"))
                        {
                            Console.WriteLine("Content-Range: {0}", httpResponse.Headers["Content-Range"]);
                        }
                    }

                    // We set total length only once. On next request it may varies
                    if (httpResponse.ContentLength > contentLength)
                        contentLength = httpResponse.ContentLength;

                    written_to_file = 0;

                    // Open local file as append, to save earlier transferred data
                    using (Stream remoteStream = httpResponse.GetResponseStream())
                    {
                        using (FileStream localStream = new FileStream(localfile, FileMode.Append))
                        {
                            byte[] buffer = new byte[4096];
                            int bytesRead;

                            while ((bytesRead = remoteStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Example: a 1000-byte file breaks after 600 bytes, and downloaded
                                // stays 600 because those bytes were already written. The next
                                // request asks for range 600, its ContentLength of 400 does not
                                // replace the kept 1000, and 400 more bytes end the loop at 1000.
                                downloaded += bytesRead;
                                written_to_file += bytesRead;
                                localStream.Write(buffer, 0, bytesRead);
                            }

                            Console.WriteLine("Got bytes: {0}", written_to_file);
                            // Without a known length the whole body is the file.
                            if (httpResponse.ContentLength < 0) contentLength = downloaded;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Each failed attempt uses up one of maxInterupts. At zero the loop stops;
                    // otherwise it waits one second and retries from the current offset.
                    maxInterupts--;
                    Console.WriteLine("Error: {0}", ex.Message);
                    MaPSetupLog.Write(ex, MethodBase.GetCurrentMethod());
                    if (maxInterupts == 0) break;

                    // If connecting failed due to network error
                    // or server does not support range
                    // Sleep 1 second
                    System.Threading.Thread.Sleep(1000);
                }
            }

            // Success means the byte count equals the largest ContentLength seen; stopping after
            // too many failures leaves the two unequal.
            if (contentLength == downloaded)
                return true;
            else
                return false;
        }

        private static bool DownloadVersionFromActualDir(string filename, out Exception exception)
        {
            exception = null;
            try
            {
                string localfile = Path.Combine(Directory.GetCurrentDirectory(), filename);
                string remotefile = Path.Combine(Program.tempdir, filename);

                // A missing source is not treated as an error: false is returned and exception
                // stays null.
                if (!File.Exists(localfile))
                    return false;

                // Overwrites any existing copy in Program.tempdir; remotefile is the destination
                // here.
                File.Copy(localfile, remotefile, true);

                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                MaPSetupLog.Write(ex);
                return false;
            }
        }
    }
}
