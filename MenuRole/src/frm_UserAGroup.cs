/*
 * A dialog that adds a role when built without a UserGroupModel and edits one when given a model.
 * Load creates B_Login from the configuration and, in edit mode, fills the fields from the model
 * and locks the group number. OK validates the inputs and checks for a duplicate number when
 * adding. It then builds a new UserGroupModel from the text boxes and calls AddGroup or
 * UpdateGroup. On success it invokes AddComplete with the trimmed group number so the opener can
 * refresh.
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
    public partial class frm_UserAGroup : frm_template
    {
        private B_Login b_Login;
        /// <summary>
        /// Set by the opener; invoked after each successful add or update with the trimmed group
        /// number.
        /// </summary>
        public Action<string> AddComplete;

        /// <summary>
        /// Null means add mode; the two constructors differ only in setting it.
        /// </summary>
        private UserGroupModel _UserGroupMdl = null;

        public frm_UserAGroup(Dictionary<string,string> dicConfig,Dictionary<string,Hashtable> dicLangs)
        {
            InitializeComponent();
            this.dicConfig = dicConfig;
            this.dicLanguages = dicLangs;
        }

        public frm_UserAGroup(Dictionary<string, string> dicConfig, Dictionary<string, Hashtable> dicLangs, UserGroupModel pUgm)
        {
            InitializeComponent();
            this.dicConfig = dicConfig;
            this.dicLanguages = dicLangs;
            _UserGroupMdl = pUgm;
        }

        private void frm_UserAGroup_Load(object sender, EventArgs e)
        {
            try
            {
                // Without configuration b_Login stays null and the OK button does nothing.
                if (dicConfig != null && dicConfig.Count > 0)
                {
                    b_Login = new B_Login(dicConfig);
                }

                if (_UserGroupMdl != null)
                {
                    this.Text = GetWordByCode("W0647", "编辑角色");
                    txtGroupNo.Text = _UserGroupMdl.GroupNo;
                    // The group number cannot change while editing, which is why the duplicate
                    // check below is skipped in edit mode.
                    txtGroupNo.ReadOnly = true;
                    txtGroupName.Focus();
                    txtGroupName.Text = _UserGroupMdl.GroupName;
                    txtGroupNameText.Text = _UserGroupMdl.GroupNameText;
                    txtNotes.Text = _UserGroupMdl.Notes;
                    chkIsValid.Checked = _UserGroupMdl.IsValid == 1;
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
                // Returns silently; no message is shown when data access was never created.
                if (b_Login == null) return;

                //校验
                if (string.IsNullOrWhiteSpace(txtGroupNo.Text))
                {
                    string strTips = GetWordByCode("W0648", "请输入角色编号");
                    MessageBox.Show(strTips);
                    txtGroupNo.Focus();
                    return;
                }

                // After trimming, an all-space name counts as empty, matching the whitespace check
                // on the number above.
                if (txtGroupNameText.Text.Trim() == "")
                {
                    string strTips = GetWordByCode("W0649", "请输入角色名称");
                    MessageBox.Show(strTips);
                    txtGroupNameText.Focus();
                    return;
                }

                if (_UserGroupMdl == null)
                {
                    if (b_Login.CheckGroupNoIfExists(txtGroupNo.Text.Trim()))
                    {
                        string strTips = GetWordByCode("W0650", "该角色编号已存在，请重新输入");
                        MessageBox.Show(strTips);
                        // Selecting the text lets the user type a new number over the rejected
                        // one.
                        txtGroupNo.SelectAll();
                        txtGroupNo.Focus();
                        return;
                    }
                }

                //获取输入信息
                UserGroupModel ugm = new UserGroupModel();
                ugm.GroupNo = txtGroupNo.Text.Trim();
                ugm.GroupName = txtGroupNo.Text.Trim();
                ugm.GroupNameText = txtGroupNameText.Text.Trim();
                ugm.Notes = txtNotes.Text.Trim();
                ugm.IsValid = chkIsValid.Checked ? 1 : 0;

                //数据库操作
                if (_UserGroupMdl == null)
                {
                    // btnOK sets no DialogResult, so the dialog stays open after success or
                    // failure; only Cancel closes it.
                    if (b_Login.AddGroup(ugm))
                    {
                        string strMsg = GetWordByCode("W0651", "新增成功");
                        MessageBox.Show(strMsg);
                        if(AddComplete != null)
                        {
                            // Uses the text box value rather than ugm.GroupNo; both are the same
                            // trimmed text.
                            AddComplete(txtGroupNo.Text.Trim());
                        }
                    }
                    else
                    {
                        string strMsg = GetWordByCode("W0652", "新增失败");
                        MessageBox.Show(strMsg);
                        return;
                    }
                }
                else
                {
                    if (b_Login.UpdateGroup(ugm))
                    {
                        string strMsg = GetWordByCode("W0653", "编辑成功");
                        MessageBox.Show(strMsg);
                        if (AddComplete != null)
                        {
                            AddComplete(txtGroupNo.Text.Trim());
                        }
                    }
                    else
                    {
                        string strMsg = GetWordByCode("W0654", "编辑失败");
                        MessageBox.Show(strMsg);
                        return;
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
