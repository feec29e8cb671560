/*
 * The Mapping control on the fixture map: its licence error, the map-data version choice, the
 * viewport moves and conversions, place marks, the vehicle arrow and follow mode.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cydelio;
using Dalvaria.Mapping;
using Xunit;

public class MappingTests
{
    /// <summary>
    /// Counts strongly red pixels (R &gt; 200, G &lt; 60, B &lt; 60). It is used for both the
    /// licence error text and the red place-mark icons.
    /// </summary>
    static int RedPixels(Bitmap bmp)
    {
        int n = 0;
        for (int x = 0; x < bmp.Width; x++)
            for (int y = 0; y < bmp.Height; y++)
            {
                Color c = bmp.GetPixel(x, y);
                if (c.R > 200 && c.G < 60 && c.B < 60) n++;
            }
        return n;
    }

    [Fact]
    public void Control_OnFixture_ShowsLicenceError_AndStaysUninitialised()
    {
        using (var site = new MapSite())
        {
            // The key check fails on the fixture data, so the control stays uninitialised and
            // records the reason.
            Assert.False(site.Map.Initialized);
            Assert.Equal(MapInitError.InvalidKey, site.Map.InitError);
            Assert.Equal("CydeLio init failed: Invalid Key.", site.Map.InitErrorMessage);
            var bmp = new Bitmap(site.Map.Width, site.Map.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(site.Map, new object[] { new PaintEventArgs(g, site.Map.ClientRectangle) });
            Assert.True(RedPixels(bmp) > 100, "the red error text is drawn");
        }
    }

    /// <summary>
    /// Builds a region folder with the Data, fonts and Speech.Win32 subfolders. A version of 0
    /// writes no Version.xml.txt.
    /// </summary>
    static void Region(string root, string name, int version, string country)
    {
        string dir = Path.Combine(root, name);
        Directory.CreateDirectory(Path.Combine(dir, "Data"));
        Directory.CreateDirectory(Path.Combine(dir, "fonts"));
        Directory.CreateDirectory(Path.Combine(dir, "Speech.Win32"));
        if (version != 0)
            new MapDataInfo { Version = version, Country = country }.SaveToFile(Path.Combine(dir, "Version.xml.txt"));
    }

    [Fact]
    public void MapData_OfOtherVersions_ClosestOlderThenExact_AndUnknownCountryIsInvalidKey()
    {
        // Versions are set relative to the engine's own version, so the test holds whatever that
        // version is.
        int engine = new mvMapApp().GetVersion();
        string root = Path.Combine(Path.GetTempPath(), "mapdata-" + Guid.NewGuid().ToString("N"));
        Region(root, "A", engine - 5, "XA");
        Region(root, "B", engine - 2, "XB");
        Region(root, "C", engine + 1, "XC");
        Region(root, "D", 0, null); // no version file: a default one (version -1) is written
        using (var site = new MapSite(root))
        {
            Assert.Equal(MapInitError.InvalidKey, site.Map.InitError);
            // The regions are A (engine - 5), B (engine - 2), C (engine + 1) and D (-1). B is
            // chosen: it is the closest older version, and the newer C is passed over. XB has no
            // key, so the error names it.
            Assert.Equal("Unable to find a key for country \"XB\".", site.Map.InitErrorMessage);
        }
        Assert.Equal(-1, MapDataInfo.FromFile(Path.Combine(root, "D", "Version.xml.txt")).Version);
        // E matches the engine version exactly. It wins over B, which is the closest older one.
        Region(root, "E", engine, "XE");
        using (var site = new MapSite(root))
            Assert.Equal("Unable to find a key for country \"XE\".", site.Map.InitErrorMessage);
        // Once the whole folder is gone, the error changes from InvalidKey to InvalidMapData.
        Directory.Delete(root, true);
        using (var site = new MapSite(root))
            Assert.Equal(MapInitError.InvalidMapData, site.Map.InitError);
    }

    [Theory]
    [InlineData("/nonexistent-map-data")]
    [InlineData("relative-nope")]
    public void Example_WithAWrongMapDataFolder_PrintsTheMapDataErrorAndEnds(string folder)
    {
        // Goes from MapSite.Root up to the examples folder. It needs the Release build of
        // MapExample.
        string exe = Path.Combine(MapSite.Root, "../../../examples/MapExample/bin/Release/net48/MapExample.exe");
        var start = new System.Diagnostics.ProcessStartInfo("mono", $"\"{exe}\" {folder}") { UseShellExecute = false, RedirectStandardOutput = true };
        using (var example = System.Diagnostics.Process.Start(start))
        {
            // Standard output is read to the end before WaitForExit. This stops a full output pipe
            // from blocking the child process.
            string output = example.StandardOutput.ReadToEnd();
            Assert.True(example.WaitForExit(30000));
            Assert.Contains("InvalidMapData: Unable to find MapData folder", output);
            // The example reports the map-data error but still exits with code 0.
            Assert.Equal(0, example.ExitCode);
        }
    }

    /// <summary>
    /// Both coordinates must be within an absolute tolerance in degrees. The default is 1e-6.
    /// </summary>
    static void Near(mvLatLongPos a, mvLatLongPos b, double tol = 1e-6)
    {
        Assert.True(Math.Abs(a.nLat - b.nLat) < tol && Math.Abs(a.nLong - b.nLong) < tol, a + " vs " + b);
    }

    [Fact]
    public void Viewport_PanZoomRotateCentreFit_AndPixelsToLatLongAndBack()
    {
        using (var site = new MapSite())
        {
            Mapping map = site.Map;
            var start = new mvLatLongPos(-33.8553, 151.2107);
            map.Center = start;
            PointF mid = map.LatLongToGDI(start);
            // The client area is 400 x 300, so the centre point maps to (200, 150).
            Assert.Equal(200, mid.X, 3);
            Assert.Equal(150, mid.Y, 3);
            // Right by 50%: the centre moves to the lat/long a quarter of the width to the right.
            mvLatLongPos quarter = map.GDIToLatLong(300, 150);
            map.Pan(Mapping.Direction.Right, 50);
            Near(quarter, map.Center);
            double zoom = map.ZoomLevel;
            map.ZoomIn();
            // ZoomIn divides ZoomLevel by 1.5 and ZoomOut multiplies it back. Both are compared to
            // 9 decimals.
            Assert.Equal(zoom / 1.5, map.ZoomLevel, 9);
            map.ZoomOut();
            Assert.Equal(zoom, map.ZoomLevel, 9);
            // Rotation about a point keeps it in place, and the conversions invert each other.
            PointF before = map.LatLongToGDI(start);
            map.RotateAt(start, 30);
            Assert.Equal(30, map.Rotation);
            PointF after = map.LatLongToGDI(start);
            Assert.Equal(before.X, after.X, 2);
            Assert.Equal(before.Y, after.Y, 2);
            var p = new mvLatLongPos(-33.8530, 151.2140);
            PointF px = map.LatLongToGDI(p);
            // Rounding to whole pixels can move the point by up to half a pixel, so the tolerance
            // here is 2e-5 degrees. PixToLatLong takes floats and is held to 1e-6.
            Near(p, map.GDIToLatLong((int)Math.Round(px.X), (int)Math.Round(px.Y)), 2e-5);
            Near(p, map.Viewport.PixToLatLong(px.X, px.Y));
            // The transform between two views moves a pixel of one onto the same place in the other.
            Viewport old = map.Viewport.Clone();
            map.MoveLocationTo(p, new PointF(50, 60));
            PointF q = map.LatLongToGDI(p);
            Assert.Equal(50, q.X, 2);
            Assert.Equal(60, q.Y, 2);
            PointF[] pts = { px };
            // The transform from the old view to the new one maps p's old pixel px onto (50, 60),
            // to within 0.1 px.
            Viewport.GetTransformBetween(old, map.Viewport).TransformPoints(pts);
            Assert.Equal(50, pts[0].X, 1);
            Assert.Equal(60, pts[0].Y, 1);
            // The whole licensed map (the fixture suburb) fits the view.
            map.Rotation = 0;
            map.ShowEntireMap();
            Assert.True(map.Viewport.IsInsideBoundingBox(new mvLatLongPos(-33.8508, 151.2053)));
            Assert.True(map.Viewport.IsInsideBoundingBox(new mvLatLongPos(-33.8598, 151.2161)));
            // This point lies 0.0102 degrees south of the suburb's southern edge, so it falls
            // outside.
            Assert.False(map.Viewport.IsInsideBoundingBox(new mvLatLongPos(-33.8700, 151.2161)));
        }
    }

    [Fact]
    public void PlaceMarks_AreDrawnAtTheirPositions_AndHiddenOnesAreNot()
    {
        using (var site = new MapSite())
        {
            var icon = new Bitmap(10, 10);
            using (Graphics g = Graphics.FromImage(icon)) g.Clear(Color.Red);
            // With IconOffset (5, 10), the 10 x 10 icon is expected above its location and centred
            // on it horizontally. That is why the check below samples 5 px up.
            var shown = new PlaceMark(new mvLatLongPos(-33.8540, 151.2090)) { Icon = icon, IconOffset = new Point(5, 10) };
            var hidden = new PlaceMark(new mvLatLongPos(-33.8560, 151.2120)) { Icon = icon, Visible = false };
            site.Map.PlaceMarks.Add(shown);
            site.Map.PlaceMarks.Add(hidden);
            // Only the place-mark renderer is painted, so no other layer can add red.
            Bitmap bmp = site.Paint(site.Map.Renderers.OfType<PlaceMarkRenderer>().Single());
            PointF p = site.Map.LatLongToGDI(shown.Location);
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel((int)p.X, (int)p.Y - 5).ToArgb());
            PointF h = site.Map.LatLongToGDI(hidden.Location);
            Assert.NotEqual(Color.Red.ToArgb(), bmp.GetPixel((int)h.X, (int)h.Y).ToArgb());
            // One 10 x 10 icon is 100 pixels, and 121 allows an 11 x 11 footprint. A drawn hidden
            // icon would add about 100 more.
            Assert.InRange(RedPixels(bmp), 100, 121);
        }
    }

    [Fact]
    public void VehicleArrow_DrawnAtTheFix_AndFollowModeKeepsItAtThreeQuartersHeadingUp()
    {
        using (var site = new MapSite())
        {
            Mapping map = site.Map;
            var fix = new mvGPSPos { oPt = new mvLatLongPos(-33.8553, 151.2130), nHeading = 90, nSpeedKMh = 40 };
            // Follow mode is switched on before the fix is set, so setting the fix moves the view.
            map.AutoFollowGpsPos = true;
            map.Navigator.GpsPos = fix;
            map.Navigator.GpsPosCalibrated = fix;
            PointF p = map.LatLongToGDI(fix.oPt);
            Assert.Equal(200, p.X, 1);
            Assert.Equal(225, p.Y, 1);
            // The fix sits at x 200 and y 225, which is three quarters of the 300 px height. A
            // heading of 90 gives a rotation of -90, so the heading points up.
            Assert.Equal(-90, map.Rotation);
            // A fix 5 m on is under the 10 px threshold: the view stays.
            var on = fix;
            on.oPt.nLong += 0.00005;
            map.Navigator.GpsPos = on;
            map.Navigator.GpsPosCalibrated = on;
            // The first fix is still at y 225, which shows the view was not moved for the small
            // step.
            Assert.Equal(225, map.LatLongToGDI(fix.oPt).Y, 1);
            Bitmap bmp = site.Paint(map.Renderers.OfType<GpsArrowRenderer>().Single());
            PointF dot = map.LatLongToGDI(on.oPt);
            Color c = bmp.GetPixel((int)Math.Round(dot.X), (int)Math.Round(dot.Y));
            // The red pixel is at the new fix, not the old one. So the arrow follows the latest
            // position even though the view stayed put.
            Assert.True(c.R > 200 && c.G < 60, c.ToString());
        }
    }
}
