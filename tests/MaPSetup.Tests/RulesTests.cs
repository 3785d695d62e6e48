/*
 * Unit tests of the rules the installer steps build on: command-line parsing into MpsGlobals,
 * Encryptor's text and password coding, ConnectionStringSecured's masking and encoding, InfoTxt
 * parameters, merging by template with XmlF.ReplaceNode, and MpsGlobals.UnZip. The methods are
 * called directly, with GetParams reached through reflection.
 */
using System;
using System.IO;
using System.Xml;
using MaPSetup.CodeBehind.Classes;
using MaPSetup.CodeBehind.Enums;
using Xunit;

namespace MaPSetup.Tests
{
    public class RulesTests : TestEnv
    {
        [Fact]
        public void GetParams_maps_switches_and_values_into_MpsGlobals()
        {
            // Switch names match regardless of case, as in /type wk. The asserts also show
            // trailing slashes and backslashes trimmed from instance paths, /VERSION setting
            // forceVersion, and /LOCAL setting isSingle as well.
            Call(typeof(Program), "GetParams", (object)new[] { "/type", "wk", "/UPDATE", "/INSTANCE1", "/srv/web1/", "/INSTANCE2", "\\srv\\web2\\",
                "/VERSION", "10100", "/ICO", "12345678", "/RUNARGS", "/x 'a'", "/DLL", "lib.dll", "/LOCAL", "/PASSWORD", "secret" });

            Assert.True(MpsGlobals.isWk);
            Assert.False(MpsGlobals.isTk);
            // /DLL comes after /UPDATE and also sets explicitPathToDll.
            Assert.Equal(EAkce.RegistraceDll, MpsGlobals.akce); // the last action switch wins
            Assert.Equal("/srv/web1", MpsGlobals.wkPath1);
            Assert.Equal("\\srv\\web2", MpsGlobals.wkPath2);
            Assert.Equal("10100", MpsGlobals.verze);
            Assert.True(MpsGlobals.forceVersion);
            Assert.Equal("12345678", MpsGlobals.icKlienta);
            Assert.Equal("/x 'a'", MpsGlobals.runargs); // a value after RUNARGS is no switch
            Assert.Equal("lib.dll", MpsGlobals.explicitPathToDll);
            Assert.True(MpsGlobals.isLocal && MpsGlobals.isSingle);
        }

        [Fact]
        public void Encryptor_round_trips_texts_and_passwords()
        {
            const string text = "http://proxy.firma.cz:8080 Žluťoučký kůň";
            // true encodes and false decodes. The third argument must match on both sides, as
            // shown for 0 and 40, and the text includes diacritics and URL punctuation.
            string coded = Encryptor.Code(text, true, 0);
            Assert.NotEqual(text, coded);
            Assert.Equal(text, Encryptor.Code(coded, false, 0));
            Assert.Equal(text, Encryptor.Code(Encryptor.Code(text, true, 40), false, 40));
            Assert.Equal("", Encryptor.Code("tab\there", true, 0)); // a character outside the table

            // With limits 22 and 52 a short password is padded to 22 characters. Decoding with
            // zero limits recovers it, and a 51-character input is rejected with a plain
            // Exception.
            string password = Encryptor.CodePassword("Heslo 123", 22, 52, true);
            Assert.Equal(22, password.Length); // padded to the minimum length
            Assert.Equal("Heslo 123", Encryptor.CodePassword(password, 0, 0, false));
            Assert.Throws<Exception>(() => Encryptor.CodePassword(new string('x', 51), 22, 52, true));
        }

        [Fact]
        public void ConnectionStringSecured_encodes_masks_and_names_the_database()
        {
            // Hvezdicky masks the password with five asterisks, Encoded wraps it in markers
            // without the plain text, and Decoded restores the original.
            ConnectionStringSecured cs = new ConnectionStringSecured("Data Source=srv;Initial Catalog=mzdy;User ID=sa;Password=tajne");
            Assert.Equal("Data Source=srv;Initial Catalog=mzdy;User ID=sa;Password=*****", cs.Hvezdicky);
            Assert.Contains("Password=!!!GALVANOR1!!!", cs.Encoded);
            Assert.DoesNotContain("tajne", cs.Encoded);
            Assert.Equal("Data Source=srv;Initial Catalog=mzdy;User ID=sa;Password=tajne", new ConnectionStringSecured(cs.Encoded).Decoded);
            // A password containing '=' comes back whole, so only the first '=' separates key from
            // value.
            Assert.Equal("Dsn=mzdy;Pwd=taj=ne", new ConnectionStringSecured("Dsn=mzdy;Pwd=taj=ne").Decoded);

            // DatabaseName gives server:database when both keys are present, the DSN name for
            // ODBC, "?" when neither is found, and an empty string for blank input.
            Assert.Equal("srv:mzdy", ConnectionStringSecured.DatabaseName("Server=srv;Database=mzdy"));
            Assert.Equal("MaPDemo", ConnectionStringSecured.DatabaseName("DSN=MaPDemo;UID=u"));
            Assert.Equal("?", ConnectionStringSecured.DatabaseName("UID=u"));
            Assert.Equal("", ConnectionStringSecured.DatabaseName(" "));
        }

