/*
 * Displays a DataTable in a virtual-mode grid that fetches each cell from the table on demand,
 * with a cell template chosen per column so colors, bit flags and arrays get their own text. A
 * table comes from a DatabaseReader built on the open stream and the current encoding. Opening a
 * file goes through SetStream and choosing an encoding goes through SetEncoding, and both end in
 * SetTable. Clicking a cell that holds a nested DataTable opens a child browser over that table,
 * which shares the parent's encoding but holds no stream.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace ZaldeRix
{
    public class DatabaseBrowser : Form
    {
        /* Controls
         */
        IContainer components;
        MenuStrip MenuBar;
        StatusStrip StatusBar;
        DataGridView Browser;
        ToolStripMenuItem openToolStripMenuItem;
        OpenFileDialog DatabaseFile;
        ToolStripMenuItem codecToolStripMenuItem;
        ToolStripMenuItem systemToolStripMenuItem;
        ToolStripMenuItem koreanToolStripMenuItem;
        ToolStripStatusLabel TableInfo;
        ToolStripStatusLabel CodecName;
        public ToolStripMenuItem fileToolStripMenuItem;

        /* Public Fields
         */
        public Stream DbStream;
        public DataTable Table;
        /// <summary>
        /// Encoding used for the last table read; SetStream resets it to the system default.
        /// </summary>
        public Encoding Codec = Encoding.Default;

        /* Component Initialization
         */
        public DatabaseBrowser()
        {
            InitializeComponent();
        }

        /* Public Functions
         */
        public void SetTable(DataTable table)
        {
            // Clearing rows and columns first drops the previous table's columns, so every column
            // below is rebuilt with a fresh cell template.
            Browser.RowCount = 0;
            Browser.ColumnCount = 0;
            Table = table;
            Browser.ColumnCount = Table.Columns.Count;

            for (int column = 0; column < Browser.ColumnCount; column++)
            {
                // bool[] must be tested before IsArray, since it is an array too and would
                // otherwise get the brace-joined array cell.
                if (Table.Columns[column].DataType == typeof(Color))
                    Browser.Columns[column].CellTemplate = new DataGridViewColorCell();
                else if (Table.Columns[column].DataType == typeof(bool[]))
	                Browser.Columns[column].CellTemplate = new DataGridViewBitFlagsCell();
                else if (Table.Columns[column].DataType.IsArray)
	                Browser.Columns[column].CellTemplate = new DataGridViewArrayCell();
                else
                    Browser.Columns[column].CellTemplate = new DataGridViewTextBoxCell();

                Browser.Columns[column].SortMode = DataGridViewColumnSortMode.NotSortable;
                Browser.Columns[column].HeaderText = (column + 1).ToString();
                
                if (Table.Columns[column].DataType == typeof(String))
                    Browser.Columns[column].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            }
            // In virtual mode, setting RowCount only creates the rows; cell values come from
            // Browser_CellValueNeeded.
            Browser.RowCount = Table.Rows.Count;
            for (int row = 0; row < Browser.RowCount; row++)
                Browser.Rows[row].HeaderCell.Value = (row + 1).ToString();
            // For example, a 5-column table with 120 rows reads "5 columns, 120 records".
            TableInfo.Text = Browser.ColumnCount.ToString() + " columns, "
                           + Browser.RowCount.ToString() + " records";
            CodecName.Text = Codec.EncodingName;
            Browser.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
        }
        /// <summary>
        /// Re-reads the open stream with the new encoding. SetTable still shows the old Codec name,
        /// which the assignment after it replaces. With no stream, as in a child browser, it does
        /// nothing.
        /// </summary>
        public void SetEncoding(Encoding encoding) { if (DbStream != null) { SetTable((new DatabaseReader(DbStream, encoding)).Table); CodecName.Text = (Codec = encoding).EncodingName; } }
        /// <summary>
        /// Every newly opened stream starts with the system default encoding. The stream it
        /// replaces is closed.
        /// </summary>
        public void SetStream(Stream input) { if (DbStream != null && DbStream != input) DbStream.Dispose(); DbStream = input; SetTable((new DatabaseReader(DbStream, Codec = Encoding.Default)).Table); }

        /* Controls
         */
        private void Browser_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) { e.Value = Table.Rows[e.RowIndex][e.ColumnIndex]; }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DatabaseFile.ShowDialog() == DialogResult.OK)
            {
                SetStream(DatabaseFile.OpenFile());
                Text = Path.GetFileName(DatabaseFile.FileName) + " - DatabaseBrowser";
            }
        }

        private void systemToolStripMenuItem_Click(object sender, EventArgs e) { SetEncoding(Encoding.Default); }
        /// <summary>
        /// Code page 949 is the Korean Windows encoding.
        /// </summary>
        private void koreanToolStripMenuItem_Click(object sender, EventArgs e) { SetEncoding(Encoding.GetEncoding(949)); }

        private void Browser_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // Cells holding a nested table, which a click opens, are drawn in the highlight
                // color; Color cells are filled with their own color behind the hex text.
                if (Table.Rows[e.RowIndex][e.ColumnIndex].GetType() == typeof(DataTable))
                    e.CellStyle.ForeColor = SystemColors.Highlight;
                else if (Table.Rows[e.RowIndex][e.ColumnIndex].GetType() == typeof(Color))
                    e.CellStyle.BackColor = (Color)e.Value;
            }
        }

        private void Browser_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && Table.Rows[e.RowIndex][e.ColumnIndex].GetType() == typeof(DataTable))
            {
                DatabaseBrowser SubForm = new DatabaseBrowser();
                SubForm.ShowInTaskbar = false;
                // The child gets no menu bar, so it cannot open files or switch encodings, and it
                // receives its table directly through SetTable.
                SubForm.MenuBar.Dispose();
                SubForm.Text = "record " + (e.RowIndex + 1).ToString() + ", column " + (e.ColumnIndex + 1).ToString();
                SubForm.Size = new Size(500, 400);
                SubForm.Codec = Codec;
                SubForm.SetTable(Table.Rows[e.RowIndex][e.ColumnIndex] as DataTable);
                // Show(this) makes the child owned by this form, so it stays in front of it.
                SubForm.Show(this);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            // The form owns its stream, so disposing it also releases the opened file.
            if (disposing && (DbStream != null))
                DbStream.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the menu, the status bar and a read-only virtual-mode grid, then wires the grid's
        /// value, painting and click events.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(DatabaseBrowser));
            this.MenuBar = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.codecToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.systemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.koreanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StatusBar = new System.Windows.Forms.StatusStrip();
            this.TableInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.CodecName = new System.Windows.Forms.ToolStripStatusLabel();
            this.Browser = new System.Windows.Forms.DataGridView();
            this.DatabaseFile = new System.Windows.Forms.OpenFileDialog();
            this.MenuBar.SuspendLayout();
            this.StatusBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Browser)).BeginInit();
            this.SuspendLayout();
            // 
            // MenuBar
            // 
            this.MenuBar.AllowMerge = false;
            this.MenuBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.codecToolStripMenuItem});
            this.MenuBar.Location = new System.Drawing.Point(0, 0);
            this.MenuBar.Name = "MenuBar";
            this.MenuBar.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.MenuBar.Size = new System.Drawing.Size(632, 24);
            this.MenuBar.TabIndex = 0;
            this.MenuBar.Text = "MenuBar";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(51, 20);
            this.fileToolStripMenuItem.Text = "File(&F)";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.openToolStripMenuItem.Text = "Open(&O)";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // codecToolStripMenuItem
            // 
            this.codecToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.systemToolStripMenuItem,
            this.koreanToolStripMenuItem});
            this.codecToolStripMenuItem.Name = "codecToolStripMenuItem";
            this.codecToolStripMenuItem.Size = new System.Drawing.Size(69, 20);
            this.codecToolStripMenuItem.Text = "Codec(&C)";
            // 
            // systemToolStripMenuItem
            // 
            this.systemToolStripMenuItem.Name = "systemToolStripMenuItem";
            this.systemToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
            this.systemToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.systemToolStripMenuItem.Text = "System(&D)";
            this.systemToolStripMenuItem.Click += new System.EventHandler(this.systemToolStripMenuItem_Click);
            // 
            // koreanToolStripMenuItem
            // 
            this.koreanToolStripMenuItem.Name = "koreanToolStripMenuItem";
            this.koreanToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.K)));
            this.koreanToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.koreanToolStripMenuItem.Text = "Korean(&K)";
            this.koreanToolStripMenuItem.Click += new System.EventHandler(this.koreanToolStripMenuItem_Click);
            // 
            // StatusBar
            // 
            this.StatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TableInfo,
            this.CodecName});
            this.StatusBar.Location = new System.Drawing.Point(0, 428);
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.Size = new System.Drawing.Size(632, 22);
            this.StatusBar.TabIndex = 1;
            this.StatusBar.Text = "StatusBar";
            // 
            // TableInfo
            // 
            this.TableInfo.Name = "TableInfo";
            this.TableInfo.Size = new System.Drawing.Size(617, 17);
            this.TableInfo.Spring = true;
            this.TableInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CodecName
            // 
            this.CodecName.Name = "CodecName";
            this.CodecName.Size = new System.Drawing.Size(0, 17);
            this.CodecName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Browser
            // 
            this.Browser.AllowUserToAddRows = false;
            this.Browser.AllowUserToDeleteRows = false;
            this.Browser.AllowUserToOrderColumns = true;
            this.Browser.AllowUserToResizeRows = false;
            this.Browser.BackgroundColor = System.Drawing.SystemColors.Control;
            this.Browser.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Browser.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.Browser.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.Browser.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.Browser.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Browser.DefaultCellStyle = dataGridViewCellStyle2;
            this.Browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Browser.Location = new System.Drawing.Point(0, 24);
            this.Browser.Name = "Browser";
            this.Browser.ReadOnly = true;
            this.Browser.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.Browser.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.Browser.RowHeadersWidth = 100;
            this.Browser.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.Browser.RowTemplate.Height = 21;
            this.Browser.Size = new System.Drawing.Size(632, 404);
            this.Browser.TabIndex = 1;
            this.Browser.VirtualMode = true;
            this.Browser.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.Browser_CellValueNeeded);
            this.Browser.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.Browser_CellPainting);
            this.Browser.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.Browser_CellMouseClick);
            // 
            // DatabaseFile
            // 
            this.DatabaseFile.DefaultExt = "d2d";
            this.DatabaseFile.Filter = "DatabaseFile of TalesWeaver(*.d2d,*.qel)|*.d2d;*.qel";
            this.DatabaseFile.InitialDirectory = "C:\\Program Files\\Nexon\\TalesWeaver\\DataBase";
            // 
            // DatabaseBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 450);
            this.Controls.Add(this.Browser);
            this.Controls.Add(this.StatusBar);
            this.Controls.Add(this.MenuBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.MenuBar;
            this.Name = "DatabaseBrowser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DatabaseBrowser";
            this.MenuBar.ResumeLayout(false);
            this.MenuBar.PerformLayout();
            this.StatusBar.ResumeLayout(false);
            this.StatusBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Browser)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
