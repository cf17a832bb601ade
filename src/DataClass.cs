/*
 * Shared helper for the forms. It fetches text and images over HTTP, keeps resized images as JPEG
 * files in a cache folder under the program folder, and reads and writes per-user settings under
 * one registry key. Each instance reads the debug flag once in its constructor, so DebugLog
 * tracing follows the registry value as it was when that instance was made. Network and file
 * failures are mostly caught and turned into a message box plus a fallback value: "error", a
 * placeholder image, a default folder or zero.
 */
using System;
using System.Text;
using System.Net;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO.Compression;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Cryptography;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WMClient
{
    class DataClass
    {
        /// <summary>
        /// Ends in '?', so DownloadString appends its query text directly as the request's query
        /// string.
        /// </summary>
        public static string HTTP = "http://api.service.example/API.aspx?";
        /// <summary>
        /// Registry.CurrentUser converts to its full key name, which gives an absolute key path
        /// that the static Registry.GetValue and SetValue calls accept, both here and in
        /// FormSettings.
        /// </summary>
        public static string RegistryPath= Registry.CurrentUser + "\\Software\\XDAMarket\\";
        /// <summary>
        /// The cache, Downloads and Favorites folders, settings.ini and debug.log are all placed
        /// under this folder.
        /// </summary>
        public static string ApplicationStartupDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Set once in the constructor; a later DebugApp(bool) call changes the registry but not
        /// this field.
        /// </summary>
        bool DebugMode;
        public DataClass()
        {
            DebugMode = DebugApp();
        }

        /// <summary>
        /// Uses cache as the file name stem in the cache folder. If that file exists it is read
        /// instead of downloading. A fresh download is resized first and, when cache is non-empty,
        /// saved as JPEG so later calls skip the network.
        /// </summary>
        public Bitmap GetImage(string url,string cache,int Width,int Height)
        {
            try
            {
                Bitmap BitResponse;
                if (!Directory.Exists(ApplicationStartupDir + "\\cache")) { Directory.CreateDirectory(ApplicationStartupDir + "\\cache"); }
                if (!File.Exists(ApplicationStartupDir + "\\cache\\" + cache + ".tmp"))
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                    BitResponse = new Bitmap(resp.GetResponseStream());
                    resp.Close();
                    if (cache != "")
                    {
                        BitResponse = Resize(BitResponse, Width, Height);
                        using (FileStream fs = File.Create(ApplicationStartupDir + "\\cache\\" + cache + ".tmp"))
                        {
                            BitResponse.Save(fs, ImageFormat.Jpeg);
                        }
                    }
                    else
                    {
                        BitResponse = Resize(BitResponse, Width, Height);
                    }
                }
                else
                {
                    FileInfo f = new FileInfo(ApplicationStartupDir + "\\cache\\" + cache + ".tmp");
                    // A file of 5 bytes or less is deleted and the method calls itself; with the
                    // file gone, that call takes the download branch.
                    if (f.Length > 5)
                    {
                        // A copy of the decoded JPEG: Mono's WinForms paints no JPEG-decoded bitmap.
                        BitResponse = new Bitmap(Image.FromStream(new MemoryStream(File.ReadAllBytes(ApplicationStartupDir + "\\cache\\" + cache + ".tmp"))));
                    }
                    else
                    {
                        File.Delete(ApplicationStartupDir + "\\cache\\" + cache + ".tmp");
                        BitResponse = GetImage(url, cache, Width, Height);
                    }
                }
                return BitResponse;
            }
            catch (Exception e)
            {
                // OutOfMemoryException gets no message or log, but every failure still returns the
                // placeholder resource at the requested size.
                if (!(e is OutOfMemoryException))
                {
                    MessageBox.Show(e.Message, "Error while getting image");
                    if (DebugMode) { DebugLog("DC:GetImage() error:" + e.Message); }
                }
                return Resize(new Bitmap(Properties.Resources.i_none), Width, Height);
            }
        }

        /// <summary>
        /// Stretches B to exactly Width x Height without keeping its aspect ratio, for example
        /// 100x80 drawn into 50x50. When a new bitmap is made, B is disposed, so callers must use
        /// only the returned bitmap. If a target dimension is zero or the size already matches, B
        /// itself comes back.
        /// </summary>
        private Bitmap Resize(Bitmap B, int Width, int Height)
        {
            if (Width == 0 | Height == 0)
            {
                return B;
            }
            if (!(B.Width == Width) | !(B.Height == Height))
            {
                Bitmap bt = new Bitmap(Width, Height);
                Graphics g = Graphics.FromImage(bt);
                g.DrawImage(B, new Rectangle(0, 0, Width, Height), new Rectangle(0, 0, B.Width, B.Height), GraphicsUnit.Pixel);
                B.Dispose();
                return bt;
            }
            return B;
        }

        /// <summary>
        /// Sends a GET with a 15 second timeout and returns the body decoded as UTF-8. A body
        /// starting with "error:" and any exception both show a message box and return the literal
        /// "error", so callers treat them alike.
        /// </summary>
        public string DownloadString(string Query)
        {
            HttpWebResponse resp = null;
            try
            {
                // Masks the C parameter's value before logging, so "A=x&C=secret&D=1" is logged as
                // "A=x&C=***&D=1".
                if (DebugMode) { DebugLog("DC:DLstring() init: " + Regex.Replace(Query, "(&C=)[^&]*", "$1***")); }
                string url = HTTP + Query;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 15000;
                resp = (HttpWebResponse)req.GetResponse();
                Stream stream = resp.GetResponseStream();
                if (DebugMode) { DebugLog("DC:DLstring() Has Stream"); }
                byte[] buffer = new byte[512];
                int ret = buffer.Length;
                MemoryStream oStream = new MemoryStream();
                oStream.Capacity = 1;

                // Read returning 0 marks the end of the response stream.
                while (ret != 0)
                {
                    ret = stream.Read(buffer, 0, buffer.Length);
                    oStream.Write(buffer, 0, ret);
                }
                byte[] b = oStream.ToArray();
                oStream.Flush();
                oStream.Close();
                stream.Flush();
                stream.Close();
                string res = Encoding.UTF8.GetString(b, 0, b.Length);
                if (DebugMode) { DebugLog("DC:DLstring() Resp:" + res); }

                if (res.StartsWith("error:"))
                {
                    MessageBox.Show(res, "Error response");
                    return "error";
                }
                else
                {
                    return res;
                }
            }
            catch (Exception e)
            {
                if (resp != null) { resp.Close(); }
                MessageBox.Show(e.Message + Environment.NewLine, "Error while connecting");
                return "error";
            }
        }

        /// <summary>
        /// Returns the DLDir registry value, always ending in a backslash, so "D:\Dl" becomes
        /// "D:\Dl\". With no value stored it creates and returns the Downloads folder under the
        /// program folder. If the registry read throws, that same path is returned without being
        /// created.
        /// </summary>
        public string GetDownloadDir()
        {
            try
            {
                string Val = (string)Registry.GetValue(RegistryPath, "DLDir", null);

                if (Val == null)
                {
                    Directory.CreateDirectory(ApplicationStartupDir + "\\Downloads\\");
                    return ApplicationStartupDir + "\\Downloads\\";
                }
                if (!Val.EndsWith("\\"))
                {
                    Val += "\\";
                }
                return Val;
            }
            catch
            {
                return ApplicationStartupDir + "\\Downloads\\";
            }
        }


        public string GetFavoritesPath()
        {
            return ApplicationStartupDir + "\\Favorites\\";
        }

        public float GetTextHeight(int WidthControl, string Text, Font font)
        {
            try
            {
                string[] Lines = Text.Split(new char[]{'\r','\n'});
                int LineCount = 0;
                Graphics graph = Graphics.FromImage(new Bitmap(1, 1));
                foreach (string Line in Lines)
                {
                    SizeF measure = graph.MeasureString(Line, font);
                    LineCount += (int)measure.Width / (WidthControl - 5) + ((measure.Width % (WidthControl - 5) == 0) ? 0 : 1);
                }
                int adjust = GetCorrection();
                return LineCount * (graph.MeasureString("W", font).Height + adjust);
            }
            catch (Exception e)
            {
                // Any failure, including integer division by zero when WidthControl is 5, falls
                // back to a fixed height of 50.
                MessageBox.Show("TextHeight:" + e.Message, "Error");
                return 50;
            }
        }

        /// <summary>
        /// Lines in settings.ini have the form "WIDTHxHEIGHT-N". The first line containing the
        /// primary screen's size yields the integer after its last '-', so a 480x640 screen gives
        /// 4. No match, an unparsable number or any I/O error gives 0.
        /// </summary>
        public int GetCorrection()
        {
            try
            {
                if (File.Exists(ApplicationStartupDir + "\\settings.ini"))
                {
                    int ScreenHeight = Screen.PrimaryScreen.Bounds.Height;
                    int ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
                    StreamReader stream = new StreamReader(ApplicationStartupDir + "\\settings.ini");
                    string Response = stream.ReadToEnd();
                    stream.Close();
                    string[] Lines = Response.Split("\r\n".ToCharArray());
                    foreach (string L in Lines)
                    {
                        if (L.Contains(ScreenWidth + "x" + ScreenHeight))
                        {
                            string[] spLine = L.Split("-".ToCharArray());
                            return Convert.ToInt32(spLine[spLine.Length - 1]);
                        }
                    }
                }
                else
                {
                    // Writes a default table and recurses once; the file now exists, so the second
                    // call takes the reading branch.
                    StreamWriter wr = new StreamWriter(ApplicationStartupDir + "\\settings.ini", true);
                    wr.WriteLine("480x800-6");
                    wr.WriteLine("480x640-4");
                    wr.WriteLine("480x480-4");
                    wr.WriteLine("240x320-3");
                    wr.Flush();
                    wr.Close();
                    return GetCorrection();
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Hashes the bytes in the system default code page and returns the 16-byte digest as
        /// uppercase hex pairs joined by dashes; null gives null.
        /// </summary>
        public string ToMD5(string S)
        {
            if (S != null)
            {
                MD5 Cs = new MD5CryptoServiceProvider();
                byte[] Str = Encoding.Default.GetBytes(S);
                return BitConverter.ToString(Cs.ComputeHash(Str));
            }
            else { return null; }
        }

        /// <summary>
        /// The password is decrypted with the current user's DPAPI scope, matching
        /// FormSettings.SaveLogin. A failure stops the reads at that point, and empty results
        /// become null. With MD5 true, the password is replaced by its ToMD5 hash, which stays null
        /// when no password exists.
        /// </summary>
        public string[] GetLogin(bool MD5)
        {
            string pass = "";
            string user = "";
            try
            {
                user = Registry.GetValue(RegistryPath, "ulogin", "").ToString();
                pass = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Registry.GetValue(RegistryPath, "plogin", "").ToString()), null, DataProtectionScope.CurrentUser));
            }
            catch { }
            if (user == "") { user = null; }
            if (pass == "") { pass = null; }
            if (MD5)
            {
                return new string[] { user, ToMD5(pass) };
            }
            else
            {
                return new string[] { user, pass };
            }
        }

        /// <summary>
        /// A missing or unparsable fstart value leaves the default true until IsFirstStart(false)
        /// stores "False".
        /// </summary>
        public bool IsFirstStart()
        {
            bool r = true;
            try
            {
                string Resp = Registry.GetValue(RegistryPath, "fstart", "").ToString();
                r = Convert.ToBoolean(Resp);
            }
            catch { }

            return r;
        }

        public void IsFirstStart(bool Set)
        {
            try
            {
                Registry.SetValue(RegistryPath, "fstart", Set.ToString());
            }
            catch { }
        }

        /// <summary>
        /// A non-empty S is stored under Ad and "" is returned. An empty S returns the stored
        /// value, or "" if it can't be read.
        /// </summary>
        public string ShowAd(string S)
        {
            if (S != "")
            {
                try
                {
                    Registry.SetValue(RegistryPath, "Ad", S);
                }
                catch { }
            }
            else
            {
                string r = "";
                try
                {
                    r = Registry.GetValue(RegistryPath, "Ad", "").ToString();
                }
                catch { }
                return r;
            }
            return "";
        }

        public string Changelog()
        {
            string r = "1.0.0.3" + Environment.NewLine;
            r += "Loading progress, threading improvement";
            return r;
        }

        public bool DebugApp()
        {
            bool Response = false;
            try
            {
                string Value = Registry.GetValue(RegistryPath, "debug", "").ToString();
                Response = Convert.ToBoolean(Value);
            }
            catch { }
            return Response;
        }

        public void DebugApp(bool Set)
        {
            try
            {
                Registry.SetValue(RegistryPath, "debug", Set.ToString());
            }
            catch { }
        }

        /// <summary>
        /// Catches nothing, so a write failure reaches the caller.
        /// </summary>
        public void DebugLog(string Log)
        {
            StreamWriter wr = new StreamWriter(ApplicationStartupDir + "\\debug.log", true);
            wr.WriteLine(DateTime.Now.ToString() + " - " + Log);
            wr.Flush();
            wr.Close();
        }

        /// <summary>
        /// Text that can't be parsed returns the current time shifted 2010 years back instead of
        /// throwing.
        /// </summary>
        public DateTime ConvertDate(string Resp)
        {
            try
            {
                return Convert.ToDateTime(Resp, CultureInfo.CreateSpecificCulture("en"));
            }
            catch
            {
                return DateTime.Now.AddYears(-2010);
            }
        }
    }
}
