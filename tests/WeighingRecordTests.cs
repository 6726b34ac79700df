/*
 * Opens the weighing-record report form the way FormsHost does, against the configured PostgreSQL
 * database, and checks its query, totals, date ranges, shift times, CSV export and printing. The
 * constructor clears t4_ data and inserts one work order with records from two minutes, one minute
 * and five days ago, so the default range shows only the recent ones. OpenAndQuery filters on
 * "t4_", and WaitQuery pumps messages until the query button is enabled again. Modal boxes are
 * answered through Run or a timer, so the click calls return.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Tests.TestHelpers;

namespace Tests
{
    /// <summary>
    /// 004 weighing-record report (MI0401), composed by FormsHost, on PostgreSQL.
    /// Work orders, records and shifts written here start with "t4_" and are removed afterwards.
    /// </summary>
    [Collection("Forms")]
    public class WeighingRecordTests : IDisposable
    {
        public WeighingRecordTests()
        {
            // Clearing first removes t4_ rows that an earlier run left behind, so the inserts
            // below start from a known state.
            Dispose();
            Sql("INSERT INTO \"WorkOrder\" (\"WorkOrderNo\", \"LineID\", \"ProductNo\", \"FormulaName\") VALUES ('t4_WO1', 'L1', 't4_F1', 'Formula 1')");
            // batch 1: two materials and a rubber-scale record; batch 2: one material; an older batch of t4_WO2
            Sql(@"INSERT INTO ""WeighingRecord"" (""WorkOrderNo"", ""Batch"", ""MaterialNo"", ""ScaleNo"", ""WeighingValue"", ""WeighTime"") VALUES
                ('t4_WO1', 1, 't4_M1', '1', 10.5, now() - interval '2 minutes'), ('t4_WO1', 1, 't4_M2', '2', 2.25, now() - interval '2 minutes'),
                ('t4_WO1', 1, 't4_R', '0', 50, now() - interval '2 minutes'), ('t4_WO1', 2, 't4_M1', '1', 10.25, now() - interval '1 minutes'),
                ('t4_WO2', 1, 't4_M1', '1', 7, now() - interval '5 days')");
        }

        public void Dispose()
        {
            // Records go first, then work orders, then shifts.
            Sql("DELETE FROM \"WeighingRecord\" WHERE \"WorkOrderNo\" LIKE 't4\\_%'");
            Sql("DELETE FROM \"WorkOrder\" WHERE \"WorkOrderNo\" LIKE 't4\\_%'");
            Sql("DELETE FROM \"Shifts\" WHERE \"ShiftName\" LIKE 't4\\_%'");
        }

        /// <summary>Pumps messages until the query started by the last action has refilled the grid.</summary>
        static void WaitQuery(Form f)
        {
            var sw = Stopwatch.StartNew();
            // The do-while pumps at least once, giving the last click's query the chance to
            // disable btnQuery before it is checked; after 20 s it stops even if the button never
            // comes back.
            do { Application.DoEvents(); Thread.Sleep(20); } while (!Find<Button>(f, "btnQuery").Enabled && sw.ElapsedMilliseconds < 20000);
            // One more DoEvents lets the form handle what the finished query queued for the grid.
            Application.DoEvents();
        }

        /// <summary>Opens MI0401 as FormsHost does, shows only the t4_ work orders and queries.</summary>
        static Form OpenAndQuery()
        {
            Form f = FormsHost.Program.CreateForm(new[] { "MI0401", "admin" });
            f.Show();
            // The form already queries when it is shown, so that query must finish before the
            // filter is set.
            WaitQuery(f);
            Find<TextBox>(f, "txtWorkOrderNo").Text = "t4_";
            Find<Button>(f, "btnQuery").PerformClick();
            WaitQuery(f);
            return f;
        }

        /// <summary>
        /// WeighTime is left out because it comes from now() and changes from run to run.
        /// </summary>
        static List<string> Rows(Form f) => Find<DataGridView>(f, "dgvWeighing").Rows.Cast<DataGridViewRow>()
            .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Where(c => c.OwningColumn.Visible && c.OwningColumn.Name != "WeighTime")
                .Select(c => c.OwningColumn.Name + "=" + c.FormattedValue))).ToList();

        [Fact]
        public void Query_GivesOneRowPerWeighing_AndTheTotalsRow_RubberOnlyWhenAsked()
        {
            // Totals traced: t4_M1 is 10.50 + 10.25 = 20.75, and t4_M2 has only batch 1's 2.25.
            using (Form f = OpenAndQuery())
            {
                // default range "today" (the first DateRange word) leaves out t4_WO2 of 5 days ago; FormulaName is hidden
                Assert.Equal(new[] {
                    "WorkOrderNo=t4_WO1|LineID=L1|FormulaCode=t4_F1|Batch=1|t4_M1=10.50|t4_M2=2.25",
                    "WorkOrderNo=t4_WO1|LineID=L1|FormulaCode=t4_F1|Batch=2|t4_M1=10.25|t4_M2=",
                    "WorkOrderNo=Total|LineID=|FormulaCode=|Batch=|t4_M1=20.75|t4_M2=2.25" }, Rows(f));

                // With the box cleared, the rubber record of 50 appears in batch 1's row and in
                // the totals row.
                Find<CheckBox>(f, "cbNotShowRubber").Checked = false;
                Find<Button>(f, "btnQuery").PerformClick();
                WaitQuery(f);
                Assert.EndsWith("|t4_R=50.00", Rows(f)[0]);
                Assert.EndsWith("|t4_R=50.00", Rows(f)[2]);
            }
        }

        [Fact]
        public void Query_ThatFails_ShowsItsError_ShowsNoStaleResult_AndCanRunAgain()
        {
            using (Form f = OpenAndQuery())
            {
                // The form's b_Reports field is swapped by reflection for one built from a config
                // with a changed password, so the query's connection fails.
                FieldInfo br = f.GetType().GetField("b_Reports", BindingFlags.NonPublic | BindingFlags.Instance);
                object good = br.GetValue(f);
                var config = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
                config["connstring"] = config["connstring"].Replace("Password=program", "Password=wrong");
                br.SetValue(f, Activator.CreateInstance(br.FieldType, config));
                // Run answers the error box, and exactly one message text must come back.
                Assert.Single(Run(() => { Find<Button>(f, "btnQuery").PerformClick(); WaitQuery(f); }));
                Assert.True(Find<Button>(f, "btnQuery").Enabled);
                Assert.Equal(3, Rows(f).Count);   // the last good result, one totals row

                // Putting the original object back must let the same form query again
                // successfully.
                br.SetValue(f, good);
                Find<Button>(f, "btnQuery").PerformClick();
                WaitQuery(f);
                Assert.Equal(3, Rows(f).Count);
            }
        }

        [Fact]
        public void DateRange_SetsThePickers_AndQueries()
        {
            using (Form f = OpenAndQuery())
            {
                // The value "7" covers today and the six days before, which takes in t4_WO2's
                // five-day-old record.
                Find<ComboBox>(f, "cbDateRange").SelectedValue = "7";
                WaitQuery(f);
                Assert.Equal(DateTime.Today.AddDays(-6), Find<DateTimePicker>(f, "dtpFrom").Value);
                DateTime to = Find<DateTimePicker>(f, "dtpTo").Value;
                Assert.Equal(DateTime.Today.AddDays(1).AddMinutes(-1), to.AddSeconds(-to.Second)); // Mono's picker keeps whole minutes
                // Four rows: t4_WO2 batch 1 first, t4_WO1 batches 1 and 2, then the totals, where
                // t4_M1 is 10.50 + 10.25 + 7 = 27.75.
                Assert.Equal(4, Rows(f).Count);
                Assert.StartsWith("WorkOrderNo=t4_WO2|", Rows(f)[0]);
                Assert.EndsWith("|t4_M1=27.75|t4_M2=2.25", Rows(f)[3]);
            }
        }

        [Fact]
        public void Shift_SetsTheTimes_OnThePickedDay()
        {
            // Shift minutes count from midnight: 1320 is 22:00, and 1860 is 31 hours, that is
            // 07:00 on the following day.
            int id = Convert.ToInt32(Sql("INSERT INTO \"Shifts\" (\"ShiftName\", \"StartTimeMinutes\", \"EndTimeMinutes\") VALUES ('t4_night', 1320, 1860) RETURNING id"));
            using (Form f = OpenAndQuery())
            {
                // The time of day set here must be replaced; only the picked date carries over to
                // the shift.
                Find<DateTimePicker>(f, "dtpFrom").Value = new DateTime(2024, 3, 5, 13, 45, 0);
                Find<ComboBox>(f, "cmbShiftEntry").SelectedValue = id;
                Assert.Equal(new DateTime(2024, 3, 5, 22, 0, 0), Find<DateTimePicker>(f, "dtpFrom").Value);
                Assert.Equal(new DateTime(2024, 3, 6, 7, 0, 0), Find<DateTimePicker>(f, "dtpTo").Value);
            }
        }

        [Fact]
        public void Export_WritesTheShownColumnsToCsv()
        {
            // The export lands in an Export subfolder of the configured WorkOrderCompletionPath.
            string folder = Path.Combine(ConfigurationManager.AppSettings["WorkOrderCompletionPath"], "Export");
            using (Form f = OpenAndQuery())
            {
                // Files already present are noted so that the one new file can be picked out
                // afterwards.
                var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
                Assert.Equal(new[] { "执行成功" }, Run(() => Find<Button>(f, "btnExport").PerformClick()));
                string file = Directory.GetFiles(folder).Except(before).Single();
                try
                {
                    Assert.StartsWith(f.Text, Path.GetFileName(file));
                    // The file is read back with Encoding.Default, the system's default code page.
                    string[] lines = File.ReadAllLines(file, Encoding.Default);
                    Assert.Equal("称量时间,工单编号,产线,配方编号,批次,t4_M1,t4_M2", lines[0]);
                    // A header, two batch rows and the totals row.
                    Assert.Equal(4, lines.Length);
                    Assert.EndsWith(",t4_WO1,L1,t4_F1,1,10.50,2.25", lines[1]);
                    // The totals row's first field, the weigh time, is empty.
                    Assert.Equal(",Total,,,,20.75,2.25", lines[3]);
                }
                finally { File.Delete(file); }
            }
        }

        [Fact]
        public void Print_ShowsTheShownColumns_AndOpensThePrintPreview()
        {
            using (Form f = OpenAndQuery())
            {
                Form print = null;
                bool preview = false;
                int ticks = 0;
                // A dedicated timer is needed here because the print form has to be driven, not
                // just answered.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // the print form: open its preview, then close it; the preview (and a "no printer" box) are closed
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(m => m.Modal && m.DialogResult == DialogResult.None);
                    if (top is PrintPreviewDialog) preview = true;
                    // The first modal form other than a preview is the print form: the click opens
                    // the preview in its own modal loop, where the timer keeps closing forms, and
                    // only afterwards is the print form cancelled.
                    if (top != null && print == null && !(top is PrintPreviewDialog))
                    {
                        print = top;
                        top.BeginInvoke(new Action(() => { Find<Button>(top, "btnPreview").PerformClick(); top.DialogResult = DialogResult.Cancel; }));
                    }
                    else if (top != null && (top != print || ++ticks > 150)) top.DialogResult = DialogResult.Cancel;
                };
                timer.Start();
                // PerformClick returns only when the print form's modal loop has ended, so print
                // is set by then.
                try { Find<Button>(f, "btnPrint").PerformClick(); } finally { timer.Dispose(); }

                var grid = Find<DataGridView>(print, "dgvPrint");
                Assert.Equal(new[] { "称量时间", "工单编号", "产线", "配方编号", "批次", "t4_M1", "t4_M2" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                // Three rows: batch 1, batch 2 and the totals.
                Assert.Equal(3, grid.Rows.Count);
                Assert.True(preview);
            }
        }
    }
}
