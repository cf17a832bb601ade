// Stand-in for the catalogue server (API.aspx) that WMClient talks to. It answers the client's calls,
// as its requests in src/ make them, from a catalogue file and its own state in memory (favourites,
// comments, reminders), and draws icons and screenshots as images.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ApiServer
{
    public class App
    {
        public string Id, Name, Version, Date, Uploader, Downloads, Rating, Group, Device, Website, Description, Requirements;
        public int SizeKb, Screenshots;
        public bool Download;
    }

    public class User
    {
        public string Name, Password;
        public int Unread;
        public DateTime LastReminder;
        public List<string> Favorites = new List<string>();
    }

    public class Comment
    {
        public string AppId, User, Stars, Date, Headline, Text;
    }

    public class CatalogueServer
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        readonly HttpListener listener = new HttpListener();
        readonly List<string> devices = new List<string>();
        readonly List<string[]> specials = new List<string[]>(); // id, name, order
        readonly List<string> groups = new List<string>();
        readonly List<App> apps = new List<App>();
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly List<Comment> comments = new List<Comment>(); // newest first
        readonly object state = new object();

        /// <summary>Reads the catalogue: one record a line, its fields separated by tabs, the kind first.</summary>
        public CatalogueServer(string cataloguePath)
        {
            foreach (string line in File.ReadAllLines(cataloguePath))
            {
                if (line.Trim() == "" || line.StartsWith("#")) continue;
                string[] f = line.Split('\t');
                switch (f[0])
                {
                    case "device": devices.Add(f[1]); break;
                    case "special": specials.Add(new[] { f[1], f[2], f[3] }); break;
                    case "group": groups.Add(f[1]); break;
                    case "app":
                        apps.Add(new App
                        {
                            Id = f[1], Name = f[2], Version = f[3], Date = f[4], Uploader = f[5], Downloads = f[6], Rating = f[7],
                            Group = f[8], Device = f[9], SizeKb = int.Parse(f[10]), Screenshots = int.Parse(f[11]), Website = f[12],
                            Download = f[13] == "on", Description = f[14], Requirements = f.Length > 15 ? f[15] : ""
                        });
                        break;
                    case "user":
                        users[f[1]] = new User { Name = f[1], Password = f[2], Unread = int.Parse(f[3]), LastReminder = ParseDate(f[4]) };
                        break;
                    case "favorite": users[f[1]].Favorites.Add(f[2]); break;
                    case "comment":
                        comments.Add(new Comment { AppId = f[1], User = f[2], Stars = f[3], Date = f[4], Headline = f[5], Text = f[6] });
                        break;
                }
            }
            comments.Sort((a, b) => string.CompareOrdinal(b.Date, a.Date));
        }

        /// <summary>Listens on the port for any host name, since a proxied request names the real server.</summary>
        public void Start(int port)
        {
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            Thread t = new Thread(Listen);
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(Handle, ctx);
            }
        }

        void Handle(object o)
        {
            HttpListenerContext ctx = (HttpListenerContext)o;
            try
            {
                NameValueCollection q = ctx.Request.QueryString;
                string call = (q["A"] ?? q["Do"] ?? "").ToLowerInvariant();
                App app = apps.FirstOrDefault(a => a.Id == (q["ID"] ?? q["B"]));
                if (ctx.Request.Url.AbsolutePath.StartsWith("/icon/"))
                    Send(ctx, Picture(Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.Substring(6)), 64, 64));
                else if (call == "getappicon" && app != null)
                    Send(ctx, Picture(app.Name, 64, 64));
                else if (call == "getappscreenshot" && app != null && Int(q["C"]) < app.Screenshots)
                    Send(ctx, Picture(app.Name + " " + (Int(q["C"]) + 1) + "/" + app.Screenshots, 240, 320));
                else if (call == "getappdownload" && app != null)
                    SendDownload(ctx, app);
                else
                {
                    string host = "http://" + ctx.Request.Headers["Host"] + "/icon/";
                    string text;
                    lock (state) { text = Answer(call, q, app, host); }
                    Send(ctx, Encoding.UTF8.GetBytes(text));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ApiServer: " + e.Message);
                try { ctx.Response.Abort(); } catch (Exception) { }
            }
        }

        string Answer(string call, NameValueCollection q, App app, string iconUrl)
        {
            switch (call)
            {
                case "getappprofile":
                    if (app == null) return "error: no such app";
                    return Fields(app.Name, app.Id, app.Date, app.Uploader, app.Version, app.Description, app.Requirements, app.Device,
                        app.Group, app.Downloads, app.Rating, app.Screenshots.ToString(), app.Website, app.SizeKb.ToString());
                case "getdevices":
                    return Fields(devices.ToArray());
                case "getspecialgroups":
                    return Fields(Page(specials, q["B"], q["C"]).SelectMany(s => new[] { s[0], s[1], iconUrl + Uri.EscapeDataString(s[1]) }).ToArray());
                case "getgroups":
                    return Fields(Page(groups, q["B"], q["C"]).SelectMany(g => new[] { g, iconUrl + Uri.EscapeDataString(g), apps.Count(a => a.Group == g).ToString() }).ToArray());
                case "getapplist":
                    return Rows(Page(ForDevice(GroupApps(q["G"]), q["D"]), q["In"], q["C"]));
                case "doappsearch":
                    string term = q["S"] ?? "";
                    return Rows(Page(ForDevice(apps.Where(a => Holds(a.Name, term) || Holds(a.Description, term)), q["D"]), q["In"], q["C"]));
                case "checklogin":
                    User u;
                    return (users.TryGetValue(q["B"] ?? "", out u) && u.Password == q["C"]).ToString();
                case "getcomments":
                    string id = q["B"];
                    return Fields(Page(comments.Where(c => c.AppId == id), q["C"], q["D"]).SelectMany(c => new[] { c.User, c.Headline, c.Text, c.Stars, c.Date }).ToArray());
            }

            // Calls that carry a login
            string[] login = call == "getfavorite" ? new[] { q["U"], q["P"] } : call == "setcomment" ? new[] { q["C"], q["D"] } : new[] { q["B"], q["C"] };
            User user;
            if (!users.TryGetValue(login[0] ?? "", out user) || Md5(user.Password) != login[1])
                return "error: wrong user name or password";
            string appId = q["D"];
            switch (call)
            {
                case "getfavorite":
                    return Rows(user.Favorites.Select(f => apps.First(a => a.Id == f)));
                case "checkfavoriteupdate":
                    List<App> updated = user.Favorites.Select(f => apps.First(a => a.Id == f)).Where(a => ParseDate(a.Date) > user.LastReminder).ToList();
                    return updated.Count == 0 ? "False" : Rows(updated);
                case "dofavoriteupdate":
                    user.LastReminder = DateTime.Now;
                    return "True";
                case "getmessagecount":
                    return Fields(user.Unread.ToString());
                case "checkfavoriteapp":
                    return user.Favorites.Contains(appId).ToString();
                case "setfavorite":
                    if (!user.Favorites.Contains(appId) && apps.Any(a => a.Id == appId)) user.Favorites.Add(appId);
                    return "True";
                case "delfavorite":
                    user.Favorites.Remove(appId);
                    return "True";
                case "setcomment":
                    if (app == null) return "error: no such app";
                    comments.Insert(0, new Comment { AppId = app.Id, User = user.Name, Stars = q["E"], Date = DateTime.Now.ToString(DateFormat), Headline = q["G"], Text = q["F"] });
                    return "True";
            }
            return "error: unknown call " + call;
        }

        IEnumerable<App> GroupApps(string group)
        {
            string[] special = specials.FirstOrDefault(s => s[0] == group);
            if (special == null) return apps.Where(a => a.Group == group);
            switch (special[2])
            {
                case "rating": return apps.OrderByDescending(a => double.Parse(a.Rating, CultureInfo.InvariantCulture));
                case "downloads": return apps.OrderByDescending(a => int.Parse(a.Downloads));
                default: return apps.OrderByDescending(a => a.Date);
            }
        }

        static IEnumerable<App> ForDevice(IEnumerable<App> list, string device)
        {
            return string.IsNullOrEmpty(device) ? list : list.Where(a => a.Device == device);
        }

        static IEnumerable<T> Page<T>(IEnumerable<T> list, string offset, string count)
        {
            return list.Skip(Int(offset)).Take(count == null ? int.MaxValue : Int(count));
        }

        static bool Holds(string text, string term)
        {
            return text.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static int Int(string s)
        {
            int i;
            return int.TryParse(s, out i) ? i : 0;
        }

        static DateTime ParseDate(string s)
        {
            return DateTime.ParseExact(s, DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>Each field followed by "?=", the last one too.</summary>
        static string Fields(params string[] fields)
        {
            return string.Concat(fields.Select(f => f + "?="));
        }

        static string Rows(IEnumerable<App> list)
        {
            return Fields(list.SelectMany(a => new[] { a.Id, a.Name, a.Version, a.Date, a.Uploader, a.Downloads, a.Rating }).ToArray());
        }

        /// <summary>The password's MD5 as the client writes it: upper-case hex pairs joined by '-'.</summary>
        static string Md5(string password)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        /// <summary>A PNG: the text on a square coloured after it.</summary>
        static byte[] Picture(string text, int width, int height)
        {
            int hash = text.Aggregate(17, (h, c) => h * 31 + c);
            using (Bitmap b = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(b))
            using (Font font = new Font(FontFamily.GenericSansSerif, width / 8f, FontStyle.Bold))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.FromArgb(255, 60 + (hash & 0x7f), 60 + ((hash >> 8) & 0x7f), 60 + ((hash >> 16) & 0x7f)));
                StringFormat f = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString(text, font, Brushes.White, new RectangleF(0, 0, width, height), f);
                b.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        static void Send(HttpListenerContext ctx, byte[] body)
        {
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// The app's .cab: as many kb as its size, sent at about 1.6 MB/s so that progress shows; an app
        /// whose download is turned off gets no file.
        /// </summary>
        static void SendDownload(HttpListenerContext ctx, App app)
        {
            long total = app.Download ? app.SizeKb * 1024L : 0;
            ctx.Response.ContentLength64 = total;
            byte[] chunk = new byte[32768];
            Encoding.ASCII.GetBytes("MSCF").CopyTo(chunk, 0);
            for (long sent = 0; sent < total; sent += chunk.Length)
            {
                ctx.Response.OutputStream.Write(chunk, 0, (int)Math.Min(chunk.Length, total - sent));
                Thread.Sleep(20);
            }
            ctx.Response.Close();
        }
    }
}
