/*
 * Xunit tests that drive the setup wizard forms, the proxy dialog and the download and
 * library-registration helpers through the static state they share in MpsGlobals, InfoTxt and
 * ProxyConfig. Each test sets those globals, builds a form, fills its controls by field name and
 * runs a button handler by name. It then asserts on the globals the handler wrote. The download
 * test also starts a loopback proxy thread that checks Basic credentials and forwards requests to
 * the test server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using MaPSetup.GUI.Extra;
using MaPSetup.GUI.General;
using Xunit;

namespace MaPSetup.Tests
{
    public class WizardTests : TestEnv
    {
        [Fact]
        public void Form2_takes_the_action_and_folder_and_goes_on_to_Form4()
        {
            // One package line, version 10100 for ALL, newer than the installed 10000 set next;
            // the handler later copies this version into MpsGlobals.verze.
            File.WriteAllText(Path.Combine(Packages, "MAPSETUPLIST.TXT"), "10100\tALL\n");
            InfoTxt.SetParam(EProdukt.DesktopovaAplikace, "Verze", "10000");
            MpsGlobals.isTk = true;
            MpsGlobals.TkPath = "/opt/tk/";
            using (Form2 form2 = new Form2())
            {
                Assert.True(Field<RadioButton>(form2, "rbAktualizovat").Checked); // installed, so updated
                // A path of only a space must be refused: the handler writes to the console and
                // form4 stays null.
                Field<TextBox>(form2, "tbCesta").Text = " ";
                Console(() => Click(form2, "btnDalsi_Click"));
                Assert.Null(MpsGlobals.form4);

                // The trailing slash is trimmed, so "/opt/tk/" is stored as "/opt/tk".
                Field<TextBox>(form2, "tbCesta").Text = "/opt/tk/";
                Click(form2, "btnDalsi_Click");
                Assert.Equal(EAkce.Aktualizace, MpsGlobals.akce);
                Assert.Equal("/opt/tk", MpsGlobals.TkPath);
                Assert.Equal("10100", MpsGlobals.verze);
                Assert.Same(form2, MpsGlobals.form2);
                Assert.True(MpsGlobals.form4.Visible);
            }
        }

        [Fact]
        public void FormWk3_needs_a_folder_and_trims_the_instances()
        {
            MpsGlobals.isWk = true;
            MpsGlobals.wkPath1 = "/srv/a";
            using (FormWk3 formWk3 = new FormWk3())
            {
                // An empty first instance path must stop the wizard from reaching form4.
                Field<TextBox>(formWk3, "tbInstance1").Text = "";
                Console(() => Click(formWk3, "btnDalsi_Click"));
                Assert.Null(MpsGlobals.form4);

                Field<TextBox>(formWk3, "tbInstance1").Text = "/srv/a/";
                // Both slash styles lose their trailing separator, as the expected wkPaths array
                // shows.
                Field<TextBox>(formWk3, "tbInstance2").Text = "\\srv\\b\\";
                Click(formWk3, "btnDalsi_Click");
                Assert.Equal(new[] { "/srv/a", "\\srv\\b" }, MpsGlobals.wkPaths);
                Assert.NotNull(MpsGlobals.form4);
            }
        }

        [Fact]
        public void ProxySetting_refuses_a_bad_address_and_saves_what_ProxyConfig_reads()
        {
            // Removing the saved proxy value makes the dialog open with nothing to load.
            InfoTxt.DeleteParam(EProdukt.MaPSetup, "PUR");
            using (ProxySetting proxySetting = new ProxySetting()) // none saved: no error
            {
                // An address without a scheme is refused with a console message, and nothing is
                // saved.
                Field<TextBox>(proxySetting, "tbAdresa").Text = "proxy:8080";
                Assert.Contains("POZOR", Console(() => Click(proxySetting, "btnUlozit_Click")));
                Assert.Null(InfoTxt.GetParam(EProdukt.MaPSetup, "PUR"));

                Field<TextBox>(proxySetting, "tbAdresa").Text = "http://proxy.firma.cz:8080";
                Field<CheckBox>(proxySetting, "cbAutentizace").Checked = true;
                Field<TextBox>(proxySetting, "tbUzivatel").Text = "jan";
                Field<TextBox>(proxySetting, "tbHeslo").Text = "tajné heslo";
                Click(proxySetting, "btnUlozit_Click");
            }
            // The saved value must not show the host name as plain text, yet ProxyConfig.Make
            // still recovers it below.
            Assert.DoesNotContain("proxy.firma.cz", InfoTxt.GetParam(EProdukt.MaPSetup, "PUR"));
            Assert.True(MpsGlobals.viaProxy);

            // Clearing these fields makes Make load them from the saved value rather than keep
            // values left by earlier code.
            ProxyConfig.uri = null;
            ProxyConfig.password = null;
            Assert.True(ProxyConfig.Make());
            Assert.Equal(new Uri("http://proxy.firma.cz:8080"), ProxyConfig.uri);
            Assert.True(ProxyConfig.requiresAuthentication);
            Assert.Equal("jan", ProxyConfig.username);
            Assert.Equal("tajné heslo", ProxyConfig.password);
            // A new dialog reloads the saved user name.
            using (ProxySetting proxySetting = new ProxySetting())
                Assert.Equal("jan", Field<TextBox>(proxySetting, "tbUzivatel").Text);
            // Other tests then start without a saved proxy.
            InfoTxt.DeleteParam(EProdukt.MaPSetup, "PUR");
        }

        [Fact]
        public void Downloads_go_through_the_proxy_with_its_credentials()
        {
            File.WriteAllText(Path.Combine(Packages, "MAPSETUPLIST.TXT"), "10100\tALL\n");
            // Port 0 lets the system choose a free port, which is read back when ProxyConfig.uri
            // is built.
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            int requests = 0;
            // Background thread, so it does not keep the test process alive; each connection
            // answers one request.
            new Thread(() =>
            {
                while (true)
                {
                    using (TcpClient client = proxy.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        // Through a proxy the request line carries the absolute URL as its second
                        // token.
                        string requestLine = reader.ReadLine(), header, auth = null;
                        while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                            if (header.StartsWith("Proxy-Authorization: Basic ")) auth = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(27)));
                        // The default answer is a 407 challenge, so a client that first sends no
                        // credentials is asked for them.
                        string status = "407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"p\"", body = "";
                        if (auth == "jan:heslo")
                        {
                            // The host name resolves nowhere; only the proxy knows the server.
                            requests++;
                            // Only requests with the right credentials are counted; the
                            // unresolvable host is rewritten to loopback and fetched from the test
                            // server.
                            body = new WebClient().DownloadString(requestLine.Split(' ')[1].Replace("http://mapsetup.invalid", "http://127.0.0.1"));
                            status = "200 OK";
                        }
                        // Content-Length counts UTF-8 bytes, not characters; "Connection: close"
                        // matches the single request per connection.
                        byte[] response = Encoding.UTF8.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}");
                        stream.Write(response, 0, response.Length);
                    }
                }
            }) { IsBackground = true }.Start();

            // The web URL uses a host that resolves nowhere, so downloads can only succeed via the
            // proxy.
            Environment.SetEnvironmentVariable("MAPSETUP_WEB_URL", Url.Replace("127.0.0.1", "mapsetup.invalid"));
            MpsGlobals.viaProxy = true;
            ProxyConfig.uri = new Uri("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            ProxyConfig.requiresAuthentication = true;
            ProxyConfig.username = "jan";
            ProxyConfig.password = "heslo";
            MpsGlobals.akce = EAkce.Instalace;
            KsDownload.GetZipFilenames();

            Assert.Equal("10100", MpsGlobals.verze);
            // At least two requests must have passed the proxy's credential check.
            Assert.True(requests >= 2);
            proxy.Stop();
        }

        [Fact]
        public void WrapperRegisterDll_registers_libraries_and_reports_failures()
        {
            MpsGlobals.TkPath = NewDir();
            // One file starts like a Windows executable image and the other is plain text; only
            // the first is expected to register.
            File.WriteAllText(Path.Combine(MpsGlobals.TkPath, "real.dll"), "MZ library");
            File.WriteAllText(Path.Combine(MpsGlobals.TkPath, "fake.dll"), "text");

            string output = Console(Form2.WrapperRegisterDll);
            // The text file's failure is reported with exit code 3, and the success count lists
            // only the real library.
            Assert.Contains("ERROR: Registrace knihoven - Registrace knihovny " + Path.Combine(MpsGlobals.TkPath, "fake.dll") + " skončila s kódem 3", output);
            Assert.Contains("Zaregistrováno knihoven: 1" + Environment.NewLine + Path.Combine(MpsGlobals.TkPath, "real.dll"), output);

            // In explicit mode a path to a file that does not exist must produce a message
            // containing "neexistuje".
            MpsGlobals.registerDllExplicit = true;
            MpsGlobals.explicitPathToDll = "missing.dll";
            Assert.Contains("neexistuje", Console(Form2.WrapperRegisterDll));
        }
    }
}
