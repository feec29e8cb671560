/*
 * The Mapping control docked in a form on the Cydelio engine stand-in's map data (copied beside
 * the program as MapData, or the folder named on the command line). The engine refuses every
 * licence key, so the control shows its licence error. Behind that check, on the same data, the
 * control's address finder and navigator find addresses, plan and optimise a route, and follow a
 * GPS track file (the one named second on the command line, else one written along the route)
 * while printing the next turn; then one line is spoken.
 *   mono MapExample.exe [map data folder] [track file]
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cydelio;
using Dalvaria.Mapping;

static class Program
{
    static void Pump(int ms)
    {
        for (int i = 0; i < ms / 20; i++) { Application.DoEvents(); Thread.Sleep(20); }
    }

    static string Text(mvAddressMatch a)
    {
        return string.Format("{0} {1} {2}, {3} {4} at {5} (rank {6})", a.sNumber, a.sStreetName, a.sStreetType, a.sLocality, a.sState, a.oPt, a.nRank);
    }

    [STAThread]
    static void Main(string[] args)
    {
        Mapping.MapDataFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MapData");
        var form = new Form { Text = "Map example", ClientSize = new Size(640, 480) };
        var map = new Mapping { Dock = DockStyle.Fill };
        form.Controls.Add(map);
        form.Show();
        Pump(500);
        Console.WriteLine("Map control: Initialized={0}, {1}: {2}", map.Initialized, map.InitError, map.InitErrorMessage);
        // Without its map data there is nothing to find or route on: the control's error ends the example.
        if (map.InitError == MapInitError.InvalidMapData) { form.Close(); return; }

        // Behind the licence check: the control's own address finder and navigator.
        AddressFinder finder = map.AddressFinder;
        mvAddressMatch[] found = finder.Find("12 King St, Fairview NSW", null, false) ?? new mvAddressMatch[0];
        Console.WriteLine("Address \"12 King St, Fairview NSW\": {0}", found.Length == 0 ? "no match" : Text(found[0]));
        mvLatLongPos pos = new mvLatLongPos(-33.8530, 151.2108);
        mvAddressMatch[] near = finder.Find(pos) ?? new mvAddressMatch[0];
        Console.WriteLine("Address at {0}: {1}", pos, near.Length == 0 ? "none" : Text(near[0]));
        Console.WriteLine("Street at {0}: {1}", pos, finder.FindStreetNameOnly(pos));

        Navigator nav = map.Navigator;
        foreach (string stop in new[] { "5 George St Fairview", "90 Queen St Fairview", "50 Harbour Rd Fairview", "95 George St Fairview", "50 Hill Rd Fairview" })
            nav.WayPoints.Add(finder.Find(stop, null, true).First());
        bool ready = false;
        nav.RouteReady += (s, e) => ready = true;
        nav.BeginFindRoute(true);
        for (int i = 0; i < 250 && !ready; i++) Pump(20);
        Console.WriteLine("Stops in optimised order:");
        foreach (mvAddressMatch wp in nav.WayPoints) Console.WriteLine("  " + Text(wp));
        Console.WriteLine("Route of {0} points, turns:", nav.RoutePoints == null ? 0 : nav.RoutePoints.Length);
        foreach (mvTurn t in nav.RouteTurns ?? new mvTurn[0])
            Console.WriteLine("  after {0,4} m: {1} {2}", t.nMetresFromLastTurn, t.eTurnType, t.sStreetName);

        GpsRecordSession track = new GpsRecordSession();
        if (args.Length > 1)
        {
            track.Load(args[1]);
        }
        else
        {
            // A track along the route: a sample every 5 seconds, every 25 m.
            DateTime t0 = DateTime.Now;
            List<mvLatLongPos> line = (nav.RoutePoints ?? new mvLatLongPos[0]).ToList();
            for (int i = 1; i < line.Count; i++)
            {
                double metres = Math.Sqrt(Math.Pow((line[i].nLat - line[i - 1].nLat) * 111319, 2) + Math.Pow((line[i].nLong - line[i - 1].nLong) * 92430, 2));
                for (int k = 0; k < Math.Max(1, (int)(metres / 25)); k++)
                {
                    double f = k / Math.Max(1.0, (int)(metres / 25));
                    var p = new mvGPSPos { oPt = new mvLatLongPos(line[i - 1].nLat + (line[i].nLat - line[i - 1].nLat) * f, line[i - 1].nLong + (line[i].nLong - line[i - 1].nLong) * f), nSpeedKMh = 18 };
                    track.Data.Add(new GpsData(p) { Time = t0.AddSeconds(5 * track.Data.Count) });
                }
            }
            if (line.Count > 0)
                track.Data.Add(new GpsData(new mvGPSPos { oPt = line.Last() }) { Time = t0.AddSeconds(5 * track.Data.Count) });
            string file = Path.Combine(Path.GetTempPath(), "MapExample-track.gps");
            track.Save(file);
            track.Load(file);
            Console.WriteLine("Track written to {0}", file);
        }
        string lastTurn = null;
        nav.DestinationReached += (s, e) => Console.WriteLine("Destination reached.");
        for (TimeSpan at = TimeSpan.Zero; track.Data.Count > 0 && track.StartTime + at <= track.Data.Last().Time; at += TimeSpan.FromSeconds(5))
        {
            GpsData? sample = track.GetAt(at);
            if (!sample.HasValue) continue;
            nav.GpsPosCalibrated = sample.Value.Pos;
            nav.GpsPos = sample.Value.Pos;
            Pump(40);
            mvTurn? next = nav.NextTurn;
            string text = next.HasValue ? string.Format("{0} {1} in {2} m", next.Value.eTurnType, next.Value.sStreetName, next.Value.nMetresFromLastTurn) : "none";
            string turn = text.Split(new[] { " in " }, StringSplitOptions.None)[0];
            if (turn != lastTurn)
                Console.WriteLine("  {0,5:0}s next turn: {1}", at.TotalSeconds, text);
            lastTurn = turn;
        }

        TextToSpeech.Speak("Welcome to Fairview.");
        Console.WriteLine("Spoke \"Welcome to Fairview.\"");
        Pump(500);
        TextToSpeech.ClearUp();
        form.Close();
    }
}
