/*
 * Checks that LaserController's parameters and passwords survive a round trip through ./config.xml
 * in the working directory: SaveParam writes the file, and OpenParam on a fresh controller reads
 * it back. Every test writes, edits or deletes this same file, so they depend on xUnit's default
 * of running the tests of one class one at a time.
 */
using System.IO;
using System.Xml.Linq;
using ralletia;
using Xunit;

namespace ralletia.Tests
{
    public class ParamTests
    {
        [Fact]
        public void SaveThenOpenBringsBackParametersAndPasswords()
        {
            LaserController saved = new LaserController
            {
                ParamDio = false, ParamExt = true, ParamQs = false, ParamSht = false,
                ParamIdi = 7.5f, ParamIp = 3.25f, ParamIacc = 0.4f, ParamIdec = 0.6f,
                ParamTidi = 9, ParamTip = 8, ParamTacc = 2, ParamTdec = 3,
                PwdEng = "eng-pwd", PwdSu = "su-pwd",
            };
            saved.SaveParam();
            string strFile = File.ReadAllText("./config.xml");
            // The passwords must not appear as plain text in the file. PwdMatch compares a typed
            // password with the stored StrPwdEng or StrPwdSu value.
            Assert.DoesNotContain("eng-pwd", strFile);
            Assert.DoesNotContain("su-pwd", strFile);

            LaserController opened = new LaserController();
            opened.OpenParam();

            Assert.False(opened.ParamDio);
            Assert.True(opened.ParamExt);
            Assert.False(opened.ParamQs);
            Assert.False(opened.ParamSht);
            Assert.Equal(7.5f, opened.ParamIdi);
            Assert.Equal(3.25f, opened.ParamIp);
            Assert.Equal(0.4f, opened.ParamIacc);
            Assert.Equal(0.6f, opened.ParamIdec);
            Assert.Equal(9f, opened.ParamTidi);
            Assert.Equal(8f, opened.ParamTip);
            Assert.Equal(2f, opened.ParamTacc);
            Assert.Equal(3f, opened.ParamTdec);
            Assert.True(LaserController.PwdMatch(opened.StrPwdEng, "eng-pwd"));
            Assert.True(LaserController.PwdMatch(opened.StrPwdSu, "su-pwd"));
            Assert.False(LaserController.PwdMatch(opened.StrPwdSu, "eng-pwd"));
        }

        [Fact]
        public void ConfigLackingOneParameterKeepsItsPasswords()
        {
            new LaserController { PwdEng = "eng-pwd", PwdSu = "su-pwd" }.SaveParam();
            XDocument doc = XDocument.Load("./config.xml");
            // With one parameter element removed, the file is incomplete, yet the passwords are
            // still expected to load.
            doc.Root.Element("laser").Element("Tdec").Remove();
            doc.Save("./config.xml");

            LaserController ls = new LaserController();
            ls.OpenParam();

            Assert.True(LaserController.PwdMatch(ls.StrPwdEng, "eng-pwd"));
            Assert.True(LaserController.PwdMatch(ls.StrPwdSu, "su-pwd"));
        }

        [Fact]
        public void PlainPasswordsOfAnOlderConfigStillMatch()
        {
            new LaserController().SaveParam();
            XDocument doc = XDocument.Load("./config.xml");
            // This writes a plain password into the eng element, as an older file held it.
            // PwdMatch must accept it alongside the values that SaveParam writes.
            doc.Root.Element("laser").SetElementValue("eng", "eng-pwd");
            doc.Save("./config.xml");

            LaserController ls = new LaserController();
            ls.OpenParam();

            Assert.True(LaserController.PwdMatch(ls.StrPwdEng, "eng-pwd"));
            Assert.False(LaserController.PwdMatch(ls.StrPwdEng, "su-pwd"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<miberen><laser><Dio>yes</Dio></laser></miberen>")]
        public void MissingOrBrokenConfigGivesDefaultPasswords(string strConfig)
        {
            // File.Delete does not throw when the file is absent, so the null case always starts
            // with no file. The other case supplies a Dio value that is not a boolean.
            File.Delete("./config.xml");
            if (strConfig != null)
                File.WriteAllText("./config.xml", strConfig);

            LaserController ls = new LaserController();
            ls.OpenParam();

            // In both cases the controller falls back to its built-in default passwords.
            Assert.Equal("123456", ls.StrPwdEng);
            Assert.Equal("987654", ls.StrPwdSu);
        }
    }
}
