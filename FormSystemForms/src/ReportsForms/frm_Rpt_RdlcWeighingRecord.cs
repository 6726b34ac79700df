/*
 * Shows a passed DataTable in a read-only grid with column captions as headers, then prints it
 * through a preview dialog. Each PrintPage call draws the form title, a header row, a rule and as
 * many data rows as fit. The printRow field carries the position from page to page. BeginPrint
 * resets printRow, so every preview or print run starts again at the first row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace FormSystem.Forms.ReportsForms
{
    /// <summary>
    /// 称量记录打印：显示传入的表（列头为各列 Caption），经打印预览打印
    /// </summary>
    public class frm_Rpt_RdlcWeighingRecord : FormSystem.Forms.frmTemplates.FrmTemp3
    {
        private DataTable dtPrint;
        /// <summary>
        /// Advanced only by PrintPage; it is the index of the first row not yet printed.
        /// </summary>
        private int printRow = 0;//下一页从这一行开始
        private DataGridView dgvPrint;
        private Button btnPreview;
        private PrintDocument pdWeighing;

        public frm_Rpt_RdlcWeighingRecord(DataTable dt, Dictionary<string, string> dicConfig, Dictionary<string, Hashtable> dicLanguages, Dictionary<string, Hashtable> dicFormLanguages)
        {
            InitializeComponent();
            this.dtPrint = dt;
            this.dicConfig = dicConfig;
            this.dicLanguages = dicLanguages;
            this.dicFormLanguages = dicFormLanguages;
        }

        #region 窗体
        private void InitializeComponent()
        {
            this.dgvPrint = new DataGridView() { Name = "dgvPrint", Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
            this.btnPreview = new Button() { Name = "btnPreview", Text = "打印预览", Dock = DockStyle.Top };
            this.pdWeighing = new PrintDocument();
            this.btnPreview.Click += new EventHandler(this.btnPreview_Click);
            this.pdWeighing.BeginPrint += (s, e) => printRow = 0;
            this.pdWeighing.PrintPage += new PrintPageEventHandler(this.pdWeighing_PrintPage);
            this.Controls.Add(this.dgvPrint);
            this.Controls.Add(this.btnPreview);
            this.ClientSize = new Size(900, 600);
            this.Name = "frm_Rpt_RdlcWeighingRecord";
            this.Text = "称量记录打印";
            this.Load += new EventHandler(this.frm_Rpt_RdlcWeighingRecord_Load);
        }
        #endregion

        private void frm_Rpt_RdlcWeighingRecord_Load(object sender, EventArgs e)
        {
            // Binding first creates the grid columns the caption loop indexes by name. A Caption
            // defaults to the column name when none was set. SetLanguage runs last, so form
            // entries override captions.
            dgvPrint.DataSource = dtPrint;
            foreach (DataColumn dc in dtPrint.Columns)
            {
                dgvPrint.Columns[dc.ColumnName].HeaderText = dc.Caption;
            }
            SetLanguage();
        }

        private void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                using (PrintPreviewDialog ppd = new PrintPreviewDialog())
                {
                    ppd.Document = pdWeighing;
                    ppd.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 每页：标题、列头、数据行，列宽平分页宽，行满换页
        /// </summary>
        private void pdWeighing_PrintPage(object sender, PrintPageEventArgs e)
        {
            Font font = new Font("宋体", 9);
            Rectangle margin = e.MarginBounds;
            float rowHeight = font.GetHeight(e.Graphics) + 4;
            // Math.Max avoids dividing by zero for a table with no columns. Columns share the
            // width equally, so a 700-unit margin with 7 columns gives 100 each.
            float columnWidth = (float)margin.Width / Math.Max(1, dtPrint.Columns.Count);
            float y = margin.Top;
            e.Graphics.DrawString(this.Text, new Font("宋体", 12, FontStyle.Bold), Brushes.Black, margin.Left, y);
            // The title takes two row heights: its own line plus a gap before the header.
            y += rowHeight * 2;
            for (int c = 0; c < dtPrint.Columns.Count; c++)
            {
                e.Graphics.DrawString(dtPrint.Columns[c].Caption, font, Brushes.Black, new RectangleF(margin.Left + c * columnWidth, y, columnWidth, rowHeight));
            }
            y += rowHeight;
            e.Graphics.DrawLine(Pens.Black, margin.Left, y, margin.Right, y);
            // Stops when the next row would cross the bottom margin. printRow is left at the first
            // unprinted row for the next page.
            for (; printRow < dtPrint.Rows.Count && y + rowHeight <= margin.Bottom; printRow++, y += rowHeight)
            {
                for (int c = 0; c < dtPrint.Columns.Count; c++)
                {
                    e.Graphics.DrawString(dtPrint.Rows[printRow][c].ToString(), font, Brushes.Black, new RectangleF(margin.Left + c * columnWidth, y, columnWidth, rowHeight));
                }
            }
            // Asks for another page while rows remain. The header is redrawn on every page.
            e.HasMorePages = printRow < dtPrint.Rows.Count;
        }
    }
}
