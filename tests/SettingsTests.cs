/*
 * Drives the settings form end to end and checks what it leaves in the registry, the cache folder
 * and the debug log. Each test starts the main form, waits for the groups, opens Settings from the
 * menu, then types into named controls, clicks buttons and answers message boxes in the order they
 * appear. Saved values are read straight from the registry key at DataClass.RegistryPath.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;
using StedySoft.SenseSDK;

namespace WMClient.Tests
{
    [TestFixture]
    public class SettingsTests
    {
        [SetUp]
        public void SetUp() { Ui.Reset(); }

        [TearDown]
        public void TearDown() { Ui.Stop(); }

        static FormSettings OpenSettings()
        {
            Form1 f = Ui.Start();
            Ui.WaitForGroups(f);
            Ui.Menu(f, "Menu", "Settings");
            return Ui.Wait<FormSettings>();
        }

        static string Text(Form f, string control)
        {
            return Ui.Get(f, () => Ui.Field<Control>(f, control).Text);
        }

        static void Type(Form f, string control, string text)
        {
            Ui.Get(f, () => Ui.Field<Control>(f, control).Text = text);
        }

        /// <summary>
        /// Registry.GetValue returns the null default when the value was never written, which lets
        /// a test tell a login never saved (null) from one cleared to an empty string.
        /// </summary>
        static object Saved(string name)
        {
            return Registry.GetValue(DataClass.RegistryPath, name, null);
        }

        [Test]
        public void ApplyChecksTheLoginAndSavesAll()
        {
            FormSettings s = OpenSettings();
            // Waits until the cache label reports six files before comparing the download folder
            // with the one DataClass returns.
            Ui.Until(() => Text(s, "labelCacheInfo").StartsWith("Cache: 6 Files, "), "the cache's size");
            Assert.AreEqual(new DataClass().GetDownloadDir(), Text(s, "senseTextboxDlDir"));

            Type(s, "senseTextboxUserName", "alice");
            Type(s, "senseTextboxPassword", "wrong");
            Ui.Click(s, "senseButtonApply");
            // A wrong password is rejected with exactly this message and nothing is written, so
            // ulogin is still absent.
            Assert.AreEqual("Info: Login is invalid\n\rResponse:False", Ui.Reply("Login is invalid"));
            Assert.IsNull(Saved("ulogin"));

            Type(s, "senseTextboxPassword", "secret");
            // senseCheckboxControl1 starts checked, and the click unchecks it before the second
            // Apply; after that the three saved values must read back as the strings shown.
            Assert.AreEqual(ItemStatus.Checked, Ui.Get(s, () => Ui.Field<SenseCheckboxControl>(s, "senseCheckboxControl1").Status));
            Ui.Click(s, "senseCheckboxControl1");
            Ui.Click(s, "senseButtonApply");
            Ui.Reply("Everything saved :)");
            Ui.Until(() => !Ui.IsOpen(s), "the settings to close");
            Assert.AreEqual(new[] { "alice", "False", "False" }, new[] { Saved("ulogin"), Saved("FavUpdate"), Saved("debug") });
            // The stored password differs from the typed text, yet GetLogin(false) still yields it
            // in its second slot.
            StringAssert.DoesNotContain("secret", (string)Saved("plogin"), "the password is not kept as it is typed");
            Assert.AreEqual("secret", new DataClass().GetLogin(false)[1]);
        }

        [Test]
        public void AnEmptyUserClearsTheLoginAndABadFolderIsRefused()
        {
            Ui.Login("alice", "secret");
            Form1 f = Ui.Start();
            Ui.Reply("unread messages", DialogResult.No);
            Ui.WaitForGroups(f);
            Ui.Menu(f, "Menu", "Settings");
            FormSettings s = Ui.Wait<FormSettings>();
            Ui.Until(() => Text(s, "senseTextboxUserName") == "alice", "the saved login");

            // The empty user name is saved even though the bad folder is refused: ulogin becomes
            // an empty string rather than null, and the form stays open.
            Type(s, "senseTextboxUserName", "");
            Type(s, "senseTextboxDlDir", "/no/such/folder");
            Ui.Click(s, "senseButtonApply");
            Ui.Reply("Directory is not valid");
            Assert.AreEqual("", Saved("ulogin"));
            Assert.IsTrue(Ui.IsOpen(s));
        }

        [Test]
        public void ClearCacheDeletesTheCachedImages()
        {
            FormSettings s = OpenSettings();
            Ui.Click(s, "senseButtonClearCache");
            // The first clear removes the six cached files and the label drops to zero.
            Assert.AreEqual("Info: Cache cleaned\n\r6 files deleted.", Ui.Reply("Cache cleaned"));
            Assert.AreEqual("Cache: 0 Files, 0 kb", Text(s, "labelCacheInfo"));

            // GetDirectoryName of a path ending in \cache\ strips only the trailing separator, so
            // this removes the cache folder itself; clearing again then reports 0 files rather
            // than failing.
            Directory.Delete(Path.GetDirectoryName(DataClass.ApplicationStartupDir + "\\cache\\"), true);
            Ui.Click(s, "senseButtonClearCache");
            Assert.AreEqual("Info: Cache cleaned\n\r0 files deleted.", Ui.Reply("Cache cleaned"));
        }

        [Test]
        public void DebugWarnsOnceAndLogsTheNextStartMasked()
        {
            // The log is deleted first so that everything in it comes from this run.
            string log = DataClass.ApplicationStartupDir + "\\debug.log";
            File.Delete(log);
            FormSettings s = OpenSettings();
            Ui.Click(s, "senseCheckboxDebug");
            // Turning debug on shows this warning, and the test waits until the box reads Checked
            // before applying.
            Ui.Reply("Only check this if you realy need it!!");
            Ui.Until(() => Ui.Get(s, () => Ui.Field<SenseCheckboxControl>(s, "senseCheckboxDebug").Status) == ItemStatus.Checked, "Debug checked");
            Ui.Click(s, "senseButtonApply");
            Ui.Reply("Everything saved :)");
            Ui.Stop();

            // The second start runs with a saved login and debug on. The log is read only after
            // the header shows Updates available.
            Ui.Login("alice", "secret");
            Form1 f = Ui.Start(false);
            Ui.Reply("unread messages", DialogResult.No);
            Ui.Until(() => Ui.Header(f) == "Updates available", "the start to end");
            string text = File.ReadAllText(log);
            StringAssert.Contains("L39 Init app", text);
            // The request line shows the user but masks the password as ***. Because this line is
            // present, IndexOf is non-negative, so the Substring search for the password's MD5
            // covers everything from that request on.
            StringAssert.Contains("DC:DLstring() init: A=getmessagecount&B=alice&C=***", text);
            StringAssert.DoesNotContain(new DataClass().ToMD5("secret"), text.Substring(text.IndexOf("getmessagecount")));
        }
    }
}
