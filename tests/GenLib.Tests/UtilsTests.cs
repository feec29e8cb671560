/*
 * Exercises the GenLib utilities against real resources: XML files in fresh temp folders, file
 * ages for the cleaner, a lock held by a separate python3 process, Windows Forms signature and
 * path geometry, and a timer thread. Each test builds its own inputs, so none depends on another.
 * NewFolder gives the file tests a folder of their own on every call.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using GenLib.UI;
using GenLib.Utils;
using Xunit;

namespace GenLib.Tests
{
    /// <summary>
    /// Serialisation target whose Loaded flag is set only by the load callback, so a test can tell
    /// a callback run apart from a stored value.
    /// </summary>
    public class Sample : IXmlFileHelperCallback
    {
        public string Name { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// XmlIgnore keeps Loaded out of the file, so a true value after loading can only come from
        /// OnLoadedFromXml.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public bool Loaded;
        public void OnLoadedFromXml() { Loaded = true; }
    }

    public class UtilsTests
    {
        static string NewFolder()
        {
            // The "N" format gives 32 digits without hyphens, so each call yields a distinct
            // folder name.
            string folder = Path.Combine(Path.GetTempPath(), "genlib-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void XmlFileHelperRoundTripsPlainAndEncrypted()
        {
            string folder = NewFolder();
            string plain = Path.Combine(folder, "plain.xml"), secret = Path.Combine(folder, "secret.xml");

            XmlFileHelper.SaveToXml(plain, new Sample { Name = "scale 1", Count = 3 });
            XmlFileHelper.SaveToXmlEncrypted(secret, new Sample { Name = "secret", Count = 7 });

            var loaded = XmlFileHelper.LoadFromXml<Sample>(plain);
            Assert.Equal("scale 1", loaded.Name);
            Assert.Equal(3, loaded.Count);
            // Proves the helper called OnLoadedFromXml on the deserialised object.
            Assert.True(loaded.Loaded);
            // The encrypted file must not hold its Name as plain text.
            Assert.DoesNotContain("secret", File.ReadAllText(secret));
            Assert.Equal(7, XmlFileHelper.LoadFromXmlEncrypted<Sample>(secret).Count);
        }

        [Fact]
        public void XmlFileHelperLoadsMissingOrDamagedFilesAsNull()
        {
            string folder = NewFolder();
            string damaged = Path.Combine(folder, "damaged.xml");
            // Truncated XML: the element is never closed, so parsing fails.
            File.WriteAllText(damaged, "<Sample><Name>cut");

            Assert.Null(XmlFileHelper.LoadFromXml<Sample>(Path.Combine(folder, "missing.xml")));
            Assert.Null(XmlFileHelper.LoadFromXml<Sample>(damaged));
            // The encrypted loader also returns null rather than throwing when given text it
            // cannot decrypt.
            Assert.Null(XmlFileHelper.LoadFromXmlEncrypted<Sample>(damaged));
        }

        [Fact]
        public void FileCleanerRemovesOldFilesMatchingThePatternOnly()
        {
            string folder = NewFolder();
            string oldLog = Path.Combine(folder, "old.log"), newLog = Path.Combine(folder, "new.log"), oldText = Path.Combine(folder, "old.txt");
            foreach (var f in new[] { oldLog, newLog, oldText }) File.WriteAllText(f, "x");
            // Ten days back is past the seven-day limit passed to SetFolder below, while new.log
            // keeps the current time.
            File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-10));
            File.SetLastWriteTime(oldText, DateTime.Now.AddDays(-10));

            // The assertions follow at once, so SetFolder cleans the folder within the call:
            // old.log matches "*.log" and is older than 7 days, old.txt is as old but does not
            // match, and new.log matches but is too young.
            FileCleaner.Instance.SetFolder(folder, "*.log", 7);

            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(newLog));
            Assert.True(File.Exists(oldText));
        }

        [Fact]
        public void SecondInstanceIsRefusedWhileTheFirstRuns()
        {
            // The first instance is another process holding the program's lock file.
            var entry = System.Reflection.Assembly.GetEntryAssembly();
            // Builds the lock file path from the entry assembly name, or from the AppDomain name
            // where no entry assembly is known.
            string name = entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
            string lockFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "GenLib", name + ".lock");
            Directory.CreateDirectory(Path.GetDirectoryName(lockFile));
            // The child takes an exclusive POSIX record lock on the first byte of the lock file
            // and prints "locked" only once it holds it.
            var first = Process.Start(new ProcessStartInfo("python3",
                "-c \"import fcntl,sys,time; f=open(sys.argv[1],'a+'); fcntl.lockf(f, fcntl.LOCK_EX, 1, 0); print('locked', flush=True); time.sleep(60)\" \"" + lockFile + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // Reading the line blocks until the lock is held, so the check below cannot run
                // before it.
                Assert.Equal("locked", first.StandardOutput.ReadLine());
                Assert.True(SingleApplication.IsAlreadyRunning());
            }
            finally
            {
                // POSIX locks are released when their process ends, and waiting for exit makes
                // sure the lock is gone before the final check.
                first.Kill();
                first.WaitForExit();
            }
            Assert.False(SingleApplication.IsAlreadyRunning());
        }

        [Fact]
        public void SignatureLinesSerialiseAndReadBack()
        {
            using (var pad = new Signature { Width = 200, Height = 100 })
            {
                // Creates the control's handle before the lines are loaded.
                pad.CreateControl();
                pad.UnserializeLines("0A0B0C0DL1010");
                Assert.Equal(2, pad.Lines.Count);
                // The second point of the first line comes from 0C and 0D, giving (12, 13).
                Assert.Equal(new Point(12, 13), ((Point[])pad.Lines[0])[1]);
                // Hex digits may come back in either case, so only their values must survive the
                // round trip.
                Assert.Equal("0A0B0C0DL1010", pad.SerializeLines(), ignoreCase: true);
            }
        }

        [Fact]
        public void PolygonUnionMergesFrameAndTriangleAsFrameRendererCallsIt()
        {
            var path = new GraphicsPath();
            path.AddRectangle(new Rectangle(0, 0, 100, 50));
            path.Flatten();
            var triangle = new Polygon();
            // The triangle's base lies on the frame's lower edge at y = 50, from x = 30 to 70,
            // with its tip 70 below at (50, 120).
            triangle.AddContour(new VertexList(new PointF[] { new PointF(50, 120), new PointF(30, 50), new PointF(70, 50) }), false);

            GraphicsPath union = new Polygon(path).Clip(GpcOperation.GPC_UNION, triangle).ToGraphicsPath();

            Assert.True(union.IsVisible(50, 25));   // inside the frame
            Assert.True(union.IsVisible(50, 100));  // inside the tip
            Assert.False(union.IsVisible(10, 100)); // outside both
            // The union spans the frame's width of 100 and reaches down to the tip's y of 120.
            Assert.Equal(new RectangleF(0, 0, 100, 120), union.GetBounds());
        }

        [Fact]
        public void A_timer_whose_handler_rearms_it_stops_while_the_handler_runs()
        {
            var timer = new GenLib.Threads.tTimerThread("Test");
            var inHandler = new ManualResetEventSlim();
            int runs = 0;
            // The handler runs on the timer's thread, hence the Interlocked count. Its 300 ms
            // sleep keeps it busy while StopTimer is called, and it rearms the timer on every run.
            timer.TimerEvent += () =>
            {
                Interlocked.Increment(ref runs);
                inHandler.Set();
                Thread.Sleep(300);
                timer.StartTimer(0, 10);
            };
            timer.StartTimer(0, 10);
            Assert.True(inHandler.Wait(5000));
            // StopTimer runs on its own thread so that a hang shows up as a failed Join instead of
            // blocking the test run.
            var stop = new Thread(timer.StopTimer);
            stop.Start();
            Assert.True(stop.Join(5000), "StopTimer waited for ever");
            int stoppedAt = runs;
            // Had the handler's rearm outlived the stop, more runs would show up during this wait.
            Thread.Sleep(200);
            Assert.Equal(stoppedAt, runs);
            Assert.False(timer.TimerActive);
        }
    }
}
