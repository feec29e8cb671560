/*
 * Tests photos, plate reading and dockets. Each test body is run by OnNewThread on an STA thread
 * of its own, which disconnects Device at the end and rethrows any failure on the test's thread.
 * CameraStandIn serves frames from a free port, and AddScaleWithCamera links it to a demo scale in
 * Program.Settings. TestWindow shows forms on that thread and answers dialogs from a queue while
 * they are modal; a second timer answers message boxes. Docket tests build PDFs of ticket
 * 4000000000005 through Docket and read them back with pdftotext. They print through
 * CupsPdfPrinter, which is created before OnNewThread so that the new thread sees CUPS_SERVER.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using GenLib.Camera;
using GenLib.Periphery.Scale;
using MjpegCamera;
using Newtonsoft.Json.Linq;
using PdfiumViewer;
using WeighbridgeModule.Config;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.JasperPrinting;
using WeighbridgeModule.Model;
using WeighbridgeModule.PictureViews;
using WeighbridgeModule.ViewModel;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// Photos on a ticket (PictureListView in a test window, the camera stand-in linked to the scale, uploads to the
    /// server stand-in), the camera tile of MainForm reading a plate into a ticket, and dockets: DocketPdfBuilder with
    /// the shipped templates and the Jasper stand-in, PdfReviewForm, and printing to a cups-pdf queue of a cupsd the
    /// test starts. Each test runs on a new thread of its own: libcups reads CUPS_SERVER once per thread.
    /// </summary>
    public class PhotoAndDocketTests
    {
        [Fact]
        public void PhotosFromTheScalesCameraAreAddedOpenedDeletedWhileNewUploadedWithTheTicketAndABrokenCopyIsFetchedAgain()
        {
            OnNewThread(() =>
            {
                using (var site = new TestSite())
                using (var camera = new CameraStandIn(null))
                {
                    // Logs in and waits for downloads, blocking this thread.
                    Session session = site.LoginAndDownloadAsync().GetAwaiter().GetResult();
                    // The camera is linked to the scale for photos, not for plate reading.
                    ScaleSettings scale = AddScaleWithCamera(camera.Url, false);
                    // Device takes Program.Settings, which now holds the camera, before it
                    // connects cameras.
                    Device.Instance.Settings = Program.Settings;
                    Device.Instance.ConnectCameras();
                    TestSite.TakeWindowsFormsContext();
                    var vm = new TicketViewModel(session, session.CreateNewTicket("TRK001"));
                    vm.Init();
                    // Selecting the scale gives the ticket that scale's linked camera to take
                    // photos with.
                    vm.SelectedScaleId = scale.Id;
                    Ticket ticket = vm.Ticket;
                    using (var ui = new TestWindow())
                    {
                        PictureListView view = ui.ShowPictures(vm);
                        ListView list = ui.Find<ListView>("listPictures");
                        // Queued before the click that opens the photo dialog modally. The answer
                        // waits for the camera, takes two photos and accepts them.
                        ui.Answer<PictureForm>(form =>
                        {
                            Button take = ui.Find<Button>(form, "btnTakePhoto");
                            // Take stays disabled until the camera delivers; a timeout shows the
                            // dialog's status text.
                            Assert.True(ui.WaitFor(() => take.Enabled), ui.Find<Label>(form, "labStatus").Text);
                            take.PerformClick();
                            take.PerformClick();
                            ui.Find<Button>(form, "btnOK").PerformClick();
                        });
                        ((ToolStripButton)ui.Find<ToolStrip>("toolStrip1").Items["btnAddPictures"]).PerformClick();
                        // Failures inside an answer are caught into Errors and close the dialog,
                        // so they are checked here.
                        Assert.Empty(ui.Errors);
                        Assert.Equal(2, ticket.Photos.Count);
                        // Both new photos are listed with the "(New)" mark and the camera's
                        // display name.
                        Assert.All(list.Items.Cast<ListViewItem>(), item => Assert.StartsWith("(New) Gate camera", item.Text));

                        // Any selection is cleared so that only the second photo is selected.
                        list.SelectedItems.Cast<ListViewItem>().ToList().ForEach(item => item.Selected = false);
                        list.Items[1].Selected = true;
                        ui.Answer<PictureDetailForm>(form =>
                        {
                            // The detail form's title counts photos from 1 and names the file.
                            Assert.Equal("Photo 2 of 2: " + ticket.Photos[1].FileName, form.Text);
                            Assert.NotNull(ui.Find<PictureBox>(form, "picture").Image);
                            form.Close();
                        });
                        // OnItemActivate is invoked by reflection to raise ItemActivate, which
                        // opens the selected photo in PictureDetailForm.
                        typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });

                        ((ToolStripButton)ui.Find<ToolStrip>("toolStrip1").Items["btnDeletePicture"]).PerformClick();
                        Assert.Single(ticket.Photos);
                        Assert.Single(list.Items.Cast<ListViewItem>());
                    }

                    Model.Photo photo = ticket.Photos.Single();
                    string local = Path.Combine(session.AttachmentFileFolder, photo.FileName);
                    // Saving and then starting a pass uploads the remaining photo; the server
                    // stores it in a folder named "400-" followed by the ticket number.
                    session.SaveTicketWithoutChecking(ticket);
                    session.StartUploadModifiedTickets();
                    string uploaded = Path.Combine(site.ServerFolder, "files", "400-" + ticket.TicketNumber, photo.FileName);
                    // This WaitFor does not pump messages, so the upload must run without this
                    // thread's message loop.
                    WaitFor(() => File.Exists(uploaded), "the photo's upload");
                    // Byte-for-byte equality shows the file arrived whole.
                    Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(uploaded));

                    // The local copy is overwritten, so the next view has to fetch the photo
                    // again.
                    File.WriteAllText(local, "broken");
                    System.Threading.Tasks.Task download = session.GetLatestTickets();
                    // This WaitFor only sleeps, so the download is awaited by pumping messages
                    // inside the condition.
                    WaitFor(() => { Application.DoEvents(); return download.IsCompleted; }, "the ticket download");
                    var downloaded = new TicketViewModel(session, session.LoadTicketDetail(ticket.TicketNumber));
                    downloaded.Init();
                    // The downloaded ticket's photo keeps its file name and has a download link on
                    // loopback.
                    Assert.Contains(downloaded.Ticket.Photos, p => p.FileName == photo.FileName && p.DownloadLink.StartsWith("http://127.0.0.1:"));
                    using (var ui = new TestWindow())
                    {
                        ui.ShowPictures(downloaded);
                        // Showing the photos replaces the broken local file with the server's
                        // bytes.
                        Assert.True(ui.WaitFor(() => File.ReadAllBytes(local).SequenceEqual(File.ReadAllBytes(uploaded))), "the broken copy is downloaded again");
                    }
                }
            });
        }

        [Fact]
        public void TakeOnACameraTileReadsThePlateAndOpensANewTicketForItsTruckOnThatScaleOrForAnUnknownPlate()
        {
            // The plate picture goes into a temporary file, which is deleted once the body ends.
            string picture = Path.GetTempFileName();
            OnNewThread(() =>
            {
                try
                {
                    using (var site = new TestSite())
                    using (var camera = new CameraStandIn(SavePlate(picture, "ABC123")))
                    {
                        // This time the camera is linked for plate reading.
                        ScaleSettings scale = AddScaleWithCamera(camera.Url, true);
                        TestSite.TakeWindowsFormsContext();
                        using (var ui = new TestWindow())
                        {
                            var form = ui.ShowMainForm();
                            // With a null name, Find returns the first CameraView in the form.
                            CameraView tile = ui.Find<CameraView>(form, null);
                            Button take = ui.Find<Button>(tile, "btnTakePhoto");
                            // Waits for the camera; the result is not asserted.
                            ui.WaitFor(() => take.Enabled);

                            // The tile's button goes through the dashboard to MainForm's handler, which reads the plate.
                            string shown = null;
                            // Closing instead of pressing OK leaves no ticket; only the shown
                            // text, cut to its first two words, is kept.
                            ui.Answer<AnprForm>(anpr => { shown = ReadPlate(ui, anpr, false); });
                            take.PerformClick();
                            Assert.Equal("Plate: ABC123", shown);

                            ui.Answer<AnprForm>(anpr => ReadPlate(ui, anpr, true));
                            // With OK, OpenTicketFromCamera opens a ticket for the known truck
                            // TRK001 whose plate is ABC123, keeping the scale and its inbound
                            // direction.
                            TicketViewModel known = form.OpenTicketFromCamera(tile);
                            Assert.Equal(new[] { "TRK001", "ABC123", scale.Id, "Inbound" }, new[] { known.Ticket.TruckNumber, known.Ticket.TruckPlateNumber, known.AnprScaleId, known.AnprScaleDirection.ToString() });

                            // The same file is redrawn with QRS987 and handed to the server again.
                            SavePlate(picture, "QRS987");
                            camera.Server.PictureFile = picture;
                            DateTime sent = DateTime.Now.AddSeconds(2);
                            ui.WaitFor(() => DateTime.Now > sent);
                            ui.Answer<AnprForm>(anpr => ReadPlate(ui, anpr, true));
                            TicketViewModel unknown = form.OpenTicketFromCamera(tile);
                            // A plate that matches no known truck becomes the new ticket's truck
                            // number.
                            Assert.Equal("QRS987", unknown.Ticket.TruckNumber);
                        }
                    }
                }
                finally
                {
                    File.Delete(picture);
                }
            });
        }

        [Fact]
        public void EachDocketKindOfASavedTicketRendersItsFieldsAndIsReviewedPrintedToCupsAndAttachedAsIsTheOverweightNotice()
        {
            // The printer and its cupsd start on the test thread before OnNewThread, so
            // CUPS_SERVER is already set when the new thread's libcups reads it.
            using (var printer = new CupsPdfPrinter())
            {
                OnNewThread(() =>
                {
                    using (var site = new TestSite())
                    {
                        Session session = site.LoginAndDownloadAsync().GetAwaiter().GetResult();
                        // The tickets are fetched as well, so that 4000000000005 is stored locally
                        // for Docket.
                        session.GetLatestTickets().GetAwaiter().GetResult();
                        TestSite.TakeWindowsFormsContext();
                        // Each key is "template|title". The mutation must make GeneratePrintDocket
                        // pick that template, and the PDF must contain that title.
                        var kinds = new Dictionary<string, Action<Ticket>>
                        {
                            ["TaxInvoice.jasper|Tax Invoice"] = t => { },
                            ["FirstWeight.jasper|First Weight Docket"] = t => t.DiscardWeightOut(),
                            ["BillByQuantity.jasper|Bill by Quantity"] = t => { t.BillingUnit = "EACH"; t.Quantity = 4; },
                            ["BillByVolume.jasper|Bill by Volume"] = t => { t.BillingUnit = "M3"; t.VolumeAmount = 6; },
                        };
                        string taxInvoice = null;
                        TicketViewModel vm = null;
                        foreach (var kind in kinds)
                        {
                            // Docket loads the ticket anew on each call, so one kind's mutation
                            // does not carry into the next.
                            vm = Docket(session, kind.Value, out string pdf, out string jasper, out string error);
                            Assert.Null(error);
                            Assert.Equal(kind.Key.Split('|')[0], jasper);
                            string text = PdfText(pdf);
                            Assert.Contains(kind.Key.Split('|')[1], text);
                            Assert.Contains("4000000000005", text);
                            Assert.Contains("TRK001", text);
                            // The first PDF is kept for the review below.
                            taxInvoice = taxInvoice ?? pdf;
                        }

                        using (var ui = new TestWindow())
                        {
                            int viewed = 0;
                            // The answer counts the viewer's pages, selects the test's queue by
                            // its item key and clicks Print with attach.
                            ui.Answer<PdfReviewForm>(review =>
                            {
                                viewed = ui.Find<PdfViewer>(review, null).Document.PageCount;
                                ListView printers = ui.Find<ListView>(review, "lvPrinters");
                                printers.Items[printer.Name].Selected = true;
                                // "&&" shows a literal ampersand in a button caption, so the
                                // button reads "Print & attach" with P as its mnemonic.
                                Assert.Equal("&Print && attach", ui.Find<Button>(review, "btnPrint").Text);
                                ui.Find<Button>(review, "btnPrint").PerformClick();
                            });
                            // Review shows the dialog modally, and the queued answer runs inside
                            // it.
                            Assert.Equal(DialogResult.OK, ui.Review(taxInvoice, true));
                            Assert.NotEqual(0, viewed);
                            // cupsd handles the job in its own process, so the wait is for a
                            // non-empty PDF to appear in the queue's output folder.
                            Assert.True(ui.WaitFor(() => Directory.GetFiles(printer.OutFolder, "*.pdf").Any(f => new FileInfo(f).Length > 0)), "the printed PDF");
                            // Attaching stores the PDF with the ticket under the PDF's own file
                            // name.
                            vm.AddAttachmentToTicket(taxInvoice, "Docket");
                            Assert.Contains(session.LoadTicketDetail("4000000000005").Photos, p => p.FileName == Path.GetFileName(taxInvoice));

                            // Attach only, from the ticket window's Print.
                            using (var window = new TicketEditorForm { ViewModel = Docket(session, t => { }, out _, out _, out _) })
                            {
                                window.Show();
                                Application.DoEvents();
                                // The count before the Print click; attach only must add exactly
                                // one file.
                                int attached = session.LoadTicketDetail("4000000000005").Photos.Count;
                                ui.Answer<PdfReviewForm>(review => ui.Find<Button>(review, "btnAttachOnly").PerformClick());
                                ui.Find<Button>(window, "btnPrint").PerformClick();
                                Assert.Equal(attached + 1, session.LoadTicketDetail("4000000000005").Photos.Count);
                            }
                            // Still exactly one printed PDF, so attach only printed nothing.
                            Assert.Single(Directory.GetFiles(printer.OutFolder, "*.pdf"));
                        }

                        // Worked: 27500 kg is measured against a 25 t maximum for an overweight
                        // truck.
                        var offence = new ExtDriverOffence
                        {
                            Driver = new ExtDriver { Id = 101, FirstName = "Dana", LastName = "Driver" }, OverweightType = OverweightType.Truck,
                            Weight = new WeightData(27500m, UnitOfMessure.Kg), MaxWeight = new WeightData(25m, UnitOfMessure.Tonne),
                            SiteNum = 400m, Time = DateTime.Now, TruckNum = "TRK001", TrailerID = string.Empty,
                        };
                        // A null return means no error. The notice uses its own template and
                        // carries the driver's first name and the truck.
                        Assert.Null(vm.GeneratePrintDocketForOverweightNotice(offence, out string notice, out string noticeJasper));
                        Assert.Equal("OverweightNotice.jasper", noticeJasper);
                        string noticeText = PdfText(notice);
                        Assert.Contains("Overweight Notice", noticeText);
                        Assert.Contains("Dana", noticeText);
                        Assert.Contains("TRK001", noticeText);
                    }
                });
            }
        }

        [Fact]
        public void AMissingJasperFileGivesTheBuildersMessageAndAFailingPrinterShowsItsErrorAndPrintsNothing()
        {
            using (var printer = new CupsPdfPrinter())
            {
                OnNewThread(() =>
                {
                    using (var site = new TestSite())
                    {
                        Session session = site.LoginAndDownloadAsync().GetAwaiter().GetResult();
                        session.GetLatestTickets().GetAwaiter().GetResult();
                        TestSite.TakeWindowsFormsContext();
                        // The tax invoice template setting points at a file that does not exist
                        // under AppDataPath/JasperFiles.
                        Program.Settings.DocketTemplaetForTaxInvoice = "Missing.jasper";
                        Docket(session, t => { }, out string none, out string jasper, out string error);
                        // The error names the full path that was looked at.
                        Assert.Equal("Jasper file not found: " + Path.Combine(Program.AppDataPath, "JasperFiles", "Missing.jasper"), error);

                        // Restored so that the next docket builds.
                        Program.Settings.DocketTemplaetForTaxInvoice = "TaxInvoice.jasper";
                        Docket(session, t => { }, out string pdf, out jasper, out error);
                        using (var ui = new TestWindow())
                        {
                            ui.Answer<PdfReviewForm>(review =>
                            {
                                ui.Find<ListView>(review, "lvPrinters").Items[printer.Name].Selected = true;
                                // The queue is removed after it is selected and before Print, so
                                // the print fails.
                                printer.Remove();
                                ui.Find<Button>(review, "btnPrint").PerformClick();
                                // After the failure the dialog stays open, and Cancel then closes
                                // it.
                                Assert.True(review.Visible);
                                ui.Find<Button>(review, "btnCancel").PerformClick();
                            });
                            Assert.Equal(DialogResult.Cancel, ui.Review(pdf, true));
                            // The print error is recorded from a message box, as its caption
                            // followed by its text.
                            Assert.Contains(ui.MessageBoxes, m => m.StartsWith("Error: Error occured when printing docket: "));
                        }
                        // No file at all reached the output folder.
                        Assert.Empty(Directory.GetFiles(printer.OutFolder));
                    }
                });
            }
        }

        /// <summary>
        /// Builds the docket of ticket 4000000000005 after applying kind to a freshly loaded copy.
        /// GeneratePrintDocket returns an error message or null, and gives the PDF path and the
        /// template file it used through the out parameters. The view model is returned so the
        /// caller can attach the PDF or open it in a window.
        /// </summary>
        private static TicketViewModel Docket(Session session, Action<Ticket> kind, out string pdf, out string jasper, out string error)
        {
            var vm = new TicketViewModel(session, session.LoadTicketDetail("4000000000005"));
            vm.Init();
            kind(vm.Ticket);
            error = vm.GeneratePrintDocket(out pdf, out jasper);
            return vm;
        }

        [Fact]
        public void ThePlateReadingDialogShowsItsWholeMessage()
        {
            OnNewThread(() =>
            {
                // Opened without a camera, the dialog shows its failure message.
                using (var anpr = new AnprForm())
                {
                    anpr.Show();
                    Application.DoEvents();
                    Label result = (Label)anpr.Controls.Find("labResult", true).Single();
                    // The message is measured wrapped at the label's width; its height must fit in
                    // the label's height, so no line is cut off.
                    Size text = TextRenderer.MeasureText(result.Text, result.Font, new Size(result.ClientSize.Width, 0), TextFormatFlags.WordBreak);
                    Assert.StartsWith("Unable to take a photo", result.Text);
                    Assert.True(text.Height <= result.ClientSize.Height, text + " in " + result.ClientSize);
                }
            });
        }

        /// <summary>
        /// Waits for a plate or an error in the dialog (matching "rror" covers both "Error" and
        /// "error"), then clicks OK or Close. It returns the first two words of the text, so
        /// "Plate: ABC123" followed by more words gives "Plate: ABC123".
        /// </summary>
        private static string ReadPlate(TestWindow ui, AnprForm anpr, bool ok)
        {
            Label result = ui.Find<Label>(anpr, "labResult");
            ui.WaitFor(() => result.Text.StartsWith("Plate:") || result.Text.Contains("rror"));
            (ok ? ui.Find<Button>(anpr, "btnOK") : ui.Find<Button>(anpr, "btnClose")).PerformClick();
            return result.Text.Split(' ').Take(2).Aggregate((a, b) => a + " " + b);
        }

        /// <summary>
        /// Draws the plate as black 28 pt bold text in a box on a white 400×240 bitmap, saves it as
        /// PNG at path, and returns the path.
        /// </summary>
        private static string SavePlate(string path, string plate)
        {
            using (var bmp = new Bitmap(400, 240))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 28, FontStyle.Bold))
            {
                g.Clear(Color.White);
                g.DrawRectangle(Pens.Black, 80, 85, 240, 70);
                g.DrawString(plate, font, Brushes.Black, 100, 98);
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Adds an enabled IP camera whose device path is the URL, and a demo scale 1 that weighs
        /// only inbound, linking the camera to its inbound side. The changes stay in
        /// Program.Settings for the rest of the test.
        /// </summary>
        private static ScaleSettings AddScaleWithCamera(string url, bool forAnpr)
        {
            Program.Settings.Cameras.Add(new CameraSettings { DevicePath = url, IsIpCamera = true, DisplayName = "Gate camera", Enabled = true });
            var scale = new ScaleSettings { Index = 1, Name = "Scale 1", TypeOfScale = ScaleType.Demo, ValidDirections = ScaleDirection.Inbound };
            scale.InboundSettings.LinkedCameras.Add(new ScaleCameraLinkSettings { CameraDevicePath = url, ForANPR = forAnpr, ShowInSidePanel = true });
            Program.Settings.Scales.Add(scale);
            return scale;
        }

        /// <summary>
        /// pdftotext with -layout keeps the page's layout, and "-" sends the text to standard
        /// output, which is read whole before waiting for exit.
        /// </summary>
        private static string PdfText(string pdf)
        {
            var start = new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(start))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        /// <summary>
        /// Unlike TestWindow.WaitFor, this never pumps messages. It polls every 50 ms for up to 60
        /// seconds and fails the test naming what it waited for, so it suits work done off this
        /// thread.
        /// </summary>
        private static void WaitFor(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!condition() && DateTime.Now < end) Thread.Sleep(50);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        private static void OnNewThread(Action body)
        {
            // Holds the body's exception so it can be rethrown after Join.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // The UI-thread mark is cleared before the body. In finally, Device is
                    // disconnected and the mark cleared again, whether or not the body failed.
                    TestSite.ForgetUiThread();
                    body();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    Device.Instance.DisconnectAll();
                    TestSite.ForgetUiThread();
                }
            });
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // ExceptionDispatchInfo rethrows the exception with its original stack trace, so xUnit
            // reports the failing assertion.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// The camera stand-in on a free loopback port, sending the given picture (or its generated frames).
        /// </summary>
        private sealed class CameraStandIn : IDisposable
        {
            /// <summary>
            /// Port 0 asks the server for a free port; Url reports the address in use.
            /// </summary>
            public readonly MjpegCameraServer Server = new MjpegCameraServer(0, null, null);

            public CameraStandIn(string picture)
            {
                if (picture != null) Server.PictureFile = picture;
                Server.Start();
            }

            public string Url => Server.Url;

            public void Dispose() => Server.Stop();
        }

        /// <summary>
        /// Windows shown on the test's thread; dialogs are handled by a timer while they are modal, message boxes are
        /// answered Yes (or OK) and recorded as "caption: text".
        /// </summary>
        private sealed class TestWindow : IDisposable
        {
            public readonly List<string> MessageBoxes = new List<string>();
            /// <summary>
            /// Exceptions thrown by dialog answers, in the order they occurred.
            /// </summary>
            public readonly List<Exception> Errors = new List<Exception>();
            /// <summary>
            /// Runs the queued dialog answers.
            /// </summary>
            private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
            /// <summary>
            /// Answers message boxes.
            /// </summary>
            private readonly System.Windows.Forms.Timer _boxes = new System.Windows.Forms.Timer { Interval = 50 };
            /// <summary>
            /// Forms shown through Show and closed by Dispose; the first is the owner for Review.
            /// </summary>
            private readonly List<Form> _forms = new List<Form>();
            /// <summary>
            /// A first-in, first-out queue of dialog types and answers; each answer runs once, for
            /// the first visible dialog of its type.
            /// </summary>
            private readonly Queue<KeyValuePair<Type, Action<Form>>> _dialogs = new Queue<KeyValuePair<Type, Action<Form>>>();
            /// <summary>
            /// True while an answer runs. Answers pump messages themselves (WaitFor, modal dialogs)
            /// while this timer keeps ticking, and the flag stops the next answer from starting
            /// inside the current one.
            /// </summary>
            private bool _busy;

            public TestWindow()
            {
                // Message boxes get a timer of their own: they also come up while a dialog's answer is running.
                _boxes.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        MessageBoxes.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.DialogResult = DialogResult.Yes;
                    }
                };
                _boxes.Start();
                _timer.Tick += (s, e) =>
                {
                    if (_busy || _dialogs.Count == 0) return;
                    // The dialog must be exactly the queued type and visible; until it shows,
                    // ticks return without dequeuing.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType() == _dialogs.Peek().Key && f.Visible);
                    if (dialog == null) return;
                    _busy = true;
                    // Dequeued before running, so a failing answer is not retried. Its exception
                    // goes to Errors, and the dialog is closed so the modal call returns.
                    try { _dialogs.Dequeue().Value(dialog); }
                    catch (Exception ex) { Errors.Add(ex); dialog.Close(); }
                    finally { _busy = false; }
                };
                _timer.Start();
            }

            /// <summary>
            /// What to do with the next dialog of type T once it is shown.
            /// </summary>
            public void Answer<T>(Action<T> act) where T : Form
            {
                // act is wrapped in a cast, so answers for different form types share one queue.
                _dialogs.Enqueue(new KeyValuePair<Type, Action<Form>>(typeof(T), f => act((T)f)));
            }

            public PictureListView ShowPictures(TicketViewModel vm)
            {
                // The view fills a plain 600×450 form and is updated once before returning.
                var view = new PictureListView { ViewModel = vm, Dock = DockStyle.Fill };
                Show(new Form { Width = 600, Height = 450 }).Controls.Add(view);
                view.UpdateView();
                Application.DoEvents();
                return view;
            }

            public MainForm ShowMainForm()
            {
                var form = (MainForm)Show(new MainForm());
                // Before login, the form holds a single LoginForm.
                LoginForm login = form.Controls.OfType<LoginForm>().Single();
                Find<TextBox>("textBox1").Text = TestSite.User;
                Find<TextBox>("textBox2").Text = TestSite.Password;
                Find<Button>("btnLogin").PerformClick();
                // Fails the test if there is no session after 60 seconds.
                Assert.True(WaitFor(() => login.MainViewModel != null), "login");
                Application.DoEvents();
                return form;
            }

            public DialogResult Review(string pdf, bool attach)
            {
                // Shown modally with the first shown form as owner, or none, and disposed
                // afterwards; the result is whatever the queued answer left.
                using (var review = new PdfReviewForm { PdfFilename = pdf, ShowAttachButton = attach })
                    return review.ShowDialog(_forms.FirstOrDefault());
            }

            private Form Show(Form form)
            {
                _forms.Add(form);
                form.Show();
                Application.DoEvents();
                return form;
            }

            public T Find<T>(string name) where T : Control
            {
                // Searches every form this TestWindow showed, preferring a visible control when
                // names repeat.
                return _forms.SelectMany(f => f.Controls.Find(name, true)).OfType<T>().OrderByDescending(c => c.Visible).First();
            }

            public T Find<T>(Control root, string name) where T : Control
            {
                // Walks the tree in pre-order, and a null name takes the first control of type T;
                // First throws if nothing matches.
                return Descendants(root).OfType<T>().First(c => name == null || c.Name == name);
            }

            private static IEnumerable<Control> Descendants(Control root)
            {
                return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
            }

            public bool WaitFor(Func<bool> condition)
            {
                DateTime end = DateTime.Now.AddSeconds(60);
                while (!condition() && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                return condition();
            }

            public void Dispose()
            {
                // The timers go first, so no answer runs while the forms close; the final pump
                // lets the closes finish.
                _timer.Dispose();
                _boxes.Dispose();
                foreach (Form form in _forms)
                {
                    form.Close();
                    form.Dispose();
                }
                Application.DoEvents();
            }
        }

        /// <summary>
        /// A cupsd of the test's own (configuration, spool and socket in a temporary folder) with one cups-pdf queue
        /// whose PDFs land in OutFolder (cups-pdf reads a queue's own cups-pdf-&lt;queue&gt;.conf); CUPS_SERVER points
        /// the threads started afterwards at it.
        /// </summary>
        private sealed class CupsPdfPrinter : IDisposable
        {
            /// <summary>
            /// A random suffix keeps the queue name, and the temporary folder named after it, apart
            /// from other runs.
            /// </summary>
            public readonly string Name = "WB-PDF-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            private readonly string _root;
            private readonly string _socket;
            private readonly Process _cupsd;

            public CupsPdfPrinter()
            {
                _root = Path.Combine(Path.GetTempPath(), Name);
                _socket = Path.Combine(_root, "cups.sock");
                foreach (string folder in new[] { "conf", "spool", "cache", "state", "tmp", "log", "out" }) Directory.CreateDirectory(Path.Combine(_root, folder));
                // cupsd listens only on the Unix socket in the temporary folder, with no web
                // interface and no browsing, and allows every request.
                File.WriteAllText(Path.Combine(_root, "conf", "cupsd.conf"), $"Listen {_socket}\nWebInterface No\nBrowsing Off\n<Location />\n  Order allow,deny\n  Allow all\n</Location>\n");
                // Every folder cupsd writes to lies inside the temporary root; Sandboxing Relaxed
                // is set as well.
                File.WriteAllText(Path.Combine(_root, "conf", "cups-files.conf"), string.Join("\n",
                    "ServerRoot " + Path.Combine(_root, "conf"), "RequestRoot " + Path.Combine(_root, "spool"), "CacheDir " + Path.Combine(_root, "cache"),
                    "StateDir " + Path.Combine(_root, "state"), "TempDir " + Path.Combine(_root, "tmp"), "ErrorLog " + Path.Combine(_root, "log", "error_log"),
                    "AccessLog " + Path.Combine(_root, "log", "access_log"), "PageLog " + Path.Combine(_root, "log", "page_log"), "Sandboxing Relaxed", ""));
                // The queue's own cups-pdf configuration sends its PDFs to OutFolder. It lives
                // under /etc/cups, so Dispose deletes it separately.
                File.WriteAllText(QueueConf, $"Out {OutFolder}\n");
                // -f keeps cupsd in the foreground as a child process that Dispose kills; -c and
                // -s name the two files written above.
                _cupsd = Process.Start(new ProcessStartInfo("cupsd", $"-f -c \"{Path.Combine(_root, "conf", "cupsd.conf")}\" -s \"{Path.Combine(_root, "conf", "cups-files.conf")}\"") { UseShellExecute = false });
                // The socket file appearing means cupsd is listening, and only then is CUPS_SERVER
                // set.
                WaitFor(() => File.Exists(_socket), "cupsd");
                Environment.SetEnvironmentVariable("CUPS_SERVER", _socket);
                // Adds and enables (-E) a queue that uses the cups-pdf backend and its PPD.
                Lpadmin($"-p {Name} -E -v cups-pdf:/{Name} -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd");
            }

            public string OutFolder => Path.Combine(_root, "out");

            private string QueueConf => "/etc/cups/cups-pdf-" + Name + ".conf";

            /// <summary>
            /// Once the queue is deleted, later prints to it fail.
            /// </summary>
            public void Remove() => Lpadmin("-x " + Name);

            private void Lpadmin(string args)
            {
                // -h targets this cupsd's socket. Standard error is read out before waiting, and a
                // non-zero exit code fails the test.
                using (Process p = Process.Start(new ProcessStartInfo("lpadmin", $"-h {_socket} {args}") { UseShellExecute = false, RedirectStandardError = true }))
                {
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    Assert.Equal(0, p.ExitCode);
                }
            }

            public void Dispose()
            {
                // CUPS_SERVER is cleared before cupsd is killed, so threads started later use the
                // default server.
                Environment.SetEnvironmentVariable("CUPS_SERVER", null);
                _cupsd.Kill();
                _cupsd.WaitForExit();
                _cupsd.Dispose();
                File.Delete(QueueConf);
                Directory.Delete(_root, true);
            }
        }
    }
}
