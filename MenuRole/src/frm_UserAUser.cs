/*
 * A dialog that adds a new user or, when given an existing UserModel, edits that user. The
 * constructors store the config and language tables in the base-class fields. Load then builds
 * B_Login from the config and, in edit mode, fills the boxes and locks the login name. The OK
 * handler checks the input and builds a new UserModel from the boxes, then passes it to AddUser or
 * UpdateUser. After a successful save it calls AddCompleteUser and sets DialogResult to OK. Both
 * handlers log any exception and show it in a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using MenuRole.Model;
using MenuRole.BLL;
using FilesOperation;

namespace MenuRole.Forms
{
    /// <summary>
    /// 新增/修改用户
    /// </summary>
    public partial class frm_UserAUser : frm_template
    {
        /// <summary>
        /// Created in Load only when dicConfig has entries; while it stays null, the OK button
        /// returns without doing anything.
        /// </summary>
        private B_Login b_Login;
        /// <summary>
        /// Optional callback that receives the trimmed login name after a successful add or edit.
        /// </summary>
        public Action<string> AddCompleteUser;

        /// <summary>
        /// Null means add mode; only the three-argument constructor sets it, which switches Load
        /// and OK into edit mode.
        /// </summary>
        private UserModel _UserMdl = null;

        public frm_UserAUser(Dictionary<string, string> dicConfig, Dictionary<string, Hashtable> dicLangs)
        {
            InitializeComponent();
            this.dicConfig = dicConfig;
            this.dicLanguages = dicLangs;
        }

        public frm_UserAUser(Dictionary<string, string> dicConfig, Dictionary<string, Hashtable> dicLangs, UserModel pUm)
            : this(dicConfig, dicLangs)
        {
            _UserMdl = pUm;
        }

        private void frm_UserAUser_Load(object sender, EventArgs e)
        {
            try
            {
                if (dicConfig != null && dicConfig.Count > 0)
                {
                    b_Login = new B_Login(dicConfig);
                }

                if (_UserMdl != null)
                {
                    this.Text = GetWordByCode("W0655", "修改用户");
                    txtUserName.Text = _UserMdl.UserName;
                    // Read-only while editing, so the UserName passed to UpdateUser is the loaded
                    // one, and the duplicate-name check can be skipped.
                    txtUserName.ReadOnly = true;
                    txtUserNickName.Text = _UserMdl.UserNickName;
                    txtNotes.Text = _UserMdl.Notes;
                    // Only the value 1 shows as checked. The password box is left empty, so on OK
                    // an untouched box counts as "keep the password".
                    chkIsValid.Checked = _UserMdl.IsValid == 1;
                    txtCardNo.Text = _UserMdl.CardNo;
                    txtFaceNo.Text = _UserMdl.FaceNo;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                MessageBox.Show(ex.ToString());
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (b_Login == null) return;

                //校验
                if (string.IsNullOrWhiteSpace(txtUserName.Text))
                {
                    MessageBox.Show(GetWordByCode("W0656", "请输入用户登录名"));
                    txtUserName.Focus();
                    return;
                }

                // Runs only when adding, and checks the same trimmed name that is saved below.
                if (_UserMdl == null && b_Login.CheckUserNameIfExists(txtUserName.Text.Trim()))
                {
                    MessageBox.Show(GetWordByCode("W0657", "该用户登录名已存在，请重新输入"));
                    txtUserName.SelectAll();
                    txtUserName.Focus();
                    return;
                }

                //获取输入信息（修改时密码为空则不改）
                UserModel um = new UserModel();
                um.UserName = txtUserName.Text.Trim();
                um.UserNickName = txtUserNickName.Text.Trim();
                // When editing, an empty box gives null. When adding, an empty box still goes
                // through CryptionCommon.MD5. The password text is not trimmed, unlike the other
                // fields.
                um.Password = _UserMdl != null && txtPassword.Text == "" ? null : CryptionCommon.MD5(txtPassword.Text);
                um.Notes = txtNotes.Text.Trim();
                um.IsValid = chkIsValid.Checked ? 1 : 0;
                um.CardNo = txtCardNo.Text.Trim();
                um.FaceNo = txtFaceNo.Text.Trim();

                //数据库操作
                if (_UserMdl == null ? b_Login.AddUser(um) : b_Login.UpdateUser(um))
                {
                    MessageBox.Show(_UserMdl == null ? GetWordByCode("W0651", "新增成功") : GetWordByCode("W0653", "编辑成功"));
                    if (AddCompleteUser != null)
                    {
                        AddCompleteUser(um.UserName);
                    }
                    // On a form shown with ShowDialog, setting DialogResult closes it; on failure
                    // the form stays open for another try.
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(_UserMdl == null ? GetWordByCode("W0652", "新增失败") : GetWordByCode("W0654", "编辑失败"));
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
