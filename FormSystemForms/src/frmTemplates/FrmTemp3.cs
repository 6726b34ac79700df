/*
 * Base form for report windows, holding the configuration and two word dictionaries. Its helpers
 * translate the title, control texts and grid headers into the language named by
 * dicConfig["Language"]. Form entries are keyed "FormName.ControlName", and general entries by
 * code. Every lookup falls back to the existing or default text when an entry is missing. Other
 * helpers set decimal formats on numeric grid columns and fix report column headers. Subclasses
 * must fill the three fields before calling these helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ComponentParts;

namespace FormSystem.Forms.frmTemplates
{
    /// <summary>
    /// 报表窗体模板：主程序经 MEF 传入的配置、通用词条、窗体词条
    /// dicLanguages：词条代码 → (语言 → 文字)；dicFormLanguages："窗体名.控件名/代码" → (语言 → 文字)；当前语言为 dicConfig["Language"]
    /// </summary>
    public class FrmTemp3 : Form, IFormManageCompose
    {
        /// <summary>
        /// Left null until a subclass assigns them; GetWord treats a null dictionary or a missing
        /// key as no entry.
        /// </summary>
        protected Dictionary<string, string> dicConfig;
        protected Dictionary<string, Hashtable> dicLanguages;
        protected Dictionary<string, Hashtable> dicFormLanguages;

        #region 多语言
        /// <summary>
        /// 取词条在当前语言下的文字，取不到返回 null
        /// </summary>
        private string GetWord(Dictionary<string, Hashtable> dic, string key)
        {
            if (dic != null && dic.ContainsKey(key) && dicConfig != null && dicConfig.ContainsKey("Language"))
            {
                // A Hashtable returns null for a missing language, and "as string" gives null for
                // a non-string value, so both fall back to the caller's default.
                return dic[key][dicConfig["Language"]] as string;
            }
            return null;
        }

        /// <summary>
        /// 按词条代码取当前语言的文字，取不到则返回默认文字
        /// </summary>
        protected string GetWordByCode(string code, string defaultText)
        {
            return GetWord(dicLanguages, code) ?? defaultText;
        }

        /// <summary>
        /// 提示语：先取本窗体的词条，再取通用词条，都取不到返回默认文字
        /// </summary>
        protected string LanguageTips(string formName, string code, string defaultText)
        {
            // The form entry wins over the general one. For example, formName "frmA" and code
            // "Save" try "frmA.Save" first, then "Save", then defaultText.
            return GetWord(dicFormLanguages, formName + "." + code) ?? GetWordByCode(code, defaultText);
        }

        /// <summary>
        /// 按窗体词条翻译窗体标题、各控件文字与表格列头
        /// </summary>
        protected void SetLanguage()
        {
            try
            {
                // The title uses a key made of the form name twice, such as "frmA.frmA".
                this.Text = GetWord(dicFormLanguages, this.Name + "." + this.Name) ?? this.Text;
                SetControlLanguage(this.Controls);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.NAMEBLL);
            }
        }

        private void SetControlLanguage(Control.ControlCollection controls)
        {
            foreach (Control c in controls)
            {
                // Every control, however deeply nested, is looked up as "FormName.ControlName".
                // Unnamed controls look up "FormName." and usually keep their text.
                c.Text = GetWord(dicFormLanguages, this.Name + "." + c.Name) ?? c.Text;
                if (c is DataGridView dgv)
                {
                    foreach (DataGridViewColumn col in dgv.Columns)
                    {
                        // Column names share the same key space as control names, so a column and
                        // a control with one name get the same text.
                        col.HeaderText = GetWord(dicFormLanguages, this.Name + "." + col.Name) ?? col.HeaderText;
                    }
                }
                // Recursion reaches controls inside panels and other containers.
                SetControlLanguage(c.Controls);
            }
        }
        #endregion

        #region 报表显示
        /// <summary>
        /// 表格中的数值列按 dicConfig["DecimalDigit"] 位小数显示（未配置则不变）
        /// </summary>
        protected void SetDecimalDigit(Control control)
        {
            if (dicConfig == null || !dicConfig.ContainsKey("DecimalDigit")) return;
            foreach (Control c in control.Controls)
            {
                if (c is DataGridView dgv)
                {
                    foreach (DataGridViewColumn col in dgv.Columns)
                    {
                        if (col.ValueType == typeof(double) || col.ValueType == typeof(decimal))
                            col.DefaultCellStyle.Format = "F" + dicConfig["DecimalDigit"];
                    }
                }
                // Recursion covers grids nested in containers.
                SetDecimalDigit(c);
            }
        }

        /// <summary>
        /// 报表列：列头取词条（代码为列名），不可排序（合计行始终在最后）
        /// </summary>
        protected void SetReportColumnDisplay(DataGridView dgv)
        {
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                // Column names serve as general word codes, and the current header is kept when no
                // entry exists.
                col.HeaderText = GetWordByCode(col.Name, col.HeaderText);
                // Sorting is turned off so a totals row that was added last stays at the bottom.
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }
        #endregion
    }
}
