/*
 * Saves an image as a JPEG file at a given quality, and tells image files from other files by
 * their file name extension.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace GenLib.Utils
{
    public static class ImageHelper
    {
        static readonly string[] s_imageExtensions = { ".jpg", ".jpeg", ".jpe", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        /// <summary>
        /// Quality runs from 0 (smallest file) to 100 (best picture); values outside are clamped.
        /// An existing file is overwritten.
        /// </summary>
        public static void SaveJpeg(Image image, string path, int quality)
        {
            if (image == null) throw new ArgumentNullException("image");
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");

            ImageCodecInfo jpeg = null;
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == ImageFormat.Jpeg.Guid)
                {
                    jpeg = codec;
                    break;
                }
            }
            if (jpeg == null)
            {
                // No encoder that takes a quality: fall back to the default JPEG settings.
                image.Save(path, ImageFormat.Jpeg);
                return;
            }

            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(0, Math.Min(100, quality)));
                image.Save(path, jpeg, parameters);
            }
        }

        /// <summary>
        /// True for the usual bitmap formats (.jpg, .jpeg, .jpe, .png, .bmp, .gif, .tif, .tiff), in
        /// any letter case. Only the name is looked at; the file need not exist.
        /// </summary>
        public static bool IsImageFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            // Not Path.GetExtension: it throws on characters that are invalid in paths.
            int dot = path.LastIndexOf('.');
            if (dot < 0 || dot < path.LastIndexOfAny(new[] { '/', '\\' })) return false;
            string extension = path.Substring(dot);
            foreach (string e in s_imageExtensions)
            {
                if (string.Equals(extension, e, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }
    }
}
