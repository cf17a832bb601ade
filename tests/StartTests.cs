/*
 * Checks a first start of the main form: it empties a cache folder seeded with a stale file,
 * creates a missing download folder, fills the Device menu and lists the groups with their app
 * counts and icons. It also checks that DataClass.GetImage returns an image at the requested size.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using StedySoft.SenseSDK;

namespace WMClient.Tests
{
    [TestFixture]
    public class StartTests
    {
        [SetUp]
        public void SetUp() { Ui.Reset(); }

        [TearDown]
        public void TearDown() { Ui.Stop(); }

        [Test]
        public void FirstStartEmptiesTheCacheFillsTheDevicesAndListsTheGroups()
        {
            string cache = Path.GetDirectoryName(DataClass.ApplicationStartupDir + "\\cache\\");
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "stale.tmp"), "old");
            string downloads = Path.Combine(DataClass.ApplicationStartupDir, "Downloads");
            // The download folder is removed so the start must create it, and the stale file shows
            // whether the cache was emptied.
            if (Directory.Exists(downloads)) { Directory.Delete(downloads, true); }

            Form1 f = Ui.Start();
            Ui.WaitForGroups(f);

            Assert.IsFalse(File.Exists(Path.Combine(cache, "stale.tmp")));
            // Each row reads as its text and detail joined by a bar. The three fixed lists carry
            // no detail, and the last row is blank.
            CollectionAssert.AreEqual(new[] { "Newest apps|", "Best rated|", "Most downloaded|", "Games|13 apps", "Office|3 apps", "Tools|3 apps", "|" }, Ui.Rows(f));
            MenuItem device = Ui.MenuItem(f, "Menu", "Device");
            CollectionAssert.AreEqual(new[] { "Touch Diamond", "Touch HD", "Omnia" }, Ui.Get(f, () => device.MenuItems.Cast<MenuItem>().Select(i => i.Text).ToArray()));
            SensePanelItem games = Ui.Get(f, () => (SensePanelItem)Ui.Field<SenseListControl>(f, "senseListCtrl").Items[3]);
            // Items[3] is the Games row. A non-white pixel at (2, 2) shows that an icon was drawn
            // rather than a white fill.
            Assert.AreNotEqual(Color.White.ToArgb(), Ui.Get(f, () => ((Bitmap)games.Thumbnail).GetPixel(2, 2).ToArgb()), "the group's icon from the server");
            Assert.IsFalse(Ui.MenuItem(f, "Back").Enabled);
            Assert.IsTrue(Directory.Exists(downloads), "the download folder is made when none is set");
            // Asking for 64 by 32 must yield exactly that size.
            Assert.AreEqual(new Size(64, 32), Ui.Get(f, () => new DataClass().GetImage(DataClass.HTTP + "A=getappicon&B=101", "", 64, 32).Size), "resized when one side differs");
        }
    }
}
