/*
 * UI tests open the user management and role forms through FormsHost.Program.CreateForm, drive
 * them as a user would, and check both the messages shown and the rows left in PostgreSQL. The
 * constructor seeds t3_login, passed to the form as the logged-in user, and t3_other. Dispose
 * removes every t3_ user and group. Clicks that raise dialogs or message boxes go through the Run
 * helper, whose returned list of texts is compared with the expected messages. Membership in the
 * Forms collection keeps these tests from running in parallel with other classes in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static Tests.TestHelpers;

namespace Tests
{
    /// <summary>
    /// 002 user management (MI051301) and role dialog, composed by FormsHost, on PostgreSQL.
    /// Rows written here start with "t3_" and are removed afterwards.
    /// </summary>
    [Collection("Forms")]
    public class MenuRoleFormsTests : IDisposable
    {
        public MenuRoleFormsTests()
        {
            // Clearing first means users left by an aborted run do not duplicate the seed.
            Dispose();
            Sql("INSERT INTO sys_user (username, usernickname, password, notes) VALUES ('t3_login', 'L', 'x', ''), ('t3_other', 'O', 'x', '')");
        }

        public void Dispose()
        {
            // The backslash makes the underscore literal in LIKE; it is doubled because this C#
            // string is not verbatim.
            Sql("DELETE FROM sys_user WHERE username LIKE 't3\\_%'");
            Sql("DELETE FROM sys_usergroup WHERE groupno LIKE 't3\\_%'");
        }

        /// <summary>
        /// Showing the form and pumping the message queue once lets its load handlers fill the
        /// controls before the test reads them.
        /// </summary>
        static Form Open(params string[] args)
        {
            Form f = FormsHost.Program.CreateForm(args);
            f.Show();
            Application.DoEvents();
            return f;
        }

        /// <summary>Right-clicks the user's row (as the context menu does) and clicks the menu item.</summary>
        static List<string> RightClickMenu(Form f, string userName, string item, Action<Form> onDialog = null)
        {
            var dgv = Find<DataGridView>(f, "dgvUser");
            int row = dgv.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["UserName"].Value == userName).Index;
            // OnCellMouseDown is protected, so reflection invokes it with a right-button event on
            // column 0 of the user's row. The row is then treated as right-clicked before the menu
            // item is clicked.
            typeof(DataGridView).GetMethod("OnCellMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dgv,
                new object[] { new DataGridViewCellMouseEventArgs(0, row, 1, 1, new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0)) });
            // The item is found by name in the grid's ContextMenuStrip; onDialog, when given,
            // handles the dialog that the click opens.
            return Run(() => dgv.ContextMenuStrip.Items[item].PerformClick(), onDialog);
        }

        /// <summary>
        /// Gives null once the user's row is gone, which the delete test relies on.
        /// </summary>
        static string Password(string user) => (string)Sql("SELECT password FROM sys_user WHERE username = @p0", user);

        [Fact]
        public void UserList_ShowsTheDatabaseUsers()
        {
            using (Form f = Open("MI051301", "t3_login"))
            {
                var names = Find<DataGridView>(f, "dgvUser").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["UserName"].Value).ToList();
                // count(*) is bigint in PostgreSQL, hence the conversion. The grid must match the
                // whole table, not only the seeded users.
                Assert.Equal(Convert.ToInt32(Sql("SELECT count(*) FROM sys_user")), names.Count);
                Assert.Contains("t3_login", names);
                Assert.Contains("t3_other", names);
            }
        }

        [Fact]
        public void Delete_RefusesTheLoggedInUser_AndDeletesAnother()
        {
            using (Form f = Open("MI051301", "t3_login"))
            {
                // Deleting the logged-in user only shows the refusal, and the row stays.
                Assert.Contains("[t3_login]为当前登录用户，不允许删除！", RightClickMenu(f, "t3_login", "tsmiUserDelete"));
                Assert.NotNull(Password("t3_login"));

                // For another user a confirmation comes first, then success, and the row is gone.
                Assert.Equal(new[] { "确定删除用户[t3_other]?", "删除成功" }, RightClickMenu(f, "t3_other", "tsmiUserDelete"));
                Assert.Null(Password("t3_other"));
            }
        }

        [Fact]
        public void ResetPassword_StoresMd5OfTheShownPassword_NewEachReset()
        {
            using (Form f = Open("MI051301", "t3_login"))
            {
                // Strips the success prefix to leave the generated password shown to the user.
                string reset() => RightClickMenu(f, "t3_other", "tsmiUserResetPwd").Single().Substring("密码重设成功：".Length);
                string first = reset(), second = reset();
                // The stored value is the MD5 hex of the last password shown, computed here by
                // PostgreSQL's md5 for comparison.
                Assert.Equal(Sql("SELECT md5(@p0)", second), Password("t3_other"));
                // Two resets give different passwords, and neither is the fixed value 1234.
                Assert.NotEqual(first, second);
                Assert.NotEqual("1234", second);
                Assert.Equal("x", Password("t3_login"));
            }
        }

        [Fact]
        public void UserDialog_AddsAUser_RefusesItsNameAgain_ThenEditsIt()
        {
            using (Form f = Open("MI051301", "t3_login"))
            {
                // Builds a dialog handler that fills the fields and clicks OK, then sets Cancel so
                // the modal dialog closes whatever OK did.
                Action<Form> fill(string name, string pwd, string nick) => d =>
                {
                    if (name != null) Find<TextBox>(d, "txtUserName").Text = name;   // read-only when editing
                    Find<TextBox>(d, "txtPassword").Text = pwd;
                    Find<TextBox>(d, "txtUserNickName").Text = nick;
                    Find<Button>(d, "btnOK").PerformClick();
                    d.DialogResult = DialogResult.Cancel;
                };
                Assert.Equal(new[] { "新增成功" }, RightClickMenu(f, "t3_other", "tsmiUserAdd", fill("t3_new", "pw", "New")));
                Assert.Equal(Sql("SELECT md5('pw')"), Password("t3_new"));
                // Adding the same login name again is refused.
                Assert.Equal(new[] { "该用户登录名已存在，请重新输入" }, RightClickMenu(f, "t3_other", "tsmiUserAdd", fill("t3_new", "pw2", "Again")));

                // Editing with an empty password keeps the stored hash, as the next check shows;
                // only the nickname changes.
                Assert.Equal(new[] { "编辑成功" }, RightClickMenu(f, "t3_new", "tsmiUserEdit", fill(null, "", "Renamed")));
                Assert.Equal("Renamed " + Sql("SELECT md5('pw')"), Sql("SELECT usernickname || ' ' || password FROM sys_user WHERE username = 't3_new'"));
            }
        }

        [Fact]
        public void RoleDialog_RefusesEmptyAndExistingGroupNo()
        {
            // The group is seeded with the text old, so the test can show that a refused save
            // leaves it unchanged.
            Sql("INSERT INTO sys_usergroup (groupno, groupname, groupnametext, notes) VALUES ('t3_g1', 't3_g1', 'old', '')");
            using (Form f = Open("frm_UserAGroup"))
            {
                Find<TextBox>(f, "txtGroupNameText").Text = "Role";
                // With the group number left empty, OK only shows the prompt asking for it.
                Assert.Equal(new[] { "请输入角色编号" }, Run(() => Find<Button>(f, "btnOK").PerformClick()));

                Find<TextBox>(f, "txtGroupNo").Text = "t3_g1";
                Assert.Equal(new[] { "该角色编号已存在，请重新输入" }, Run(() => Find<Button>(f, "btnOK").PerformClick()));
                Assert.Equal("old", Sql("SELECT groupnametext FROM sys_usergroup WHERE groupno = 't3_g1'"));
            }
        }

        [Fact]
        public void RoleDialog_AddsARole_ThenEditsIt()
        {
            using (Form f = Open("frm_UserAGroup"))
            {
                // Opened without a group argument the dialog adds a role; opened with a group
                // number it loads that role for editing.
                Find<TextBox>(f, "txtGroupNo").Text = "t3_g2";
                Find<TextBox>(f, "txtGroupNameText").Text = "Role 2";
                Assert.Equal(new[] { "新增成功" }, Run(() => Find<Button>(f, "btnOK").PerformClick()));
            }
            Assert.Equal("Role 2", Sql("SELECT groupnametext FROM sys_usergroup WHERE groupno = 't3_g2'"));

            using (Form f = Open("frm_UserAGroup", "t3_g2"))
            {
                Assert.Equal("Role 2", Find<TextBox>(f, "txtGroupNameText").Text);
                Find<TextBox>(f, "txtGroupNameText").Text = "Role 2b";
                Find<CheckBox>(f, "chkIsValid").Checked = false;
                Assert.Equal(new[] { "编辑成功" }, Run(() => Find<Button>(f, "btnOK").PerformClick()));
            }
            // isvalid cast to text gives false, and initcap turns it into False to match the
            // expected string.
            Assert.Equal("Role 2b False", Sql("SELECT groupnametext || ' ' || initcap(isvalid::text) FROM sys_usergroup WHERE groupno = 't3_g2'"));
        }
    }
}
