/*
 * Base form for the MenuRole dialogs. It holds the config, language, login-user and callback data
 * that derived forms assign, and it offers GetWordByCode for localized text, falling back to a
 * built-in default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ComponentParts;

namespace MenuRole.Forms
{
    /// <summary>
    /// MenuRole 窗体基类：主程序经 MEF 传入的配置、语言、登录用户与回调
    /// </summary>
    public class frm_template : Form, IFormManageCompose
    {
        protected Dictionary<string, string> dicConfig;
        protected Dictionary<string, Hashtable> dicLanguages;
        protected Dictionary<string, string> dicLoginUser;
        protected IComposeEvent.ActionParamsEventArgs backEvent;

        /// <summary>
        /// 按词条代码取当前语言（dicConfig["Language"]）的文字，取不到则返回默认文字
        /// </summary>
        protected string GetWordByCode(string strCode, string strDefault)
        {
            try
            {
                // Example: "W0655" returns the Hashtable entry keyed by dicConfig["Language"]. A
                // missing code, a missing Language key or a null entry returns strDefault. A
                // thrown exception is logged and also returns strDefault.
                if (dicLanguages != null && dicLanguages.ContainsKey(strCode) && dicConfig != null && dicConfig.ContainsKey("Language")
                    && dicLanguages[strCode][dicConfig["Language"]] != null)
                {
                    return dicLanguages[strCode][dicConfig["Language"]].ToString();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex);
            }
            return strDefault;
        }
    }
}
