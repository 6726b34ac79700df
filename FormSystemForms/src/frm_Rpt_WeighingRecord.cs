/*
 * A weighing-record report form, exported through MEF under the metadata name "MI0401". Load
 * builds the business objects from the injected config and fills the date-range and shift combos.
 * Picking a date range sets both pickers and starts a query, which fetches rows on a Task, appends
 * a totals row and binds the grid on the UI thread. Picking a shift moves the pickers to that
 * shift's times on the date kept by dtpFrom_ValueChanged. Export and Print both copy the grid to a
 * table, keep only its visible columns with their header captions, then write a CSV file or open
 * the print form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ComponentParts;

using System.Configuration;
using FormSystem.Forms.ReportsForms;
using AutoScale.BLL.AWS;

namespace FormSystem.Forms
{
    [Export(typeof(IFormManageCompose))]
    [ExportMetadata("name", "MI0401")]
    public partial class frm_Rpt_WeighingRecord : FormSystem.Forms.frmTemplates.FrmTemp3
    {
        /// <summary>
        /// These four are created only in Load, and only when dicConfig has entries, so every
        /// query, export and combo binding needs the injecting constructor to have run.
        /// </summary>
        private AutoScale.BLL.B_WordBank b_WordBank;
        private AutoScale.BLL.B_Common b_Common;
        private AutoScale.BLL.AWS.B_Shifts b_Shifts;
        private AutoScale.BLL.AWS.B_Reports b_Reports;


        /// <summary>
        /// Columns the totals row leaves unsummed; every other result column is converted to double
        /// and summed.
        /// </summary>
        string[] LabelColumns;
        /// <summary>
        /// Rows are read by int "id", "StartTimeMinutes" and "EndTimeMinutes", and shown by
        /// "ShiftName".
        /// </summary>
        private DataTable dtShiftEntry;//班次明细
        /// <summary>
        /// Written on the query task and read on the UI thread inside Invoke.
        /// </summary>
        private DataTable dtRpt = new DataTable();// 报表查询值
        /// <summary>
        /// Midnight of dtpFrom's date; shift start and end minutes are added to it. It stays
        /// DateTime.MinValue until dtpFrom first changes.
        /// </summary>
        private DateTime dtpFromDate;
        /// <summary>
        /// Id of the last chosen shift; 0 means no shift is chosen.
        /// </summary>
        private int cmbShiftEntryValue = 0;

        [ImportingConstructor]
        public frm_Rpt_WeighingRecord([Import("SystemConfig")] Dictionary<string, string> dicConfig,
            [Import("Languages")] Dictionary<string, Hashtable> dicLanguages,
            [Import("FormLanguages")] Dictionary<string, Hashtable> dicFormLanguages)
        {
            try
            {

                InitializeComponent();
                this.dicConfig = dicConfig;
                this.dicLanguages = dicLanguages;
                this.dicFormLanguages = dicFormLanguages;

            }
            catch (Exception e)
            {
                Common.Log.GetIns().WriteErrorLog(e, Common.Log.LogType.NAMEBLL);
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Only builds the controls; the three dictionaries are not assigned here.
        /// </summary>
        public frm_Rpt_WeighingRecord()
        {
            InitializeComponent();
        }
         
        /// <summary>
        /// Order matters: binding cbDateRange can raise cbDateRange_SelectedIndexChanged, which
        /// starts a query, so LabelColumns and b_Reports must exist before bindCB runs.
        /// </summary>
        private void frm_Rpt_WeighingRecord_Load(object sender, EventArgs e)
        {
            LabelColumns = new string[] { "WorkOrderNo", "FormulaCode", "Batch", "WeighTime", "LineID", "FormulaName" };

            if (dicConfig!= null && dicConfig.Count > 0)
            {
                b_WordBank = new AutoScale.BLL.B_WordBank(dicConfig);
                b_Common = new AutoScale.BLL.B_Common(dicConfig);
                b_Shifts = new B_Shifts(dicConfig);
                b_Reports = new B_Reports(dicConfig);
            }

            // With line "A", LineID is hidden here and also dropped from export and print tables.
            if (Common.Mtd.LineNo == "A" && dgvWeighing.Columns.Contains("LineID"))
                dgvWeighing.Columns["LineID"].Visible =false;

            bindCB();
            SetLanguage();

            BindShiftEntry();
        }
        

        /// <summary>
        /// DisplayMember and ValueMember are set before DataSource, so the first selection already
        /// exposes WordCode, which cbDateRange_SelectedIndexChanged parses as an int day count.
        /// </summary>
        private void bindCB()
        {
            try
            {
                cbDateRange.DisplayMember = "WordName";
                cbDateRange.ValueMember = "WordCode";
                var dt = b_WordBank.GetWords("DateRange", 3, null);
                // Keys the table on its first column; duplicate values there throw, and the
                // message is shown with the combo left unbound.
                dt.PrimaryKey = new DataColumn[] { dt.Columns[0] };

                if (dt.Columns.Contains("WordName") && dt.Columns.Contains("LanguageWordCode"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        dr["WordName"] = GetWordByCode(dr["LanguageWordCode"].ToString(), dr["WordName"].ToString());
                    }
                }
                cbDateRange.DataSource = dt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            // Re-enabled once the grid is refreshed, or after the message of a failed query. This
            // keeps a second query from starting meanwhile. The conditions are read here, on the
            // UI thread.
            btnQuery.Enabled = false;
            string workOrderNo = txtWorkOrderNo.Text.Trim();
            // The pickers always hold a value, so these are never null here.
            DateTime? fromTime = dtpFrom.Value;
            DateTime? toTime = dtpTo.Value;
            string formulaCode = txtFormulaCode.Text.Trim();
            string formulaName = txtFormulaName.Text.Trim();
            bool notShowRubber = cbNotShowRubber.Checked;
            Task t = new Task(() =>
            {
                try
                {
                    // A failed query leaves dtRpt null, so the previous result is not shown again.
                    dtRpt = null;
                    frmWaitingBox ft = new frmWaitingBox((obj, args) =>
                    {
                        dtRpt = b_Reports.GetWeighingRecord(workOrderNo, fromTime, toTime, formulaCode, formulaName, notShowRubber);

                    });
                    // Invoke blocks the task until the modal waiting box closes, after which dtRpt
                    // holds the fetched table; if it is still null, NewRow throws into the catch
                    // below.
                    dgvWeighing.Invoke(new Action(() => ft.ShowDialog()));

                    //统计
                    DataRow newRow = dtRpt.NewRow();
                    // Example: a non-label column with values 1.5, DBNull and 2.0 totals 3.5. Text
                    // that cannot convert to double throws into the catch, and no grid update
                    // happens.
                    foreach (DataColumn col in dtRpt.Columns)
                    {
                        if (!LabelColumns.Contains(col.ColumnName))
                        {
                            double value = 0;

                            for (int i = 0; i < dtRpt.Rows.Count; i++)
                            {
                                if (dtRpt.Rows[i][col.ColumnName] != DBNull.Value)
                                {
                                    value += Convert.ToDouble(dtRpt.Rows[i][col.ColumnName]);
                                }
                            }
                            newRow[col.ColumnName] = value;
                        }
                    }

                    // An empty result gets no totals row, so the grid shows zero rows.
                    if (dtRpt.Rows.Count > 0)
                    {
                        // WorkOrderNo is in LabelColumns, so it is never summed and can carry the
                        // "Total" label.
                        newRow["WorkOrderNo"] = GetWordByCode("W0529", "Total");
                        dtRpt.Rows.Add(newRow);
                    }

                    dgvWeighing.Invoke(new Action(() =>
                    {
                        // Clearing first raises DataSourceChanged again on rebinding, and that
                        // handler bolds the last row, which is the totals row added above.
                        dgvWeighing.DataSource = null;
                        dgvWeighing.DataSource = dtRpt;
                        // When the result has no FormulaName column, the column at index 4 is
                        // hidden instead.
                        int i = 4;
                        if (dgvWeighing.Columns["FormulaName"]!=null)
                        {
                            i=dgvWeighing.Columns["FormulaName"].Index;
                        }
                        
                        dgvWeighing.Columns[i].Visible = false;//配方名称隐藏
                        SetLanguage();
                        btnQuery.Enabled = true;
                        SetDecimalDigit(this);

                        SetReportColumnDisplay(dgvWeighing);
                    })
                    );
                }
                catch (Exception ex)
                {
                    // This message is shown from the pool thread; only the button change goes back
                    // through the grid's thread.
                    MessageBox.Show(ex.Message);
                    Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                    dgvWeighing.BeginInvoke(new Action(() => btnQuery.Enabled = true));
                }
            });
            t.Start();
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                // Twelve digits, two-digit year down to seconds, used to make each export file
                // name distinct.
                var runtime = System.DateTime.Now.ToString("yyMMddHHmmss");
                DataTable dt = b_Common.GetDgvToTable(dgvWeighing);
                // An empty grid writes nothing and shows no message.
                if (dt.Rows.Count > 0)
                {
                    //隐藏的列剔除掉
                    if (Common.Mtd.LineNo == "A" && dt.Columns.Contains("LineID"))
                        dt.Columns.Remove("LineID");

                    int count = dt.Columns.Count;
                    // Walks backwards because removing a column shifts later indexes down; a
                    // forward loop would skip the column after each one removed.
                    for (int num = count; num > 0; num--)
                    {
                        DataColumn dc = dt.Columns[num - 1];
                        if (dgvWeighing.Columns.Contains(dc.ColumnName) && dgvWeighing.Columns[dc.ColumnName].Visible)
                        {
                            dc.Caption = dgvWeighing.Columns[dc.ColumnName].HeaderText;
                        }
                        else
                        {
                            dt.Columns.Remove(dc);
                        }
                    }
                    
                    // Saved as the WorkOrderCompletionPath setting + "\Export\" + form caption +
                    // timestamp + ".csv". A missing setting throws and its message is shown.
                    new Common.CSVFileHelper().SaveCSV_EncodingDefault(dt, ConfigurationManager.AppSettings["WorkOrderCompletionPath"].ToString() + "\\Export\\" + this.Text + runtime + ".csv");
                    var tip1 = LanguageTips(this.Name, "W0140", "执行成功");
                    MessageBox.Show(tip1);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Example: WordCode 7 gives dtpFrom = today minus 6 days at 00:00 and dtpTo = today
        /// 23:59:59; WordCode 1 covers today only. Setting dtpFrom also refreshes dtpFromDate.
        /// </summary>
        private void cbDateRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbDateRange.SelectedValue == null) return;
            int dateGap = int.Parse(cbDateRange.SelectedValue.ToString());

            dtpFrom.Value = DateTime.Now.AddDays(-(dateGap - 1)).Date;
            dtpTo.Value = DateTime.Now.AddDays(1).Date.AddSeconds(-1);

            btnQuery_Click(null, null);
        }

        private void dgvWeighing_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
        {
            // Numbers grid rows from 1, the totals row included.
            e.Row.HeaderCell.Value = ((e.Row.Index) + 1).ToString();
        }

        private void cbNotShowRubber_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void frm_Rpt_WeighingRecord_Shown(object sender, EventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void dtpFrom_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Drops the time through a text round trip; 14:30 on a day becomes 00:00 of that
                // day.
                dtpFromDate = Convert.ToDateTime(dtpFrom.Value.ToString("yyyy-MM-dd"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cmbShiftEntry_SelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Detached so that setting dtpFrom to the shift start does not overwrite
                // dtpFromDate; otherwise a second shift would be measured from the first shift's
                // start instead of midnight.
                dtpFrom.ValueChanged -= dtpFrom_ValueChanged;
                // The int check skips calls made while BindShiftEntry is binding, before
                // ValueMember is set and SelectedValue is still a row object; id 0 is skipped too.
                if (dtShiftEntry.Rows.Count > 0 && cmbShiftEntry.SelectedValue.GetType() == typeof(int) && cmbShiftEntry.SelectedValue.ToString() != "0")
                {
                    cmbShiftEntryValue = Convert.ToInt32(cmbShiftEntry.SelectedValue.ToString());
                    var StartAndEndTime = dtShiftEntry.AsEnumerable().Where(q => q.Field<int>("id") == cmbShiftEntryValue);
                    if (StartAndEndTime != null && StartAndEndTime.ToList().Count > 0)
                    {
                        int startTimeMinutes = StartAndEndTime.FirstOrDefault().Field<int>("StartTimeMinutes");

                        int endTimeMinutes = StartAndEndTime.FirstOrDefault().Field<int>("EndTimeMinutes");

                        // Example: StartTimeMinutes 480 and EndTimeMinutes 1200 give 08:00 to
                        // 20:00 on dtpFromDate; minute values of 1440 or more fall on the next
                        // day.
                        dtpFrom.Value = dtpFromDate.AddMinutes(startTimeMinutes);
                        dtpTo.Value = dtpFromDate.AddMinutes(endTimeMinutes);
                    }
                }
                dtpFrom.ValueChanged += dtpFrom_ValueChanged;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void BindShiftEntry()
        {
            try
            {
                // DataSource is set before the member names, which is why
                // cmbShiftEntry_SelectedValueChanged guards on an int SelectedValue.
                dtShiftEntry = b_Shifts.GetShiftEntryByDate();
                cmbShiftEntry.DataSource = dtShiftEntry;
                cmbShiftEntry.DisplayMember = "ShiftName";
                cmbShiftEntry.ValueMember = "id";
            }
            catch
            {
                // Rethrows to the caller; Load has no handler, so a failure here leaves Load.
                throw;
            }
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            try
            {
                var runtime = System.DateTime.Now.ToString("yyMMddHHmmss");
                DataTable dt = b_Common.GetDgvToTable(dgvWeighing);
                if (dt.Rows.Count > 0)
                {
                    if (Common.Mtd.LineNo == "A" && dt.Columns.Contains("LineID"))
                        dt.Columns.Remove("LineID");

                    // Same backward pruning as in export: only columns with a visible grid column
                    // survive, captioned with its header text.
                    int count = dt.Columns.Count;
                    for (int num = count; num > 0; num--)
                    {
                        DataColumn dc = dt.Columns[num - 1];
                        if (dgvWeighing.Columns.Contains(dc.ColumnName) && dgvWeighing.Columns[dc.ColumnName].Visible)
                        {
                            dc.Caption = dgvWeighing.Columns[dc.ColumnName].HeaderText;
                        }
                        else
                        {

                            dt.Columns.Remove(dc);
                        }
                    }

                    // The pruned table and the three dictionaries go to the print form, shown
                    // modally.
                    frm_Rpt_RdlcWeighingRecord frm = new frm_Rpt_RdlcWeighingRecord(dt, this.dicConfig, this.dicLanguages, this.dicFormLanguages);
                    frm.ShowDialog();
                }
                else
                {
                    var sErrorInfo = LanguageTips(this.Name, "W0850", "缺少可打印的数据");
                    // When LanguageTips hands back the key W0850 itself, the built-in text is
                    // shown instead.
                    if (sErrorInfo == "W0850")
                    {
                        sErrorInfo = "缺少可打印的数据";
                    }
                    MessageBox.Show(sErrorInfo);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dgvWeighing_DataSourceChanged(object sender, EventArgs e)
        {
            try
            {
                //把合计行加粗
                if (dgvWeighing.Rows.Count > 0)
                {
                    // After a query the last row is the totals row; any error while styling is
                    // ignored.
                    dgvWeighing.Rows[dgvWeighing.Rows.Count - 1].DefaultCellStyle.Font = new Font("宋体", 9, FontStyle.Bold);
                }
            }
            catch
            {
                
            }
        }
    }
}
