/*
 * Draws a small overlay image onto the bottom-right corner of a copy of a base image (the base
 * image itself is not changed).
 */
using System.Drawing;

namespace RMSLib.AppUI
{
    public static class ImageOverlayHelper
    {
        public static Image Overlay(Image baseImg, Image overlay)
        {
            var result = new Bitmap(baseImg);
            using (var g = Graphics.FromImage(result))
                g.DrawImage(overlay, result.Width - overlay.Width, result.Height - overlay.Height, overlay.Width, overlay.Height);
            return result;
        }
    }
}
