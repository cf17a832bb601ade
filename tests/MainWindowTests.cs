/*
 * Drives the main window against CatalogueServer. It covers list paging and the device filter,
 * search, favourites and the update reminder, unread messages, self-update, About, Close and the
 * once-a-day ad. A full page shows ten apps plus a 10 more apps row, while a shorter page shows
 * only its apps.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace WMClient.Tests
{
    [TestFixture]
    public class MainWindowTests
    {
        [SetUp]
        public void SetUp() { Ui.Reset(); }

        [TearDown]
        public void TearDown() { Ui.Stop(); }

        static Form1 StartAtGroups(bool closeAd = true)
        {
            Form1 f = Ui.Start(closeAd);
            Ui.WaitForGroups(f);
            return f;
        }

        static void WaitForApps(Form1 f, string header, int rows)
        {
            Ui.Until(() => Ui.Header(f) == header && Ui.Rows(f).Count == rows, rows + " rows of " + header);
        }

        [Test]
        public void BrowseAGroupTenAppsAtATime()
        {
            Form1 f = StartAtGroups();
            Ui.Tap(f, "Games");
            // Games has thirteen apps, Sudoku first. The first page is ten apps plus the more row,
            // which makes 11 rows, and the next page puts three apps in place of that row, which
            // makes 13.
            WaitForApps(f, "Games", 11);
            StringAssert.StartsWith("Sudoku|Rating:1.0 Date:", Ui.Rows(f)[0]);
            Assert.AreEqual("10 more apps", Ui.Rows(f)[10]);
            Assert.IsTrue(Ui.MenuItem(f, "Back").Enabled);

            Ui.Tap(f, "10 more apps");
            // While the next page loads, the row reads Loading..., and tapping it again must bring
            // the warning.
            Ui.Tap(f, "Loading...");
            StringAssert.Contains("Slow down!", Ui.Reply("Slow down!"));
            WaitForApps(f, "Games", 13);
            StringAssert.StartsWith("Pinball|", Ui.Rows(f)[12]);
        }

        [Test]
        public void DeviceFilterReloadsTheListAndAGivenDeviceUnchecksIt()
        {
            Form1 f = StartAtGroups();
            Ui.Tap(f, "Games");
            WaitForApps(f, "Games", 11);

            Ui.Menu(f, "Menu", "Device", "Touch HD");
            // Only apps whose Device equals Touch HD exactly are kept. Four fit on one page, so no
            // more row follows, and choosing the checked device again restores the 11 rows.
            WaitForApps(f, "Games", 4);
            Assert.IsTrue(Ui.MenuItem(f, "Menu", "Device", "Touch HD").Checked);
            CollectionAssert.AreEqual(new[] { "Chess Master", "Solitaire", "Crossword", "Snake" }, Ui.Rows(f).Select(r => r.Split('|')[0]));

            Ui.Menu(f, "Menu", "Device", "Touch HD");
            WaitForApps(f, "Games", 11);
            Assert.IsFalse(Ui.MenuItem(f, "Menu", "Device", "Touch HD").Checked);
        }

        [Test]
        public void BackReturnsFromAnAppListToTheGroups()
        {
            Form1 f = StartAtGroups();
            Ui.Tap(f, "Office");
            WaitForApps(f, "Office", 3);
            Ui.Menu(f, "Back");
            Ui.WaitForGroups(f);
            Assert.IsFalse(Ui.MenuItem(f, "Back").Enabled);
        }

        [Test]
        public void SearchListsTheMatchingAppsPaged()
        {
            Form1 f = StartAtGroups();
            Ui.Menu(f, "Menu", "Apps", "Search");
            FormSearch s = Ui.Wait<FormSearch>();
            Ui.Get(s, () => Ui.Field<TextBox>(s, "senseTextboxString").Text = "puzzle");
            Ui.Click(s, "senseButtonSearch");
            // The term matches the name or the description, ignoring case. Eleven matches give a
            // full page, then one more app.
            WaitForApps(f, "Search - puzzle", 11);
            Ui.Tap(f, "10 more apps");
            WaitForApps(f, "Search - puzzle", 12);
            Assert.IsFalse(Ui.Rows(f).Any(r => r.StartsWith("Pinball")));
        }

        [Test]
        public void FavoritesNeedALogin()
        {
            Form1 f = StartAtGroups();
            Ui.Menu(f, "Menu", "Apps", "Favorites");
            StringAssert.StartsWith("Error: Please login first", Ui.Reply("Please login first"));
        }

        [Test]
        public void FavoritesListTheUsersFavorites()
        {
            Ui.Login("alice", "secret");
            Form1 f = Ui.Start();
            Ui.Reply("unread messages", DialogResult.No);
            Ui.WaitForGroups(f);
            Ui.Menu(f, "Menu", "Apps", "Favorites");
            WaitForApps(f, "Favorites", 2);
            // Favourites come back in the order the catalogue added them.
            CollectionAssert.AreEqual(new[] { "Sudoku", "File Explorer" }, Ui.Rows(f).Select(r => r.Split('|')[0]));
        }

        [Test]
        public void FavoriteUpdatesShowUntilTheUserSaysNotToRemind()
        {
            Ui.Login("alice", "secret");
            Registry.SetValue(DataClass.RegistryPath, "FavUpdate", "True");
            Form1 f = Ui.Start();
            Ui.Reply("unread messages", DialogResult.No);
            // Only favourites dated after the user's LastReminder are listed: File Explorer here,
            // followed by the reminder row.
            WaitForApps(f, "Updates available", 2);
            StringAssert.StartsWith("File Explorer|", Ui.Rows(f)[0]);
            Assert.AreEqual("Do not remind me again", Ui.Rows(f)[1]);

            Ui.Tap(f, "Do not remind me again");
            Ui.Until(() => Ui.Rows(f).Count == 1, "the button to leave");
            Ui.Stop();

            // Once the reminder is turned off, dofavoriteupdate moves LastReminder to now, so
            // checkfavoriteupdate answers False and this start reaches the groups.
            f = Ui.Start(false);
            Ui.Reply("unread messages", DialogResult.No);
            Ui.WaitForGroups(f);
        }

        [Test]
        public void UnreadMessagesHandTheMessagePageToTheBrowser()
        {
            Ui.Login("alice", "secret");
            Ui.Start();
            Ui.Reply("You've got 2 unread messages", DialogResult.Yes);
            // The host's browser is not there: the hand-off fails and the client says so.
            StringAssert.Contains("Error while displaying message", Ui.Reply("Error while displaying message"));
        }

        [Test]
        public void SelfUpdateDownloadsTheCabAndMarksAFirstStart()
        {
            Ui.Reset(Ui.CatalogueWith("WMClient\t1.0.0.3", "WMClient\t1.0.0.4"));
            DataClass dc = new DataClass();
            Ui.Start();
            Ui.Reply("Update available! (150kb)", DialogResult.Yes);
            // Marked just before the cab goes to the installer, the host's part.
            Ui.Until(() => dc.IsFirstStart(), "the next start to be marked as a first start");
            // A download that is turned on is SizeKb × 1024 bytes, so the 150 kb offered gives
            // 153600 bytes.
            Assert.AreEqual(150 * 1024, new FileInfo(dc.GetDownloadDir() + "xdaupdate.cab").Length);
        }

        [Test]
        public void AboutShowsTheVersionAndCredits()
        {
            Form1 f = StartAtGroups();
            Ui.Menu(f, "Menu", "About");
            StringAssert.StartsWith("About: Version:1.0.0.3 Thanks to:", Ui.Reply("Version:"));
        }

        [Test]
        public void CloseExits()
        {
            Form1 f = StartAtGroups();
            Ui.Menu(f, "Menu", "Close");
            Ui.Until(() => !Ui.Running, "the program to exit");
        }

        [Test]
        public void TheAdShowsOnceADay()
        {
            StartAtGroups();
            Ui.Stop();
            // The first start showed and closed the ad, so this start on the same day must open no
            // FormAd.
            StartAtGroups(false);
            Assert.IsFalse(Application.OpenForms.OfType<FormAd>().Any());
        }
    }
}
