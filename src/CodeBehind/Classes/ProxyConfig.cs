/*
 * Holds the proxy address and optional credentials in static fields shared by its two methods.
 * Make fills them from stored settings: it strips three characters from each end of every value
 * and decodes the rest with Encryptor.Code using the random-key scheme. ToTest then downloads a
 * test file through that proxy, first from the main download address and then from the IP-based
 * one. Make has to run before ToTest, because ToTest builds the proxy from uri.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using MaPSetup.CodeBehind.Enums;

namespace MaPSetup.CodeBehind.Classes
{
    public static class ProxyConfig
    {
        /// <summary>
        /// Set by Make. ToTest passes it to WebProxy, and credentials are attached only when
        /// requiresAuthentication is true.
        /// </summary>
        public static Uri uri;
        public static bool requiresAuthentication = false;
        public static String username;
        public static String password;

        /// <summary>
        /// Returns true when either download succeeds. error collects the message of each failed
        /// attempt and of all its inner exceptions, and each attempt's block ends with a blank
        /// line, so a double failure reports both.
        /// </summary>
        public static bool ToTest(out String error)
        {
            bool result;
            error = "";
            try
            {
                const string testFile = "MAPSETUPLIST.TXT";
                try
                {
                    WebClient wc1 = new WebClient();
                    string testUrl1 = Path.Combine(KsDownload.WebBaseUrl, testFile);
                    string destination = Path.Combine(Program.tempdir, testFile);
                    var proxy = new WebProxy(uri);
                    if (requiresAuthentication)
                    {
                        proxy.Credentials = new NetworkCredential(username, password);
                    }
                    wc1.Proxy = proxy;
                    wc1.DownloadFile(new Uri(testUrl1), destination);
                    result = true;
                }
                catch (Exception e)
                {
                    error += e.Message + "\r\n";
                    while (e.InnerException != null)
                    {
                        error += e.InnerException.Message + "\r\n";
                        e = e.InnerException;
                    }
                    error += "\r\n";
                    result = false;
                }

                // The IP-based address is tried only after the first attempt failed; an exception
                // there leaves result false.
                if (result == false)
                {
                    try
                    {
                        WebClient wc2 = new WebClient();
                        string testUrl2 = Path.Combine(KsDownload.WebIpUrl, testFile);
                        string destination = Path.Combine(Program.tempdir, testFile);
                        var proxy = new WebProxy(uri);
                        if (requiresAuthentication)
                        {
                            proxy.Credentials = new NetworkCredential(username, password);
                        }
                        wc2.Proxy = proxy;
                        wc2.DownloadFile(new Uri(testUrl2), destination);
                        result = true;
                    }
                    catch (Exception e)
                    {
                        error += e.Message + "\r\n";
                        while (e.InnerException != null)
                        {
                            error += e.InnerException.Message + "\r\n";
                            e = e.InnerException;
                        }
                        error += "\r\n";
                    }
                }
            }
            catch (Exception e)
            {
                // Only failures outside the two attempts reach this catch, and only these are also
                // passed to MpsGlobals.Error.
                result = false;
                error += e.Message + "\r\n";
                while (e.InnerException != null)
                {
                    error += e.InnerException.Message + "\r\n";
                    e = e.InnerException;
                }
                error += "\r\n";
                MpsGlobals.Error(e);
            }

            return result;
        }

        /// <summary>
        /// Returns false when any value is missing or malformed, when decoding throws, or when the
        /// authentication flag decodes to anything but "0" or "1". uri is assigned before the flag
        /// is checked, so a false result can leave it already changed.
        /// </summary>
        public static bool Make()
        {
            try
            {
                var root_key = Registry.LocalMachine;
                var path = "SOFTWARE";

                string encoded = null;

                // Segments are joined with '/' because RegistrMaPSetup splits paths on that
                // character.
                path += "/AlriDor";
                path += "/MaP Setup";

                // ** Proxy Ukl **
                encoded = RegistrMaPSetup.GetValueFromRegistr(produkt: EProdukt.MaPSetup, root: root_key, path: path, key: "PUR");

                // Stored values carry three extra characters on each side; what remains ends with
                // the key trailer that the random-key decoding reads. A missing value makes
                // cutClean throw, which ends in the catch below.
                var uriString = Encryptor.Code(cutClean(encoded), false, 0);
                uri = new Uri(uriString);

                // ** Proxy Pou **
                encoded = RegistrMaPSetup.GetValueFromRegistr(produkt: EProdukt.MaPSetup, root: root_key, path: path, key: "PA");

                var requiresAuthenticationStr = Encryptor.Code(cutClean(encoded), false, 0);
                switch (requiresAuthenticationStr)
                {
                    case "0":
                        requiresAuthentication = false;
                        break;
                    case "1":
                        requiresAuthentication = true;
                        break;
                    default:
                        return false;
                }

                // Username and password are read only when authentication is on; otherwise the
                // previous values stay in the fields.
                if (requiresAuthentication)
                {
                    // ** Username **
                    encoded = RegistrMaPSetup.GetValueFromRegistr(produkt: EProdukt.MaPSetup, root: root_key, path: path, key: "PUN");

                    username = Encryptor.Code(cutClean(encoded), false, 0);

                    // ** Password **
                    encoded = RegistrMaPSetup.GetValueFromRegistr(produkt: EProdukt.MaPSetup, root: root_key, path: path, key: "PPW");

                    password = Encryptor.Code(cutClean(encoded), false, 0);
                }

                return true;
            }
            catch (Exception ex)
            {
                MpsGlobals.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Removes three characters from each end: "abcXYZdef" gives "XYZ". A string of fewer than
        /// six characters makes Substring throw.
        /// </summary>
        private static String cutClean(String x)
        {
            return x.Substring(3, x.Length - 6);
        }
    }
}
