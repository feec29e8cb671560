/*
 * Defines the shared contract for plate readers: three RecognizeAsync overloads take a stream, an
 * in-memory image or a file name, and each yields an AnprResult. Subclasses can call SaveImage to
 * write an image as a JPEG at SaveImageQuality, to a fresh temp file or to a timestamped file
 * under ImagePath, and then read it back by name.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using GenLib.Utils;

namespace ANPRLib
{
    public abstract class AnprProvider
    {
        private static readonly string LogSource = "AnprProvider";

        /// <summary>
        /// Passed as-is to ImageHelper.SaveJpeg and written to the log with each save.
        /// </summary>
        public int SaveImageQuality { get; set; } = 70;

        public string ImagePath { get; set; }

        #region Services
        public abstract Task<AnprResult> RecognizeAsync(Stream image);

        public abstract Task<AnprResult> RecognizeAsync(Image image);

        public abstract Task<AnprResult> RecognizeAsync(string filename);
        #endregion Services

        #region Utilities
        protected string SaveImage(Image image)
        {
            var result = string.Empty;
            try
            {
                // With no ImagePath, a temp file name is used, so the JPEG is written into the
                // system temp folder under a .tmp name.
                if (string.IsNullOrEmpty(ImagePath))
                    result = Path.GetTempFileName();
                else
                {
                    // The folder is created on first use, so ImagePath need not exist beforehand.
                    if (!Directory.Exists(ImagePath))
                        Directory.CreateDirectory(ImagePath);
                    // The name is local time to the second plus a zero-padded millisecond; for
                    // example, millisecond 7 gives "_007.jpg".
                    result = $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_{DateTime.Now.Millisecond:000}.jpg";
                    result = Path.Combine(ImagePath, result);
                }
                ImageHelper.SaveJpeg(image, result, SaveImageQuality);
                var fi = new FileInfo(result);
                Logger.Info(LogSource, $"Saved to \"{result}\", Quality: {SaveImageQuality}, Size: {fi.Length:#,###.#}B ...");
            }
            catch (IOException ioe)
            {
                var error = $"Error when saving image file: {ioe.Message}";
                Logger.Error(LogSource, error);
                // Only IOException is logged here, and it is rethrown so callers still see the
                // failure; other exceptions pass through unlogged.
                throw;
            }
            return result;
        }

        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            var codecs = ImageCodecInfo.GetImageEncoders();
            for (var i = 0; i < codecs.Length; i++)
                if (codecs[i].MimeType == mimeType)
                    return codecs[i];
            return null;
        }
        #endregion Utilities
    }
}
