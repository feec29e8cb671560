/*
 * Stand-in for the map data of the Cydelio mapping engine: reads the plain street file of a map
 * data folder (streets.txt: one street a line with its address range, speed and points) and does
 * the engine's geometry on it: distances, nearest points, address interpolation, and shortest
 * routes over the street graph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CydelioEngine
{
    class Pt
    {
        public double Lon, Lat;
        public Pt(double lon, double lat) { Lon = lon; Lat = lat; }
    }

    class Street
    {
        public int Index;
        public string Name, Type, Locality, State;
        public int First, Last, SpeedKmh, ZoneType;
        public List<Pt> Pts = new List<Pt>();
        public string Label { get { return Name + " " + Type; } }
        public double Length { get { double d = 0; for (int i = 1; i < Pts.Count; i++) d += Geo.Dist(Pts[i - 1], Pts[i]); return d; } }
    }

    static class Geo
    {
        public const double MetresPerDegree = 111319.49;

        public static double Dist(Pt a, Pt b)
        {
            double k = Math.Cos((a.Lat + b.Lat) * 0.5 * Math.PI / 180);
            double dx = (b.Lon - a.Lon) * k * MetresPerDegree, dy = (b.Lat - a.Lat) * MetresPerDegree;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Bearing from a to b in degrees clockwise from north.</summary>
        public static double Bearing(Pt a, Pt b)
        {
            double k = Math.Cos((a.Lat + b.Lat) * 0.5 * Math.PI / 180);
            double b2 = Math.Atan2((b.Lon - a.Lon) * k, b.Lat - a.Lat) * 180 / Math.PI;
            return b2 < 0 ? b2 + 360 : b2;
        }

        /// <summary>The point of segment a-b nearest to p, and where it lies (0..1).</summary>
        public static Pt Nearest(Pt p, Pt a, Pt b, out double t)
        {
            double k = Math.Cos(p.Lat * Math.PI / 180);
            double ax = (a.Lon - p.Lon) * k, ay = a.Lat - p.Lat, bx = (b.Lon - p.Lon) * k, by = b.Lat - p.Lat;
            double dx = bx - ax, dy = by - ay, len = dx * dx + dy * dy;
            t = len == 0 ? 0 : Math.Max(0, Math.Min(1, -(ax * dx + ay * dy) / len));
            return new Pt(a.Lon + (b.Lon - a.Lon) * t, a.Lat + (b.Lat - a.Lat) * t);
        }

        /// <summary>The nearest point of a polyline, its distance and how far along it lies.</summary>
        public static Pt Nearest(Pt p, List<Pt> line, out double dist, out double along, out int segment)
        {
            Pt best = null;
            dist = double.MaxValue; along = 0; segment = 0;
            double walked = 0;
            for (int i = 1; i < line.Count; i++)
            {
                double t;
                Pt q = Nearest(p, line[i - 1], line[i], out t);
                double d = Dist(p, q), seg = Dist(line[i - 1], line[i]);
                if (d < dist)
                {
                    dist = d; best = q; along = walked + seg * t; segment = i - 1;
                }
                walked += seg;
            }
            return best;
        }

        /// <summary>The point at a distance along a polyline.</summary>
        public static Pt At(List<Pt> line, double along)
        {
            for (int i = 1; i < line.Count; i++)
            {
                double seg = Dist(line[i - 1], line[i]);
                if (along <= seg || i == line.Count - 1)
                {
                    double t = seg == 0 ? 0 : Math.Min(1, along / seg);
                    return new Pt(line[i - 1].Lon + (line[i].Lon - line[i - 1].Lon) * t, line[i - 1].Lat + (line[i].Lat - line[i - 1].Lat) * t);
                }
                along -= seg;
            }
            return line[0];
        }
    }

    class MapData
    {
        public readonly List<Street> Streets = new List<Street>();
        public double MinLon = double.MaxValue, MinLat = double.MaxValue, MaxLon = double.MinValue, MaxLat = double.MinValue;

        static readonly Dictionary<string, MapData> s_loaded = new Dictionary<string, MapData>();

        /// <summary>The street data of a map data folder, or null when it has none.</summary>
        public static MapData Load(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return null;
            string file = Path.Combine(folder, "streets.txt");
            lock (s_loaded)
            {
                MapData data;
                if (s_loaded.TryGetValue(file, out data))
                    return data;
                if (!File.Exists(file))
                    return null;
                data = new MapData();
                // name|type|locality|state|first number|last number|speed km/h|zone type|long lat;long lat;...
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#"))
                        continue;
                    string[] s = line.Split('|');
                    Street st = new Street
                    {
                        Index = data.Streets.Count, Name = s[0], Type = s[1], Locality = s[2], State = s[3],
                        First = int.Parse(s[4]), Last = int.Parse(s[5]), SpeedKmh = int.Parse(s[6]), ZoneType = int.Parse(s[7])
                    };
                    foreach (string p in s[8].Split(';'))
                    {
                        string[] ll = p.Trim().Split(' ');
                        Pt pt = new Pt(double.Parse(ll[0], CultureInfo.InvariantCulture), double.Parse(ll[1], CultureInfo.InvariantCulture));
                        st.Pts.Add(pt);
                        data.MinLon = Math.Min(data.MinLon, pt.Lon); data.MaxLon = Math.Max(data.MaxLon, pt.Lon);
                        data.MinLat = Math.Min(data.MinLat, pt.Lat); data.MaxLat = Math.Max(data.MaxLat, pt.Lat);
                    }
                    data.Streets.Add(st);
                }
                s_loaded[file] = data;
                return data;
            }
        }

        /// <summary>The position of a house number, spread evenly along its street.</summary>
        public Pt AddressPt(Street st, int number)
        {
            double f = st.Last == st.First ? 0 : (number - st.First) / (double)(st.Last - st.First);
            return Geo.At(st.Pts, st.Length * f);
        }

        /// <summary>The house number at a distance along a street.</summary>
        public int NumberAt(Street st, double along)
        {
            double len = st.Length;
            return (int)Math.Round(st.First + (len == 0 ? 0 : along / len) * (st.Last - st.First));
        }

        public Street NearestStreet(Pt p, out double dist, out double along, out Pt at)
        {
            Street best = null;
            dist = double.MaxValue; along = 0; at = null;
            foreach (Street st in Streets)
            {
                double d, a; int seg;
                Pt q = Geo.Nearest(p, st.Pts, out d, out a, out seg);
                if (d < dist) { dist = d; along = a; at = q; best = st; }
            }
            return best;
        }

        /// <summary>
        /// The shortest way along the streets between two positions, each first moved onto its
        /// nearest street: the points passed, each with the street that leads to it.
        /// </summary>
        public List<KeyValuePair<Pt, Street>> Route(Pt from, Pt to)
        {
            // Nodes are the street points; the start and end become extra nodes on their streets.
            var nodes = new List<Pt>();
            var key = new Dictionary<string, int>();
            var edges = new List<List<Tuple<int, double, Street>>>();
            Func<Pt, int> node = p =>
            {
                string k = Math.Round(p.Lon, 7).ToString(CultureInfo.InvariantCulture) + "," + Math.Round(p.Lat, 7).ToString(CultureInfo.InvariantCulture);
                int n;
                if (!key.TryGetValue(k, out n))
                {
                    n = nodes.Count; key[k] = n; nodes.Add(p); edges.Add(new List<Tuple<int, double, Street>>());
                }
                return n;
            };
            Action<int, int, Street> link = (a, b, st) =>
            {
                double d = Geo.Dist(nodes[a], nodes[b]);
                edges[a].Add(Tuple.Create(b, d, st));
                edges[b].Add(Tuple.Create(a, d, st));
            };
            int[] ends = new int[2];
            Pt[] snapped = new Pt[2];
            Street[] on = new Street[2];
            int[] onSeg = new int[2];
            for (int e = 0; e < 2; e++)
            {
                double d, a;
                on[e] = NearestStreet(e == 0 ? from : to, out d, out a, out snapped[e]);
                Geo.Nearest(e == 0 ? from : to, on[e].Pts, out d, out a, out onSeg[e]);
            }
            foreach (Street st in Streets)
            {
                for (int i = 1; i < st.Pts.Count; i++)
                {
                    int a = node(st.Pts[i - 1]), b = node(st.Pts[i]);
                    var mids = new List<int>();
                    for (int e = 0; e < 2; e++)
                        if (on[e] == st && onSeg[e] == i - 1)
                            mids.Add(ends[e] = node(snapped[e]));
                    mids = mids.Distinct().OrderBy(m => Geo.Dist(nodes[a], nodes[m])).ToList();
                    int prev = a;
                    foreach (int m in mids) { if (m != prev) link(prev, m, st); prev = m; }
                    if (prev != b) link(prev, b, st);
                }
            }
            // Dijkstra
            var dist = Enumerable.Repeat(double.MaxValue, nodes.Count).ToArray();
            var back = new Tuple<int, Street>[nodes.Count];
            var done = new bool[nodes.Count];
            dist[ends[0]] = 0;
            while (true)
            {
                int u = -1;
                for (int i = 0; i < nodes.Count; i++)
                    if (!done[i] && dist[i] < double.MaxValue && (u < 0 || dist[i] < dist[u]))
                        u = i;
                if (u < 0 || u == ends[1])
                    break;
                done[u] = true;
                foreach (var ed in edges[u])
                    if (dist[u] + ed.Item2 < dist[ed.Item1])
                    {
                        dist[ed.Item1] = dist[u] + ed.Item2;
                        back[ed.Item1] = Tuple.Create(u, ed.Item3);
                    }
            }
            var path = new List<KeyValuePair<Pt, Street>>();
            if (dist[ends[1]] == double.MaxValue)
                return path;
            for (int n = ends[1]; ; n = back[n].Item1)
            {
                path.Insert(0, new KeyValuePair<Pt, Street>(nodes[n], back[n] == null ? null : back[n].Item2));
                if (back[n] == null)
                    break;
            }
            return path;
        }
    }
}
