/*
 * Speech, GPS track files, the map-data version file, value animation, and the engine's hit test,
 * speed zone and tracking results as the Cydelio wrappers parse them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Cydelio;
using Dalvaria.Mapping;
using Xunit;

public class OtherJobsTests
{
    /// <summary>
    /// The folder name gets a fresh GUID each run, and the static field gives every test in the
    /// class the same folder; tests that write files create it first.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "dalvaria-tests-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void TextToSpeech_WritesAWav_BesideAMapControl_AndSpeaksAgainAfterClearUp()
    {
        string speech = Path.Combine(Dir, "speech");
        // The speech folder goes to the speech code through this environment variable, so it has
        // to be set before the first Speak call.
        Environment.SetEnvironmentVariable("CYDELIO_SPEECH_DIR", speech);
        // Each PATH entry, split on ':', is searched for the speech program; without it the Speak
        // and ClearUp calls still run, but the WAV checks at the end are skipped.
        bool espeak = Environment.GetEnvironmentVariable("PATH").Split(':').Any(p => File.Exists(Path.Combine(p, "espeak-ng")));
        // Its own map app beside the control's, which shuts down when the control goes.
        using (new MapSite())
            TextToSpeech.Speak("New message from dispatcher.");
        // This call comes after the map site is disposed, so Speak must work with no control
        // around, and ClearUp between calls must leave Speak usable again.
        TextToSpeech.Speak("Second message.");
        TextToSpeech.ClearUp();
        TextToSpeech.Speak("Third message.");
        TextToSpeech.ClearUp();
        if (espeak)
        {
            FileInfo[] wavs = new DirectoryInfo(speech).GetFiles("*.wav");
            // There is one WAV per Speak call; the 10000-byte floor rules out empty or near-empty
            // files, and RIFF is the tag a WAV file opens with.
            Assert.Equal(3, wavs.Length);
            Assert.All(wavs, w => Assert.True(w.Length > 10000, w.Name));
            Assert.Equal("RIFF", new string(File.ReadAllBytes(wavs[0].FullName).Take(4).Select(b => (char)b).ToArray()));
        }
    }

    [Fact]
    public void GpsTrack_RecordSaveLoad_InFortyByteRecords_AndReplayByTime()
    {
        var session = new GpsRecordSession();
        var a = new mvGPSPos { oPt = new mvLatLongPos(-33.8553, 151.2107), nSpeedKMh = 40, nHeading = 90, nAltitudeMetres = 12 };
        // b differs from a only by a step of 0.001 degrees east in longitude, so it is a second,
        // distinct position.
        var b = a;
        b.oPt.nLong += 0.001;
        session.Append(a);
        session.Append(a); // the same fix again is not recorded
        System.Threading.Thread.Sleep(20); // the file keeps times to the millisecond
        session.Append(b);
        // Only two records remain because the repeated a was dropped.
        Assert.Equal(2, session.Data.Count);
        Assert.True(session.Modified);
        string file = Path.Combine(Dir, "track.gps");
        Directory.CreateDirectory(Dir);
        session.Save(file);
        // The file is a 16-byte header plus 40 bytes per record: 16 + 2 * 40 = 96 bytes.
        Assert.Equal(16 + 2 * 40, new FileInfo(file).Length);

        var loaded = new GpsRecordSession();
        loaded.Load(file);
        Assert.Equal(file, loaded.Filename);
        // A freshly loaded session takes the file's path as its Filename and starts with Modified
        // false.
        Assert.False(loaded.Modified);
        Assert.Equal(session.StartTime, loaded.StartTime);
        Assert.Equal(new[] { a, b }, loaded.Data.Select(d => d.Pos));
        // Record times survive the round trip to within a millisecond, the resolution the file
        // keeps.
        Assert.True(Math.Abs((loaded.Data[1].Time - session.Data[1].Time).TotalMilliseconds) < 1);
        // A time before the first record gives null, and a time past the last record gives the
        // last record.
        Assert.Null(loaded.GetAt(loaded.Data[0].Time.AddSeconds(-1)));
        Assert.Equal(b, loaded.GetAt(loaded.Data[1].Time.AddSeconds(5)).Value.Pos);
        // This overload takes an offset from StartTime rather than a clock time; the first
        // record's own offset maps back to a.
        Assert.Equal(a, loaded.GetAt(loaded.Data[0].Time - loaded.StartTime).Value.Pos);
    }

    [Fact]
    public void GpsTrack_DefaultFilename_UsesTheTwentyFourHourClock()
    {
        var session = new GpsRecordSession();
        // An afternoon recording; a morning one at the same clock time must not share its name.
        typeof(GpsRecordSession).GetField("m_startTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, new DateTime(2026, 12, 18, 14, 15, 0));
        // Both times are written straight into the private fields by reflection, so the name can
        // be checked without a real recording.
        typeof(GpsRecordSession).GetField("m_endTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, new DateTime(2026, 12, 18, 14, 40, 10));
        // The name is the start's date and time, a '~', then the end time, with hours in HH form,
        // so a 14 o'clock start reads 14 and not 02.
        Assert.Equal("2026-12-18_14_15_00~14_40_10", session.Filename);
    }

    [Fact]
    public void MapDataInfo_WrittenAndRead_AndABrokenFileReadsAsNull()
    {
        Directory.CreateDirectory(Dir);
        string file = Path.Combine(Dir, "Version.xml.txt");
        // SaveToFile reports success as a bool rather than throwing.
        Assert.True(new MapDataInfo { Version = 2019, Country = "NZ", Description = "North" }.SaveToFile(file));
        MapDataInfo info = MapDataInfo.FromFile(file);
        Assert.Equal("Version:2019, Country:NZ, Description:North", info.ToString());
        // A MapDataInfo with no version set shows its version as "Unknown".
        Assert.Equal("Unknown", new MapDataInfo().VersionText);
        // Truncated XML makes FromFile return null instead of throwing.
        File.WriteAllText(file, "<MapDataInfo><Version>x");
        Assert.Null(MapDataInfo.FromFile(file));
    }

    [Fact]
    public void Animation_RunsFromStartToEnd_OnTheStartingThread()
    {
        // Animation callbacks come back through the Windows Forms context taken here, and Pump
        // runs that loop until the condition holds or 3000 ms pass.
        MapSite.TakeWindowsFormsContext();
        var values = new System.Collections.Generic.List<float>();
        bool done = false;
        // The animation runs from 10 to 30 over 200 ms, and the callback records the X of each
        // value it gets.
        var animation = new Animation(10f, 30f, 200, (s, e) => values.Add(e.Value.X));
        animation.Completed += (s, e) => done = true;
        animation.Start();
        Assert.True(MapSite.Pump(3000, () => done));
        Assert.True(values.Count >= 3, values.Count.ToString());
        Assert.Equal(30f, values.Last());
        // Each value is compared with the next one, so the run must never step back toward the
        // start.
        Assert.True(values.Zip(values.Skip(1), (x, y) => y >= x).All(up => up));
    }

    [Fact]
    public void Animation_RepeatingUntilCancelled_WaitsBetweenPasses_AndStopsOnDispose()
    {
        MapSite.TakeWindowsFormsContext();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        var passStarts = new System.Collections.Generic.List<long>();
        bool done = false;
        // A time is recorded only when RepeatNum passes the number of pass starts seen so far,
        // which gives one entry per pass.
        var animation = new Animation(10f, 30f, 50, (s, e) => { if (e.RepeatNum > passStarts.Count) passStarts.Add(clock.ElapsedMilliseconds); });
        // With RepeatCount 0 the animation keeps repeating; only the Dispose below ends it and
        // raises Completed.
        animation.RepeatCount = 0;
        animation.RepeatInterval = 300;
        animation.Completed += (s, e) => done = true;
        animation.Start();
        Assert.True(MapSite.Pump(3000, () => passStarts.Count >= 3));
        animation.Dispose();
        Assert.True(MapSite.Pump(3000, () => done));
        // The gap between two pass starts must cover the 300 ms interval, less 50 ms of timing
        // slack.
        Assert.True(passStarts[2] - passStarts[1] >= 250, (passStarts[2] - passStarts[1]).ToString());
    }

    [Fact]
    public void HitTest_SpeedZone_AndTracking_ParsedFromTheEngine()
    {
        mvMapApp app = MapSite.App();
        var spatial = app.AllocateSpatial();
        // The query point is moved north of the road by 10 / 111319.49 degrees of latitude, and
        // the assertions expect a 10 m distance and an intersect point back on the road's
        // latitude; the search radius is 50, and only data source 666 is asked for.
        spatial.HitTest(new mvLatLongPos(-33.8553 + 10 / 111319.49, 151.2080), 50, new[] { 666 }, false, false, true);
        // Engine requests are answered asynchronously, so every request here is followed by
        // WaitForReady before its result is read.
        Assert.True(spatial.WaitForReady(2000));
        mvHitTest hit = spatial.GetHitTestResult().Single();
        Assert.Equal(666, hit.nDataSourceID);
        Assert.Equal("King St", hit.sLabel);
        Assert.Equal(10, hit.nDistanceMetres, 0);
        Assert.Equal(-33.8553, hit.oIntersectPt.nLat, 6);
        spatial.Dispose();

        var speed = new mvSpeedAlert();
        var mondayMorning = new DateTime(2026, 12, 14, 8, 30, 0, DateTimeKind.Local);
        speed.GetSpeedZone(new mvLatLongPos(-33.8553, 151.2080), 90, mondayMorning);
        Assert.True(speed.WaitForReady(2000));
        mvSpeedZone zone = speed.GetResult();
        Assert.Equal(40, zone.nSpeedLimitKMh);
        Assert.Equal(mvSpeedZoneType.mvSPEED_ZONE_SCHOOL, zone.eSpeedZoneType);
        // The same point and heading four hours later, outside the morning hours, give the plain
        // 50 instead of the school zone's 40.
        speed.GetSpeedZone(new mvLatLongPos(-33.8553, 151.2080), 90, mondayMorning.AddHours(4));
        Assert.True(speed.WaitForReady(2000));
        Assert.Equal(50, speed.GetResult().nSpeedLimitKMh);
        speed.GetSpeedZone(new mvLatLongPos(-33.90, 151.30), 90, mondayMorning);
        Assert.True(speed.WaitForReady(2000));
        // A point away from every zone reads as a limit of 0.
        Assert.Equal(0, speed.GetResult().nSpeedLimitKMh);
        speed.Dispose();

        // The GPS position set on the app comes back as the last tracked object, with its speed,
        // heading and longitude kept and a time stamp close to now.
        app.SetGPSPos(new mvGPSPos { oPt = new mvLatLongPos(-33.8598, 151.2100), nSpeedKMh = 35, nHeading = 270 });
        var tracking = new mvTracking();
        tracking.GetTrackedObjects();
        Assert.True(tracking.WaitForReady(2000));
        mvTrackedObject mine = tracking.GetResult().Last();
        Assert.Equal(35, mine.oGPSPt.nSpeedKMh);
        Assert.Equal(270, mine.oGPSPt.nHeading);
        Assert.Equal(151.2100, mine.oGPSPt.oPt.nLong, 6);
        Assert.True(Math.Abs((DateTime.Now - mine.dtDateTime).TotalSeconds) < 5);
        // Expiry is given in seconds since 1970 UTC: this message expires an hour from now, and
        // the next one at 1000 seconds, long past, so GetMailbox returns only this one.
        tracking.AddMailbox(0, 2, "Load at dock 3", (int)(DateTime.UtcNow.AddHours(1) - new DateTime(1970, 1, 1)).TotalSeconds);
        tracking.AddMailbox(0, 2, "Expired", 1000);
        tracking.GetMailbox();
        Assert.True(tracking.WaitForReady(2000));
        mvMailboxMsg msg = tracking.GetMailboxResult().Single();
        Assert.Equal("Load at dock 3", msg.sText);
        Assert.Equal(2, msg.nMsgType);
        tracking.Dispose();
        app.Dispose();
    }
}
