/*
 * A small fixed dialog that, once shown, runs the caller's delegate on a thread-pool task and
 * closes itself when the delegate returns or throws. Because the delegate runs off the UI thread,
 * it must marshal any control access itself.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FormSystem.Forms.ReportsForms
{
    /// <summary>
    /// 等待框：显示后在后台执行传入的方法，执行完自动关闭
    /// </summary>
    public class frmWaitingBox : Form
    {
        private EventHandler<EventArgs> method;

        public frmWaitingBox(EventHandler<EventArgs> method)
        {
            this.method = method;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(240, 60);
            this.Text = "请稍候";
            this.Controls.Add(new Label() { Text = "正在处理，请稍候……", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            // Work starts on Shown rather than in the constructor, so the window handle exists by
            // the time BeginInvoke is used to close it.
            this.Shown += frmWaitingBox_Shown;
        }

        private void frmWaitingBox_Shown(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                try
                {
                    method(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                }
                finally
                {
                    // The close is marshalled to the UI thread. Being in finally, it also runs
                    // after a logged exception, so the dialog never stays open.
                    this.BeginInvoke(new Action(this.Close));
                }
            });
        }
    }
}
