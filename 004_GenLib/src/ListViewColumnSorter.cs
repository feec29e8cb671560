/// This class is an implementation of the 'IComparer' interface.
/// System.Collections.IComparer
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Sorts ListView rows by one column and drives the header sort icons; the constructor taking a
/// ListView wires it in, registering it as that list's ListViewItemSorter and handling header
/// clicks so each click picks or flips the sort before the list re-sorts.
/// </summary>
public class ListViewColumnSorter : IComparer, IDisposable
{
    /// <summary>
    /// Comparers to use for specific columns when comparing two rows
    /// <see cref="https://stackoverflow.com/questions/3277431/sorting-items-in-a-listview-with-custom-comparer"/>
    /// <see cref="https://stackoverflow.com/questions/17702877/sorting-in-winforms-listview-with-mixed-columns"/>
    /// </summary>
    public Dictionary<ColumnHeader, IComparer> ColumnComparerMapper { get; private set; } = new Dictionary<ColumnHeader, IComparer>();

    /// <summary>
    /// Specifies the column to be sorted
    /// </summary>
    private Int32 ColumnToSort = -1;

    /// <summary>
    /// Specifies the order in which to sort (i.e. 'Ascending').
    /// </summary>
    private SortOrder OrderOfSort;

    /// <summary>
    /// Case insensitive comparer object
    /// </summary>
    private CaseInsensitiveComparer DefaultComparer;

    /// <summary>
    /// Class constructor.  Initializes various elements
    /// </summary>
    public ListViewColumnSorter()
    {
        // Initialize the column to '0'
        ColumnToSort = 0;

        // Initialize the sort order to 'none'
        OrderOfSort = SortOrder.None;

        // Initialize the CaseInsensitiveComparer object
        DefaultComparer = new CaseInsensitiveComparer();
    }

    /// <summary>
    /// Both arguments must be ListViewItems. A comparer mapped to the sort column's header is
    /// handed the whole rows; otherwise the two subitem texts at SortColumn are compared without
    /// regard to case. The result is kept for Ascending, negated for Descending, and Order None
    /// makes every pair compare equal.
    /// </summary>
    public int Compare(object x, object y)
    {
        int compareResult;
        ListViewItem listviewX, listviewY;

        listviewX = (ListViewItem)x;
        listviewY = (ListViewItem)y;

        // The header is read through the item's own ListView, so each item must belong to a list,
        // and SortColumn must be a valid column index there and a valid subitem index on both
        // rows.
        var column = listviewX.ListView.Columns[ColumnToSort];

        // Do the comparison, default comparer will be CaseInsensitiveComparer
        if (!ColumnComparerMapper.TryGetValue(column, out IComparer comparer))
        {
            compareResult = DefaultComparer.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
        }
        else
        {
            // Mapped comparers get ListViewItem objects rather than cell text, so they must cast
            // and choose the subitem themselves.
            compareResult = comparer.Compare(listviewX, listviewY);
        }

        // Calculate correct return value based on object comparison
        if (OrderOfSort == SortOrder.Ascending)
        {
            return compareResult;
        }
        else if (OrderOfSort == SortOrder.Descending)
        {
            return (-compareResult);
        }

        return 0;
    }

    /// <summary>
    /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
    /// </summary>
    public Int32 SortColumn
    {
        set
        {
            ColumnToSort = value;
        }
        get
        {
            return ColumnToSort;
        }
    }

    /// <summary>
    /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
    /// </summary>
    public SortOrder Order
    {
        set
        {
            OrderOfSort = value;
        }
        get
        {
            return OrderOfSort;
        }
    }

