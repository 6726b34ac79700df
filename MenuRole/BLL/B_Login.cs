/*
 * Reads and writes users and roles in PostgreSQL tables sys_user and sys_usergroup, with each call
 * opening and disposing its own connection. Positional arguments bind as @p0, @p1 and so on in
 * order, so every SQL string must name its parameters by position. Queries let exceptions
 * propagate, while writes catch them, log them and report false. The model's integer IsValid maps
 * to a boolean column, where 1 is true and anything else is false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MenuRole.Model;
using Npgsql;

namespace MenuRole.BLL
{
    /// <summary>
    /// 用户与角色（PostgreSQL 表 sys_user、sys_usergroup）
    /// </summary>
    public class B_Login
    {
        private readonly string strConn;

        public B_Login(Dictionary<string, string> dicConfig)
        {
            //connstring 为格式串：{0} DBIP，{1} 超时秒数
            strConn = string.Format(dicConfig["connstring"], dicConfig["DBIP"], 15);
        }

        #region 数据库访问
        private NpgsqlCommand _Command(NpgsqlConnection conn, string strSql, object[] args)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(strSql, conn);
            for (int i = 0; i < args.Length; i++)
            {
                // Null arguments are bound as DBNull so they reach SQL as NULL; for example, ("a",
                // null) gives @p0 = 'a' and @p1 = NULL.
                cmd.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Errors are not caught here, so callers of the query methods see the exception.
        /// </summary>
        private DataTable _Query(string strSql, params object[] args)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(strConn))
            {
                conn.Open();
                DataTable dt = new DataTable();
                using (NpgsqlCommand cmd = _Command(conn, strSql, args))
                using (NpgsqlDataReader dr = cmd.ExecuteReader())
                {
                    dt.Load(dr);
                }
                return dt;
            }
        }

        /// <summary>
        /// 执行语句，返回是否有行受影响；出错记日志并返回 false
        /// </summary>
        private bool _Execute(string strSql, params object[] args)
        {
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(strConn))
                {
                    conn.Open();
                    using (NpgsqlCommand cmd = _Command(conn, strSql, args))
                    {
                        // Returns false when no row matched, as when updating or deleting a
                        // missing key, so that case cannot be told apart from a logged error.
                        return cmd.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
                return false;
            }
        }
        #endregion

        #region 用户
        public DataTable GetAllUser()
        {
            // Aliases give the lowercase columns the PascalCase names that callers read.
            return _Query("SELECT username AS \"UserName\", usernickname AS \"UserNickName\", notes AS \"Notes\", createtime AS \"CreateTime\","
                + " isvalid AS \"IsValid\", cardno AS \"CardNo\", faceno AS \"FaceNo\" FROM sys_user ORDER BY username");
        }

        public bool CheckUserNameIfExists(string strUserName)
        {
            return _Query("SELECT 1 FROM sys_user WHERE username = @p0", strUserName).Rows.Count > 0;
        }

        public bool AddUser(UserModel um)
        {
            // Arguments must stay in column order because they bind to @p0 through @p6 by
            // position.
            return _Execute("INSERT INTO sys_user (username, usernickname, password, notes, isvalid, cardno, faceno) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                um.UserName, um.UserNickName, um.Password, um.Notes, um.IsValid == 1, um.CardNo, um.FaceNo);
        }

        /// <summary>
        /// 修改用户；Password 为空时不改密码
        /// </summary>
        public bool UpdateUser(UserModel um)
        {
            // COALESCE keeps the stored password only when Password is null; an empty string
            // overwrites it. The user name at @p0 is the key and is never changed.
            return _Execute("UPDATE sys_user SET usernickname = @p1, password = COALESCE(@p2, password), notes = @p3, isvalid = @p4, cardno = @p5, faceno = @p6 WHERE username = @p0",
                um.UserName, um.UserNickName, um.Password, um.Notes, um.IsValid == 1, um.CardNo, um.FaceNo);
        }

        public bool DeleteUser(string strUserName)
        {
            return _Execute("DELETE FROM sys_user WHERE username = @p0", strUserName);
        }

        public bool ResetPassword(string strUserName, string strPassword)
        {
            // Replaces the password as given, with no check that the user exists; a missing user
            // returns false.
            return _Execute("UPDATE sys_user SET password = @p1 WHERE username = @p0", strUserName, strPassword);
        }
        #endregion

        #region 角色
        public bool CheckGroupNoIfExists(string strGroupNo)
        {
            return _Query("SELECT 1 FROM sys_usergroup WHERE groupno = @p0", strGroupNo).Rows.Count > 0;
        }

        /// <summary>
        /// 按编号取角色，没有则返回 null
        /// </summary>
        public UserGroupModel GetGroup(string strGroupNo)
        {
            // groupno is looked up exactly, and only the first matching row is used.
            DataTable dt = _Query("SELECT groupno, groupname, groupnametext, notes, isvalid FROM sys_usergroup WHERE groupno = @p0", strGroupNo);
            if (dt.Rows.Count < 1) return null;
            DataRow dr = dt.Rows[0];
            // Text columns go through ToString, so a NULL becomes an empty string. The boolean
            // isvalid becomes 1 or 0 again.
            return new UserGroupModel { GroupNo = dr["groupno"].ToString(), GroupName = dr["groupname"].ToString(), GroupNameText = dr["groupnametext"].ToString(),
                Notes = dr["notes"].ToString(), IsValid = (bool)dr["isvalid"] ? 1 : 0 };
        }

        public bool AddGroup(UserGroupModel ugm)
        {
            // @p0 is the group number, and inserting an existing one fails in the database and
            // returns false.
            return _Execute("INSERT INTO sys_usergroup (groupno, groupname, groupnametext, notes, isvalid) VALUES (@p0, @p1, @p2, @p3, @p4)",
                ugm.GroupNo, ugm.GroupName, ugm.GroupNameText, ugm.Notes, ugm.IsValid == 1);
        }

        public bool UpdateGroup(UserGroupModel ugm)
        {
            // The group number is the key and is not updated; the other four fields are all
            // overwritten.
            return _Execute("UPDATE sys_usergroup SET groupname = @p1, groupnametext = @p2, notes = @p3, isvalid = @p4 WHERE groupno = @p0",
                ugm.GroupNo, ugm.GroupName, ugm.GroupNameText, ugm.Notes, ugm.IsValid == 1);
        }
        #endregion
    }
}
