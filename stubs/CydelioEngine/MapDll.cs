/*
 * Stand-in for the Cydelio mapping engine (a native Windows library that no registry serves): the
 * entry points the managed Cydelio wrappers call, with the same handle / pointer / "|" text
 * conventions. It works on the plain map data of MapData.cs. What it does:
 * - licence: SetKey is kept, but the key check always refuses (IsConnectedLocal answers
 *   mvCONNECT_INVALID_KEY);
 * - maps: plain 2D drawing of the streets, their names and the current routes into a bitmap, copied
 *   into the caller's device context with Graphics.FromHdc (SetDoubleBuffer and Set3D are kept but
 *   change nothing);
 * - address file: parsing, address search by parts, and nearest address to a point;
 * - spatial hit test on the streets (data source 666), speed zones (school zones on school days
 *   8:00-9:30 and 14:30-16:00), tracking of the applications' GPS positions and a mailbox;
 * - navigation: shortest routes over the street graph with turns, nearest-neighbour stop order,
 *   and progress along the route as the application's GPS position moves;
 * - speech: espeak-ng writes each text to a WAV file in $CYDELIO_SPEECH_DIR (default: the temp
 *   folder's cydelio-speech) when it is installed; the text is always written to the console.
 * Queries run on the thread pool; an object is ready when its last query is done, and "has new
 * data" once until read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CydelioEngine
{
    public static unsafe class MapDll
    {
        public const int EngineVersion = 20190601;
        const int InvalidKey = 4;
        const int RoadsDataSource = 666;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        class Obj
        {
            public int Id, AppId;
            public volatile bool Busy, NewData;
            public readonly ManualResetEvent Done = new ManualResetEvent(true);
            public string Result = string.Empty;
            public IntPtr Buffer;
        }

        class App : Obj
        {
            public string User, Key;
            public int Inits;
            public bool HasPos;
            public Pt Pos;
            public int Kmh, Heading, Altitude;
            public DateTime PosTime, SpeakingUntil;
        }

        class Map : Obj
        {
            public string Skin = "SkinDay.ini", CustomSkin;
            public double Lon, Lat, Zoom = 3, Rotation;
            public bool DoubleBuffer, ThreeD;
            public Bitmap Frame;
            public double FrameLon, FrameLat, FrameZoom = 3, FrameRotation;
        }

        class Turn
        {
            public Pt Pt;
            public int Type;
            public string Street;
            public double At, Mins, MinsAt;
        }

        class Navigate : Obj
        {
            public int DataSource;
            public bool Tracking, NewProgress;
            public readonly Dictionary<int, int> Params = new Dictionary<int, int>();
            public List<Pt> Route;
            public List<double> RouteMins;
            public List<Turn> Turns;
            public string Progress = string.Empty;
            public int LastNextTurn = -1;
            public double LastAlong;
        }

        class Spatial : Obj { public bool PreferRemote; public string LastHits = string.Empty; }
        class SpeedAlert : Obj { public bool Tracking; }
        class Tracking : Obj { public int DataSource; }

        class Mail { public int Device, Type, Sender, ValidUntil, Time; public string Text; public bool Read; }

        static readonly Dictionary<int, Obj> s_objs = new Dictionary<int, Obj>();
        static readonly Dictionary<string, string> s_ini = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<int, List<string>> s_manualDs = new Dictionary<int, List<string>>();
        static readonly List<Mail> s_mail = new List<Mail>();
        static int s_nextId = 1, s_speechCount;

        #region plumbing

        static string Str(byte[] b)
        {
            if (b == null) return string.Empty;
            int n = Array.IndexOf(b, (byte)0);
            return Encoding.UTF8.GetString(b, 0, n < 0 ? b.Length : n);
        }

        static string F(double d) { return d.ToString("0.#######", Inv); }

        static string Clean(string s) { return (s ?? string.Empty).Replace('|', ' ').Replace('\n', ' ').Replace('\r', ' '); }

        static int Add(Obj o, int appId)
        {
            lock (s_objs) { o.Id = s_nextId++; o.AppId = appId; s_objs[o.Id] = o; }
            return o.Id;
        }

        static T Get<T>(int id) where T : Obj
        {
            Obj o;
            lock (s_objs) { s_objs.TryGetValue(id, out o); }
            T t = o as T;
            if (t == null) throw new ArgumentException("Invalid Cydelio handle " + id);
            return t;
        }

        static List<T> All<T>() where T : Obj
        {
            lock (s_objs) { return s_objs.Values.OfType<T>().ToList(); }
        }

        static MapData Data()
        {
            string path;
            lock (s_ini) { s_ini.TryGetValue("Mapping/DataPath", out path); }
            if (string.IsNullOrEmpty(path)) return null;
            if (Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
            return MapData.Load(path.TrimEnd('/', '\\'));
        }

        static void Run(Obj o, Func<string> work)
        {
            o.Busy = true;
            o.Done.Reset();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string r;
                try { r = work(); }
                catch (Exception e) { Console.WriteLine("Cydelio stand-in: " + e); r = string.Empty; }
                o.Result = r;
                o.Busy = false;
                o.NewData = true;
                o.Done.Set();
            });
        }

        static byte* Text(Obj o, string s)
        {
            lock (o)
            {
                if (o.Buffer != IntPtr.Zero) Marshal.FreeHGlobal(o.Buffer);
                byte[] b = Encoding.UTF8.GetBytes(s ?? string.Empty);
                o.Buffer = Marshal.AllocHGlobal(b.Length + 1);
                Marshal.Copy(b, 0, o.Buffer, b.Length);
                ((byte*)o.Buffer)[b.Length] = 0;
                return (byte*)o.Buffer;
            }
        }

        public static int IsReady(int id) { return Get<Obj>(id).Busy ? 0 : 1; }

        public static int WaitForReady(int id, int ms) { return Get<Obj>(id).Done.WaitOne(ms) ? 1 : 0; }

        public static int HasNewData(int id)
        {
            Obj o = Get<Obj>(id);
            if (!o.NewData) return 0;
            o.NewData = false;
            return 1;
        }

        public static byte* GetResult(int id)
        {
            Obj o = Get<Obj>(id);
            o.NewData = false;
            return Text(o, o.Busy ? string.Empty : o.Result);
        }

        public static void Free(int id)
        {
            Obj o;
            lock (s_objs) { if (s_objs.TryGetValue(id, out o)) s_objs.Remove(id); }
            if (o != null && o.Buffer != IntPtr.Zero)
                lock (o) { Marshal.FreeHGlobal(o.Buffer); o.Buffer = IntPtr.Zero; }
        }

        #endregion

        #region application

        public static int AllocateMapApp() { return Add(new App(), -1); }
        public static void FreeMapApp(int id) { Free(id); }
        public static int GetVersion(int id) { return EngineVersion; }

        public static void SetIniValue(int id, byte[] section, byte[] key, byte[] value)
        {
            lock (s_ini) { s_ini[Str(section) + "/" + Str(key)] = Str(value); }
        }

        public static void SetKey(int id, byte[] user, byte[] key, int n)
        {
            App a = Get<App>(id);
            a.User = Str(user);
            a.Key = Str(key);
        }

        public static void InitLocal(int id) { Get<App>(id).Inits++; }
        public static void UnInitLocal(int id) { App a = Get<App>(id); if (a.Inits > 0) a.Inits--; }
        public static void Shutdown(int id) { Get<App>(id).Inits = 0; }

        // No key is valid for this stand-in.
        public static int IsConnectedLocal(int id) { Get<App>(id); return InvalidKey; }

        public static byte* GetLicenseLatLongRect(int id)
        {
            MapData d = Data();
            return Text(Get<App>(id), d == null ? string.Empty :
                F(d.MinLon) + "|" + F(d.MaxLat) + "|" + F(d.MaxLon) + "|" + F(d.MinLat));
        }

        public static void Speak(int id, byte[] text)
        {
            App a = Get<App>(id);
            string s = Str(text).Trim();
            Console.WriteLine("Cydelio speech: " + s);
            a.SpeakingUntil = DateTime.Now.AddSeconds(0.5 + 0.4 * s.Split(' ').Length);
            string espeak = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator)
                .Select(p => Path.Combine(p, "espeak-ng")).FirstOrDefault(File.Exists);
            if (espeak == null || s.Length == 0)
                return;
            string dir = Environment.GetEnvironmentVariable("CYDELIO_SPEECH_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "cydelio-speech");
            Directory.CreateDirectory(dir);
            string wav = Path.Combine(dir, string.Format("speech-{0}-{1}.wav", DateTime.Now.ToString("yyyyMMdd-HHmmss", Inv), Interlocked.Increment(ref s_speechCount)));
            string tmp = wav + ".part";
            try
            {
                var psi = new ProcessStartInfo(espeak, "-w \"" + tmp + "\" \"" + s.Replace("\"", "'") + "\"") { UseShellExecute = false, CreateNoWindow = true };
                using (Process p = Process.Start(psi))
                    p.WaitForExit(20000);
                File.Move(tmp, wav);
                // 16-bit mono at 22050 Hz after a 44-byte header.
                a.SpeakingUntil = DateTime.Now.AddSeconds((new FileInfo(wav).Length - 44) / 44100.0);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cydelio speech: espeak-ng failed: " + e.Message);
            }
        }

        public static int IsSpeaking(int id) { return DateTime.Now < Get<App>(id).SpeakingUntil ? 1 : 0; }

        public static void SetGPSPos(int id, double* lon, double* lat, int kmh, int heading, int altitude)
        {
            App a = Get<App>(id);
            a.Pos = new Pt(*lon, *lat);
            a.Kmh = kmh; a.Heading = heading; a.Altitude = altitude;
            a.PosTime = DateTime.Now;
            a.HasPos = true;
            foreach (Navigate n in All<Navigate>().Where(n => n.AppId == id && n.Tracking))
                UpdateProgress(n, a.Pos);
            foreach (SpeedAlert s in All<SpeedAlert>().Where(s => s.Tracking))
            {
                double x = *lon, y = *lat;
                GetSpeedZone(s.Id, &x, &y, heading, (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            }
        }

        #endregion

        #region map drawing

        public static int AllocateMap(int appId) { return Add(new Map(), appId); }
        public static void SetDoubleBuffer(int id, int on) { Get<Map>(id).DoubleBuffer = on != 0; }
        public static void Set3D(int id, int on) { Get<Map>(id).ThreeD = on != 0; }

        public static void SetSkin(int id, byte[] skin, byte[] customSkin)
        {
            Map m = Get<Map>(id);
            m.Skin = Str(skin);
            m.CustomSkin = Str(customSkin);
        }

        public static void MoveCenter(int id, double* lon, double* lat)
        {
            Map m = Get<Map>(id);
            m.Lon = *lon; m.Lat = *lat;
        }

        public static void SetZoomLevel(int id, double zoom, double* lon, double* lat)
        {
            Map m = Get<Map>(id);
            m.Zoom = zoom; m.Lon = *lon; m.Lat = *lat;
        }

        public static void SetRotation(int id, double radians) { Get<Map>(id).Rotation = radians; }

        /// <summary>
        /// The projection of a frame: metres east and north of the centre, divided by the zoom level
        /// (metres a pixel), turned clockwise by the rotation, about the frame's middle.
        /// </summary>
        static PointF Project(double lon0, double lat0, double zoom, double rot, int w, int h, Pt p)
        {
            double ex = (p.Lon - lon0) * Math.Cos(lat0 * Math.PI / 180) * Geo.MetresPerDegree / zoom;
            double ny = -(p.Lat - lat0) * Geo.MetresPerDegree / zoom;
            double c = Math.Cos(rot), s = Math.Sin(rot);
            return new PointF((float)(w / 2.0 + ex * c - ny * s), (float)(h / 2.0 + ex * s + ny * c));
        }

        static Dictionary<string, Color> ReadSkin(string file)
        {
            var colours = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);
            if (file == null || !File.Exists(file)) return colours;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith(";"))
                    try { colours[line.Substring(0, eq).Trim()] = ColorTranslator.FromHtml(line.Substring(eq + 1).Trim()); }
                    catch (Exception) { }
            }
            return colours;
        }

        public static void DrawMap(int id, int width, int height)
        {
            Map m = Get<Map>(id);
            double lon = m.Lon, lat = m.Lat, zoom = m.Zoom <= 0 ? 1 : m.Zoom, rot = m.Rotation;
            string skin = m.Skin, custom = m.CustomSkin;
            Run(m, () =>
            {
                MapData d = Data();
                string dataPath = null;
                lock (s_ini) { s_ini.TryGetValue("Mapping/DataPath", out dataPath); }
                Func<string, string> skinFile = n => string.IsNullOrEmpty(dataPath) || string.IsNullOrEmpty(n) ? null :
                    Path.Combine(dataPath.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar), n);
                var colours = ReadSkin(skinFile(skin));
                foreach (var kv in ReadSkin(skinFile(custom))) colours[kv.Key] = kv.Value;
                Func<string, Color, Color> col = (n, def) => colours.ContainsKey(n) ? colours[n] : def;

                Bitmap bmp = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
                using (Graphics g = Graphics.FromImage(bmp))
                using (Pen casing = new Pen(col("RoadOutline", Color.Gray), 9))
                using (Pen road = new Pen(col("Road", Color.White), 7))
                using (Pen route = new Pen(Color.FromArgb(160, col("Route", Color.Blue)), 5))
                using (Brush label = new SolidBrush(col("Label", Color.Black)))
                using (Font font = new Font(FontFamily.GenericSansSerif, 9))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(col("Background", Color.FromArgb(242, 239, 233)));
                    Func<Pt, PointF> px = p => Project(lon, lat, zoom, rot, width, height, p);
                    if (d != null)
                    {
                        casing.LineJoin = road.LineJoin = route.LineJoin = LineJoin.Round;
                        foreach (Street st in d.Streets) g.DrawLines(casing, st.Pts.Select(px).ToArray());
                        foreach (Street st in d.Streets) g.DrawLines(road, st.Pts.Select(px).ToArray());
                        foreach (Navigate n in All<Navigate>().Where(n => n.AppId == m.AppId))
                        {
                            List<Pt> r = n.Route;
                            if (r != null && r.Count > 1) g.DrawLines(route, r.Select(px).ToArray());
                        }
                        foreach (Street st in d.Streets)
                        {
                            PointF a = px(Geo.At(st.Pts, st.Length * 0.3));
                            g.DrawString(st.Label, font, label, a.X + 6, a.Y + 6);
                        }
                    }
                }
                lock (m)
                {
                    if (m.Frame != null) m.Frame.Dispose();
                    m.Frame = bmp;
                    m.FrameLon = lon; m.FrameLat = lat; m.FrameZoom = zoom; m.FrameRotation = rot;
                }
                return string.Empty;
            });
        }

        public static void BlitMap(int id, IntPtr hdc, int x, int y)
        {
            Map m = Get<Map>(id);
            lock (m)
            {
                if (m.Frame == null) return;
                using (Graphics g = Graphics.FromHdc(hdc))
                    g.DrawImageUnscaled(m.Frame, x, y);
            }
        }

        public static void LatLongToGDI(int id, double* lon, double* lat, int* x, int* y)
        {
            Map m = Get<Map>(id);
            lock (m)
            {
                int w = m.Frame == null ? 0 : m.Frame.Width, h = m.Frame == null ? 0 : m.Frame.Height;
                PointF p = Project(m.FrameLon, m.FrameLat, m.FrameZoom, m.FrameRotation, w, h, new Pt(*lon, *lat));
                *x = (int)Math.Round(p.X);
                *y = (int)Math.Round(p.Y);
            }
        }

        #endregion

        #region address file

        static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"St","St"},{"Street","St"},{"Rd","Rd"},{"Road","Rd"},{"Ave","Ave"},{"Av","Ave"},{"Avenue","Ave"},
            {"Cres","Cres"},{"Crescent","Cres"},{"Dr","Dr"},{"Drive","Dr"},{"Pl","Pl"},{"Place","Pl"},
            {"La","La"},{"Lane","La"},{"Ct","Ct"},{"Court","Ct"},{"Pde","Pde"},{"Parade","Pde"},
            {"Hwy","Hwy"},{"Highway","Hwy"},{"Tce","Tce"},{"Terrace","Tce"},{"Cl","Cl"},{"Close","Cl"},{"Way","Way"}
        };
        static readonly string[] States = { "NSW", "VIC", "QLD", "SA", "WA", "TAS", "NT", "ACT" };

        public static int AllocateGNAF(int appId) { return Add(new Obj(), appId); }

        static string Line(string prefix, string number, Street st, int rank, Pt p)
        {
            return string.Join("|", Clean(prefix), Clean(number), st == null ? "" : st.Name, st == null ? "" : st.Type,
                st == null ? "" : st.Locality, st == null ? "" : st.State, rank.ToString(Inv), F(p == null ? 0 : p.Lon), F(p == null ? 0 : p.Lat)) + "\n";
        }

        /// <summary>
        /// "[prefix/]number street name type [locality] [state]", commas optional.
        /// </summary>
        public static byte* ParseAddress(int id, byte[] address)
        {
            string[] t = Str(address).Replace(",", " ").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int i = 0, end = t.Length;
            string prefix = "", number = "", name = "", type = "", locality = "", state = "";
            if (i < end && char.IsDigit(t[i][0]))
            {
                number = t[i++];
                int slash = number.IndexOf('/');
                if (slash >= 0) { prefix = number.Substring(0, slash); number = number.Substring(slash + 1); }
            }
            if (end > i && States.Contains(t[end - 1].ToUpperInvariant()))
                state = t[--end].ToUpperInvariant();
            int typeAt = -1;
            for (int k = i + 1; k < end; k++)
                if (Types.ContainsKey(t[k])) { typeAt = k; break; }
            if (typeAt > 0)
            {
                name = string.Join(" ", t, i, typeAt - i);
                type = Types[t[typeAt]];
                locality = string.Join(" ", t, typeAt + 1, end - typeAt - 1);
            }
            else
            {
                name = string.Join(" ", t, i, end - i);
            }
            return Text(Get<Obj>(id), string.Join("|", Clean(prefix), Clean(number), Clean(name), Clean(type), Clean(locality), Clean(state), "0", "0", "0") + "\n");
        }

        public static void LatLongToAddress(int id, double* lon, double* lat, byte[] street, int maxDistMetres)
        {
            Pt p = new Pt(*lon, *lat);
            string name = Str(street);
            Run(Get<Obj>(id), () =>
            {
                MapData d = Data();
                if (d == null) return string.Empty;
                Street best = null; double bestD = double.MaxValue, bestA = 0;
                foreach (Street st in d.Streets)
                {
                    if (name.Length > 0 && !st.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && !st.Label.Equals(name, StringComparison.OrdinalIgnoreCase))
                        continue;
                    double dist, along; int seg;
                    Geo.Nearest(p, st.Pts, out dist, out along, out seg);
                    if (dist < bestD) { bestD = dist; bestA = along; best = st; }
                }
                if (best == null || bestD > maxDistMetres) return string.Empty;
                int number = d.NumberAt(best, bestA);
                return Line("", number.ToString(Inv), best, 100, d.AddressPt(best, number));
            });
        }

        public static void GetMatches(int id, byte[] number, byte[] street, byte[] type, byte[] locality, byte[] state, int minRank, int exact, double* lon, double* lat)
        {
            string num = Str(number), name = Str(street), ty = Str(type), loc = Str(locality), stt = Str(state);
            Pt near = new Pt(*lon, *lat);
            Run(Get<Obj>(id), () =>
            {
                MapData d = Data();
                if (d == null || name.Length == 0) return string.Empty;
                var found = new List<Tuple<int, double, string>>();
                string digits = new string(num.TakeWhile(char.IsDigit).ToArray());
                foreach (Street st in d.Streets.Where(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                {
                    int rank = 100;
                    string t2;
                    if (ty.Length > 0 && !(Types.TryGetValue(ty, out t2) ? t2 : ty).Equals(st.Type, StringComparison.OrdinalIgnoreCase)) rank -= 10;
                    if (loc.Length > 0 && !loc.Equals(st.Locality, StringComparison.OrdinalIgnoreCase)) rank -= 10;
                    if (stt.Length > 0 && !stt.Equals(st.State, StringComparison.OrdinalIgnoreCase)) rank -= 5;
                    Pt p;
                    string n = digits;
                    if (digits.Length > 0)
                    {
                        int k = int.Parse(digits, Inv);
                        if (k < st.First || k > st.Last) continue;
                        p = d.AddressPt(st, k);
                    }
                    else
                    {
                        // The street alone: its middle.
                        rank -= 10;
                        p = Geo.At(st.Pts, st.Length / 2);
                    }
                    if (rank < minRank || (exact != 0 && rank < 100)) continue;
                    double dist = near.Lon == 0 && near.Lat == 0 ? 0 : Geo.Dist(near, p);
                    found.Add(Tuple.Create(rank, dist, Line("", n, st, rank, p)));
                }
                return string.Concat(found.OrderByDescending(f => f.Item1).ThenBy(f => f.Item2).Select(f => f.Item3));
            });
        }

        #endregion

        #region spatial, speed zones, tracking

        public static int AllocateSpatial(int appId) { return Add(new Spatial(), appId); }
        public static void SetSpatialPreferRemote(int id, int on) { Get<Spatial>(id).PreferRemote = on != 0; }

        public static void HitTest(int id, double* lon, double* lat, double* maxDist, int[] dsIds, int n, int closestOnly, int overallClosestOnly, int getPts)
        {
            Spatial sp = Get<Spatial>(id);
            Pt p = new Pt(*lon, *lat);
            double max = *maxDist;
            bool roads = dsIds.Take(n).Contains(RoadsDataSource);
            Run(sp, () =>
            {
                MapData d = Data();
                var hits = new List<Tuple<double, string>>();
                if (d != null && roads)
                    foreach (Street st in d.Streets)
                    {
                        double dist, along; int seg;
                        Pt q = Geo.Nearest(p, st.Pts, out dist, out along, out seg);
                        if (dist <= max)
                            hits.Add(Tuple.Create(dist, string.Join("|", RoadsDataSource.ToString(Inv), st.Label, F(dist), st.Index.ToString(Inv),
                                getPts != 0 ? F(q.Lon) : "0", getPts != 0 ? F(q.Lat) : "0") + "\n"));
                    }
                // All hits are in one data source, so "closest only" per source and overall agree.
                var list = hits.OrderBy(h => h.Item1).Select(h => h.Item2).Take(closestOnly != 0 || overallClosestOnly != 0 ? 1 : int.MaxValue);
                return sp.LastHits = string.Concat(list);
            });
        }

        public static void AddHitTestToManualDS(int id, int ds)
        {
            Spatial sp = Get<Spatial>(id);
            lock (s_manualDs)
            {
                if (!s_manualDs.ContainsKey(ds)) s_manualDs[ds] = new List<string>();
                s_manualDs[ds].AddRange(sp.LastHits.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        public static int AllocateSpeedAlert(int appId) { return Add(new SpeedAlert(), appId); }
        public static void SpeedAlertSetGPSTracking(int id, int on) { Get<SpeedAlert>(id).Tracking = on != 0; }
        public static int SpeedAlertGetGPSTracking(int id) { return Get<SpeedAlert>(id).Tracking ? 1 : 0; }

        public static void GetSpeedZone(int id, double* lon, double* lat, int heading, int time_t)
        {
            Pt p = new Pt(*lon, *lat);
            DateTime t = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time_t).ToLocalTime();
            Run(Get<SpeedAlert>(id), () =>
            {
                MapData d = Data();
                double dist = 0, along; Pt at;
                Street st = d == null ? null : d.NearestStreet(p, out dist, out along, out at);
                if (st == null || dist > 30) return string.Empty;
                double h = t.TimeOfDay.TotalHours;
                bool schoolTime = t.DayOfWeek != DayOfWeek.Saturday && t.DayOfWeek != DayOfWeek.Sunday &&
                    ((h >= 8 && h < 9.5) || (h >= 14.5 && h < 16));
                // Zone type 1 is a school zone: 40 km/h during school times, otherwise the street's speed.
                if (st.ZoneType == 1)
                    return schoolTime ? "40|1\n" : st.SpeedKmh.ToString(Inv) + "|0\n";
                return st.SpeedKmh.ToString(Inv) + "|" + st.ZoneType.ToString(Inv) + "\n";
            });
        }

        public static int AllocateTracking(int appId) { return Add(new Tracking(), appId); }
        public static void SetTrackingDataSource(int id, int ds) { Get<Tracking>(id).DataSource = ds; }

        static int TimeT(DateTime t) { return (int)(t.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

        /// <summary>Every application with a GPS position is a tracked object.</summary>
        public static void GetTrackedObjects(int id)
        {
            Run(Get<Tracking>(id), () => string.Concat(All<App>().Where(a => a.HasPos).Select(a => string.Join("|",
                a.Id.ToString(Inv), "Vehicle " + a.Id.ToString(Inv), TimeT(a.PosTime).ToString(Inv), F(a.Pos.Lon), F(a.Pos.Lat),
                a.Kmh.ToString(Inv), a.Heading.ToString(Inv), "1") + "\n")));
        }

        public static void AddMailbox(int id, int deviceId, int msgType, byte[] text, int validUntil)
        {
            Tracking tr = Get<Tracking>(id);
            string s = Clean(Str(text));
            lock (s_mail)
                s_mail.Add(new Mail { Device = deviceId, Type = msgType, Text = s.Length > 140 ? s.Substring(0, 140) : s, ValidUntil = validUntil, Sender = tr.Id, Time = TimeT(DateTime.Now) });
        }

        /// <summary>The unread messages that have not expired; they are read from then on.</summary>
        public static void GetMailbox(int id)
        {
            Run(Get<Tracking>(id), () =>
            {
                var sb = new StringBuilder();
                int now = TimeT(DateTime.Now);
                lock (s_mail)
                    foreach (Mail m in s_mail.Where(m => !m.Read && m.ValidUntil > now))
                    {
                        m.Read = true;
                        sb.Append(string.Join("|", m.Type.ToString(Inv), m.Text, m.Time.ToString(Inv), m.Sender.ToString(Inv)) + "\n");
                    }
                return sb.ToString();
            });
        }

        #endregion

        #region navigation

        public static int AllocateNavigate(int appId) { return Add(new Navigate(), appId); }
        public static void SetNavigateDataSource(int id, int ds) { Get<Navigate>(id).DataSource = ds; }
        public static void SetNavigateTracking(int id, int on) { Get<Navigate>(id).Tracking = on != 0; }

        public static int GetNavigateParam(int id, int param)
        {
            int v;
            return Get<Navigate>(id).Params.TryGetValue(param, out v) ? v : 0;
        }

        public static void SetNavigateParam(int id, int param, int value) { Get<Navigate>(id).Params[param] = value; }

        static List<Pt> Pts(double[] lonLats, int n)
        {
            var pts = new List<Pt>();
            for (int i = 0; i < n; i++) pts.Add(new Pt(lonLats[2 * i], lonLats[2 * i + 1]));
            return pts;
        }

        static double RouteLength(MapData d, Pt a, Pt b)
        {
            var path = d == null ? null : d.Route(a, b);
            if (path == null || path.Count == 0) return Geo.Dist(a, b);
            double len = 0;
            for (int i = 1; i < path.Count; i++) len += Geo.Dist(path[i - 1].Key, path[i].Key);
            return len;
        }

        /// <summary>
        /// Nearest neighbour along the streets, from the first stop, which stays first.
        /// </summary>
        public static void Optimise(int id, double[] lonLats, int n)
        {
            List<Pt> pts = Pts(lonLats, n);
            Run(Get<Navigate>(id), () =>
            {
                MapData d = Data();
                int[] order = new int[pts.Count];
                var left = Enumerable.Range(1, pts.Count - 1).ToList();
                int at = 0;
                for (int k = 1; k < pts.Count; k++)
                {
                    int next = left.OrderBy(j => RouteLength(d, pts[at], pts[j])).First();
                    left.Remove(next);
                    order[next] = k;
                    at = next;
                }
                return string.Concat(pts.Select((p, i) => F(p.Lon) + "|" + F(p.Lat) + "|" + order[i].ToString(Inv) + "\n"));
            });
        }

        static int TurnType(double delta)
        {
            double a = Math.Abs(delta);
            if (a <= 20) return 1;                     // straight
            if (a > 150) return 6;                     // u-turn
            if (a <= 60) return delta > 0 ? 4 : 5;     // veer right / left
            return delta > 0 ? 3 : 2;                  // right / left
        }

        public static void SetRoute(int id, double[] lonLats, int n, byte[] labels)
        {
            Navigate nav = Get<Navigate>(id);
            List<Pt> stops = Pts(lonLats, n);
            string[] names = Str(labels).Split('|');
            Run(nav, () =>
            {
                MapData d = Data();
                var route = new List<Pt>();
                var streets = new List<Street>();
                for (int i = 1; i < stops.Count; i++)
                {
                    var path = d == null ? new List<KeyValuePair<Pt, Street>>() : d.Route(stops[i - 1], stops[i]);
                    if (path.Count == 0)
                        path = new List<KeyValuePair<Pt, Street>> { new KeyValuePair<Pt, Street>(stops[i - 1], null), new KeyValuePair<Pt, Street>(stops[i], null) };
                    foreach (var kv in path.Skip(route.Count == 0 ? 0 : 1))
                    {
                        route.Add(kv.Key);
                        streets.Add(kv.Value);
                    }
                }
                // streets[i] leads to route[i]; a turn is where the street changes or the way bends.
                var turns = new List<Turn>();
                var mins = new List<double> { 0 };
                double along = 0, time = 0, lastAt = 0, lastMins = 0;
                for (int i = 1; i < route.Count; i++)
                {
                    double seg = Geo.Dist(route[i - 1], route[i]);
                    along += seg;
                    time += seg / ((streets[i] == null ? 50 : streets[i].SpeedKmh) * 1000.0 / 60);
                    mins.Add(time);
                    if (seg < 0.5 && i < route.Count - 1) continue;
                    if (i == route.Count - 1)
                    {
                        string label = names.Length >= stops.Count && names[stops.Count - 1].Trim().Length > 0 ? names[stops.Count - 1].Trim() : streets[i] == null ? "" : streets[i].Label;
                        turns.Add(new Turn { Pt = route[i], Type = 12, Street = label, At = along, Mins = time - lastMins, MinsAt = time });
                        break;
                    }
                    int j = i + 1;
                    while (j < route.Count - 1 && Geo.Dist(route[i], route[j]) < 0.5) j++;
                    double delta = Geo.Bearing(route[i], route[j]) - Geo.Bearing(route[i - 1], route[i]);
                    while (delta > 180) delta -= 360;
                    while (delta <= -180) delta += 360;
                    if (streets[i] != streets[j] || Math.Abs(delta) > 60)
                    {
                        int type = TurnType(delta);
                        turns.Add(new Turn { Pt = route[i], Type = type, Street = streets[j] == null ? "" : streets[j].Label, At = along, Mins = time - lastMins, MinsAt = time });
                        lastAt = along; lastMins = time;
                    }
                }
                lock (nav)
                {
                    nav.Route = route;
                    nav.RouteMins = mins;
                    nav.Turns = turns;
                    nav.LastNextTurn = -1;
                    nav.LastAlong = 0;
                    nav.Progress = string.Empty;
                }
                return string.Empty;
            });
        }

        static string TurnLine(Turn t, double metres, double mins)
        {
            return string.Join("|", F(t.Pt.Lon), F(t.Pt.Lat), t.Type.ToString(Inv), Clean(t.Street), ((int)Math.Round(metres)).ToString(Inv),
                mins.ToString("0.##", Inv), "0", "0", "0", "0", "0") + "\n";
        }

        public static byte* GetTurnsResult(int id)
        {
            Navigate nav = Get<Navigate>(id);
            lock (nav)
            {
                var sb = new StringBuilder();
                double last = 0;
                if (nav.Turns != null && !nav.Busy)
                    foreach (Turn t in nav.Turns) { sb.Append(TurnLine(t, t.At - last, t.Mins)); last = t.At; }
                return Text(nav, sb.ToString());
            }
        }

        public static byte* GetRouteLatLongRect(int id)
        {
            Navigate nav = Get<Navigate>(id);
            lock (nav)
            {
                List<Pt> r = nav.Busy ? null : nav.Route;
                return Text(nav, r == null || r.Count == 0 ? string.Empty :
                    F(r.Min(p => p.Lon)) + "|" + F(r.Max(p => p.Lat)) + "|" + F(r.Max(p => p.Lon)) + "|" + F(r.Min(p => p.Lat)));
            }
        }

        public static byte* GetRouteLatLongPts(int id)
        {
            Navigate nav = Get<Navigate>(id);
            lock (nav)
                return Text(nav, nav.Route == null || nav.Busy ? string.Empty : string.Concat(nav.Route.Select(p => F(p.Lon) + "|" + F(p.Lat) + "\n")));
        }

        /// <summary>
        /// Places the position on the route (not behind where it was last, less 20 m) and works out
        /// the turns ahead; the next one's distance and time are counted from the position.
        /// </summary>
        static void UpdateProgress(Navigate nav, Pt pos)
        {
            lock (nav)
            {
                List<Pt> r = nav.Route;
                if (r == null || r.Count < 2 || nav.Turns == null) return;
                double best = double.MaxValue, along = 0, walked = 0;
                for (int i = 1; i < r.Count; i++)
                {
                    double seg = Geo.Dist(r[i - 1], r[i]), t;
                    Pt q = Geo.Nearest(pos, r[i - 1], r[i], out t);
                    double dd = Geo.Dist(pos, q), a = walked + seg * t;
                    if (a >= nav.LastAlong - 20 && dd < best) { best = dd; along = a; }
                    walked += seg;
                }
                nav.LastAlong = along;
                double total = walked;
                // Minutes at this point, in proportion along the route.
                double minsHere = nav.RouteMins[nav.RouteMins.Count - 1] * (total == 0 ? 1 : along / total);
                // The destination's turn stays ahead up to and at the last point.
                var ahead = nav.Turns.Select((t, i) => new { t, i }).Where(x => x.t.At > along + 0.5 || x.i == nav.Turns.Count - 1).ToList();
                var sb = new StringBuilder();
                int next = ahead.Count == 0 ? nav.Turns.Count : ahead[0].i;
                double minsLeft = nav.RouteMins[nav.RouteMins.Count - 1] - minsHere;
                sb.Append(string.Join("|", ((int)Math.Round(total - along)).ToString(Inv), minsLeft.ToString("0.##", Inv),
                    next != nav.LastNextTurn ? "1" : "0", next.ToString(Inv)) + "\n");
                for (int k = 0; k < ahead.Count; k++)
                {
                    Turn t = ahead[k].t;
                    double from = k == 0 ? along : ahead[k - 1].t.At;
                    sb.Append(TurnLine(t, t.At - from, k == 0 ? t.MinsAt - minsHere : t.Mins));
                }
                nav.LastNextTurn = next;
                nav.Progress = sb.ToString();
                nav.NewProgress = true;
            }
        }

        public static int NavigateHasNewProgress(int id)
        {
            Navigate nav = Get<Navigate>(id);
            lock (nav)
            {
                if (!nav.NewProgress) return 0;
                nav.NewProgress = false;
                return 1;
            }
        }

        public static byte* GetProgressData(int id)
        {
            Navigate nav = Get<Navigate>(id);
            lock (nav) return Text(nav, nav.Progress);
        }

        public static void CancelRoute(int id)
        {
            Navigate nav = Get<Navigate>(id);
            lock (nav)
            {
                bool had = nav.Route != null;
                nav.Route = null;
                nav.Turns = null;
                nav.Progress = string.Empty;
                nav.NewProgress = had;
            }
        }

        static readonly string[] TurnWords = { "continue", "continue straight", "turn left", "turn right", "bear right", "bear left", "make a U-turn", "make a U-turn", "take the exit on the left", "take the exit on the right", "", "", "" };

        public static void SpeakNextTurnMsg(int id)
        {
            Navigate nav = Get<Navigate>(id);
            string[] lines;
            lock (nav) lines = nav.Progress.Split('\n');
            if (lines.Length < 3) return;
            string[] t = lines[1].Split('|');
            int type = int.Parse(t[2], Inv);
            string text = type >= 10
                ? string.Format(Inv, "In {0} metres, you will reach your destination.", t[4])
                : string.Format(Inv, "In {0} metres, {1}{2}.", t[4], TurnWords[type], t[3].Length > 0 ? " into " + t[3] : "");
            App app;
            lock (s_objs) { Obj o; s_objs.TryGetValue(nav.AppId, out o); app = o as App; }
            if (app != null) Speak(app.Id, Encoding.UTF8.GetBytes(text));
        }

        #endregion
    }
}