    /// <summary>
    /// List Control
    /// </summary>
    public ListView ListView { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="listView">List control</param>
    public ListViewColumnSorter(ListView listView) : this()
    {
        // Both checks run before anything is attached, so a failed call leaves the list untouched.
        if (listView == null)
        {
            throw new ArgumentNullException("listView");
        }

        if (listView.VirtualMode)
        {
            throw new InvalidOperationException("Sorting is not supported for virual list.");
        }

        // store the list control
        ListView = listView;

        // register us as the sorter
        listView.ListViewItemSorter = this;

        // make sure we have clickable headers
        listView.HeaderStyle = ColumnHeaderStyle.Clickable;

        // register the event
        listView.ColumnClick += this.ListView_ColumnClick;
        // Ties this object's lifetime to the list: when the list is disposed, Dispose runs here.
        listView.Disposed += this.ListView_Disposed;

        // setup image list
        statusImages = new ImageList();
        // Images are added ascending first, then descending, which gives indexes 0 and 1 as used
        // by UpdateHeaderIcon.
        statusImages.ColorDepth = ColorDepth.Depth32Bit;
        statusImages.ImageSize = new System.Drawing.Size(16, 16);
        statusImages.Images.Add(GenLib.Properties.Resources.SortAscending);
        statusImages.Images.Add(GenLib.Properties.Resources.SortDescending);
        // add sort icons to list control
        GenLib.Utils.ListViewHelper.SetColumnImageList(listView, statusImages);
    }

    /// <summary>
    /// Listener for disposed events.  Dispose of this object when the list control wants us to
    /// </summary>
    /// <param name="sender">Sender of the event</param>
    /// <param name="e">Paramters</param>
    private void ListView_Disposed(object sender, EventArgs e)
    {
        Dispose();
    }

    /// <summary>
    /// Image list to store status icons
    /// </summary>
    private ImageList statusImages;

    /// <summary>
    /// Update the header icon depending on what is selected.
    /// </summary>
    public void UpdateHeaderIcon()
    {
        // Index 0 appears only for Ascending; Descending and None both show image 1.
        GenLib.Utils.ListViewHelper.SetColumnImageIndex(ListView, SortColumn, Order == SortOrder.Ascending ? 0 : 1);
    }

    /// <summary>
    /// Listener fro mouse click events on the list
    /// </summary>
    /// <param name="sender">The list</param>
    /// <param name="e">Parameters</param>
    private void ListView_ColumnClick(object sender, ColumnClickEventArgs e)
    {
        // Uses the list that raised the event, not the stored ListView property.
        var listView = sender as ListView;
        var column = listView.Columns[e.Column];

        // see if the current selection is in the same column
        if (SortColumn >= 0)
        {
            // clear icon - note that this works by changing the icon and then
            // changing it back to nothing.  You can't just remove it because the
            // column headers are "owner draw" and the icons wouldn't aways erase
            // (it would look weird)
            GenLib.Utils.ListViewHelper.SetColumnImageIndex(listView, SortColumn, -1);
        }

        // Clicking the column already sorted flips the direction; clicking another column starts
        // it ascending. For example, with column 2 ascending, a click on 2 gives descending and a
        // click on 3 gives column 3 ascending.
        if (e.Column == SortColumn)
        {
            // Reverse the current sort direction for this column.
            if (Order == SortOrder.Ascending)
            {
                Order = SortOrder.Descending;
            }
            else
            {
                Order = SortOrder.Ascending;
            }
        }
        else
        {
            // Set the column number that is to be sorted; default to ascending.
            SortColumn = e.Column;
            Order = SortOrder.Ascending;
        }

        // The icon and both fields are updated before Sort, because Sort calls Compare, which
        // reads SortColumn and Order.
        UpdateHeaderIcon();

        // Perform the sort with these new sort options.
        listView.Sort();

        // Sorting moves rows, so the list scrolls to keep the first selected row in view.
        if (listView.SelectedIndices.Count > 0)
        {
            listView.EnsureVisible(listView.SelectedIndices[0]);
        }

    }

    #region IDisposable Support
    /// <summary>
    /// Unhooks only the ColumnClick handler and frees the icon list.
    /// </summary>
    public void Dispose()
    {
        Console.WriteLine("Disposing ListViewColumnSorter.");

        // detach event
        if (ListView != null)
        {
            ListView.ColumnClick -= this.ListView_ColumnClick;
        }

        // discard the global
        if (statusImages != null)
        {
            statusImages.Dispose();
        }
    }

    #endregion

}
