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

                MachineAttribute.MachineID = int.Parse(settings["MachineID"]);
                MachineAttribute.Lines = settings["Lines"].Split(',');
                MachineAttribute.CommType = int.Parse(settings["CommType"]);
                MachineAttribute.HostScaleType = settings["HostScaleType"].Split(',').Select(s => new ScaleSettingType { ScaleNo = int.Parse(s) }).ToList();
                MachineAttribute.SystemButtonRun = (SRunEnum)Enum.Parse(typeof(SRunEnum), settings["SystemButtonRun"]);

                SmallMQTTSetting.IP = settings["SmallMQTT.IP"];
                SmallMQTTSetting.port = int.Parse(settings["SmallMQTT.port"]);
                SmallMQTTSetting.uid = settings["SmallMQTT.uid"];
                SmallMQTTSetting.pwd = settings["SmallMQTT.pwd"];
                SmallMQTTSetting.PubTopic = settings["SmallMQTT.PubTopic"];
                SmallMQTTSetting.SubTopic = settings["SmallMQTT.SubTopic"];
                SmallMQTTSetting.SmallSubTopic = settings["SmallMQTT.SmallSubTopic"];

                //报警文字 AlarmLanguage:类型:LanguageCode，字符串语言 LanguageDic:语言:键；没有则为空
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
                arrLog.Add("启动机台 " + settings["Machine"]);
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "ControllerHost");

                switch (settings["Machine"])
                {
                    case "SmallScaleMachine":
                        Machine = new SmallScaleMachine(systemConfig, OpcServers, AlarmLanguage, LanguageDic);
                        break;
                    default:
                        throw new ConfigurationErrorsException("未知的机台：" + settings["Machine"]);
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
