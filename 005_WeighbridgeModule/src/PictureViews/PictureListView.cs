/*
 * Shows the current ticket's attachments as thumbnails with a sync-state icon, and lets the user
 * add, delete, open and re-download them. OnLoad subscribes to the ViewModel's attachment event,
 * so ViewModel is expected to be assigned before the control loads. UpdateView, that event, Add
 * and Delete all rebuild the list through UpdatePictureList, which fills each item through
 * UpdatePhotoItem. Items whose local file cannot be decoded are handed to ReloadPhotos, which
 * downloads them in parallel through StartDownloadPhoto, and each download refreshes its own item.
 * Every item's Tag holds its Photo, which the selection, delete and activate handlers read back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using GenLib.Utils;
using WeighbridgeModule.Repository;
using WeighbridgeModule.Model;
using System.IO;
using WeighbridgeModule.JasperPrinting;
using WeighbridgeModule.Utils;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule.PictureViews
{
    public partial class PictureListView : UserControl
    {
        private static readonly string LogSource = "PictureListView";
        /// <summary>
        /// Shared across instances to give each download a random start delay of 200 to 1199 ms.
        /// </summary>
        private static readonly Random DelayRandom = new Random();

        public PictureListView()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // In design mode the subscription is skipped, so the designer can host the control
            // without a ViewModel.
            if (DesignMode)
            {
                return;
            }
            ViewModel.AttachmentListUpdated += ViewModel_AttachmentListUpdated;
        }

        private void ViewModel_AttachmentListUpdated(object sender, EventArgs e)
        {
            UpdatePictureList();
        }

        public void UpdateView()
        {
            if (ViewModel == null)
            {
                return;
            }

            // A read-only ticket hides the toolbar and disables Add and Delete. The selection
            // handler also keeps Delete disabled while the ticket is read-only.
            toolStrip1.Visible = !ViewModel.AllFieldsReadOnly;
            btnAddPictures.Enabled = !ViewModel.AllFieldsReadOnly;
            btnDeletePicture.Enabled = !ViewModel.AllFieldsReadOnly;

            UpdatePictureList();
        }

        internal TicketViewModel ViewModel { get; set; }
        
        /// <summary>
        /// Event Handler
        /// </summary>
        private void btnAddPictures_Click(object sender, EventArgs e)
        {
            PictureForm addPictureForm = new PictureForm();
            addPictureForm.Settings = Program.Settings;
            addPictureForm.SelectedScaleId = ViewModel.SelectedScaleId;

            if (addPictureForm.ShowDialog(this) == DialogResult.OK)
            {
                // The Photo objects returned by the session are collected so the rebuilt list can
                // select them.
                List<Photo> newPhotos = new List<Photo>();
                foreach(GenLib.Camera.Photo photo in addPictureForm.Photos)
                {
                    var newPhoto = ViewModel.Session.AddPhotoToTicket(ViewModel.Ticket, photo);
                    newPhotos.Add(newPhoto);
                }

                // UpdatePictureList selects these photos and scrolls to the last one found.
                UpdatePictureList(newPhotos);
            }
            addPictureForm.Dispose();
        }

        //
        // Update picture list
        //

        private void UpdatePictureList(List<Photo> highlighted = null)
        {
            listPictures.BeginUpdate();
            listPictures.Items.Clear();

            // The new ImageList is attached before the old one is removed and disposed, so the
            // ListView never points at a disposed list. Registering it in components lets the
            // control's Dispose free the current one.
            ImageList oldImageList = listPictures.LargeImageList;
            ImageList imageList = new ImageList(components);
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            // With the designer's 120x100 tile size, thumbnails are 110x90.
            imageList.ImageSize = new Size(listPictures.TileSize.Width - 10, listPictures.TileSize.Height - 10);
            listPictures.LargeImageList = imageList;
            if (oldImageList != null)
            {
                components.Remove(oldImageList);
                oldImageList.Dispose();
            }

            List<Photo> brokenPhotos = new List<Photo>();
            int highlightIdx = -1;
            int index = 0;
            // Items are added in Ticket.Photos order and the ListView is not sorted, so an item's
            // Index equals its photo's position in Ticket.Photos; listPictures_ItemActivate relies
            // on this.
            foreach (Photo ticketPhoto in ViewModel.Ticket.Photos)
            {
                ListViewItem lvItem = new ListViewItem();

                // True means the local file looked like an image but failed to load and had no
                // earlier sync error, so it is queued for download.
                if (UpdatePhotoItem(ticketPhoto, lvItem))
                {
                    brokenPhotos.Add(ticketPhoto);
                }

                listPictures.Items.Add(lvItem);

                if (highlighted != null && highlighted.Contains(ticketPhoto))
                {
                    lvItem.Selected = true;
                    highlightIdx = index;
                }

                index++;
            }

            if (highlightIdx >= 0)
            {
                listPictures.EnsureVisible(highlightIdx);
            }

            listPictures.View = View.LargeIcon;
            listPictures.EndUpdate();

            // Called directly to recompute the Delete button and the warning for the new
            // selection; the handler ignores its arguments.
            listPictures_SelectedIndexChanged(null, null);

            // Not awaited, so the rebuilt list appears at once while the broken items download and
            // update themselves.
            ReloadPhotos(brokenPhotos).FireAndForget();
        }

        /// <summary>
        /// With no item given, the item is found by matching FileName in the existing list. If none
        /// matches, for example after a rebuild, nothing changes and the method returns false. A
        /// loaded image is appended to the ImageList rather than replacing the old one, so
        /// ImageIndex points at the newest entry. A downloading photo gets ImageIndex -1, meaning
        /// no thumbnail.
        /// </summary>
        private bool UpdatePhotoItem(Photo photo, ListViewItem lvItem = null)
        {
            // Look for the listViewItem if not provided
            if (lvItem == null)
            {
                foreach (ListViewItem item in listPictures.Items)
                {
                    var itemPhoto = item.Tag as Photo;
                    if (itemPhoto != null && itemPhoto.FileName == photo.FileName)
                    {
                        lvItem = item;
                        break;
                    }
                }
            }

            if (lvItem == null)
            {
                return false;
            }

            // Set image and tag
            bool isBroken = false;
            var imageList = (ImageList)listPictures.LargeImageList;
            int imageIndex = -1;

            if (!photo.IsDownloading)
            {
                string localPath = Path.Combine(ViewModel.Session.AttachmentFileFolder, photo.FileName);
                if (ImageHelper.IsImageFile(localPath))
                {
                    try
                    {
                        using (Image fileImage = Image.FromFile(localPath))
                        {
                            // The image is copied into a new Bitmap so the file can be disposed
                            // and unlocked, which lets a later download overwrite it.
                            Image image = new Bitmap(fileImage);
                            imageList.Images.Add(image);
                        }
                    }
                    catch (Exception)
                    {
                        imageList.Images.Add(Properties.Resources.BrokenImage);
                        // A photo that already has a sync error is not retried automatically; it
                        // shows ERROR instead.
                        if (string.IsNullOrEmpty(photo.Sync.LastError))
                        {
                            isBroken = true;
                        }
                    }
                }
                else
                {
                    imageList.Images.Add(Properties.Resources.File);
                }
                imageIndex = imageList.Images.Count - 1;
            }

            lvItem.ImageIndex = imageIndex;
            lvItem.Tag = photo;

            // Set state and text
            string status = string.Empty;
            // The first matching case wins: downloading or broken, then error, then synced, then
            // uploading, then new. The state index selects from imageList2, where 0 is modified, 1
            // is in progress, 2 is failed and 3 is success. For example, an undecodable file with
            // no error shows "(Downloading...) description" with state 1.
            if (photo.IsDownloading || isBroken)
            {
                lvItem.StateImageIndex = 1;
                status = "Downloading...";
            }
            else if(!string.IsNullOrEmpty(photo.Sync.LastError))
            {
                lvItem.StateImageIndex = 2;
                status = "ERROR";
            }
            else if(photo.Sync.Status == SyncStatus.Synced)
            {
                lvItem.StateImageIndex = 3;
                status = "Synced";
            }
            else if(photo.Sync.InProgress)
            {
                lvItem.StateImageIndex = 1;
                status = "Uploading...";
            }
            else
            {
                lvItem.StateImageIndex = 0;
                status = "New";
            }

            lvItem.Text = string.Format("({0}) {1}", status, photo.Description);

            return isBroken;
        }

        private async Task StartDownloadPhoto(Photo photo)
        {
            // A photo already syncing is skipped, so overlapping reloads do not download the same
            // file twice.
            if (photo.Sync.InProgress)
            {
                return;
            }

            if(string.IsNullOrEmpty(photo.DownloadLink))
            {
                Logger.Warn(LogSource, $"Ignoring photo '{photo.FileName}' because its download link is empty.");
                return;
            }

            Logger.Info(LogSource, $"Downloading photo '{photo.FileName}' from '{photo.DownloadLink}'...");

            try
            {
                photo.Sync.StartSync();
                photo.Sync.MarkAsOutOfDate();

                photo.IsDownloading = true;
                UpdatePhotoItem(photo);

                // The random delay spreads out the start of parallel downloads.
                await Task.Delay(200 + DelayRandom.Next(1000));

                using (var client = new HttpClient())
                {
                    var uri = new Uri(photo.DownloadLink);
                    client.Timeout = new TimeSpan(0, 0, 10);
                    var response = await client.GetAsync(uri);
                    // A non-success status code throws, and the catch records it as LastError.
                    response.EnsureSuccessStatusCode();

                    // A file name that resolves outside the attachment folder throws here and is
                    // also recorded as LastError. FileMode.Create overwrites any existing file.
                    var filePath = GetAttachmentFilePath(ViewModel.Session.AttachmentFileFolder, photo.FileName);
                    Logger.Info(LogSource, $"Saving to '{filePath}'...");
                    using (var fileStrm = new FileStream(filePath, FileMode.Create))
                    {
                        await response.Content.CopyToAsync(fileStrm);
                    }
                }

                Logger.Info(LogSource, $"Saved '{photo.FileName}'.");

                // The download time is stamped and the photo persisted only when the download
                // succeeded.
                photo.Sync.DownloadTimeUTC = DateTime.UtcNow;
                PhotoRepository.Save(photo);
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, $"Error when downloading photo '{photo.FileName}': {ex.Message}");
                photo.Sync.LastError = ex.Message;
            }

            // Runs after both success and failure, because the catch does not rethrow. After a
            // failure, the non-empty LastError makes the item show ERROR.
            photo.IsDownloading = false;
            photo.Sync.EndSync();
            UpdatePhotoItem(photo);
        }

        private static string GetAttachmentFilePath(string folder, string fileName)
        {
            // An empty folder resolves against the current directory. The prefix gets a trailing
            // separator so that a sibling folder such as "C:\att2" does not pass as inside
            // "C:\att". For example, folder "C:\att" with fileName "..\x.jpg" resolves to
            // "C:\x.jpg", which fails the check and throws.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"File name '{fileName}' does not resolve to a location inside the attachment folder.");
            }
            return fullPath;
        }

        /// <summary>
        /// All downloads start before any is awaited, so they run concurrently. Refresh stays
        /// disabled until every download finishes; an empty list re-enables it right away.
        /// </summary>
        private async Task ReloadPhotos(List<Photo> photos)
        {
            // Re-download
            btnRefresh.Enabled = false;

            Logger.Info(LogSource, $"Reloading {photos.Count} photos...");
            List<Task> taskList = new List<Task>();
            foreach (var photo in photos)
            {
                taskList.Add(StartDownloadPhoto(photo));
            }
            await Task.WhenAll(taskList.ToArray());

            btnRefresh.Enabled = true;
        }

        private void listPictures_SelectedIndexChanged(object sender, EventArgs e)
        {
            labWarning.Visible = false;

            // Quit if not applicable
            if (ViewModel.AllFieldsReadOnly || listPictures.SelectedItems.Count == 0)
            {
                btnDeletePicture.Enabled = false;
                return;
            }

            // Scan for any in-allowed item
            foreach (ListViewItem item in listPictures.SelectedItems)
            {
                var photo = item.Tag as Photo;
                if (photo.Sync.Status != SyncStatus.LocalModified)
                {
                    btnDeletePicture.Enabled = false;
                    labWarning.Visible = true;
                    return;
                }
            }

            btnDeletePicture.Enabled = true;
        }

        private void btnDeletePicture_Click(object sender, EventArgs e)
        {
            if (listPictures.SelectedItems.Count == 0)
            {
                return;
            }
            foreach (ListViewItem item in listPictures.SelectedItems)
            {
                var photo = item.Tag as Photo;
                // The status is checked again, so photos that are no longer LocalModified are
                // skipped silently.
                if (photo.Sync.Status == SyncStatus.LocalModified)
                {
                    ViewModel.Session.RemovePhotoFromTicket(ViewModel.Ticket, photo);
                }
            }
            UpdatePictureList();
        }

        private void listPictures_ItemActivate(object sender, EventArgs e)
        {
            // Activation with several items selected does nothing.
            if (listPictures.SelectedItems.Count != 1)
            {
                return;
            }

            var selItem = listPictures.SelectedItems[0];
            var photo = selItem.Tag as Photo;
            if (ImageHelper.IsImageFile(photo.FileName))
            {
                using (var picDetailForm = new PictureDetailForm())
                {
                    // The item index doubles as the photo's index in the ticket, which holds
                    // because the list keeps Ticket.Photos order.
                    picDetailForm.PhotoIndex = selItem.Index;
                    picDetailForm.ViewModel = ViewModel;
                    picDetailForm.ShowDialog(this);
                }
            }
            else if (string.Equals(Path.GetExtension(photo.FileName), ".pdf", StringComparison.InvariantCultureIgnoreCase))
            {
                string srcFile = Path.Combine(ViewModel.Session.AttachmentFileFolder, photo.FileName);
                using (var pdfForm = new PdfReviewForm())
                {
                    pdfForm.PdfFilename = srcFile;
                    pdfForm.ShowDialog(this);
                }
            }
        }

        private async void btnRefresh_Click(object sender, EventArgs e)
        {
            // Re-downloads every photo of the ticket, then rebuilds the list so the thumbnails
            // come from the new files.
            await ReloadPhotos(ViewModel.Ticket.Photos);
            UpdatePictureList();
        }
    }
}
