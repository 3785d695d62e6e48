/*
 * Parses a semicolon-separated key=value connection string into a dictionary and rebuilds it with
 * the password value swapped in one of three forms: decoded, encoded between marker strings, or
 * passed through Encryptor.SkrytHeslo. Password finds the password key and decodes its value, and
 * the private ConnectionString builder puts that value back under the same key. DatabaseName is a
 * separate static helper that reduces a connection string to its server and database for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MaPSetup.CodeBehind.Classes
{
    public class ConnectionStringSecured
    {
        /// <summary>
        /// Keys compare ignoring case, so PWD and pwd share one entry, and a later duplicate key
        /// overwrites an earlier one.
        /// </summary>
        private Dictionary<string, string> keyValues;

        public ConnectionStringSecured(string connectionString)
        {
            keyValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var keyValuePairs = connectionString.Split(';');
            foreach (var keyValuePair in keyValuePairs)
            {
                // Splitting into at most two parts keeps any '=' inside the value, e.g.
                // Password=a=b stores a=b; a part with no '=' is dropped.
                var pair = keyValuePair.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                {
                    string key = pair[0].Trim(), 
                           val = pair[1].Trim();
                    keyValues[key] = val;
                }
            }
        }

        private string ConnectionString(string replace_key, string replace_val)
        {
            var txt = "";
            for (int i = 0; i < keyValues.Count; i++)
            {
                var pair = keyValues.ElementAt(i);
                string key = pair.Key,
                        val = pair.Value;

                // The key match ignores case. A pair whose key or final value is empty is left
                // out, so a password that decodes to an empty string removes its pair from the
                // output.
                if (!string.IsNullOrEmpty(replace_key) && key.ToUpper() == replace_key.ToUpper()) 
                    val = replace_val;
                
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(val))
                {
                    if (!string.IsNullOrEmpty(txt)) txt += ";";
                    txt += key + "=" + val; 
                }
            }

            return txt;
        }

        public string Decoded
        {
            get
            {
                string key;   
                string val = Password(out key);

                // zde už neřešit, mohlo už by se jednat o rozkódované heslo

                return ConnectionString(key, val);
            }
        }

        public string Encoded
        {
            get
            {
                string key;
                string val = Password(out key);

                if (!string.IsNullOrWhiteSpace(val))
                {
                    // The coded value sits between the two marker strings that DecodePassword
                    // looks for before reversing it; a blank password is left as it is.
                    val = "!!!GALVANOR1!!!" + Encryptor.CodePassword(val, 22, 52, true) + "!!!GALVANOR2!!!";
                }

                return ConnectionString(key, val);
            }
        }

        public string Hvezdicky
        {
            get
            {
                string key;
                string val = Password(out key);

                if (!string.IsNullOrWhiteSpace(val))
                {
                    val = Encryptor.SkrytHeslo(val);
                }

                return ConnectionString(key, val);
            }
        }

        public string Password(out string key)
        {
            string password = "";
            key = "";
            // When both PWD and Password are present, Password wins because it is checked last;
            // with neither, key and result are empty strings.
            if (keyValues.ContainsKey("PWD"))
            {
                key = "PWD";
                password = keyValues[key];
            }
            if (keyValues.ContainsKey("Password")) 
            {
                key = "Password";
                password = keyValues[key]; 
            }
            password = DecodePassword(password);
            return password;
        }

        public static string DecodePassword(string pwd)
        {
            if (pwd == null) return "";

            // Two marker pairs are recognized. Only when both markers of a pair are present are
            // they removed and the rest passed to CodePassword with false; any other text,
            // including a plain password, is returned unchanged.
            if (pwd.Contains("!!!GALVANOR1!!!") && pwd.Contains("!!!GALVANOR2!!!"))
            {
                pwd = pwd.Replace("!!!GALVANOR1!!!", "");
                pwd = pwd.Replace("!!!GALVANOR2!!!", "");
                pwd = Encryptor.CodePassword(pwd, 0, 0, false);
            }
            else
            {
                if (pwd.Contains("!K1!") && pwd.Contains("!K2!"))
                {
                    pwd = pwd.Replace("!K1!", "");
                    pwd = pwd.Replace("!K2!", "");
                    pwd = Encryptor.CodePassword(pwd, 0, 0, false);
                }
            }

            return pwd;
        }

        /// <summary>
        /// [Server] alnebo [Server]:[Database]
        /// </summary>
        public static string DatabaseName(string ConnectionString)
        {
            if (string.IsNullOrWhiteSpace(ConnectionString)) return "";

            string server = null;
            string database = null;

            var keyValuePairs = ConnectionString.Split(';');
            foreach (var keyValuePair in keyValuePairs)
            {
                // Unlike the constructor, this split has no limit, so a pair whose value contains
                // '=' yields more than two parts and is ignored.
                var pair = keyValuePair.Split('=');
                if (pair.Length == 2)
                {
                    string key = pair[0].Trim().ToUpper(),
                           val = pair[1].Trim();
                    if (key.Equals("SERVER") || key.Equals("DATA SOURCE"))
                    {
                        server = val;
                    }
                    else if (key.Equals("DATABASE") || key.Equals("INITIAL CATALOG") || key.Equals("DSN"))
                    {
                        database = val;
                    }
                }
            }

            // Example: Server=srv;Database=db gives srv:db, Data Source=srv alone gives srv, and a
            // string with neither key gives ?. A later key of the same kind replaces an earlier
            // one.
            if (server != null && database != null) return server + ":" + database;
            if (server != null) return server;
            if (database != null) return database;
            return "?";
        }
    }
}
