/*
 * Command-line host that builds one form and runs it. "frm_UserAGroup" is constructed directly.
 * Any other name is matched against the "name" metadata of IFormManageCompose exports found in the
 * DLLs beside the executable. Configuration is a copy of appSettings, and the language
 * dictionaries start empty, so forms show their default text. A missing argument or unknown name
 * prints to standard error and returns null, and Main then exits without showing a window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComponentParts;
using MenuRole.BLL;
using MenuRole.Forms;

namespace FormsHost
{
    /// <summary>
    /// MEF 宿主示例：按菜单代码打开窗体
    ///   FormsHost MI051301 admin          用户管理（admin 为登录用户）
    ///   FormsHost frm_UserAGroup [GroupNo] 新增角色，或编辑该角色
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form frm = CreateForm(args);
            if (frm != null)
            {
                Application.Run(frm);
            }
        }

        /// <summary>
        /// 组合并创建 args[0] 所指的窗体（不显示）；找不到返回 null
        /// </summary>
        public static Form CreateForm(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: FormsHost <menu code|frm_UserAGroup> [UserName|GroupNo]");
                return null;
            }

            //系统配置取自 App.config 的 appSettings
            Dictionary<string, string> dicConfig = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
            Dictionary<string, Hashtable> dicLanguages = new Dictionary<string, Hashtable>();

            //角色列表（主程序）打开的对话框
            if (args[0] == "frm_UserAGroup")
            {
                // args[1] is a group number. GetGroup returns null when it is absent, so an
                // unknown number opens the form exactly as when no number is given.
                return new frm_UserAGroup(dicConfig, dicLanguages, args.Length > 1 ? new B_Login(dicConfig).GetGroup(args[1]) : null);
            }

            //程序目录下的窗体程序集；类型载入不了的程序集（如 Mono 下引用 WPF 的）略过
            AggregateCatalog catalog = new AggregateCatalog();
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                try
                {
                    AssemblyCatalog ac = new AssemblyCatalog(dll);
                    // Enumerating Parts forces the types to load now, so a failing assembly throws
                    // here and is skipped instead of breaking composition later.
                    ac.Parts.ToArray();
                    catalog.Catalogs.Add(ac);
                }
                catch (Exception)
                {
                }
            }
            CompositionContainer container = new CompositionContainer(catalog);
            // Values are registered under fixed contract names, so a part's import is satisfied
            // only if its contract name matches exactly.
            container.ComposeExportedValue("SystemConfig", dicConfig);
            container.ComposeExportedValue("Languages", dicLanguages);
            container.ComposeExportedValue("FormLanguages", new Dictionary<string, Hashtable>());
            // The login user is args[1] when given, otherwise an empty string.
            container.ComposeExportedValue("LoginUser", new Dictionary<string, string> { { "UserName", args.Length > 1 ? args[1] : "" } });
            container.ComposeExportedValue<IComposeEvent.ActionParamsEventArgs>("BackEvent", p => Console.WriteLine("BackEvent: " + string.Join(", ", p)));

            // When several exports share a name, the first one found is used.
            var export = container.GetExports<IFormManageCompose, IDictionary<string, object>>()
                .FirstOrDefault(e => e.Metadata.ContainsKey("name") && (string)e.Metadata["name"] == args[0]);
            if (export == null)
            {
                Console.Error.WriteLine("no form with name " + args[0]);
                return null;
            }
            // Reading Value creates the part at this point; the cast throws if the export is not a
            // Form.
            return (Form)export.Value;
        }
    }
}