        [Fact]
        public void InfoTxt_replaces_reads_and_deletes_parameters()
        {
            // Setting a key twice replaces its value, lookups ignore key case, and values with
            // colons survive.
            InfoTxt.SetParam(EProdukt.Portal, "TestKlic", "a:b");
            InfoTxt.SetParam(EProdukt.Portal, "TestKlic", "c:d");
            Assert.Equal("c:d", InfoTxt.GetParam(EProdukt.Portal, "testklic"));
            InfoTxt.DeleteParam(EProdukt.Portal, "TestKlic");
            Assert.Null(InfoTxt.GetParam(EProdukt.Portal, "TestKlic"));
        }

        [Fact]
        public void XmlF_ReplaceNode_adds_replaces_and_removes_nodes_as_in_the_template()
        {
            XmlDocument vzor = new XmlDocument();
            vzor.LoadXml("<configuration><appSettings><add key=\"z\" value=\"0\"/><add key=\"a\" value=\"1\"/><!-- Pavel's b --><add key=\"b\" value=\"2\"/></appSettings></configuration>");
            XmlDocument cil = new XmlDocument();
            cil.LoadXml("<configuration><appSettings><add key=\"a\" value=\"0\"/><add key=\"c\" value=\"3\"/></appSettings></configuration>");
            XmlNamespaceManager nv = new XmlNamespaceManager(vzor.NameTable), nc = new XmlNamespaceManager(cil.NameTable);

            // a takes the template's value 1, and b is inserted after it together with its
            // preceding comment. c, absent from the template, is removed, and a repeated call for
            // a returns false because the target already matches.
            Assert.True(XmlF.ReplaceNode(vzor, nv, cil, nc, "/configuration/appSettings/add[@key=\"a\"]"));
            Assert.True(XmlF.ReplaceNode(vzor, nv, cil, nc, "/configuration/appSettings/add[@key=\"b\"]"));
            Assert.True(XmlF.ReplaceNode(vzor, nv, cil, nc, "/configuration/appSettings/add[@key=\"c\"]"));
            Assert.False(XmlF.ReplaceNode(vzor, nv, cil, nc, "/configuration/appSettings/add[@key=\"a\"]"));
            Assert.Equal("<configuration><appSettings><add key=\"a\" value=\"1\" /><!-- Pavel's b --><add key=\"b\" value=\"2\" /></appSettings></configuration>", cil.OuterXml);

            // None of a's earlier siblings is in the target, so a is appended.
            cil.LoadXml("<configuration><appSettings /></configuration>");
            Assert.True(XmlF.ReplaceNode(vzor, nv, cil, nc, "/configuration/appSettings/add[@key=\"a\"]"));
            Assert.Equal("<configuration><appSettings><add key=\"a\" value=\"1\" /></appSettings></configuration>", cil.OuterXml);
        }

        [Fact]
        public void UnZip_extracts_into_folders_and_refuses_an_entry_outside_the_target()
        {
            string dir = NewDir();
            string target = Path.Combine(dir, "target");
            // Entry paths with folders are created under the target.
            MpsGlobals.UnZip(Zip(Path.Combine(dir, "ok.zip"), "bin/Release/a.txt", "A"), target);
            Assert.Equal("A", File.ReadAllText(Path.Combine(target, "bin", "Release", "a.txt")));

            // An entry with ../ would land outside the target; UnZip throws an IOException-derived
            // exception and writes nothing there.
            Assert.ThrowsAny<IOException>(() => MpsGlobals.UnZip(Zip(Path.Combine(dir, "evil.zip"), "../evil.txt", "X"), target));
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
        }
    }
}
