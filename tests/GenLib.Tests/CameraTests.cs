/*
 * Runs the camera classes against an in-process camera server that each test object starts with
 * fixed credentials and stops on dispose. IP cameras are connected to the server's URL through a
 * helper that takes the password, so a test can give the right one or a wrong one. Each test runs
 * inside WithMessageLoop, and it polls camera status through WaitFor, which pumps Windows messages
 * so events and timers get to run. The tests cover frames and overlaid photos, reconnection after
 * the server restarts, a refused password and a local camera with nothing to open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GenLib.Camera;
using MjpegCamera;
using Xunit;

namespace GenLib.Tests
{
    /// <summary>
    /// Cameras as the weighbridge program sets them up, against the IP camera stand-in on a free
    /// loopback port. Camera events and the reconnect timer need a message loop on the test thread:
    /// each test runs under a Windows Forms context (put back afterwards, as the runner needs its
    /// own) and each wait pumps it.
    /// </summary>
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own photo folder, and Dispose deletes it recursively if any
        /// photo created it.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "CameraTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Port 0 is passed, and the server's user and password are the ones ConnectIpCamera gives
        /// for a correct login.
        /// </summary>
        private readonly MjpegCameraServer m_server = new MjpegCameraServer(0, "user", "secret");

        public CameraTests()
        {
            m_server.Start();
        }

        public void Dispose()
        {
            m_server.Stop();
            if (Directory.Exists(m_folder))
                Directory.Delete(m_folder, true);
        }

        private IpCamera ConnectIpCamera(string password)
        {
            // KeepAllPhotosInPath points archived photos at this test's own folder, so the archive
            // check sees only this test's files.
            var camera = new IpCamera { Username = "user", Password = password, KeepAllPhotosInPath = m_folder };
            camera.Connect(m_server.Url);
            return camera;
        }

        private static void WithMessageLoop(Action test)
        {
            // The current context is saved so that the finally block can put it back even when the
            // test throws.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                test();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // The condition is polled for up to 15 seconds, pumping messages every 20 ms; the
            // final value is returned rather than asserted, so callers wrap it in Assert.True.
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>Near-white pixels in the top-left corner, where the overlay text goes.</summary>
        private static int WhitePixels(Image image)
        {
            // The cast needs the image to be a Bitmap; the scan covers a 100 by 30 corner, at most
            // 3000 pixels, and a pixel counts as near-white when all three channels are above 200.
            var bmp = (Bitmap)image;
            int count = 0;
            for (int x = 0; x < 100; x++)
                for (int y = 0; y < 30; y++)
                {
                    Color c = bmp.GetPixel(x, y);
                    if (c.R > 200 && c.G > 200 && c.B > 200)
                        count++;
                }
            return count;
        }

        [Fact]
        public void IpCamera_ShowsFrames_AndTakesAPhotoWithOverlayKeptInTheRollAndArchived()
        {
            WithMessageLoop(() =>
            {
                using (IpCamera camera = ConnectIpCamera("secret"))
                {
                    int frames = 0;
                    camera.FrameReady += (s, e) => frames++;
                    // The chained assignment sets all three options to true.
                    camera.TimestampOnPhoto = camera.CameraNameOnPhoto = camera.KeepAllPhotosOnDisk = true;
                    camera.DisplayName = "Gate";
                    Assert.True(WaitFor(() => camera.Status == CameraStatus.Connected && frames >= 3));

                    Photo photo = camera.TakePhoto(false);

                    Assert.Equal(new[] { photo }, camera.CameraRoll.Photos);
                    // The live frame stays free of overlay text, and only the photo taken from it
                    // gets the white timestamp and name.
                    Assert.Equal(0, WhitePixels(camera.LastFrameImage));
                    Assert.True(WhitePixels(photo.Image) > 20);
                    // Exactly one JPEG must be archived, searched through the subfolders, and its
                    // path must sit in a subfolder named after today's date in yyyy-MM-dd form.
                    string file = Directory.GetFiles(m_folder, "*.jpg", SearchOption.AllDirectories).Single();
                    Assert.StartsWith(Path.Combine(m_folder, DateTime.Now.ToString("yyyy-MM-dd")) + Path.DirectorySeparatorChar, file);
                }
            });
        }

        [Fact]
        public void IpCamera_ReconnectsAfterTheCameraRestarts()
        {
            WithMessageLoop(() =>
            {
                using (IpCamera camera = ConnectIpCamera("secret"))
                {
                    Assert.True(WaitFor(() => camera.Status == CameraStatus.Connected));
                    m_server.Stop();
                    // After the server stops, the camera must report Error, and then reach
                    // Connected again by itself with no second Connect call.
                    Assert.True(WaitFor(() => camera.Status == CameraStatus.Error));
                    m_server.Start();
                    Assert.True(WaitFor(() => camera.Status == CameraStatus.Connected));
                }
            });
        }

        [Fact]
        public void IpCamera_WrongPasswordEndsInError_RightOneConnects()
        {
            WithMessageLoop(() =>
            {
                using (IpCamera wrong = ConnectIpCamera("guess"))
                using (IpCamera right = ConnectIpCamera("secret"))
                {
                    // Both cameras use the same server at once, and the one with the wrong
                    // password never receives a frame.
                    Assert.True(WaitFor(() => wrong.Status == CameraStatus.Error && right.Status == CameraStatus.Connected));
                    Assert.Null(wrong.LastFrameImage);
                }
            });
        }

        [Fact]
        public void LocalCamera_NoneIsListedHere_AndConnectEndsInError()
        {
            WithMessageLoop(() =>
            {
                Assert.Empty(GenLib.Camera.Camera.GetLocalCameraList());
                using (var camera = new GenLib.Camera.Camera { KeepAllPhotosInPath = m_folder })
                {
                    // Connect returns the resulting status as well as leaving it in Status.
                    Assert.Equal(CameraStatus.Error, camera.Connect("/dev/video0"));
                    Assert.Equal(CameraStatus.Error, camera.Status);
                }
            });
        }
    }
}
