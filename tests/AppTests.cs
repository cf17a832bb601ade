/*
 * Drives the client's forms against CatalogueServer and checks each app screen: its profile text
 * and layout, favourites, downloads, comment paging and posting, screenshots and the website
 * hand-off. The expected texts and counts follow from the catalogue and from how CatalogueServer
 * answers. Comments come newest first, pages hold ten items, and a download is exactly the app's
 * size in kb.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

namespace WMClient.Tests
{
    [TestFixture]
    public class AppTests
    {
        [SetUp]
        public void SetUp() { Ui.Reset(); }

        [TearDown]
        public void TearDown() { Ui.Stop(); }

        /// <summary>Starts the program, taps the group, then the app; returns the app's screen once filled.</summary>
        static FormApp Open(string group, string app, bool login = false)
        {
            if (login) { Ui.Login("alice", "secret"); }
            Form1 f = Ui.Start();
            if (login) { Ui.Reply("unread messages", DialogResult.No); }
            Ui.WaitForGroups(f);
            Ui.Tap(f, group);
            Ui.Until(() => Ui.Header(f) == group, group);
            Ui.Tap(f, app);
            FormApp a = Ui.Wait<FormApp>();
            Ui.Until(() => Ui.Header(a) == app, app);
            return a;
        }

        static T Control<T>(Form f, string name) where T : Control
        {
            return Ui.Field<T>(f, name);
        }

        /// <summary>The colour the screen shows a little inside the control's corner.</summary>
        static int OnScreen(Control c)
        {
            Point p = Ui.Get(c, () => c.PointToScreen(new Point(2, 2)));
            using (Bitmap b = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(b)) { g.CopyFromScreen(p, Point.Empty, new Size(1, 1)); }
                return b.GetPixel(0, 0).ToArgb();
            }
        }

        [Test]
        public void AppDetailsShowTheProfile()
        {
            FormApp a = Open("Games", "Sudoku");
            string info = Ui.Get(a, () => Control<Label>(a, "labelInfo").Text);
            StringAssert.StartsWith("Uploader:gamer0 Version:1.0" + Environment.NewLine + "Last Update:", info);
            // Only the start and end of the info text are checked, because the Last Update part in
            // between carries the app's date.
            StringAssert.EndsWith(" Device:Touch Diamond" + Environment.NewLine + "Downloads:100 Rating:1.0 Size:300kb", info);
            Label desc = Control<Label>(a, "labelDesc");
            Assert.AreEqual("A puzzle game for your phone." + Environment.NewLine + "Requirements:" + Environment.NewLine + "Needs 2 MB of memory", Ui.Get(a, () => desc.Text));
            // The comments button must sit right under the description, so the label's height has
            // to follow its text.
            Assert.AreEqual(Ui.Get(a, () => desc.Bottom), Ui.Get(a, () => Control<Control>(a, "senseButtonComments").Top));
            Assert.IsTrue(Ui.Get(a, () => Control<Control>(a, "senseButtonWebsite").Visible && Control<Control>(a, "senseButtonScreenshot").Visible));
            PictureBox icon = Control<PictureBox>(a, "pictureBox1");
            // Polls until the colour painted on screen at (2, 2) of the icon equals that pixel of
            // its loaded image, so the 64 by 64 icon must be both fetched and drawn.
            Ui.Until(() => OnScreen(icon) == Ui.Get(a, () => ((Bitmap)icon.Image).GetPixel(2, 2).ToArgb()), "the app's icon on screen");
            Assert.IsFalse(Ui.MenuItem(a, "More", "Add favorite").Enabled, "no login, no favourites");

            Ui.Menu(a, "Back");
            Ui.Until(() => !Ui.IsOpen(a), "the app to close");
            Ui.Tap(Ui.Wait<Form1>(), "Chess Master");
            FormApp b = Ui.Wait<FormApp>(f => f != a);
            Ui.Until(() => Ui.Header(b) == "Chess Master", "Chess Master");
            // Chess Master, opened from the same list after Back, must hide both buttons, so their
            // visibility follows each app's profile and not the previous screen.
            Assert.IsFalse(Ui.Get(b, () => Control<Control>(b, "senseButtonWebsite").Visible || Control<Control>(b, "senseButtonScreenshot").Visible));
        }

        [Test]
        public void AddAndRemoveAFavorite()
        {
            FormApp a = Open("Games", "Chess Master", true);
            DataClass dc = new DataClass();
            // Builds the client's own request: the user, the password hashed as CatalogueServer's
            // Md5 expects, and the app id in D. The answer is bool.ToString, so it is True or
            // False.
            string check = "A=checkfavoriteapp&B=alice&C=" + dc.ToMD5("secret") + "&D=102";

            Ui.Menu(a, "More", "Add favorite");
            // The first item under More changes its text once the change is stored, so waiting on
            // it puts the check after the write.
            Ui.Until(() => Ui.MenuItem(a, "More").MenuItems[0].Text == "Remove favorite", "Remove favorite");
            Assert.AreEqual("True", dc.DownloadString(check));

            Ui.Menu(a, "More", "Remove favorite");
            Ui.Until(() => Ui.MenuItem(a, "More").MenuItems[0].Text == "Add favorite", "Add favorite");
            Assert.AreEqual("False", dc.DownloadString(check));
        }

        [Test]
        public void DownloadSavesTheCab()
        {
            FormApp a = Open("Games", "Sudoku");
            string cab = new DataClass().GetDownloadDir() + "Sudoku.cab";
            // Removes a cab from an earlier run so that the size check sees only this download;
            // File.Delete does nothing when the file is absent.
            File.Delete(cab);
            Ui.Click(a, "senseButtonDownload");
            Ui.Reply("Add this app to favorites before downloading?", DialogResult.No);
            FormDownload d = Ui.Wait<FormDownload>();
            // 300 kb is 307200 bytes, sent in 32768-byte chunks with a 20 ms pause after each: ten
            // chunks, about 200 ms.
            Ui.Until(() => Ui.Get(d, () => Control<Label>(d, "labelStatus").Text).StartsWith("300/300 kb @ "), "the status");
            Ui.Reply("Do you want to install this app now?", DialogResult.No);
            Ui.Until(() => !Ui.IsOpen(d), "the download to close");
            Assert.AreEqual(300 * 1024, new FileInfo(cab).Length);
        }

        [Test]
        public void CancelStopsTheDownloadAndDeletesThePart()
        {
            FormApp a = Open("Tools", "Task Manager");
            string cab = new DataClass().GetDownloadDir() + "Task Manager.cab";
            Ui.Click(a, "senseButtonDownload");
            Ui.Reply("Add this app to favorites", DialogResult.No);
            FormDownload d = Ui.Wait<FormDownload>();
            // Cancel is pressed only after bytes have reached the file, so it interrupts a running
            // transfer, and the partial file must then be gone.
            Ui.Until(() => File.Exists(cab) && new FileInfo(cab).Length > 0, "the download to begin");
            Ui.Click(d, "senseButtonCancel");
            Ui.Until(() => !Ui.IsOpen(d), "the download to close");
            Assert.IsFalse(File.Exists(cab));
        }

        [Test]
        public void ATurnedOffDownloadSaysFileNotAvailable()
        {
            FormApp a = Open("Office", "Spreadsheet");
            Ui.Click(a, "senseButtonDownload");
            Ui.Reply("Add this app to favorites", DialogResult.No);
            // Spreadsheet's download is off, so the server sends an empty body, and nothing may be
            // saved.
            StringAssert.Contains("File not available", Ui.Reply("File not available"));
            Assert.IsFalse(File.Exists(new DataClass().GetDownloadDir() + "Spreadsheet.cab"));

            Ui.ServerDown();
            Ui.Click(a, "senseButtonDownload");
            Ui.Reply("Add this app to favorites", DialogResult.No);
            FormDownload d = Ui.Wait<FormDownload>();
            Ui.Reply("Error while connecting");
            Ui.Until(() => !Ui.IsOpen(d), "the download to close");
            Assert.IsFalse(File.Exists(new DataClass().GetDownloadDir() + "Spreadsheet.cab"));
        }

        [Test]
        public void CommentsComeTenAtATimeEachOnce()
        {
            FormApp a = Open("Games", "Sudoku");
            Ui.Click(a, "senseButtonComments");
            FormComments c = Ui.Wait<FormComments>();
            // Sudoku has twelve comments. The first page shows ten of them, each as a headline row
            // and a text row, plus the Post row on top and More at the bottom: 1 + 10 × 2 + 1 =
            // 22.
            Ui.Until(() => Ui.Rows(c).Count == 22, "the first page");
            Assert.AreEqual("Post new comment", Ui.Rows(c)[0]);
            Assert.AreEqual("Headline 12|carol: 2 stars", Ui.Rows(c)[1]);
            Assert.AreEqual("|Comment number 12 on this app.", Ui.Rows(c)[2]);
            Assert.AreEqual("More", Ui.Rows(c)[21]);

            Ui.Tap(c, "More");
            // The last two comments replace More: 21 + 2 × 2 = 25 rows, and the Post row must not
            // be added a second time.
            Ui.Until(() => Ui.Rows(c).Count == 25, "the second page");
            Assert.AreEqual("|Comment number 1 on this app.", Ui.Rows(c)[24]);
            Assert.AreEqual(1, Ui.Rows(c).Count(r => r == "Post new comment"));
        }

        static FormPostComment OpenPost(FormApp a)
        {
            Ui.Click(a, "senseButtonComments");
            FormComments c = Ui.Wait<FormComments>();
            Ui.Until(() => Ui.Rows(c).Count > 0, "the comments");
            Ui.Tap(c, "Post new comment");
            return Ui.Wait<FormPostComment>();
        }

        [Test]
        public void PostingNeedsALoginThenAStar()
        {
            FormPostComment p = OpenPost(Open("Office", "Notes"));
            Ui.Click(p, "senseButtonPost");
            Ui.Reply("You have to login first");
            Ui.Login("alice", "secret");
            Ui.Click(p, "senseButtonPost");
            Ui.Reply("Rating can't be 0");
            Assert.IsTrue(Ui.IsOpen(p));
        }

        [Test]
        public void PostACommentAndSeeItOnTop()
        {
            FormPostComment p = OpenPost(Open("Office", "Notes", true));
            // The headline and text hold &, + and =, which break a query string unless escaped.
            // The server reads them decoded from G and F, so the rows must show them unchanged.
            Ui.Get(p, delegate()
            {
                Control<NumericUpDown>(p, "senseNumericRating").Value = 4;
                Control<TextBox>(p, "senseTextboxHeadline").Text = "Fast & small";
                return Control<TextBox>(p, "senseTextboxComment").Text = "1+1=2";
            });
            Ui.Click(p, "senseButtonPost");
            // The server inserts a posted comment at the front of its list, so it returns as the
            // first comment under the logged-in name with the stars from E.
            FormComments c = Ui.Wait<FormComments>(f => Ui.Rows(f).Count > 1 && Ui.Rows(f)[1] == "Fast & small|alice: 4 stars");
            Assert.AreEqual("|1+1=2", Ui.Rows(c)[2]);
        }

        [Test]
        public void ScreenshotsStepThroughTheCount()
        {
            FormApp a = Open("Games", "Sudoku");
            Ui.Click(a, "senseButtonScreenshot");
            FormScreen s = Ui.Wait<FormScreen>();
            Func<string> state = () => Ui.Header(s) + " " + Ui.MenuItem(s, "<--").Enabled + " " + Ui.MenuItem(s, "-->").Enabled;
            // Sudoku's three screenshots give the states False True, then True True, then True
            // False.
            Ui.Until(() => state() == "Screenshot False True", "the first screenshot");
            Assert.AreEqual(new Size(240, 320), Ui.Get(s, () => Control<PictureBox>(s, "pictureBox1").Image.Size));
            Ui.Menu(s, "-->");
            Ui.Until(() => state() == "Screenshot True True", "the second screenshot");
            MenuItem back = Ui.MenuItem(s, "<--"), next = Ui.MenuItem(s, "-->");
            // Clicks next and reads both items within the same call, before the next image can
            // arrive, expecting both disabled while it loads.
            Assert.IsFalse(Ui.Get(s, () => { next.PerformClick(); return back.Enabled || next.Enabled; }), "no step while a screenshot loads");
            Ui.Until(() => state() == "Screenshot True False", "the last screenshot");
            Ui.Menu(s, "<--");
            Ui.Until(() => state() == "Screenshot True True", "back to the second");

            Ui.Click(s, "pictureBox1");
            Ui.Until(() => Ui.Get(s, () => Control<PictureBox>(s, "pictureBox1").SizeMode) == PictureBoxSizeMode.StretchImage, "stretching");
        }

        [Test]
        public void WebsiteGoesToTheBrowserWithHttp()
        {
            FormApp a = Open("Games", "Sudoku");
            Ui.Click(a, "senseButtonWebsite");
            Ui.Reply("This will open your browser, continue?", DialogResult.Yes);
            // The browser is the host's part: under Mono the hand-off throws.
            Assert.IsInstanceOf<Win32Exception>(Ui.Thrown());
            Assert.AreEqual("http://www.example.org/sudoku", Ui.Field<string>(a, "Website"));
        }
    }
}
