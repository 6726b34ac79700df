/*
 * A user-management window, exported through MEF as an IFormManageCompose with a "name" metadata
 * value, that lists all users from B_Login.GetAllUser in a grid and drives every change from the
 * grid's right-click menu. Load creates the shared B_Login instance, and each handler except edit
 * returns early when it is missing. Add and edit open frm_UserAUser and hand it _AddCompleteUser,
 * which rebinds the grid and reselects a user by login name. Delete and password reset act on the
 * first selected row, then refresh the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MenuRole.Model;
using MenuRole.BLL;
using ComponentParts;
using FilesOperation;



namespace MenuRole.Forms
{
    /// <summary>
    /// frm_User
    /// </summary>
    [Export(typeof(IFormManageCompose))]
    [ExportMetadata("name", "MI051301")]
    public partial class frm_User : frm_template
    {
       /// <summary>
       /// Created only in frm_User_Load when a non-empty configuration is present; stays null
       /// otherwise.
       /// </summary>
       private B_Login b_Login;
        public frm_User()
        {
            // Parameterless path used when the form is built without composition; the
            // configuration fields stay unset, so Load skips binding.
            InitializeComponent();
        }
        /// <summary>
        /// MEF calls this constructor, filling each parameter from the named export; the four
        /// values are stored in fields inherited from frm_template.
        /// </summary>
        [ImportingConstructor]
        public frm_User([Import("SystemConfig")]Dictionary<string, string> dicConfig
            , [Import("Languages")]Dictionary<string, Hashtable> dicLanguages
            , [Import("LoginUser")]Dictionary<string, string> dicLoginUser
            , [Import("BackEvent")]ComponentParts.IComposeEvent.ActionParamsEventArgs backEvent)
        {
            try
            {
                InitializeComponent();
                this.dicConfig = dicConfig;
                this.dicLanguages = dicLanguages;
                this.dicLoginUser = dicLoginUser;
                this.backEvent = backEvent;
            }
            catch (Exception ex)
            {
                // A failure here is logged and shown but not rethrown, so composition still gets a
                // form instance.
                Log.GetIns().WriteErrorLog(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 初始化DGV
        /// </summary>
        /// <param name="dgv"></param>
        private void _InitDGV(DataGridView dgv)
        {
            try
            {
                // AutoGenerateColumns off means only the designer columns appear, each bound
                // through its DataPropertyName; FullRowSelect makes a cell click fill
                // SelectedRows, which all the menu handlers read.
                dgv.AllowUserToAddRows = false;
                dgv.AllowUserToResizeRows = false;
                dgv.AutoGenerateColumns = false;
                dgv.BackgroundColor = System.Drawing.Color.White;
                dgv.ReadOnly = true;
                dgv.RowHeadersVisible = false;
                dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        private void frm_User_Load(object sender, EventArgs e)
        {
            try
            {
                // With a null or empty configuration nothing is bound and b_Login stays null, so
                // delete and reset do nothing.
                if (dicConfig != null && dicConfig.Count > 0)
                {
                    b_Login = new B_Login(dicConfig);
                    //初始化表格
                    _InitDGV(dgvUser);

                    //绑定表格内容
                    _BindUser();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Log.GetIns().WriteErrorLog(ex);
            }

        }

        /// <summary>
        /// 绑定用户信息
        /// </summary>
        private void _BindUser()
        {
            try
            {
                if (b_Login != null)
                {
                    DataTable dtUser = b_Login.GetAllUser();
                    dgvUser.DataSource = dtUser;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Callback given to frm_UserAUser. It reloads the grid and then selects the row whose
        /// UserName cell, trimmed, equals pUserName trimmed. For example, "admin " matches a cell
        /// holding "admin".
        /// </summary>
        private void _AddCompleteUser(string pUserName)
        {
            try
            {
                _BindUser();
                //选中该用户
                foreach (DataGridViewRow dr in dgvUser.Rows)
                {
                    // Rows are deselected one by one while scanning; the loop stops at the first
                    // match.
                    dr.Selected = false;
                    if (dr.Cells["UserName"].Value.ToString().Trim() == pUserName.Trim())
                    {
                        dr.Selected = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
        }

        private void tsmiUserAdd_Click(object sender, EventArgs e)
        {
            try
            {
                frm_UserAUser _UserAUserFrm = new frm_UserAUser(dicConfig, dicLanguages);
                // The dialog receives the refresh-and-select routine, so a saved user is shown and
                // selected in this grid.
                _UserAUserFrm.AddCompleteUser = _AddCompleteUser;
                _UserAUserFrm.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                MessageBox.Show(ex.ToString());
            }
        }

        private void tsmiUserDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing selected, or no data access object, means the click is ignored without a
                // message.
                if (b_Login == null || dgvUser.SelectedRows.Count < 1)
                {
                    return;
                }

                //当前登录用户不允许删除
                if (dicLoginUser != null && dicLoginUser.ContainsKey("UserName")
                    && dicLoginUser["UserName"] == dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString())
                {
                    string strTips = GetWordByCode("W1323", "[{0}]为当前登录用户，不允许删除！");
                    MessageBox.Show(string.Format(strTips, dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString()));
                    return;
                }

                string strConfirm = GetWordByCode("W0643", "确定删除用户[{0}]?");
                string strTitle = GetWordByCode("W0644", "删除用户");

                // Only an explicit No cancels; closing the box any other way cannot happen with
                // YesNo buttons.
                if (MessageBox.Show(string.Format(strConfirm, dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString()), strTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                   == DialogResult.No)
                {
                    return;
                }

                if (b_Login.DeleteUser(dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString()))
                {
                    string strMsg = GetWordByCode("W0641", "删除成功");
                    MessageBox.Show(strMsg);
                    // The grid is rebound only after a successful delete; on failure the old rows
                    // stay.
                    _BindUser();
                }
                else
                {
                    string strMsg = GetWordByCode("W0642", "删除失败");
                    MessageBox.Show(strMsg);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                MessageBox.Show(ex.ToString());
            }
        }

        private void tsmiUserEdit_Click(object sender, EventArgs e)
        {
            try
            {
                if (dgvUser.SelectedRows.Count < 1)
                {
                    return;
                }

                // The model is filled from the selected row's cells, not from the database, so it
                // reflects what was last bound.
                UserModel _UserModel = new UserModel();
                _UserModel.UserName = dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString();
                _UserModel.UserNickName = dgvUser.SelectedRows[0].Cells["UserNickName"].Value.ToString();
                _UserModel.Notes = dgvUser.SelectedRows[0].Cells["Notes"].Value.ToString();
                // A checkbox cell holding a bool gives "True" or "False" from ToString, so "True"
                // becomes 1 and anything else becomes 0.
                _UserModel.IsValid = dgvUser.SelectedRows[0].Cells["IsValid"].Value.ToString().ToLower().Equals("true") ? 1 : 0;
                // A null cell becomes an empty string; a database null prints as empty through
                // ToString anyway.
                _UserModel.CardNo = dgvUser.SelectedRows[0].Cells["CardNo"].Value == null ? "" : dgvUser.SelectedRows[0].Cells["CardNo"].Value.ToString().Trim();
                _UserModel.FaceNo = dgvUser.SelectedRows[0].Cells["FaceNo"].Value == null ? "" : dgvUser.SelectedRows[0].Cells["FaceNo"].Value.ToString().Trim();

                // Passing the model opens frm_UserAUser for editing that user rather than adding
                // one.
                frm_UserAUser _UserAUserFrm = new frm_UserAUser(dicConfig, dicLanguages, _UserModel);
                _UserAUserFrm.AddCompleteUser = _AddCompleteUser;
                _UserAUserFrm.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                MessageBox.Show(ex.ToString());
            }
        }

        private void tsmiUserResetPwd_Click(object sender, EventArgs e)
        {
            try
            {
                if (b_Login == null || dgvUser.SelectedRows.Count < 1)
                {
                    return;
                }

                // Six random bytes encode to exactly eight Base64 characters with no padding,
                // because 6 bytes are 48 bits and 48 / 6 = 8.
                byte[] bytPwd = new byte[6];
                using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider()) rng.GetBytes(bytPwd);
                string strNewPwd = Convert.ToBase64String(bytPwd);  //每次重设各取一个随机密码，告知管理员
                string strUserName = dgvUser.SelectedRows[0].Cells["UserName"].Value.ToString().Trim();

                // Only the CryptionCommon.MD5 result of the new password is passed to
                // ResetPassword; the plain text appears only in the success message.
                if (b_Login.ResetPassword(strUserName, CryptionCommon.MD5(strNewPwd)))
                {
                    string strMsg = GetWordByCode("W0645", "密码重设成功") + "：" + strNewPwd;
                    MessageBox.Show(strMsg);
                    // Reuses the add callback to rebind and keep the reset user selected.
                    _AddCompleteUser(strUserName);
                }
                else
                {
                    string strMsg = GetWordByCode("W0646", "重设密码失败");
                    MessageBox.Show(strMsg);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                MessageBox.Show(ex.ToString());
            }
        }

        private void dgvUser_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // Header cells have index -1 and are skipped, as are left and middle clicks.
                if ((e.Button == System.Windows.Forms.MouseButtons.Right) && (e.RowIndex >= 0) && (e.ColumnIndex >= 0))
                {
                    // An already selected row is left alone, so right-clicking inside a multi-row
                    // selection keeps it for the menu.
                    if (!dgvUser.Rows[e.RowIndex].Selected)
                    {
                        dgvUser.ClearSelection();
                        dgvUser.Rows[e.RowIndex].Selected = true;
                    }

                    // The current cell moves only when exactly one row is selected, which leaves a
                    // multi-row selection as it is.
                    if (dgvUser.SelectedRows.Count == 1)
                    {
                        dgvUser.CurrentCell = dgvUser.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                MessageBox.Show(ex.ToString());
            }
        }

    }
}
