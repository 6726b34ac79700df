/*
 * Starts the controller process. It reads App.config appSettings, with machine-specific keys
 * taking precedence, and fills the static MachineAttribute and SmallMQTTSetting values. It loads
 * the OPC server list from Servers.xml and constructs the machine named by the "Machine" setting.
 * Then it runs a WPF Application with no windows, while a background thread reads console lines
 * and marshals each to the dispatcher through Command. Any startup failure is logged as SYS_FATAL
 * and Main returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using Common;
using CommonControl;
using ControllerLib.Business.Component;
using ControllerLib.Business.Component.AttributeNotify;
using Opc.Ua.Reference.Client.Device;
using LogType = Common.Log.LogType;

namespace ControllerHost
{
    /// <summary>
    /// 控制器的启动：读 App.config 的设定与程序目录下 Servers.xml 的 OPC 服务器清单，
    /// 建立设定 "Machine" 所指的机台，运行 WPF Application（机台类用 Application.Current 的 Dispatcher）；
    /// 操作员在控制台输入命令（见 Command）
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 运行中的机台
        /// </summary>
        public static object Machine;

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            try
            {
                // With explicit shutdown, the application keeps running with no open windows until
                // Shutdown is called.
                Application app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

                #region 设定
                //系统配置取自 App.config 的 appSettings
                var settings = ConfigurationManager.AppSettings;
                // An unfiltered copy of every appSetting, handed to the machine constructor.
                Dictionary<string, string> systemConfig = settings.AllKeys.ToDictionary(k => k, k => settings[k]);
                //机台专用的设定 "机台.键"（如 CustomMachine.MachineID）优先于共用的 "键"
                string machine = settings["Machine"];
                // With Machine = CustomMachine, "MachineID" is read from "CustomMachine.MachineID"
                // if present, otherwise from "MachineID".
                Func<string, string> setting = k => settings[machine + "." + k] ?? settings[k];

                // A missing or non-numeric value throws here, which ends startup through the outer
                // catch.
                MachineAttribute.MachineID = int.Parse(setting("MachineID"));
                MachineAttribute.Lines = setting("Lines").Split(',');
                MachineAttribute.CommType = int.Parse(setting("CommType"));
                //HostScaleType：逗号分隔各秤，每项 "秤号[:PL][:BlankingWay][:MiddleBucket][:SamePipeline]"
                MachineAttribute.HostScaleType = setting("HostScaleType").Split(',').Select(s => s.Split(':')).Select(s => new ScaleSettingType
                {
                    ScaleNo = int.Parse(s[0]),
                    PL = s.Contains("PL"),
                    BlankingWay = s.Contains("BlankingWay"),
                    MiddleBucket = s.Contains("MiddleBucket"),
                    SamePipeline = s.Contains("SamePipeline")
                }).ToList();
                // Enum.Parse accepts a member name such as "Start" or a number such as "2".
                MachineAttribute.SystemButtonRun = (SRunEnum)Enum.Parse(typeof(SRunEnum), setting("SystemButtonRun"));
                MachineAttribute.IsContinuousBatch = bool.Parse(setting("IsContinuousBatch"));
                MachineAttribute.FoolProofing = bool.Parse(setting("FoolProofing"));
                //ProcessMachine：true 时密炼机用服务器 Num 20，否则 Num 10
                MachineAttribute.UseHighMixerControl = bool.Parse(setting("UseHighMixerControl"));

                // These keys go through setting as well, so "CustomMachine.SmallMQTT.IP" overrides
                // "SmallMQTT.IP".
                SmallMQTTSetting.IP = setting("SmallMQTT.IP");
                SmallMQTTSetting.port = int.Parse(setting("SmallMQTT.port"));
                SmallMQTTSetting.uid = setting("SmallMQTT.uid");
                SmallMQTTSetting.pwd = setting("SmallMQTT.pwd");
                SmallMQTTSetting.PubTopic = setting("SmallMQTT.PubTopic");
                SmallMQTTSetting.SubTopic = setting("SmallMQTT.SubTopic");
                SmallMQTTSetting.SmallSubTopic = setting("SmallMQTT.SmallSubTopic");

                //报警文字 AlarmLanguage:类型:LanguageCode，字符串语言 LanguageDic:词条代码:语言；没有则为空
                Dictionary<int, Dictionary<string, string>> AlarmLanguage = new Dictionary<int, Dictionary<string, string>>();
                Dictionary<string, Hashtable> LanguageDic = new Dictionary<string, Hashtable>();
                // Only keys with exactly three colon-separated parts and one of the two prefixes
                // are used; all others are ignored. "AlarmLanguage:1:X" stores the value at
                // AlarmLanguage[1]["X"]. A non-numeric middle part makes int.Parse throw.
                foreach (string key in settings.AllKeys)
                {
                    string[] k = key.Split(':');
                    if (k.Length == 3 && k[0] == "AlarmLanguage")
                    {
                        if (!AlarmLanguage.ContainsKey(int.Parse(k[1])))
                            AlarmLanguage[int.Parse(k[1])] = new Dictionary<string, string>();
                        AlarmLanguage[int.Parse(k[1])][k[2]] = settings[key];
                    }
                    else if (k.Length == 3 && k[0] == "LanguageDic")
                    {
                        if (!LanguageDic.ContainsKey(k[1]))
                            LanguageDic[k[1]] = new Hashtable();
                        LanguageDic[k[1]][k[2]] = settings[key];
                    }
                }
                #endregion

                //OPC 服务器清单
                List<Server> OpcServers;
                // A missing or malformed Servers.xml throws and ends startup.
                using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servers.xml")))
                {
                    OpcServers = (List<Server>)new XmlSerializer(typeof(List<Server>)).Deserialize(reader);
                }

                ArrayList arrLog = new ArrayList();
                arrLog.Add("启动机台 " + machine);
                // This goes to PROCESS_ControllerHost.log.
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "ControllerHost");

                // Only these four names are accepted. Any other name throws, which is then logged
                // as SYS_FATAL.
                switch (machine)
                {
                    case "SmallScaleMachine":
                        Machine = new SmallScaleMachine(systemConfig, OpcServers, AlarmLanguage, LanguageDic);
                        break;
                    case "CustomMachine":
                        Machine = new CustomMachine(systemConfig, OpcServers, AlarmLanguage, LanguageDic);
                        break;
                    case "ProcessMachine":
                        Machine = new ProcessMachine(systemConfig, OpcServers, AlarmLanguage, LanguageDic);
                        break;
                    case "ProcessMachine2":
                        Machine = new ProcessMachine2(systemConfig, OpcServers, AlarmLanguage, LanguageDic);
                        break;
                    default:
                        throw new ConfigurationErrorsException("未知的机台：" + machine);
                }

                //控制台的每行命令在 Application 的 Dispatcher 上执行；有返回值则输出，出错输出一行，继续读
                new Thread(() =>
                {
                    string line;
                    // ReadLine returns null when console input ends, which ends the loop.
                    while ((line = Console.ReadLine()) != null)
                    {
                        try
                        {
                            // Invoke blocks this thread until Command has run on the application
                            // thread, where the machine objects live.
                            object result = app.Dispatcher.Invoke(() => Command(line));
                            if (result != null) Console.WriteLine(result);
                        }
                        catch (Exception ex)
                        {
                            // Errors raised inside an invoked machine method arrive wrapped, so
                            // the inner message is shown when there is one.
                            Console.WriteLine((ex.InnerException ?? ex).Message);
                        }
                    }
                }) { IsBackground = true }.Start();

                // Blocks until the application is shut down. Being a background thread, the
                // console reader does not keep the process alive afterwards.
                app.Run();
            }
            catch (Exception ex)
            {
                // Also catches errors thrown by app.Run itself.
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 一行命令 "名称 参数…"：名称为 MachineAttribute 的公开静态成员时设定其值（如 "SystemButtonRun Start"，画面按钮所设），
        /// 否则调用运行中机台的同名公开方法（如 "SystemStart"、"Restart true"），参数转为方法的参数类型，省略的可选参数取默认值
        /// </summary>
        public static object Command(string line)
        {
            // Repeated spaces produce no empty words. A blank line returns null, so nothing is
            // printed.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return null;
            // Converts with the invariant culture, so "true" becomes a bool and "1.5" a double
            // regardless of locale.
            Func<Type, string, object> convert = (type, text) => TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            // Name lookup is case-sensitive and covers only public static members of
            // MachineAttribute.
            MemberInfo member = typeof(MachineAttribute).GetMember(words[0], BindingFlags.Public | BindingFlags.Static).FirstOrDefault();
            // Assignment needs exactly one argument. "SystemButtonRun" alone, or with two values,
            // falls through to the machine-method search below.
            if (member is FieldInfo field && words.Length == 2)
                field.SetValue(null, convert(field.FieldType, words[1]));
            else if (member is PropertyInfo property && words.Length == 2)
                property.SetValue(null, convert(property.PropertyType, words[1]));
            else
            {
                // Takes the first public method, inherited ones included, whose name matches and
                // whose parameters beyond the given arguments are all optional. Too many arguments
                // match nothing and throw MissingMemberException.
                MethodInfo method = Machine.GetType().GetMethods().FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length >= words.Length - 1
                    && m.GetParameters().Skip(words.Length - 1).All(p => p.IsOptional))
                    ?? throw new MissingMemberException(Machine.GetType().Name, line);
                // For Restart(bool a, int b = 0), the line "Restart true" passes {true, 0}. A
                // method's return value is printed by the console thread.
                return method.Invoke(Machine, method.GetParameters().Select((p, i) => i < words.Length - 1 ? convert(p.ParameterType, words[i + 1]) : p.DefaultValue).ToArray());
            }
            // Setting a member has no result to print.
            return null;
        }
    }
}
