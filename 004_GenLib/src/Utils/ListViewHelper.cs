/*
 * Column header helpers for a ListView in Details view, done with the managed API only: header
 * images come from the list's SmallImageList through ColumnHeader.ImageIndex, and columns are sized
 * to fit both their header and their content.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace GenLib.Utils
{
    public static class ListViewHelper
    {
        /// <summary>
        /// Where the header images start in each list's SmallImageList.
        /// </summary>
        static readonly ConditionalWeakTable<ListView, Offset> s_offsets = new ConditionalWeakTable<ListView, Offset>();

        sealed class Offset
        {
            public int Value;
        }

        /// <summary>
        /// Makes the images available to the column headers. A list without a SmallImageList gets
        /// this one. A list that already has one, for its items, gets a combined copy: its own
        /// images first (with their keys, so the items keep their icons) and these after them.
        /// </summary>
        public static void SetColumnImageList(ListView listView, ImageList images)
        {
            if (listView == null) throw new ArgumentNullException("listView");
            if (images == null) throw new ArgumentNullException("images");

            ImageList existing = listView.SmallImageList;
            int offset = 0;
            if (existing == null || existing == images)
            {
                listView.SmallImageList = images;
            }
            else
            {
                var combined = new ImageList { ColorDepth = existing.ColorDepth, ImageSize = existing.ImageSize };
                for (int i = 0; i < existing.Images.Count; i++)
                {
                    string key = existing.Images.Keys[i];
                    if (string.IsNullOrEmpty(key)) combined.Images.Add(existing.Images[i]);
                    else combined.Images.Add(key, existing.Images[i]);
                }
                offset = combined.Images.Count;
                foreach (System.Drawing.Image image in images.Images)
                {
                    combined.Images.Add(image);
                }
                listView.SmallImageList = combined;
                listView.Disposed += (s, e) => combined.Dispose();
            }

            s_offsets.Remove(listView);
            s_offsets.Add(listView, new Offset { Value = offset });
        }

        /// <summary>
        /// Shows image number image (of the list given to SetColumnImageList) in the header of the
        /// column; -1 removes the image. A column number out of range is ignored.
        /// </summary>
        public static void SetColumnImageIndex(ListView listView, int column, int image)
        {
            if (listView == null) throw new ArgumentNullException("listView");
            if (column < 0 || column >= listView.Columns.Count) return;

            Offset offset;
            int index = image < 0 ? -1 : image + (s_offsets.TryGetValue(listView, out offset) ? offset.Value : 0);
            listView.Columns[column].ImageIndex = index;
        }

        /// <summary>
        /// Sizes every column to the wider of its header text and its widest entry. No
        /// BeginUpdate here: Mono then defers the sizes and the widths read back as -1 and -2.
        /// </summary>
        public static void AutoResizeColumns(ListView listView)
        {
            if (listView == null) throw new ArgumentNullException("listView");
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                listView.AutoResizeColumn(i, ColumnHeaderAutoResizeStyle.ColumnContent);
                int contentWidth = listView.Columns[i].Width;
                listView.AutoResizeColumn(i, ColumnHeaderAutoResizeStyle.HeaderSize);
                int headerWidth = listView.Columns[i].Width;
                // A negative width is a size still to be worked out (no handle yet); the header
                // size then stays, which also covers the content.
                if (contentWidth >= 0 && headerWidth >= 0 && headerWidth < contentWidth)
                {
                    listView.Columns[i].Width = contentWidth;
                }
            }
        }
    }
}
