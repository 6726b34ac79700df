using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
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
    /// 建立设定 "Machine" 所指的机台，运行 WPF Application（机台类用 Application.Current 的 Dispatcher）
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 运行中的机台
        /// </summary>
        public static object Machine;

        [STAThread]
        public static void Main()
        {
            try
            {
                Application app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

                #region 设定
                //系统配置取自 App.config 的 appSettings
                var settings = ConfigurationManager.AppSettings;
                Dictionary<string, string> systemConfig = settings.AllKeys.ToDictionary(k => k, k => settings[k]);
                //机台专用的设定 "机台.键"（如 CustomMachine.MachineID）优先于共用的 "键"
                string machine = settings["Machine"];
                Func<string, string> setting = k => settings[machine + "." + k] ?? settings[k];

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
                MachineAttribute.SystemButtonRun = (SRunEnum)Enum.Parse(typeof(SRunEnum), setting("SystemButtonRun"));
                MachineAttribute.IsContinuousBatch = bool.Parse(setting("IsContinuousBatch"));
                MachineAttribute.FoolProofing = bool.Parse(setting("FoolProofing"));
                //ProcessMachine：true 时密炼机用服务器 Num 20，否则 Num 10
                MachineAttribute.UseHighMixerControl = bool.Parse(setting("UseHighMixerControl"));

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
                using (StreamReader reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servers.xml")))
                {
                    OpcServers = (List<Server>)new XmlSerializer(typeof(List<Server>)).Deserialize(reader);
                }

                ArrayList arrLog = new ArrayList();
                arrLog.Add("启动机台 " + machine);
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "ControllerHost");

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
                    case "CustomMachine2":
                        Machine = new CustomMachine2(systemConfig, OpcServers, AlarmLanguage, LanguageDic);
                        break;
                    case "ProcessMachine2":
                        Machine = new ProcessMachine2(systemConfig, OpcServers, AlarmLanguage, LanguageDic);
                        break;
                    default:
                        throw new ConfigurationErrorsException("未知的机台：" + machine);
                }

                app.Run();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
    }
}
