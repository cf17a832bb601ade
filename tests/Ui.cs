// Test helper: runs the client as Program.Main does, on a UI thread of its own, against the stand-in
// server on a loopback port, and drives its forms from the test thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ApiServer;
using Microsoft.Win32;
using NUnit.Framework;
using StedySoft.SenseSDK;

namespace WMClient.Tests
{
    static class Ui
    {
        static CatalogueServer server;
        static Thread uiThread;
        static Control anchor;
        static readonly List<Exception> thrown = new List<Exception>();

        public static string Catalogue
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.txt"); }
        }

        /// <summary>An empty registry, and a fresh server on a free loopback port.</summary>
        public static void Reset(string catalogue = null)
        {
            if (server != null) { server.Stop(); }
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\XDAMarket", false);
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server = new CatalogueServer(catalogue ?? Catalogue);
            server.Start(port);
            WebRequest.DefaultWebProxy = null;
            DataClass.HTTP = "http://127.0.0.1:" + port + "/API.aspx?";
            lock (thrown) { thrown.Clear(); }
        }

        /// <summary>A catalogue like the stand-in's own, with one text replaced.</summary>
        public static string CatalogueWith(string text, string replacement)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, File.ReadAllText(Catalogue).Replace(text, replacement));
            return path;
        }

        public static void Login(string user, string password)
        {
            Registry.SetValue(DataClass.RegistryPath, "ulogin", user);
            Registry.SetValue(DataClass.RegistryPath, "plogin", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser)));
        }

        /// <summary>Stops the server, as when the network is gone.</summary>
        public static void ServerDown()
        {
            server.Stop();
        }

        /// <summary>Runs Program.Main on the UI thread; closes the daily ad if asked; returns the main window.</summary>
        public static Form1 Start(bool closeAd = true)
        {
            uiThread = new Thread(delegate()
            {
                anchor = new Control();
                anchor.CreateControl();
                typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            });
            uiThread.Start();
            if (closeAd) { Menu(Wait<FormAd>(), "Close"); }
            return Wait<Form1>();
        }

        /// <summary>Whether Program.Main is still running.</summary>
        public static bool Running
        {
            get { return uiThread != null && uiThread.IsAlive; }
        }

        /// <summary>Closes what the program has open, the newest form first, and waits for it to end.</summary>
        public static void Stop()
        {
            for (List<Form> open = Forms(); open.Count > 0; open = Forms())
            {
                Form f = open[open.Count - 1];
                f.BeginInvoke(new MethodInvoker(f.Close));
                DateTime end = DateTime.Now.AddSeconds(5);
                while (IsOpen(f) && DateTime.Now < end) { Thread.Sleep(20); }
            }
            // Under Mono the loop can outlive its closed main window, and a second UI thread would then
            // share the X connection with it: end the loop from the thread's own control.
            if (uiThread != null && !uiThread.Join(3000))
            {
                anchor.BeginInvoke(new MethodInvoker(Application.ExitThread));
                uiThread.Join(10000);
            }
            uiThread = null;
        }

        /// <summary>Runs the action on the control's thread, as a user's input would; keeps what it throws.</summary>
        public static void Do(Control c, MethodInvoker action)
        {
            c.BeginInvoke(new MethodInvoker(delegate()
            {
                try { action(); }
                catch (Exception e) { lock (thrown) { thrown.Add(e is TargetInvocationException ? e.InnerException : e); } }
            }));
        }

        /// <summary>What an action run by Do threw, such as a hand-off to the host.</summary>
        public static Exception Thrown()
        {
            Until(delegate() { lock (thrown) { return thrown.Count > 0; } }, "an exception");
            lock (thrown) { return thrown[0]; }
        }

        public static void Until(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > end) { Assert.Fail("Timed out waiting for " + what); }
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits for the main window to list the catalogue's special groups and groups.</summary>
        public static void WaitForGroups(Form1 f)
        {
            Until(() => Header(f) == "XDA Market" && Rows(f).Count == 7, "the groups");
        }

        public static T Get<T>(Control c, Func<T> f)
        {
            return (T)c.Invoke(f);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static string Header(Form f)
        {
            return Get(f, () => Field<SenseHeaderControl>(f, "senseHeaderControl1").Text);
        }

        static List<Form> Forms()
        {
            while (true)
            {
                // Under Mono a form closed by Application.Exit can stay listed, disposed.
                try { return Application.OpenForms.Cast<Form>().Where(f => !f.IsDisposed).ToList(); }
                catch (InvalidOperationException) { }
            }
        }

        public static T Wait<T>(Func<T, bool> match = null) where T : Form
        {
            T found = null;
            Until(() => (found = Forms().OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)))) != null, typeof(T).Name);
            return found;
        }

        public static bool IsOpen(Form f)
        {
            return Forms().Contains(f);
        }

        /// <summary>Waits for a message box whose caption or text holds the part, answers it, and returns its text.</summary>
        public static string Reply(string part, DialogResult answer = DialogResult.OK)
        {
            Func<Form, string> text = f => f.Text + ": " + Field<string>(f, "msgbox_text");
            Form box = Wait<Form>(f => f.GetType().Name == "MessageBoxForm" && text(f).Contains(part));
            box.BeginInvoke(new MethodInvoker(() => box.DialogResult = answer));
            Until(() => !IsOpen(box), "the box to close");
            return text(box);
        }

        /// <summary>The list's entries: a panel item as "primary|secondary", a button item as its text.</summary>
        public static List<string> Rows(Form f, string list = "senseListCtrl")
        {
            SenseListControl l = Field<SenseListControl>(f, list);
            return Get(l, () => l.Items.Select(Row).ToList());
        }

        static string Row(SenseListItem it)
        {
            SensePanelItem p = it as SensePanelItem;
            return p != null ? p.PrimaryText + "|" + p.SecondaryText : ((SensePanelButtonItem)it).Text;
        }

        /// <summary>Clicks the list where the entry whose row starts with the text is drawn.</summary>
        public static void Tap(Form f, string text, string list = "senseListCtrl")
        {
            SenseListControl l = Field<SenseListControl>(f, list);
            int y = Get(l, delegate()
            {
                int top = l.AutoScrollPosition.Y;
                foreach (SenseListItem it in l.Items)
                {
                    if (Row(it).StartsWith(text)) { return top + 1; }
                    top += it.Height;
                }
                return int.MinValue;
            });
            Assert.AreNotEqual(int.MinValue, y, "no entry " + text);
            Raise(l, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0));
        }

        public static MenuItem MenuItem(Form f, params string[] path)
        {
            return Get(f, delegate()
            {
                Menu m = f.Menu;
                foreach (string p in path) { m = m.MenuItems.Cast<MenuItem>().First(i => i.Text == p); }
                return (MenuItem)m;
            });
        }

        public static void Menu(Form f, params string[] path)
        {
            MenuItem item = MenuItem(f, path);
            Do(f, item.PerformClick);
        }

        /// <summary>Clicks the form's control of that name.</summary>
        public static void Click(Form f, string control)
        {
            Raise(Field<Control>(f, control), "OnClick", EventArgs.Empty);
        }

        static void Raise(Control c, string method, EventArgs e)
        {
            MethodInfo m = typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            Do(c, () => m.Invoke(c, new object[] { e }));
        }
    }
}
