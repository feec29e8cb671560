/*
 * Lays out a fixed grid of job tiles and pages the sorted stops view through it, so tile slot i on
 * page p shows view row (p - 1) * slots + i. InitialiseList must run first. It builds the tiles
 * and keeps the first one, and every refresh, row change and thread check tests for that tile;
 * until then, setting CurrentRow or refreshing does nothing. CurrentRow and PageNumber drive each
 * other: moving the row may switch the page, and switching the page keeps the cursor in the same
 * slot. RefreshData repaints every tile from the view. Row changes and clicks are raised as
 * events, marshalled to the tiles' thread when needed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RMSLib.AppData;
using System.Data;
using System.Reflection;
using System.Drawing;
using GenLib.UI;

namespace RMSLib.App {
    public class JobList {
        public event RowChangedDelegate RowChanged;
        public event RowClickedDelegate RowClicked;
        public event RowRefreshedDelegate RowRefreshed;
        public delegate void RowChangedDelegate();
        public delegate void RowClickedDelegate();
        public delegate void RowRefreshedDelegate();
        /// <summary>
        /// Tiles in slot order, filled by InitialiseList; RefreshData and RefreshCursor index it by
        /// slot.
        /// </summary>
        public List<Control> _TBList = new List<Control>();
        /// <summary>
        /// Number of tiles, rows times cols; zero before InitialiseList, a case RowPageNumber and
        /// RefreshCursor check for.
        /// </summary>
        private int _NumItems;
        /// <summary>
        /// Raw cursor; it may point past the last row, because the CurrentRow getter clamps it when
        /// read.
        /// </summary>
        int _CurrentRow = 0;
        int _PageNumber = 1;
        private bool _Enabled;
        ColorScheme m_colorScheme = ColorScheme.Day;

        Color _cOdd = Color.White;
        Color _cEven = Color.Yellow;
        Color _cDispatched = Color.LightBlue;
        Color _cFailed = Color.LightSalmon;
        Color _cDone = Color.LightGreen;

        /// <summary>
        /// Instance counter used only to tag console diagnostics through m_objNum.
        /// </summary>
        static int s_objCount;
        int m_objNum;
        /// <summary>
        /// First tile created; its presence marks the list as initialised, and it is the control
        /// used for InvokeRequired and Invoke.
        /// </summary>
        Control m_theForm;

        public JobList() {
            s_objCount++;
            m_objNum = s_objCount;
            Console.WriteLine("LargeList()  CREATED! OBJCOUNT={0}", s_objCount);
            // The sort is set on the stops table's default view, which every user of that table
            // shares.
            DataView.Sort = dStops.Fields.SortOrder.ToString();
        }

        public void InitialiseList(Control container, int rows, int cols, Font pFont) {
            container.SuspendLayout();

            var tbl = new TableLayoutPanel();
            tbl.Dock = DockStyle.Fill;
            tbl.ColumnCount = cols;
            float colPct = 100.0F / cols;
            for (int c = 0; c < cols; c++) {
                tbl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, colPct));
            }

            tbl.RowCount = rows;    // Set table rows.
            tbl.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;

            // Each row gets an equal share of the height, e.g. 4 rows give 25% each.
            float pct = 100.0F / tbl.RowCount;
            for (int r = 0; r < tbl.RowCount; r++) {
                tbl.RowStyles.Add(new RowStyle(SizeType.Percent, pct));
            }

            container.Controls.Add(tbl);

            _NumItems = rows * cols;
            _TBList.Clear();

            // Columns are the outer loop, so slots run down the first column and then the next:
            // with 3 rows and 2 columns, slots 0-2 fill the left column and 3-5 the right.
            for (int c = 0; c < cols; c++) {
                for (int r = 0; r < rows; r++) {
                    var ctl = CreateItemControl(r, c, pFont);
                    _TBList.Add(ctl);
                    ctl.Click += new EventHandler(tb_Click);
                    tbl.Controls.Add(ctl, c, r);

                    if (m_theForm == null) {
                        // The first textBox gives us something
                        // to test InvokeRequired against...
                        m_theForm = ctl;
                    }
                }
            }

            container.ResumeLayout();
        }

        protected virtual DataView DataView {
            get { return AppVars.dataStops.DataTable.DefaultView; }
        }

        public virtual dStopsRow this[int index] {
            get {
                // Valid indexes are 0 to Count - 1 in the sorted view; anything else yields null
                // rather than throwing.
                if (index >= 0 && index <= DataView.Count - 1)
                    return new dStopsRow(DataView[index].Row);
                else
                    return null;
            }
        }

        public dStopsRow CurrentStop {
            get {
                // CurrentRow reads as -1 when the view is empty, so both checks cover an empty
                // list.
                if (CurrentRow < 0 || Count == 0)
                    return null;
                return this[CurrentRow];
            }
        }

        protected virtual Control CreateItemControl(int row, int col, Font pFont) {
            var ctl = new JobListItem();

            ctl.Dock = DockStyle.Fill;
            ctl.Font = pFont;
            ctl.Margin = new Padding(1, 0, 1, 0);

            return ctl;
        }

        protected virtual void RefreshItem(Control itemControl,
                                         int row) {

            var slItem = itemControl as JobListItem;

            if (slItem == null)
                return;

            // Slots past the last row, passed as -1 by RefreshData, are blanked with the scheme's
            // empty-cell colour.
            if (row < 0 || row >= Count) {
                slItem.Job = null;
                slItem.BackColor = ColorScheme.ListEmptyCell;
            } else {
                slItem.Job = this[row];
                slItem.BackColor = GetBackColor(row);
                // Selection is matched by job number, so the tile highlight follows the current
                // stop rather than the slot index.
                slItem.IsSelected
                    = CurrentStop != null
                        && CurrentStop.JobNumber == slItem.Job.JobNumber;
            }

            slItem.ColorScheme = ColorScheme;
            slItem.Refresh();
        }
        public virtual Color GetBackColor(int pRowNo) {
            dStopsRow theRow = this[pRowNo];
            if (theRow != null) {
                // Failed takes priority over completed, and either overrides the stripe; e.g. a
                // completed row 3 gets _cDone, while an unfinished row 3 gets _cEven.
                if (theRow.JobFailed) return _cFailed;
                if (theRow.JobCompleted) return _cDone;
            }

            // Odd indexes use _cEven and even ones _cOdd, so row 0 gets _cOdd.
            if (pRowNo % 2 != 0) return _cEven;
            return _cOdd;
        }

        public virtual int Count {
            get { return DataView.Count; }
        }

        public int RowPageNumber(int rowNo) {
            if (_NumItems == 0) return 1;

            // One-based page of a zero-based row: floor((rowNo + 1) / slots), plus one for a
            // partial page. With 6 slots, row 5 gives 1 + 0 = 1, row 6 gives 1 + 1 = 2, and row -1
            // gives 0.
            return (int)(Math.Floor((double)(rowNo + 1) / (double)_NumItems)) + ((((rowNo + 1) % (_NumItems)) > 0) ? 1 : 0);
        }
        public void SetRowPage(int rowNo)
        {
            PageNumber = RowPageNumber(rowNo);
        }

        public int MaxPages {
            // Page of the last row, so an empty view gives 0 pages and 14 rows with 6 slots give
            // 3.
            get { return RowPageNumber(Count - 1); }
        }

        public int PageNumber {
            get { return _PageNumber; }
            set {
                // An equal value returns at once, which also ends the mutual calls between
                // PageNumber and CurrentRow.
                if (value != _PageNumber) {
                    //Datalist takes one-based indexes
                    if (value <= 0) {
                        _PageNumber = 1;
                    } else {
                        _PageNumber = value;
                    }

                    int rowNo;
                    if (_NumItems == 0) {
                        rowNo = CurrentRow;
                    } else {
                        // Keeps the cursor in the same slot on the new page: with 6 slots,
                        // CurrentRow 8 (slot 2) and page 3 give row 14, clamped to the last row if
                        // the page is short.
                        rowNo = (_PageNumber - 1) * _NumItems + (CurrentRow % _NumItems);
                        if (rowNo > this.Count - 1) rowNo = this.Count - 1;
                    }
                    // Tiles are redrawn for the new page before the cursor moves, because the
                    // CurrentRow setter raises RowChanged. If the clamped row lies on an earlier
                    // page, as when a page past the end is asked for, that setter sets PageNumber
                    // again to the row's page.
                    RefreshData();
                    CurrentRow = rowNo;
                }
            }
        }

        public ColorScheme ColorScheme {
            get {
                return m_colorScheme;
            }
            set {
                this.m_colorScheme = value;
                // Colours are updated before the repaint so the tiles pick up the new scheme.
                this.OnColorSchemeChanged();
                this.RefreshData();
            }
        }

        protected virtual void OnColorSchemeChanged() {
            this._cOdd = ColorScheme.List;
            this._cEven = ColorScheme.ListAlternative;
            this._cFailed = ColorScheme.Failed;
            this._cDone = ColorScheme.Succ;
        }

        public virtual void RefreshData() {
            if (!this.Initialized)
                return;

            if (InvokeRequired) {
                // Re-runs the whole refresh on the tiles' thread through the first tile.
                BeginInvoke(new MethodInvoker(RefreshData), null);
                return;
            }

            for (int r = 0; r < _NumItems; r++) {
                // E.g. 6 slots on page 2: slot 0 shows row 6 and slot 5 shows row 11.
                int datarow = ((PageNumber - 1) * _NumItems) + r;
                if (datarow < Count)
                    RefreshItem(_TBList[r], datarow);
                else
                    RefreshItem(_TBList[r], -1);
            }
            // Raised only after every tile has been refreshed.
            if (RowRefreshed != null)
                RowRefreshed();
        }

        public void FirstPage() {
            PageNumber = 1;
        }

        public void LastPage() {
            PageNumber = MaxPages;
        }

        public void NextPage() {
            // NextPage and PreviousPage stop at MaxPages and 1; FirstPage and LastPage set the
            // page directly.
            if (PageNumber < MaxPages)
                PageNumber++;
        }

        public void PreviousPage() {
            if (PageNumber > 1)
                PageNumber--;
        }

        public bool Enabled {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        private bool Initialized {
            get {
                return m_theForm != null;
            }
        }

        private bool InvokeRequired {
            get {
                // Throws when no tile exists; every caller checks Initialized before reading this.
                if (m_theForm == null) {
                    Console.WriteLine("what' is wrong! OBJ_NUM={0}", m_objNum);
                    throw new InvalidOperationException();
                }

                return (m_theForm != null
                    && m_theForm.InvokeRequired);
            }

        }

        private void BeginInvoke(Delegate dlgt, Object[] args) {
            if (m_theForm == null)
                throw new InvalidOperationException();

            // Runs the delegate through the first tile's Invoke with the given arguments.
            m_theForm.Invoke(dlgt, args);
        }

        protected virtual void OnRowChanged() {
            if (!this.Initialized) {
                return;
            }

            // Nothing happens unless the list is Enabled and RowChanged has a subscriber; that
            // includes the repaint below.
            if (RowChanged != null && Enabled) {
                if (InvokeRequired) {
                    // From another thread only the RowChanged handlers run on the tiles' thread,
                    // without the repaint that the same-thread path does first.
                    BeginInvoke(RowChanged, null);
                    return;
                }
                RefreshData();
                RowChanged();
            }
        }

        protected void OnRowClicked() {
            if (!this.Initialized)
                return;

            if (RowClicked != null && Enabled) {
                if (InvokeRequired) {
                    BeginInvoke(RowClicked, null);
                    return;
                }

                RowClicked();
            }
        }

        public int CurrentRow {
            get {
                // Clamped on read: with 10 rows a stored 15 reads as 9, and an empty view reads as
                // -1.
                if (_CurrentRow > Count - 1)
                    return Count - 1;
                else
                    return _CurrentRow;
            }
            set {
                if (!this.Initialized)
                    return;

                // Negative values are stored as 0; values past the end are kept and clamped by the
                // getter.
                if (value < 0)
                    _CurrentRow = 0;
                else
                    _CurrentRow = value;

                // A row on another page switches the page first, which repaints the tiles and may
                // call this setter again for the same row.
                int pagenum = RowPageNumber(_CurrentRow);
                if (pagenum != PageNumber) {
                    PageNumber = pagenum;
                }

                RefreshCursor();
                // RowChanged is raised on every assignment, even when the row is unchanged.
                OnRowChanged();
            }
        }

        private delegate void RowDelegate(Control tb);

        public void FirstRow() {
            CurrentRow = 0;
        }

        public void LastRow() {
            CurrentRow = Count - 1;
        }

        public void NextRow() {
            if (CurrentRow < Count - 1)
                CurrentRow++;
        }

        public void PreviousRow() {
            if (CurrentRow > 0)
                CurrentRow--;
        }

        private void SelectRow(Control tb) {
            if (!this.Initialized)
                return;

            if (InvokeRequired) {
                BeginInvoke(new RowDelegate(SelectRow), new Object[] { tb });
                return;
            }

            tb.ForeColor = Color.Blue;
        }

        private void DeselectRow(Control tb) {
            if (!this.Initialized)
                return;

            if (InvokeRequired) {
                BeginInvoke(new RowDelegate(DeselectRow), new Object[] { tb });
                return;
            }

            tb.ForeColor = m_colorScheme.ListText;
        }

        public void RefreshCursor() {
            if (_NumItems == 0) {
                return;
            }

            // Slot of the cursor on its page, e.g. row 14 with 6 slots is slot 2; that tile's text
            // turns blue and the others take the scheme's ListText colour.
            int Item = (CurrentRow) % (_NumItems);
            for (int i = 0; i < _TBList.Count; i++) {
                if (i == Item)
                    SelectRow(_TBList[i]);
                else
                    DeselectRow(_TBList[i]);
            }
        }

        private void tb_Click(object sender, EventArgs e) {
            for (int i = 0; i < _TBList.Count; i++) {
                if (_TBList[i] == sender) {
                    // Maps the clicked slot to its data row, e.g. slot 3 on page 2 with 6 slots is
                    // row 9. A blank tile past the end still sets that row, and the getter then
                    // clamps it to the last row.
                    this.CurrentRow = ((PageNumber - 1) * _NumItems) + i;
                    this.OnRowClicked();
                    return;
                }
            }
        }

        public int GetRowIndexOfJob(string jobNum) {
            // Returns the position in the sorted view, usable as CurrentRow, or -1.
            return JobListHelper.GetRowIndexOfJob(this.DataView, jobNum);
        }
    }
}
