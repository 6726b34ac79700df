/*
 * Builds and wires up one weighing machine controller from a system configuration dictionary and a
 * list of servers. The constructor picks servers out of the list by their `Num` (1000 for the
 * system connection, 100 for the machine connection, 11 for the area connection, 1..n for the host
 * scales) and filters most of them by `MachineAttribute.CommType`. `CommType` 0 selects the
 * `ZJConfig`/`ZJSession` pair and any other value selects the OPC UA pair. It creates one scale
 * per configured host scale type, subscribes the machine's handlers to each scale's events, builds
 * the data access objects, and starts the sessions, whose `ConnectComplete` callbacks set up
 * subscriptions. It then loads app settings, optionally sets up barcode scan checks, prepares two
 * small scale entries and starts MQTT; the connection and stock callbacks log their own exceptions
 * and do not let them reach the caller.
 */
using Common;
using ControllerDAL;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Newtonsoft.Json;
using Opc.Ua;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event.ReceiveEvent;
using Opc.Ua.Reference.Client.Handshake;
using MQTTClass;
using Device = Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace ControllerLib.Business.Component
{
    /// <summary>
    ///  设备业务操作类
    /// </summary>
    public partial class CustomMachine
    {


        private ICMQTT.ICClient icmqttSmall;
        MQTTClass.Handshake SmallDischargeComplete;
        MQTTClass.Handshake SmallCallHandshake;

        MQTTClass.Handshake SmallResetHandshake;

        #region Opuca对象和任务              
        /// <summary>
        /// 配置
        /// </summary>
        public IOpcuaConfig SystemZJConfig;

        /// <summary>
        /// 连接对象 系统状态
        /// </summary>
        public IOpcuaSession MachineSystemSession;
        /// <summary>
        /// Set to the first server with `Num` 1000. `SystemZJConfig` and `MachineSystemSession` are
        /// built from it whatever the configured `CommType` is.
        /// </summary>
        private Device.Server MachineZJServer;


        /// <summary>
        /// PC报警订阅
        /// </summary>
        private IOpcuaSubscription PCAlarmScalesSubscription;



        /// <summary>
        /// opcua配置参数
        /// </summary>
        public IOpcuaConfig OpcuaConfig;

        /// <summary>
        /// 超级用户Session
        /// </summary>
        private IOpcuaSession MachineOpcuaSession;

        /// <summary>
        /// The area connection fields are only filled when at least one host scale type has
        /// `SamePipeline` set and a matching server exists. Otherwise they stay null.
        /// </summary>
        private IOpcuaSession OpcuaAreaSession;
        private IOpcuaConfig OpcuaAreaConfig;
        private Device.Server AreaOpcServer;
        private IOpcuaSubscription OpcuaHandshakeAreaSubscription;
        private IOpcuaSubscription OpcuaHandshakeScalesSubscription;
        private IOpcuaSubscription[] OpcuaAlarmScalesSubscription;


        /// <summary>
        /// The first server whose `CommType` matches the machine's and whose `Num` is 100. Its
        /// `CommType` decides which config and session classes the machine uses.
        /// </summary>
        private Device.Server MachineOpcServer;

        /// <summary>
        /// PLC请求称量握手
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeA_Call;
        public IPLCRepuestHandshake PLCRequestHandshakeB_Call;
        /// <summary>
        /// PC请求重启
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeRestart;
        /// <summary>
        /// PC请求停止
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeStop;
        /// <summary>
        /// PC请求A/B放料完成
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeA_DischargeComplete;
        public IPCRequestHandshake PCRequestHandshakeB_DischargeComplete;


        /// <summary>
        /// 运转状态握手标志
        /// </summary>
        public HandshakeValue RunningHandshakeValue;

        /// <summary>
        /// PC请求小料放料
        /// </summary>
        public IPCRequestHandshake PCRequestHandshake_SmallDischarge;

        /// <summary>
        /// 中转码的分组
        /// </summary>
        private IOpcuaGroup OpcGroupReady;
        /// <summary>
        /// 暂停的分组
        /// </summary>
        private IOpcuaGroup OpcGroupPause;
        /// <summary>
        /// 急停的分组
        /// </summary>
        private IOpcuaGroup OpcGroupReset;
        /// <summary>
        /// 允许手动的分组
        /// </summary>
        private IOpcuaGroup OpcGroupAM;
        /// <summary>
        /// 灯光
        /// </summary>
        private IOpcuaGroup OpcGroupLight;
        /// <summary>
        /// 混炼胶重量
        /// </summary>
        private IOpcuaGroup OpcGroupHmixerWight;
        /// <summary>
        /// 混炼配方重量的线程
        /// </summary>
        private Dountdown DountdownHmixerWight;

        /// <summary>
        /// 扫码枪报警分组
        /// </summary>
        private IOpcuaGroup ZJGroupAlarm;


        /// <summary>
        /// 小料配方分组
        /// </summary>
        private IOpcuaGroup OpcuaGroupSmallFormula;
        /// <summary>
        /// 小料配方线程
        /// </summary>
        private Dountdown DountdownSmallFormula;
        #endregion

        #region 属性
        /// <summary>
        /// 现场日志
        /// </summary>
        protected ArrayList arrLog;

        /// <summary>
        /// 系统配置
        /// </summary>
        private Dictionary<string, string> systemConfig;

        /// <summary>
        /// 控制称量的线程
        /// </summary>
        private Thread threadControl;

        /// <summary>
        /// 工单操作
        /// </summary>
        protected WorkOrder dboWorkOrder;

        /// <summary>
        /// 库存操作
        /// </summary>
        protected BucketStock dboBucketStock;

        /// <summary>
        /// 称量记录操作
        /// </summary>
        protected WeighingRecord dboWeighingRecord;

        /// <summary>
        /// 报警信息
        /// </summary>
        protected SysAlarmLog dboSysAlarmLog;

        /// <summary>
        /// 系统设置
        /// </summary>
        protected D_AppConfig dboAppConfig;

        /// <summary>
        /// 系统设置
        /// </summary>
        protected D_Common dboCommon;

        /// <summary>
        /// The constructor fills exactly two entries, typed `Small_01` and the enum value right
        /// after it.
        /// </summary>
        public MonitorJsonFormat.ScaleAttribute[] SmallScaleAttributes { get; set; }

        /// <summary>
        /// 小料系统状态
        /// </summary>
        public SmallSystemState smallSystemState { get; set; }

        /// <summary>
        /// 系统状态
        /// </summary>
        public SystemState SystemState { get; set; }

        #region 工单
        /// <summary>
        /// 待称工单
        /// </summary>
        protected PList<WorkOrderModel> listWorkOrders
        { get; set; }

        /// <summary>
        /// 当前工单
        /// </summary>
        public AsyncObservableCollection<WorkOrderModel> ScheduleModels
        { get; }        

        /// <summary>
        /// Created empty in the constructor and handed to `FoolProofing`, so stock updates made
        /// there land in this same collection.
        /// </summary>
        public AsyncObservableCollection<BucketStockModel> BucketStockModels
        { get; }


        /// <summary>
        /// 当前工单
        /// </summary>
        public WorkOrderModel CurrentWorkOrder { get; set; }

        #endregion

        /// <summary>
        /// 报警语言
        /// </summary>
        protected Dictionary<int, Dictionary<string, string>> AlarmLanguage { get; set; }
        /// <summary>
        /// 报警开关
        /// </summary>
        public AlarmNotify AlarmMsg { get; }

        #region 称量&混炼机
        /// <summary>
        /// 投料秤集合
        /// </summary>
        public ScaleEx[] HostScales { get; }

        /// <summary>
        /// 胶片秤
        /// </summary>
        public RubberScale RubberScale { get; set; }
        /// <summary>
        /// 混炼机
        /// </summary>
        public MixerEx MixerMachine { get; set; }

        #endregion
        #endregion


        #region 事件

        /// <summary>
        /// 工单状态
        /// </summary>
        public event WorkOrderBatchEventArgs WorkOrderBatchChange;

        /// <summary>
        /// 通知主界面刷新的事件
        /// </summary>
        public event CurrentWorkOrderChangeEventArgs RefreshWorkOrder;

        /// <summary>
        /// 通知主界面
        /// </summary>
        public event ManualWinEventArgs ManualWinShow;

        #endregion
        bool isMQTTLine= false;

        #region MQTT
        bool isReciveData = false;
        string lastCheckedTimeStamp = "";
        string lastReceivedTimeStamp = "";
        /// <summary>
        /// 称量中
        /// </summary>
        protected bool Metering = false;

        /// <summary>
        /// 当前小料工单
        /// </summary>
        protected MQTTClass.MWorkOrder SmallWorkOrder = new MQTTClass.MWorkOrder();

        /// <summary>
        /// 小料系统状态
        /// </summary>
        public MQTTClass.SystemParams SmallSystemState = new MQTTClass.SystemParams();
        /// <summary>
        /// 接收的小料工单信息
        /// </summary>
        public MQTTClass.SSWorkOrders RealSSWorkOrders = new MQTTClass.SSWorkOrders();
               
        /// <summary>
        /// 小料系统状态
        /// </summary>
        public MQTTClass.SmallMiddleNotify SmallMiddleState = new MQTTClass.SmallMiddleNotify();
        /// <summary>
        /// 当前小料工单
        /// </summary>
        public MQTTClass.MWorkOrder SmallMiddleWorkOrder = new MQTTClass.MWorkOrder();

        #endregion
        #region 线程 
        ConvertHelper<FormulaDetailModel> chFormulaDetailModel = new ConvertHelper<FormulaDetailModel>();

        #endregion
        /// <summary>
        /// 胶重
        /// </summary>
        bool isWeightWrite = true;
        bool isWriteFormula = true;        
        /// <summary>
        /// Order matters here. `CurrentWorkOrder` and its detail collections are created before the
        /// scales, because every scale is given that same instance. The data access objects are
        /// created before `GetAppConfigList` and the barcode scan setup run.
        /// </summary>
        public CustomMachine(Dictionary<string, string> systemConfig, List<Device.Server> OpcServers, 
            Dictionary<int, Dictionary<string,string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic)
        {
            try
            {
                // The constructor runs inside one try block. If any step throws, the error is
                // logged and rethrown (see the catch).
                this.systemConfig = systemConfig;
                // The list's delete-all, insert and clear events are hooked up before any work
                // order can be added, so every change to the pending list reaches the handlers.
                listWorkOrders = new PList<WorkOrderModel>();
                listWorkOrders.OnDeleteALL += ListWorkOrders_OnDeleteALL;
                listWorkOrders.OnInsert += ListWorkOrders_OnInsert;
                listWorkOrders.OnClear += ListWorkOrders_OnClear;
                CurrentWorkOrder = new WorkOrderModel();
                // Both detail collections must exist before the scales receive `CurrentWorkOrder`,
                // since the scales share this object rather than getting their own.
                CurrentWorkOrder.FormulaDetailModels = new AsyncObservableCollection<FormulaDetailModel>();
                CurrentWorkOrder.SmallFormulaDetailModels = new AsyncObservableCollection<FormulaDetailModel>();
                this.AlarmLanguage = AlarmLanguage;
                SystemState = new SystemState();
                // Alarm text lookups are keyed first by an int and then by a string, as the nested
                // dictionary passed in.
                AlarmMsg = new AlarmNotify(AlarmLanguage, systemConfig);
                smallSystemState = new SmallSystemState();

                // `FirstOrDefault` returns null when no server has `Num` 1000, and that null is
                // passed straight into `ZJConfig`.
                this.MachineZJServer = OpcServers.Where(nn => nn.Num == 1000).FirstOrDefault();
                SystemZJConfig = new ZJConfig(MachineZJServer);

                // If no server matches, `MachineOpcServer` is null and the next line throws
                // `NullReferenceException`. The catch block then logs it and rethrows it.
                this.MachineOpcServer =OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 100).FirstOrDefault();
                // `CommType` 0 selects `ZJConfig`; every other value selects `OpcuaConfig`. The
                // same test is repeated when the session is created below, so the config and
                // session always come from the same family.
                if (MachineOpcServer.CommType == 0)
                {
                    OpcuaConfig = new ZJConfig(MachineOpcServer);
                }
                else
                {
                    OpcuaConfig = new OpcuaConfig(MachineOpcServer);
                }

                ScheduleModels = new AsyncObservableCollection<WorkOrderModel>();
                BucketStockModels = new AsyncObservableCollection<BucketStockModel>();                
                // One slot per configured host scale type. A slot stays null when no server with
                // the matching `Num` is found in the loop below.
                HostScales = new ScaleEx[MachineAttribute.HostScaleType.Count];
                // Counts host scale types that share a pipeline. An area connection is only
                // attempted when this is at least 1.
                int count = MachineAttribute.HostScaleType.Where(spl => spl.SamePipeline == true).Count();
                if (count > 0)
                {
                    // Needs `Num` 11 and a `Name` equal to the machine ID as text. For example,
                    // `MachineID` 3 only matches a server named "3".
                    AreaOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == 11 && nn.Name == MachineAttribute.MachineID.ToString()).FirstOrDefault();
                    if (AreaOpcServer != null)
                    {
                        if (AreaOpcServer.CommType == 0)
                        {
                            OpcuaAreaConfig = new ZJConfig(AreaOpcServer);
                            OpcuaAreaSession = new ZJSession(OpcuaAreaConfig, AreaOpcServer);
                            OpcuaAreaSession.ConnectComplete += OpcuaAreaSession_ConnectComplete;
                            // `ConnectComplete` is subscribed before `Create`, so the area
                            // subscriptions are set up as soon as the connection reports back.
                            OpcuaAreaSession.Create();
                        }
                        else
                        {
                            OpcuaAreaConfig = new OpcuaConfig(AreaOpcServer);
                            OpcuaAreaSession = new OpcuaSession(OpcuaAreaConfig, AreaOpcServer, "Area");
                            OpcuaAreaSession.ConnectComplete += OpcuaAreaSession_ConnectComplete;
                            // Same as the `ZJSession` branch, but the OPC UA session also takes
                            // the label "Area".
                            OpcuaAreaSession.Create();
                        }
                    }

                }


                // Scale index and server `Num` are offset by one. Index 0 uses the server with
                // `Num` 1 and gets `ScaleType` 1, index 1 uses `Num` 2, and so on.
                for (int index = 0; index < HostScales.Count(); index++)
                {
                    Device.Server ServerProperty = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == index + 1).FirstOrDefault();
          
                        // A scale type without a matching server leaves its `HostScales` slot
                        // null, and no events are wired for it.
                        if (ServerProperty != null)
                        {
                            // Shared pipeline scales also get the area config and server. These
                            // are null when no area server was found.
                            if (MachineAttribute.HostScaleType[index].SamePipeline) {
                                HostScales[index] = new ScaleSamePipeline(CurrentWorkOrder, systemConfig, new ScaleAttribute
                                {
                                    ScaleType = (ScaleTypeEnum)(index + 1),
                                    PORL = MachineAttribute.HostScaleType[index].PL,
                                    BlankingWay = MachineAttribute.HostScaleType[index].BlankingWay,
                                    IsMiddleScale = MachineAttribute.HostScaleType[index].MiddleBucket,
                                    SamePipeline = MachineAttribute.HostScaleType[index].SamePipeline,
                                }, OpcuaConfig, ServerProperty, OpcuaAreaConfig, AreaOpcServer);
                            }
                            else
                            {
                                HostScales[index] = new ScaleEx(CurrentWorkOrder,systemConfig, new ScaleAttribute
                                {
                                    ScaleType = (ScaleTypeEnum)(index + 1),
                                    PORL = MachineAttribute.HostScaleType[index].PL,
                                    BlankingWay = MachineAttribute.HostScaleType[index].BlankingWay,
                                    IsMiddleScale = MachineAttribute.HostScaleType[index].MiddleBucket,
                                    SamePipeline = MachineAttribute.HostScaleType[index].SamePipeline,
                                }, OpcuaConfig, ServerProperty);
                            }
                            
                            // All seven scale events are routed to this machine's handlers. That
                            // is how formula sends, received data, discharge, check, middle
                            // discharge and stock changes from any scale reach the machine.
                            HostScales[index].OnSendFormula += Scale_OnSendFormula;
                            HostScales[index].OnReceiveData += Scale_OnReceiveData;
                            HostScales[index].OnDischargeFlagComplete += CustomMachine_OnDischargeFlagComplete;
                            HostScales[index].OnDischargeComplete += Scale_OnDischargeComplete;
                            HostScales[index].OnCheckComplete += CustomMachine_OnCheckComplete;
                            HostScales[index].OnMiddleDischargeComplete += Scale_OnMiddleDischargeComplete;
                            HostScales[index].OnBucketStockChangeComplete += CustomMachine_OnBucketStockChangeComplete;
                        }
                    
                }

                //连接数据库
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    // Used only when both `connstring` and `DBIP` are present. `connstring` is a
                    // format string filled with `DBIP` as argument 0 and 15 as argument 1. Each
                    // data access object gets its own copy of the same resulting string.
                    dboWorkOrder = new ControllerDAL.WorkOrder(string.Format(systemConfig["connstring"], systemConfig["DBIP"],15));
                    dboWeighingRecord = new WeighingRecord(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboSysAlarmLog = new SysAlarmLog(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboAppConfig = new D_AppConfig(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboCommon = new D_Common(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboBucketStock = new BucketStock(string.Format(systemConfig["connstring"], systemConfig["DBIP"],15));
                }
                else
                {
                    // Without both keys, every data access object is built with its parameterless
                    // constructor.
                    dboWorkOrder = new ControllerDAL.WorkOrder();
                    dboWeighingRecord = new WeighingRecord();
                    dboSysAlarmLog = new SysAlarmLog();
                    dboAppConfig = new D_AppConfig();
                    dboCommon = new D_Common();
                    dboBucketStock = new BucketStock();
                }

                // The session type follows the same `CommType` test as the config above.
                // `ConnectComplete` is wired before `Create` in both branches.
                if (MachineOpcServer.CommType == 0)
                {
                    //超级用户Session
                    MachineOpcuaSession = new ZJSession(OpcuaConfig, MachineOpcServer);
                    MachineOpcuaSession.ConnectComplete += MachineOpcuaSession_ConnectComplete;
                    MachineOpcuaSession.Create();
                }
                else
                {
                    //超级用户Session
                    MachineOpcuaSession = new OpcuaSession(OpcuaConfig, MachineOpcServer,"");
                    MachineOpcuaSession.ConnectComplete += MachineOpcuaSession_ConnectComplete;
                    MachineOpcuaSession.Create();
                }
                // The system session is always a `ZJSession`, built on the `Num` 1000 server. When
                // it connects, the PC alarm subscription is set up.
                MachineSystemSession = new ZJSession(SystemZJConfig, MachineZJServer);
                MachineSystemSession.ConnectComplete += MachineSystemSession_ConnectComplete;
                MachineSystemSession.Create();

                //获得系统设置
                GetAppConfigList();

                //扫码枪防错
                if (MachineAttribute.FoolProofing)
                {
                    // Gets the machine session, stock data access, `HostScales` (which may contain
                    // null slots) and `BucketStockModels`. The `FoolProofing` object is kept only
                    // in this local variable.
                    FoolProofing BarcodeScanSetting = new FoolProofing(systemConfig, MachineOpcServer, MachineOpcuaSession, dboBucketStock, HostScales, BucketStockModels);
                    BarcodeScanSetting.InitLoadBarcodeScan();
                }
               SmallScaleAttributes = new MonitorJsonFormat.ScaleAttribute[2];
                for(int i = 0; i<SmallScaleAttributes.Count();i++)
                {
                    SmallScaleAttributes[i] = new MonitorJsonFormat.ScaleAttribute();
                    // The value is computed from the enum: i = 0 gives `(int)Small_01`, and i = 1
                    // gives `(int)Small_01 + 1`.
                    SmallScaleAttributes[i].ScaleType = (int)ScaleTypeEnum.Small_01 + i;
                }
                //MQTT
                InitLoadSmallMQTT();
            }
            catch (Exception e)
            {
                // Logged and rethrown, so the caller never gets a partly built machine.
                Log.GetIns().WriteErrorLog(e, Log.LogType.Machine);
                // A bare `throw` rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// `ScaleProperty` is not read. Any scale's stock change triggers a full
        /// `UpdateBucketStockList`, and exceptions are logged here rather than passed back to the
        /// scale that raised the event.
        /// </summary>
        private void CustomMachine_OnBucketStockChangeComplete(ScaleAttribute ScaleProperty)
        {
            try
            {
                UpdateBucketStockList();
            }
            catch(Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Machine);
            }
        }

        /// <summary>
        /// 连接成功 初始化订阅变量
        /// </summary>
        private void OpcuaAreaSession_ConnectComplete(bool Status )
        {
            // `Status` is not checked. `InitAreaSubscription` runs on every `ConnectComplete`
            // callback whatever value is passed. Failures are logged and not rethrown.
            try
            {
                InitAreaSubscription();
       
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Machine);
            }

        }

        /// <summary>
        /// 连接成功 初始化订阅变量
        /// </summary>
        private void MachineSystemSession_ConnectComplete(bool Status )
        {
            try
            {               
                // As with the area session, the PC alarm subscription is set up on every callback
                // regardless of `Status`, and exceptions stop at the log.
                InitPCAlarmSubscription();
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Machine);
            }

        }
    }
}
