/*
 * Runs the small-ingredient station between the production lines and the PLC. Orders arrive as
 * JSON on an MQTT topic ending in WO and are appended to ListWorkOrders. The queue's insert event
 * calls RunJudge, which hands the first Ready order to every matching host scale. The scales'
 * events then drive the rest: OnReceiveData calls ScaleDischargeJudge, ScaleDischargeRun starts
 * discharge when the buffer bin is free, and OnDischargeComplete counts scales until
 * ScaleDischargeComplete copies the batch into MiddleWorkOrder and calls RunJudge again. Lines
 * take the buffered batch through MQTT call and discharge handshakes, answered by background
 * loops. PLC groups and handshakes are built in the machine session's connect callback, which ends
 * with Restart.
 */
using ICMQTT;
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using ReceiveEvent = Opc.Ua.Reference.Client.Event.ReceiveEvent;
using Opc.Ua.Reference.Client.Handshake;
using MQTTClass;
using Newtonsoft.Json;
using ControllerModel;
using CommonControl;
using System.Data;
using LogType = Common.Log.LogType;
using SRunEnum = CommonControl.SRunEnum;
using Protocol = MQTTnet.Protocol;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// Coordinates the small-ingredient station. It keeps the work order queue, drives the host
    /// scales through metering and discharge over OPC UA, and exchanges call, discharge and reset
    /// handshakes with the lines over MQTT. An order moves Ready → Production → Discharge →
    /// AwaitDischarge → Done. It leaves the queue once the discharge handshake of its line
    /// completes. At most one order is in Production or Discharge at a time, and at most one waits
    /// in the buffer bin as AwaitDischarge.
    /// </summary>
    public class SmallScaleMachine
    {
        /// <summary>
        /// Shared scratch list for process logging. Each logging step assigns a new ArrayList here,
        /// adds one message and passes it to WriteReadmeLog, so the field carries nothing from one
        /// step to the next.
        /// </summary>
        protected ArrayList arrLog; //日志消息

        /// <summary>
        /// 系统配置
        /// </summary>
        private Dictionary<string, string> systemConfig;

        /// <summary>
        /// Queue of all accepted orders from every line. Its insert and clear events keep
        /// RealSSWorkOrders current and start metering.
        /// </summary>
        private PList<MWorkOrder> ListWorkOrders;//当前已经存入的工单队列

        /// <summary>
        /// Four fixed display slots, filled from the queue by RefreshWorkOrderList.
        /// </summary>
        public SSWorkOrders RealSSWorkOrders;//当前工单队列

        /// <summary>
        /// The single broker connection, created in InitLoadSmallMQTT with the client id
        /// Small_Client. The order reply, the alarm-free publish loops and every handshake
        /// acknowledgement go out through it.
        /// </summary>
        private ICClient icmqtt;

        private Handshake HandshakeDischareComplete_01;//小料交握排料

        private Handshake HandshakeDischareComplete_02;//小料交握排料

        private Handshake SmallCallHandshake_01;//小料交握呼叫需求

        private Handshake SmallCallHandshake_02;//小料交握呼叫需求

        private Handshake HandshakeReset_01;

        private Handshake HandshakeReset_02;

        /// <summary>
        /// Taken by RunJudge and by order intake from MQTT.
        /// </summary>
        protected object lockWorkOrder = new object();


        /// <summary>
        /// Opc
        /// </summary>
        private Server MachineOpcServer;

        /// <summary>
        /// Built from the machine server and passed unchanged to every SmallScaleEx, so the machine
        /// session and all scales start from the same configuration object.
        /// </summary>
        public IOpcuaConfig OpcuaConfig;

        /// <summary>
        /// Session to the machine server (Num 90). The alarm and RealTime subscriptions, the Reset,
        /// Ready, Pause and AM groups and both PC handshakes are created on it inside its
        /// ConnectComplete handler, not in the constructor.
        /// </summary>
        private IOpcuaSession MachineOpcuaSession;

        /// <summary>
        /// Holds the RealTime group subscription, whose callback routes values by ClientHandle into
        /// SystemState, MiddleManualState and the two PC handshakes.
        /// </summary>
        private IOpcuaSubscription OpcuaHandshakeScalesSubscription;

        /// <summary>
        /// One subscription per slice of up to 100 Alarm items. It stays null when the machine
        /// server or its Alarm group with Num 1 is missing.
        /// </summary>
        private IOpcuaSubscription[] OpcuaAlarmScalesSubscription;

        /// <summary>
        /// 磅秤检量状态
        /// </summary>
        public delegate void CheckOverEventArgs(bool value);

        /// <summary>
        /// Raised with each value that CheckHandshakeValue reports for the "Check" alarm item.
        /// </summary>
        public event CheckOverEventArgs ScaleCheckOverChange;

        /// <summary>
        /// Created in the connect callback before the alarm subscription.
        /// DataChangeAlarmSubscription writes the "Check" item into its SinglePoint, and its
        /// ValueChange handler forwards the value to ScaleCheckOverChange.
        /// </summary>
        private HandshakeValue CheckHandshakeValue;

        /// <summary>
        /// Receives its handshake bits from RealTime handles 401–404; PCRequestHandshakeStop
        /// receives them from 501–504.
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeRestart;

        /// <summary>
        /// Built by InitMeteringStop on the MeteringStop group. MeteringStop calls DeviceAction(0)
        /// on it, and its completion handler clears SystemState.Loading.
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeStop;

        /// <summary>
        /// Opc组
        /// </summary>
        private IOpcuaGroup OpcGroupReady;

        /// <summary>
        /// Created from the machine server's "Pause" group in the connect callback. Pause writes
        /// one value to all of its items with request handle 0.
        /// </summary>
        private IOpcuaGroup OpcGroupPause;

        /// <summary>
        /// Created in InitReStart. Restart writes false to all its items, and the write's request
        /// handle (0 or 1) tells the completion handler which PC handshake to run next.
        /// </summary>
        private IOpcuaGroup OpcGroupReset;

        /// <summary>
        /// Created from the "AM" group in the connect callback. AM writes opposite values to the
        /// items with ClientHandle 1 and 2.
        /// </summary>
        private IOpcuaGroup OpcGroupAM;



        /// <summary>
        /// 当前工单
        /// </summary>
        public MWorkOrder CurrentWorkOrder { get; set; }

        /// <summary>
        /// The batch held in the buffer bin, copied from the order that reached AwaitDischarge.
        /// </summary>
        public MWorkOrder MiddleWorkOrder { get; set; }

                /// <summary>
        /// DBO
        /// </summary>
        protected ControllerDAL.WorkOrder dboWorkOrder;

        /// <summary>
        /// Built in the constructor from the same connection string as the other DAL objects.
        /// </summary>
        protected ControllerDAL.BucketStock dboBucketStock;

        protected ControllerDAL.WeighingRecord dboWeighingRecord;

        /// <summary>
        /// Used by AddMachineAlarm, which inserts one alarm row per true alarm notification on a
        /// background worker.
        /// </summary>
        protected ControllerDAL.SysAlarmLog dboSysAlarmLog;

        protected ControllerDAL.D_AppConfig dboAppConfig;

        protected ControllerDAL.D_Common dboCommon;

        /// <summary>
        /// 模块功能
        /// </summary>
        public SystemState SystemState { get; set; }

        /// <summary>
        /// Buffer bin state. RealTime handles 20–22 set its discharging, low-level and valve flags.
        /// ScaleDischargeComplete sets AwaitDischarged when a batch reaches the bin, and Restart
        /// clears it. SendMiddleStorage publishes LowLevel and AbsorbingValveState_01 from it.
        /// </summary>
        public SmallMiddleNotify MiddleManualState { get; set; }

        /// <summary>
        /// Alarm texts kept from the constructor and handed to AlarmNotify.
        /// </summary>
        protected Dictionary<int,Dictionary<string,string>> AlarmLanguage { get; set; }

        /// <summary>
        /// Receives every processed alarm item through AlarmChange with server number 90.
        /// SendAlarmMsg publishes its ErrorMessage to both lines each second, and ChangeLanguage
        /// forwards to it.
        /// </summary>
        public AlarmNotify AlarmMsg { get; }

        /// <summary>
        /// 本地量秤
        /// </summary>
        public SmallScaleEx[] HostScales { get; }



        /// <summary>
        /// Takes the system configuration, the OPC server list and the alarm texts. It builds the
        /// DAL objects, the machine session, one SmallScaleEx per configured host scale, and the
        /// MQTT side. Any exception is logged and leaves the later fields unset.
        /// </summary>
        public SmallScaleMachine(Dictionary<string, string> systemConfig, List<Server> OpcServers, Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic)
        {
            try
            {
                // Fields are filled in dependency order: the state holders first, then the queue
                // with its events, the DAL objects, the OPC session, the scales, and finally the
                // MQTT side that reads them all.
                this.systemConfig = systemConfig;
                this.AlarmLanguage = AlarmLanguage;
                SystemState = new SystemState();
                MiddleManualState = new SmallMiddleNotify();
                AlarmMsg = new AlarmNotify(AlarmLanguage, systemConfig);
                // Starts as an empty order. RunJudge later replaces it with a queue entry, or with
                // null when no order is Ready.
                CurrentWorkOrder = new MWorkOrder();

                // OnClear and OnDeleteALL share one handler that refreshes the four display slots.
                // The OnDelete handler has an empty body. OnInsert both refreshes and calls
                // RunJudge.
                ListWorkOrders = new PList<MWorkOrder>();
                ListWorkOrders.OnInsert += new EventHandler<MQTTClass.NListEventArgs<MWorkOrder>>(ListWorkOrders_OnInsert);
                ListWorkOrders.OnDelete += new EventHandler<MQTTClass.NListEventArgs<MWorkOrder>>(ListWorkOrders_OnDelete);
                ListWorkOrders.OnDeleteALL += new EventHandler(ListWorkOrders_OnDeleteALL);
                ListWorkOrders.OnClear += new EventHandler(ListWorkOrders_OnDeleteALL);

                // Both keys are needed for the explicit connection string; the format receives
                // DBIP as {0} and 15 as {1}. Without them, every DAL object uses its parameterless
                // constructor.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    dboWorkOrder = new ControllerDAL.WorkOrder(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboWeighingRecord = new ControllerDAL.WeighingRecord(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboSysAlarmLog = new ControllerDAL.SysAlarmLog(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboAppConfig = new ControllerDAL.D_AppConfig(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboCommon = new ControllerDAL.D_Common(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboBucketStock = new ControllerDAL.BucketStock(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    dboWorkOrder = new ControllerDAL.WorkOrder();
                    dboWeighingRecord = new ControllerDAL.WeighingRecord();
                    dboSysAlarmLog = new ControllerDAL.SysAlarmLog();
                    dboAppConfig = new ControllerDAL.D_AppConfig();
                    dboCommon = new ControllerDAL.D_Common();
                    dboBucketStock = new ControllerDAL.BucketStock();
                }

                // The machine itself is server Num 90 with the machine's CommType. Scale i uses 90
                // plus its ScaleNo, so ScaleNo 2 uses Num 92.
                MachineOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == (int)OpcServerEnum.SmallScale).FirstOrDefault();
                // MachineOpcServer is null when no server has Num 90 and the machine's CommType.
                // Each Init method checks it before building groups or subscriptions.
                OpcuaConfig = new OpcuaConfig(MachineOpcServer);

                // The ConnectComplete handler is attached before Create is called, so a completion
                // raised during Create still reaches MachineOpcuaSession_ConnectComplete.
                MachineOpcuaSession = new OpcuaSession(OpcuaConfig, MachineOpcServer, "");
                MachineOpcuaSession.ConnectComplete += new ReceiveEvent.SessionEventArgs(MachineOpcuaSession_ConnectComplete);
                MachineOpcuaSession.Create();

                //本地量秤
                HostScales = new SmallScaleEx[MachineAttribute.HostScaleType.Count];
                for (int i = 0; i < HostScales.Count(); i++)
                {
                    Server scaleServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num ==90 + MachineAttribute.HostScaleType[i].ScaleNo).FirstOrDefault();
                    // Without a matching server the scale slot stays null; Restart and
                    // SendScaleRealTime skip null slots.
                    if (scaleServer != null)
                    {
                        // ScaleType is the configured ScaleNo cast to ScaleTypeEnum. This is why
                        // RunJudge, ScaleDischargeRun and the scale event handlers match scales to
                        // order entries by comparing (int)ScaleType with MScale.ScaleNo.
                        HostScales[i] = new SmallScaleEx(systemConfig, new ScaleAttribute() { 
                        ScaleType = (ScaleTypeEnum)MachineAttribute.HostScaleType[i].ScaleNo},
                        OpcuaConfig, scaleServer);
                        // These three events are how the scales reach this class. They drive the
                        // formula download, the check for whether the order may discharge, and the
                        // per-scale discharge count.
                        HostScales[i].OnSendFormula += new SmallScaleEx.ScaleActionEventArgs(Scale_OnSendFormula);
                        HostScales[i].OnReceiveData += new SmallScaleEx.ScaleActionEventArgs(Scale_OnReceiveData);
                        HostScales[i].OnDischargeComplete += new SmallScaleEx.ScaleActionEventArgs(Scale_OnDischargeComplete);
                    }
                }

                // RealSSWorkOrders and MiddleWorkOrder must exist before InitLoadSmallMQTT, whose
                // loops read MiddleWorkOrder from their first pass.
                RealSSWorkOrders = new SSWorkOrders();
                MiddleWorkOrder = new MWorkOrder();
                InitLoadSmallMQTT();
               
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }




        /// <summary>
        /// Only AlarmMsg is switched to the new language. The null check covers a constructor that
        /// threw before AlarmNotify was created.
        /// </summary>
        public void ChangeLanguage()
        {
            try
            {
                if (AlarmMsg != null)
                {
                    AlarmMsg.ChangeLanguage();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }



        #region OPC

        /// <summary>
        /// OPC连接成功
        /// </summary>
        /// <param name="Status"></param>
        private void MachineOpcuaSession_ConnectComplete(bool Status)
        {
            // Runs when the machine session connects and builds everything that talks to the PLC.
            // CheckHandshakeValue must exist before the alarm subscription, which writes to it for
            // the "Check" item. InitReStart must run before Restart, which writes OpcGroupReset. A
            // group missing by name makes FirstOrDefault return null, and the resulting exception
            // skips the remaining setup, Restart included.
            try
            {
                CheckHandshakeValue = new HandshakeValue();
                CheckHandshakeValue.ValueChange += new HandshakeValue.ValueChangeEventArgs(CheckHandshakeValue_ValueChange);

                InitAlarmSubscription();
                InitHandshakeSubscription();

                InitReStart();
                InitMeteringStop();

                OpcGroupReady = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Ready").FirstOrDefault().Items, "Ready");
                OpcGroupReady.AsyncWriteComplete += OpcGroupReady_AsyncWriteComplete;

                OpcGroupPause = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Pause").FirstOrDefault().Items, "Pause");
                OpcGroupPause.AsyncWriteComplete += OpcGroupPause_AsyncWriteComplete;

                OpcGroupAM = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "AM").FirstOrDefault().Items, "AM");
                OpcGroupAM.AsyncWriteComplete += OpcGroupAM_AsyncWriteComplete;

                // Restart at connect time empties the queue and the buffer order, then writes the
                // Reset group with handle 0. The restart handshake that follows clears Loading and
                // the MQTT slots once the PLC confirms.
                Restart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        #region 报警信息

        /// <summary>
        /// Subscribes the machine's "Alarm" group with Num 1 in slices of up to 100 items, one
        /// subscription per slice. CommType 0 uses ZJSubscription; any other value uses
        /// OpcuaSubscription.
        /// </summary>
        private void InitAlarmSubscription()
        {
            // Builds nothing when the machine server, its Alarm group with Num 1, or that group's
            // item list is missing; OpcuaAlarmScalesSubscription then stays null.
            try
            {
                if (MachineOpcServer != null)
                {
                    Group groupAlarm = MachineOpcServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (groupAlarm != null && groupAlarm.Items != null)
                    {//每100个分一组进行采集
                          
                        List<List<Item>> itemsList = new List<List<Item>>();
                        int take = 100;
                        for (int n = 0; n < groupAlarm.Items.Count; n += 100)
                        {
                            // Take(take).Skip(n), with take always n + 100, yields items n to n +
                            // 99; 250 items give slices of 100, 100 and 50.
                            itemsList.Add(groupAlarm.Items.Take(take).Skip(n).ToList());
                            take += 100;
                        }

                        // The array has one entry per slice. An Alarm group with no items yields
                        // an empty slice list, a zero-length array and no subscription.
                        OpcuaAlarmScalesSubscription = new IOpcuaSubscription[itemsList.Count()];

                        for (int i = 0; i < OpcuaAlarmScalesSubscription.Length; i++)
                        {
                            if (MachineOpcServer.CommType == 0)
                            {
                                OpcuaAlarmScalesSubscription[i] = new ZJSubscription(MachineOpcuaSession, itemsList[i], "Alarm", new ReceiveEvent.DataChangeEventHandler(DataChangeAlarmSubscription));
                            }
                            else
                            {
                                OpcuaAlarmScalesSubscription[i] = new OpcuaSubscription(MachineOpcuaSession, itemsList[i], "Alarm", new ReceiveEvent.DataChangeEventHandler(DataChangeAlarmSubscription));
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Only items with ResultID set are processed. Type holds a 1-based scale number, and
        /// ServerHandle a 1-based index into that scale's AlarmStateValues; Type "2" with
        /// ServerHandle 3 sets HostScales[1].AlarmStateValues[2].
        /// </summary>
        private void DataChangeAlarmSubscription(Item[] values, object requestHandle)
        {
            try
            {
                foreach (Item AlarmItem in values)
                {
                    if (AlarmItem.ResultID)
                    {
                        // Each processed item gets a new record with its group taken from the item
                        // Name, its code from LanguageCode and the machine ID. WorkOrderNo and
                        // Batch are set only when the item names a scale.
                        SysAlarmModel AlarmModel = new SysAlarmModel();
                        AlarmModel.AlarmGroup = AlarmItem.Name;
                        AlarmModel.AlarmCode = AlarmItem.LanguageCode;
                        AlarmModel.MachineID = MachineAttribute.MachineID;
                        // The initial 1 is overwritten by TryParse. The scale branch runs only
                        // when Type is non-blank and parses as an int.
                        int scaletype = 1;
                        //判断栏位1是不是秤报警，如果是则对秤的属性进行赋值
                        if (!string.IsNullOrWhiteSpace(AlarmItem.Type)&&int.TryParse(AlarmItem.Type,out scaletype))
                        {
                            // Count > scaletype - 1 keeps the index below the array length. With
                            // two host scales, Type "2" passes (2 > 1) and Type "3" is skipped (2
                            // > 2 is false).
                            if (HostScales.Count() > scaletype-1)
                            {

                                // The scale updates run on the WPF dispatcher; the handler waits for
                                // them, so the alarm row gets the order and batch.
                                Application.Current.Dispatcher.Invoke(
                                   new Action(
                                       () =>
                                       {
                                           try
                                           {
                                               // The count check keeps ServerHandle within
                                               // AlarmStateValues. When it fails, the flag is not
                                               // set, but the order number and batch are still
                                               // copied into the record.
                                               if (HostScales[scaletype-1].AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                                               {
                                                   HostScales[scaletype-1].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                                               }
                                               // The scale's CurrentWorkOrder is the queue order
                                               // that RunJudge handed to it, so the record names
                                               // the order and batch being metered on that scale.
                                               AlarmModel.WorkOrderNo = HostScales[scaletype-1].CurrentWorkOrder.WorkOrderNo;
                                               AlarmModel.Batch = HostScales[scaletype-1].CurrentWorkOrder.Batch;
                                           }
                                           catch (Exception ex)
                                           {
                                               Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                                           }
                                       }));
                            }
                        }

                        if (AlarmItem.Name == "Check")
                        {
                            // The "Check" item feeds CheckHandshakeValue, whose ValueChange raises
                            // ScaleCheckOverChange.
                            CheckHandshakeValue.SinglePoint = (bool)AlarmItem.Value;
                        }

                        // 90 is the same number the constructor uses to pick the machine server.
                        AlarmMsg.AlarmChange((int)OpcServerEnum.SmallScale, AlarmItem);

                        // A record is written for each notification with value true; a false value
                        // only updates AlarmMsg.
                        if ((bool)AlarmItem.Value)
                        {
                            AddMachineAlarm(AlarmModel);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Forwards each change of the "Check" alarm item to ScaleCheckOverChange.
        /// </summary>
        private void CheckHandshakeValue_ValueChange(int AttributeIndex, bool Value)
        {
            // AttributeIndex is ignored; subscribers receive only the bool.
            try
            {
                ScaleCheckOverChange?.Invoke(Value);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }




        /// <summary>
        /// 正常运行状态监视
        /// </summary>
        private void InitHandshakeSubscription()
        {
            // The RealTime group gets a single OpcuaSubscription whatever its size or CommType,
            // unlike the Alarm group, which is sliced and switches on CommType.
            try
            {
                if (MachineOpcServer != null)
                {
                    Group groupRealTime = MachineOpcServer.Groups.Where(n => n.Name == "RealTime").FirstOrDefault();
                    if (groupRealTime != null && groupRealTime.Items != null)
                    {
                        OpcuaHandshakeScalesSubscription = new OpcuaSubscription(MachineOpcuaSession, groupRealTime.Items, "MachineHandshake", new ReceiveEvent.DataChangeEventHandler(DataChangeHandshakeSubscription));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// ClientHandle selects the target: 0–5 system state, 20–22 buffer bin state, 401–404 the
        /// restart handshake, 501–504 the metering stop handshake. Other handles are ignored. A
        /// value that is not bool throws on the cast, and the try around the loop then drops the
        /// rest of the batch.
        /// </summary>
        private void DataChangeHandshakeSubscription(Item[] values, object requestHandle)
        {
            try
            {
                foreach (Item item in values)
                {
                    if (item.ResultID)
                    {
                        switch (item.ClientHandle)
                        {
                            // Handles 0 to 5 copy PLC flags into SystemState and log each
                            // notification. SendSystemState republishes them each second, with
                            // Running sent under the name Measurement.
                            case 0:
                                SystemState.PLCError = (bool)item.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("PLCError-  " + SystemState.PLCError.ToString());
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "SystemState");
                                break;
                            case 1:
                                SystemState.Running = (bool)item.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Running-  " + SystemState.Running.ToString());
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "SystemState");
                                break;
                            case 2:
                                SystemState.Pause = (bool)item.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Pause-  " + SystemState.Pause.ToString());
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "SystemState");
                                break;
                            case 3:
                                SystemState.Ready = (bool)item.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Ready-  " + SystemState.Ready.ToString());
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "SystemState");
                                break;
                            case 4:
                                // Auto is the value AM reads to decide which of its two items gets
                                // true.
                                SystemState.Auto = (bool)item.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Auto-  " + SystemState.Auto.ToString());
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "SystemState");
                                break;
                            case 5:
                                SystemState.Manual = (bool)item.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Manual-  " + SystemState.Manual.ToString());
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "SystemState");
                                break;
                            //中间储存
                            case 20:
                                // SendMiddleStorage publishes LowLevel and AbsorbingValveState_01
                                // from these handles, but not MiddleScaleDischarging.
                                MiddleManualState.MiddleScaleDischarging = (bool)item.Value;
                                break;
                            case 21:
                                MiddleManualState.LowLevel = (bool)item.Value;
                                break;
                            case 22:
                                MiddleManualState.AbsorbingValveState_01 = (bool)item.Value;
                                break;
                            case 401:
                                // These four bits are the PLC side of the restart handshake that
                                // OpcGroupReset_AsyncWriteComplete starts with DeviceAction(0).
                                PCRequestHandshakeRestart.handshakeValue.Start = (bool)item.Value;
                                break;
                            case 402:
                                PCRequestHandshakeRestart.handshakeValue.Request = (bool)item.Value;
                                break;
                            case 403:
                                PCRequestHandshakeRestart.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case 404:
                                PCRequestHandshakeRestart.handshakeValue.Complete = (bool)item.Value;
                                break;
                            case 501:
                                // These four bits are the PLC side of the metering stop handshake
                                // that MeteringStop starts.
                                PCRequestHandshakeStop.handshakeValue.Start = (bool)item.Value;
                                break;
                            case 502:
                                PCRequestHandshakeStop.handshakeValue.Request = (bool)item.Value;
                                break;
                            case 503:
                                PCRequestHandshakeStop.handshakeValue.Receive = (bool)item.Value;
                                break;
                            case 504:
                                PCRequestHandshakeStop.handshakeValue.Complete = (bool)item.Value;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
        #endregion 报警信息

        #region 系统启动（PC交握）
        /// <summary>
        /// 系统重启（PC交握）
        /// </summary>
        public void InitReStart()
        {
            // The Reset group and the restart handshake are created together, because the Reset
            // write-complete handler calls DeviceAction on PCRequestHandshakeRestart. Nothing is
            // built when the machine server is null.
            try
            {
                if (MachineOpcServer != null)
                {

                    OpcGroupReset = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Reset").FirstOrDefault().Items, "Reset");
                    OpcGroupReset.AsyncWriteComplete += OpcGroupReset_AsyncWriteComplete;

                    PCRequestHandshakeRestart = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Restart").FirstOrDefault().Items, "Restart");
                    PCRequestHandshakeRestart.DeviceActionComplete += new ReceiveEvent.DeviceActionEventArgs(PCRequestHandshakeRestart_DeviceActionComplete);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Resets the station. It clears the queue, disposes the current, buffer and per-scale
        /// orders, then writes false to every Reset item. Stop true passes request handle 1, so the
        /// write-complete callback runs the metering stop handshake; false passes 0 and runs the
        /// restart handshake.
        /// </summary>
        public void Restart(bool Stop = false)
        {
            try
            {
                // Loading marks a pending PLC operation and makes SystemStart refuse. The restart
                // or stop handshake completion clears it. With PLCError set, it keeps its previous
                // value.
                if(!SystemState.PLCError)
                   SystemState.Loading = true;

                ListWorkOrders.Clear();
                // CurrentWorkOrder can be null after RunJudge finds no Ready order, so it is
                // checked. MiddleWorkOrder is assigned only in the constructor within this class
                // and is disposed directly.
                if (CurrentWorkOrder != null)
                    CurrentWorkOrder.Dispose();
                MiddleWorkOrder.Dispose();

                if (HostScales != null)
                {
                    // Null slots are skipped; they are scales whose OPC server was not found in
                    // the constructor.
                    for (int i = 0; i < HostScales.Count(); i++)
                    {
                        if (HostScales[i] != null)
                        {
                            HostScales[i].Dispose();
                        }
                    }
                }
                //这两个赋值的顺序是这样
                MiddleManualState.AwaitDischarged = false;
                OpcGroupReset.Items.ForEach(v => v.Value = false);
                OpcGroupReset.AsyncWrite(OpcGroupReset.Items.ToArray(),Stop?1:0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// The request handle is the int that Restart passes to AsyncWrite; any value other than 1
        /// runs the restart handshake.
        /// </summary>
        private void OpcGroupReset_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The handle is unboxed as an int. Restart is the only caller of this group's
                // AsyncWrite in this class, and it passes 0 or 1.
                int type = (int)requestHandle;
                if (type == 1)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("执行计量停止交握");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                    MeteringStop();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("执行计量复位交握");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                    // Starts the restart handshake on the PLC. Its DeviceActionComplete handler
                    // finishes the reset on the PC side.
                    PCRequestHandshakeRestart.DeviceAction(0);
                }                
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Once the PLC confirms the restart, the first scale's display fields and all four MQTT
        /// handshake slots are cleared, so a line request from before the restart is not answered
        /// afterwards.
        /// </summary>
        private void PCRequestHandshakeRestart_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // Loading is cleared first, so SystemStart is accepted again even if a later step
                // in this handler throws.
                SystemState.Loading = false;

                arrLog = new ArrayList();
                arrLog.Add("复位交握完成");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                if (HostScales.Count() > 0 && HostScales[0] != null)
                {
                    // Only the first host scale has its tank, material and conduit display
                    // cleared; other scales keep theirs.
                    HostScales[0].ScaleProperty.TankNo = "";
                    HostScales[0].ScaleProperty.MaterialNo = "";
                    HostScales[0].ScaleProperty.MaterialName = "";
                    HostScales[0].ConduitStateValue.Value = false;
                }
                //柜子
                SmallCallHandshake_01.Receive = false;
                SmallCallHandshake_01.Complete = false;
                SmallCallHandshake_01.WorkOrderNo = "";
                SmallCallHandshake_01.Batch = 0;
                // With LineNo back at 0, SendSmallCallHandshake publishes nothing for this slot,
                // because it publishes only for LineNo > 0. This holds until a line sends a new
                // call.
                SmallCallHandshake_01.LineNo = 0;
                SmallCallHandshake_01.DischargeLineNo = 0;
                //柜子
                SmallCallHandshake_02.Receive = false;
                SmallCallHandshake_02.Complete = false;
                SmallCallHandshake_02.WorkOrderNo = "";
                SmallCallHandshake_02.Batch = 0;
                SmallCallHandshake_02.LineNo = 0;
                SmallCallHandshake_02.DischargeLineNo = 0;

                HandshakeDischareComplete_01.Receive = false;
                HandshakeDischareComplete_01.Complete = false;
                HandshakeDischareComplete_01.WorkOrderNo = "";
                HandshakeDischareComplete_01.Batch = 0;
                HandshakeDischareComplete_01.LineNo = 0;
                // LineNo 0 likewise silences SendSmallDischargeHandshake for this slot until the
                // next discharge message arrives.
                HandshakeDischareComplete_01.DischargeLineNo = 0;

                HandshakeDischareComplete_02.Receive = false;
                HandshakeDischareComplete_02.Complete = false;
                HandshakeDischareComplete_02.WorkOrderNo = "";
                HandshakeDischareComplete_02.Batch = 0;
                HandshakeDischareComplete_02.LineNo = 0;
                HandshakeDischareComplete_02.DischargeLineNo = 0;

                // Refreshes the four display slots from whatever the queue holds when the PLC
                // confirms the restart.
                RefreshWorkOrderList();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        #endregion 系统启动

        #region 系统准备（氛围1）

        /// <summary>
        /// 系统Ready
        /// </summary>
        /// <param name="Value"></param>
        private void Ready(bool Value)
        {
            // Ready is called only from SystemStart, with true. No path in this class writes false
            // to the Ready group.
            try
            {
                // Every item in the group gets the same value.
                OpcGroupReady.Items.ForEach(v => v.Value = Value);
                // Request handle 0 is not read by OpcGroupReady_AsyncWriteComplete.
                OpcGroupReady.AsyncWrite(OpcGroupReady.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Clears the Loading flag set by SystemStart.
        /// </summary>
        private void OpcGroupReady_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                SystemState.Loading = false;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        #endregion 系统准备

        #region 系统计量停止（PC交握）

        /// <summary>
        /// Runs right after InitReStart in the connect callback, so both PC handshakes exist before
        /// the first Restart can reach MeteringStop. Nothing is built when the machine server is
        /// null.
        /// </summary>
        private void InitMeteringStop()
        {
            try
            {
                if (MachineOpcServer != null)
                {
                    PCRequestHandshakeStop = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "MeteringStop").FirstOrDefault().Items, "Stop");
                    PCRequestHandshakeStop.DeviceActionComplete += new ReceiveEvent.DeviceActionEventArgs(PCRequestHandshakeStop_DeviceActionComplete);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Reached from Restart(true) after the Reset write completes.
        /// </summary>
        private void MeteringStop()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("执行计量停止交握");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");

                PCRequestHandshakeStop.DeviceAction(0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Clears the Loading flag set by Restart when the stop path was chosen.
        /// </summary>
        private void PCRequestHandshakeStop_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("计量停止交握完成");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                SystemState.Loading = false;

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
        #endregion 计量停止

        #region 系统暂停（氛围2）

        /// <summary>
        /// 系统暂停
        /// </summary>
        /// <param name="Value"></param>
        public void Pause(bool Value)
        {
            try
            {
                // Every item in the Pause group gets the same value. The request handle 0 goes to
                // a completion handler with an empty body.
                OpcGroupPause.Items.ForEach(v => v.Value = Value);
                OpcGroupPause.AsyncWrite(OpcGroupPause.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Nothing is tracked when a Pause write completes; unlike Ready, Pause does not touch
        /// Loading.
        /// </summary>
        private void OpcGroupPause_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        #endregion 系统暂停

        #region AM（氛围3）

        /// <summary>
        /// The written values depend on the Auto state the PLC last reported (RealTime handle 4).
        /// With Auto true, item handle 1 gets false and handle 2 gets true; with Auto false, the
        /// reverse.
        /// </summary>
        public void AM()
        {
            try
            {
                // Auto is read once, so both items are written from the same snapshot even if a
                // RealTime notification changes SystemState.Auto meanwhile.
                bool Auto = SystemState.Auto;
                foreach (Item item in OpcGroupAM.Items)
                {
                    if (item.ClientHandle == 1)
                    {
                        item.Value = !Auto;
                    }
                    else if (item.ClientHandle == 2)
                    {
                        item.Value = Auto;
                    }
                }

                // The whole item array is written. Items with handles other than 1 or 2 are sent
                // with whatever value they already hold.
                OpcGroupAM.AsyncWrite(OpcGroupAM.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Nothing is tracked when an AM write completes.
        /// </summary>
        private void OpcGroupAM_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
        #endregion AM（氛围3）

        #endregion

        #region 量秤

        /// <summary>
        /// 下载配方
        /// </summary>
        /// <param name="ScaleProperty"></param>
        public void Scale_OnSendFormula(ScaleAttribute ScaleProperty)
        {
            // Marks this scale's entry of the Production order as Downloading before telling the
            // scale to write its formula. With no Production order, or no formula for this scale,
            // nothing is written.
            try
            {
                // Scales are matched to work order entries by the numeric value of ScaleType
                // against ScaleNo.
                SmallScaleEx scale = HostScales.Where(sp => sp != null && sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                // Only the first Production order is used. RunJudge starts a new order only when
                // none is in Production or Discharge.
                MWorkOrder workOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.Production).FirstOrDefault();
                if (workOrder != null && workOrder.ListScales != null)
                {
                    // The scale's numeric ScaleType selects the order entry. A scale configured
                    // with ScaleNo 2 matches the entry whose ScaleNo is 2.
                    MScale scaleDetailWorkOrder = workOrder.ListScales.Where(sn => sn.ScaleNo == (int)ScaleProperty.ScaleType).FirstOrDefault();
                    if (scaleDetailWorkOrder != null && scaleDetailWorkOrder.ListFormulaDetails != null)
                    {
                        // The entry is set to Downloading before FormulaWrite, so the order shows
                        // the download as started while the scale writes.
                        scaleDetailWorkOrder.ScaleState = ScaleStateEnum.Downloading;

                        scale.FormulaWrite();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("Scale_OnSendFormula，当前秤没有配方需要下载");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, ScaleProperty.ScaleType.ToString());
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("Scale_OnSendFormula，不存在生产的工单");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 称量结束，数据上传
        /// </summary>
        /// <param name="ScaleProperty"></param>
        public void Scale_OnReceiveData(ScaleAttribute ScaleProperty)
        {
            // The end of weighing on any scale re-checks whether the whole order may discharge.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("磅秤-" + ScaleProperty.ScaleType.ToString() + "，称量结束，数据上传");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, ScaleProperty.ScaleType.ToString());

                ScaleDischargeJudge();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 排料完成
        /// </summary>
        /// <param name="ScaleProperty"></param>
        public void Scale_OnDischargeComplete(ScaleAttribute ScaleProperty)
        {
            // Marks this scale's entry of the Discharge order as AfterDischarging, then checks
            // whether every scale is done.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("计量磅秤排料完成");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, ScaleProperty.ScaleType.ToString());

                // Only the first order in Discharge is matched. If none is found,
                // ScaleDischargeComplete is still called and finds nothing either.
                MWorkOrder workOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.Discharge).FirstOrDefault();
                if (workOrder != null && workOrder.ListScales != null)
                {
                    MScale scaleDetailWorkOrder = workOrder.ListScales.Where(sn => sn.ScaleNo == (int)ScaleProperty.ScaleType).FirstOrDefault();
                    if (scaleDetailWorkOrder != null && scaleDetailWorkOrder.ListFormulaDetails != null)
                    {
                        scaleDetailWorkOrder.ScaleState = ScaleStateEnum.AfterDischarging;
                    }
                }
                ScaleDischargeComplete();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        #endregion

        #region 工单流程

        /// <summary>
        /// 系统启动
        /// </summary>
        public void SystemStart()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("执行系统启动前");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                // Only one PLC request may be pending. Loading stays true until the Ready write
                // completes.
                if (!SystemState.Loading)//没在等待之前的操作
                {
                    arrLog = new ArrayList();
                    arrLog.Add("执行系统启动");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");


                    SystemState.Loading = true;

                    // Writes true to every item in the Ready group. The write's completion clears
                    // Loading again.
                    Ready(true);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("未执行系统启动");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 流程判断
        /// </summary>
        private void RunJudge()
        {
            try
            {
                // Serializes order start with order intake in IcmqttWO_MessageReceived. Adding an
                // order there raises OnInsert, which comes back here; when that event runs on the
                // same thread, the nested lock re-enters instead of blocking.
                lock (lockWorkOrder)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("计量判断");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");

                    // A new order starts only when none is in Production or Discharge. An order in
                    // AwaitDischarge does not block, so the scales can meter the next batch while
                    // a line has yet to take the buffered one.
                    if (ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.Production || w.WoState == WorkOrderStateEnum.Discharge).Count() == 0)
                    {
                        // Takes the first Ready order in queue order, so orders run in arrival
                        // order. When none is Ready, CurrentWorkOrder becomes null and
                        // SendCurWorkOrder publishes nothing until another order starts.
                        CurrentWorkOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.Ready).FirstOrDefault();
                        if (CurrentWorkOrder != null && CurrentWorkOrder.ListScales != null)
                        {
                            // The state changes before the refresh, so the display shows the order
                            // as Production before any scale starts.
                            CurrentWorkOrder.WoState = WorkOrderStateEnum.Production;

                            RefreshWorkOrderList();
                            // Order entries with no matching non-null host scale are skipped and
                            // keep their previous ScaleState.
                            foreach (MScale ScaleItem in CurrentWorkOrder.ListScales)
                            {
                                SmallScaleEx scale = HostScales.Where(sp => sp != null && (int)sp.ScaleProperty.ScaleType == ScaleItem.ScaleNo).FirstOrDefault();
                                if (scale != null)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add(string.Format("磅秤-{0},开始启动计量交握", (int)scale.ScaleProperty.ScaleType));
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");

                                    // The entry starts at Ready. ScaleDischargeJudge later waits
                                    // for every entry to reach Complete, a state that nothing in
                                    // this class sets.
                                    ScaleItem.ScaleState = ScaleStateEnum.Ready;


                                    // Each scale gets a reference to the same order object that
                                    // sits in the queue. The alarm handler also reads the order
                                    // number and batch from it.
                                    scale.CurrentWorkOrder = CurrentWorkOrder;
                                    scale.MeteringStartRun();
                                }
                            }
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("当前队列没有需要生产的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("有工单正在生产，等待排料完成后继续");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 量秤完成判断（判断批次是否可以下料）
        /// </summary>
        public void ScaleDischargeJudge()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("计量批次完成判断");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                // The first Production order is checked. Without one, or without a scale list, the
                // method only logs its opening line.
                MWorkOrder workOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.Production).FirstOrDefault();
                if (workOrder != null && workOrder.ListScales != null)
                {
                    // The order may discharge only when every scale entry has reached Complete.
                    // With three scales and two Complete, this call only logs and waits for the
                    // third scale's data event.
                    int completeScaleCount = workOrder.ListScales.Where(se =>  se.ScaleState ==ScaleStateEnum.Complete).Count();
                    if (completeScaleCount == workOrder.ListScales.Count)
                    {
                        //秤的工单批次生产完成 可以下料
                        arrLog = new ArrayList();
                        arrLog.Add("完成磅秤数量一致，准备排料");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");

                        // Discharge marks the order as owning the scales until every scale has
                        // discharged; RunJudge keeps new orders out until then.
                        workOrder.WoState = WorkOrderStateEnum.Discharge;
                        // The display is refreshed before ScaleDischargeRun, so the order shows
                        // Discharge even while it waits for the buffer bin.
                        RefreshWorkOrderList();
                        ScaleDischargeRun();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("完成磅秤数量不一致，无法排料");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 排料流程
        /// </summary>
        private void ScaleDischargeRun()
        {
            try
            {
                // The buffer bin holds one batch. While any order is AwaitDischarge, an order in
                // Discharge stays in the scales. The discharge handshake handlers call this again
                // after a line has taken the buffered batch, which releases the waiting order.
                int num = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.AwaitDischarge).Count();
                if (num == 0)
                {
                    MWorkOrder workOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.Discharge).FirstOrDefault();
                    if (workOrder != null && workOrder.ListScales != null)
                    {
                        // Each matched entry moves to BeforeDischarging and its scale's
                        // DischargeRun starts. Scale_OnDischargeComplete later marks the entry
                        // AfterDischarging.
                        foreach (MScale ScaleItem in workOrder.ListScales)
                        {
                            SmallScaleEx scale = HostScales.Where(sp => sp != null && (int)sp.ScaleProperty.ScaleType == ScaleItem.ScaleNo).FirstOrDefault();
                            if (scale != null)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("磅秤-{0},开始启动排料交握", (int)scale.ScaleProperty.ScaleType));
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");

                                ScaleItem.ScaleState = ScaleStateEnum.BeforeDischarging;
                                scale.DischargeRun();
                            }
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("工单列表中没有计量完成工单，无法排料");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("工单列表中已有正在等待排料，无法排料");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                    // This branch only logs which order holds the bin. Nothing retries until a
                    // discharge-handshake completion handler calls ScaleDischargeRun again.
                    MWorkOrder workOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.AwaitDischarge).FirstOrDefault();
                    if (workOrder != null)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("正在等待排料，工单号-{0}，批次-{1}", workOrder.WorkOrderNo, workOrder.Batch));
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 排料完成（由称上传触发）
        /// </summary>
        public void ScaleDischargeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("排料完成");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                MWorkOrder workOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.Discharge).FirstOrDefault();
                if (workOrder != null && workOrder.ListScales != null)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("排料完成，工单号-{0}，批次-{1}", workOrder.WorkOrderNo, workOrder.Batch));
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Station");
                    // This runs once for each scale that finishes discharging. Only the call after
                    // the last scale reaches AfterDischarging moves the order on; with two scales,
                    // the first call finds 1 of 2 and does nothing.
                    int dischargedScaleCount = workOrder.ListScales.Where(se => se.ScaleState == ScaleStateEnum.AfterDischarging).Count();
                    if (dischargedScaleCount == workOrder.ListScales.Count)
                    {
                        //调度下料完成
                        workOrder.WoState = WorkOrderStateEnum.AwaitDischarge;
                        RefreshWorkOrderList();

                        // MiddleWorkOrder describes the batch now in the buffer bin. Its scale
                        // list and formula details are copied field by field into new objects, so
                        // later state changes on the queue order do not alter what the call
                        // handshake sends to the lines.
                        MiddleManualState.AwaitDischarged = true;
                        MiddleWorkOrder.Batch = workOrder.Batch;
                        MiddleWorkOrder.LineNo = workOrder.LineNo;
                        MiddleWorkOrder.WorkOrderNo = workOrder.WorkOrderNo;
                        // The buffered copy is marked Ready while the queue order stays
                        // AwaitDischarge; the two states are tracked separately.
                        MiddleWorkOrder.WoState = WorkOrderStateEnum.Ready;
                        MiddleWorkOrder.FormualDetails = workOrder.FormualDetails;
                        MiddleWorkOrder.LineWoBatch = workOrder.LineNo + "-" + workOrder.WorkOrderNo + "-" + workOrder.Batch;
                        // The formula code goes to whichever discharge slot currently holds this
                        // order's line. If neither slot matches, neither changes.
                        if (workOrder.LineNo == HandshakeDischareComplete_01.LineNo)
                            HandshakeDischareComplete_01.FormulaCode = workOrder.FormualDetails;
                        else if (workOrder.LineNo == HandshakeDischareComplete_02.LineNo)
                            HandshakeDischareComplete_02.FormulaCode = workOrder.FormualDetails;
                        // The scale list is rebuilt each time, and every copied entry starts in
                        // Normal state, whatever state the queue order's entry reached.
                        MiddleWorkOrder.ListScales = new List<MScale>();
                        foreach (MScale workOrderScale in workOrder.ListScales)
                        {
                            MScale ws = new MScale();
                            ws.ScaleNo = workOrderScale.ScaleNo;
                            ws.ScaleState = ScaleStateEnum.Normal;
                            ws.ListFormulaDetails = new List<MFormulaDetail>();
                            foreach (MFormulaDetail workOrderformulaDetail in workOrderScale.ListFormulaDetails)
                            {
                                MFormulaDetail fd = new MFormulaDetail();
                                fd.MaterialNo = workOrderformulaDetail.MaterialNo;
                                fd.MaterialType = workOrderformulaDetail.MaterialType;
                                fd.SetValue = workOrderformulaDetail.SetValue;
                                fd.AreaNo = workOrderformulaDetail.AreaNo;
                                fd.BarrelNo = workOrderformulaDetail.BarrelNo;
                                fd.Batch = workOrderformulaDetail.Batch;
                                fd.ConduitNo = workOrderformulaDetail.ConduitNo;
                                fd.ConduitNoSort = workOrderformulaDetail.ConduitNoSort;
                                fd.CurrentBatch = workOrderformulaDetail.CurrentBatch;
                                fd.Drop = workOrderformulaDetail.Drop;
                                fd.FormulaType = workOrderformulaDetail.FormulaType;
                                fd.LineNo = workOrderformulaDetail.LineNo;
                                fd.OverproofDown = workOrderformulaDetail.OverproofDown;
                                fd.OverproofUp = workOrderformulaDetail.OverproofUp;
                                fd.Section = workOrderformulaDetail.Section;
                                fd.Speed = workOrderformulaDetail.Speed;
                                fd.StopValue = workOrderformulaDetail.StopValue;
                                fd.Inch = workOrderformulaDetail.Inch;
                                fd.WorkOrderNo = workOrderformulaDetail.WorkOrderNo;
                                fd.Sequence = workOrderformulaDetail.Sequence;
                                fd.BucketNo = workOrderformulaDetail.BucketNo;
                                fd.BucketGroupNo = workOrderformulaDetail.BucketGroupNo;
                                fd.StartTime = workOrderformulaDetail.StartTime;
                                fd.HighSpeedTime = workOrderformulaDetail.HighSpeedTime;
                                fd.LowSpeedTime = workOrderformulaDetail.LowSpeedTime;
                                // ActualValue is copied along with SetValue, so the buffered copy
                                // carries the weighed amounts as well as the targets.
                                fd.ActualValue = workOrderformulaDetail.ActualValue;
                                ws.ListFormulaDetails.Add(fd);
                            }
                            MiddleWorkOrder.ListScales.Add(ws);
                        }

                        // This order has left Discharge, so metering of the next Ready order may
                        // start now.
                        RunJudge();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        #endregion

        #region 工单队列

        /// <summary>
        /// 工单队列移除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListWorkOrders_OnDelete(object sender, MQTTClass.NListEventArgs<MWorkOrder> e)
        {
        }

        /// <summary>
        /// Attached to both OnDeleteALL and OnClear.
        /// </summary>
        private void ListWorkOrders_OnDeleteALL(object sender, EventArgs e)
        {
            // The Clear in Restart reaches here and empties the displayed queue.
            RefreshWorkOrderList();
        }

        /// <summary>
        /// 工单队列插入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListWorkOrders_OnInsert(object sender, MQTTClass.NListEventArgs<MWorkOrder> e)
        {
            // Each insertion refreshes the displayed queue and tries to start metering, so an
            // order that arrives while the scales are idle starts at once.
            RefreshWorkOrderList();
            RunJudge();
        }

        /// <summary>
        /// 工单队列刷新
        /// </summary>
        private void RefreshWorkOrderList()
        {
            try
            {
                // RealSSWorkOrders has four fixed slots. They are reset, then filled in queue
                // order; orders past the fourth are not shown.
                RealSSWorkOrders.Dispose();
                // Index 0 fills SSWorkOrder_01 through index 3 filling SSWorkOrder_04. For a queue
                // of six orders, indices 4 and 5 fall through the switch.
                for (int i = 0; i < ListWorkOrders.Count; i++)
                {
                    switch (i)
                    {
                        case 0:
                            this.RealSSWorkOrders.SSWorkOrder_01.WorkOrderNo = this.ListWorkOrders[i].WorkOrderNo;
                            this.RealSSWorkOrders.SSWorkOrder_01.Batch = this.ListWorkOrders[i].Batch;
                            this.RealSSWorkOrders.SSWorkOrder_01.LineNo = this.ListWorkOrders[i].LineNo.ToString();
                            // DischargeLineNo 0 means no line has taken the order yet, and it
                            // shows as an empty string.
                            this.RealSSWorkOrders.SSWorkOrder_01.DLineNo = this.ListWorkOrders[i].DischargeLineNo!=0? this.ListWorkOrders[i].DischargeLineNo.ToString():"";
                            // State is the integer value of WorkOrderStateEnum, so the display
                            // depends on the enum's numbering.
                            this.RealSSWorkOrders.SSWorkOrder_01.State = (int)this.ListWorkOrders[i].WoState;
                            break;
                        case 1:
                            this.RealSSWorkOrders.SSWorkOrder_02.WorkOrderNo = this.ListWorkOrders[i].WorkOrderNo;
                            this.RealSSWorkOrders.SSWorkOrder_02.Batch = this.ListWorkOrders[i].Batch;
                            this.RealSSWorkOrders.SSWorkOrder_02.LineNo = this.ListWorkOrders[i].LineNo.ToString();
                            this.RealSSWorkOrders.SSWorkOrder_02.DLineNo = this.ListWorkOrders[i].DischargeLineNo != 0 ? this.ListWorkOrders[i].DischargeLineNo.ToString() : "";
                            this.RealSSWorkOrders.SSWorkOrder_02.State = (int)this.ListWorkOrders[i].WoState;
                            break;
                        case 2:
                            this.RealSSWorkOrders.SSWorkOrder_03.WorkOrderNo = this.ListWorkOrders[i].WorkOrderNo;
                            this.RealSSWorkOrders.SSWorkOrder_03.Batch = this.ListWorkOrders[i].Batch;
                            this.RealSSWorkOrders.SSWorkOrder_03.LineNo = this.ListWorkOrders[i].LineNo.ToString();
                            this.RealSSWorkOrders.SSWorkOrder_03.DLineNo = this.ListWorkOrders[i].DischargeLineNo != 0 ? this.ListWorkOrders[i].DischargeLineNo.ToString() : "";
                            this.RealSSWorkOrders.SSWorkOrder_03.State = (int)this.ListWorkOrders[i].WoState;
                            break;
                        case 3:
                            this.RealSSWorkOrders.SSWorkOrder_04.WorkOrderNo = this.ListWorkOrders[i].WorkOrderNo;
                            this.RealSSWorkOrders.SSWorkOrder_04.Batch = this.ListWorkOrders[i].Batch;
                            this.RealSSWorkOrders.SSWorkOrder_04.LineNo = this.ListWorkOrders[i].LineNo.ToString();
                            this.RealSSWorkOrders.SSWorkOrder_04.DLineNo = this.ListWorkOrders[i].DischargeLineNo != 0 ? this.ListWorkOrders[i].DischargeLineNo.ToString() : "";
                            this.RealSSWorkOrders.SSWorkOrder_04.State = (int)this.ListWorkOrders[i].WoState;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 复位开始下一批
        /// </summary>
        public void WoResetRun()
        {
            // Puts the current order back to Ready and retries. RunJudge starts the first Ready
            // order in the queue, which may be a different order, and only if none is in
            // Production or Discharge.
            try
            {
                CurrentWorkOrder.WoState = WorkOrderStateEnum.Ready;
                RunJudge();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
        #endregion

        #region 记录数据库

        /// <summary>
        /// The database insert runs on a BackgroundWorker so the OPC callback is not held up;
        /// failures are logged under DATABASE.
        /// </summary>
        protected void AddMachineAlarm(SysAlarmModel AlarmModel)
        {
            try
            {
                // RunWorkerAsync returns at once and DoWork runs on a thread-pool thread, so the
                // using block exits before the insert has finished.
                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.DoWork += new DoWorkEventHandler((object send, DoWorkEventArgs args) =>
                    {
                        try
                        {
                            // AlarmModel is captured by the lambda. DataChangeAlarmSubscription
                            // builds a new model per item, so each insert works on its own record.
                            dboSysAlarmLog.AddAlarmLog(AlarmModel);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, LogType.DATABASE);
                        }
                    });
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object send, RunWorkerCompletedEventArgs args) =>
                    {
                        worker.Dispose();
                    });
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.DATABASE);
            }
        }
        #endregion

        #region MQTT

        /// <summary>
        /// 订阅初始化
        /// </summary>
        private void InitLoadSmallMQTT()
        {
            try
            {
                // The handshake objects must exist before the publish loops below start, because
                // those loops read them on every pass.
                HandshakeDischareComplete_01 = new Handshake();
                HandshakeDischareComplete_01.HandshakeComplete += new Handshake.HandshakeActionEventArgs(HandshakeDischareComplete_01_HandshakeComplete);
                HandshakeDischareComplete_02 = new Handshake();
                HandshakeDischareComplete_02.HandshakeComplete += new Handshake.HandshakeActionEventArgs(HandshakeDischareComplete_02_HandshakeComplete);

                SmallCallHandshake_01 = new Handshake();
                // Both call slots share one completion handler, which has an empty body. The
                // discharge and reset slots each have their own handler.
                SmallCallHandshake_01.HandshakeComplete += new Handshake.HandshakeActionEventArgs(SmallCallHandshake_HandshakeComplete);
                SmallCallHandshake_02 = new Handshake();
                SmallCallHandshake_02.HandshakeComplete += new Handshake.HandshakeActionEventArgs(SmallCallHandshake_HandshakeComplete);

                HandshakeReset_01 = new Handshake();
                HandshakeReset_01.HandshakeComplete += new Handshake.HandshakeActionEventArgs(HandshakeReset_01_HandshakeComplete);
                HandshakeReset_02 = new Handshake();
                HandshakeReset_02.HandshakeComplete += new Handshake.HandshakeActionEventArgs(HandshakeReset_02_HandshakeComplete);

                // The broker address, port and credentials come from SmallMQTTSetting, and
                // SmallSubTopic is passed along with the options. Incoming messages reach
                // icmqttSmall_MessageReceived2.
                icmqtt = new ICClient(
                    new ClientOptions
                    {
                        clientId = "Small_Client",
                        IP = SmallMQTTSetting.IP,
                        port = SmallMQTTSetting.port,
                        pwd = SmallMQTTSetting.pwd,
                        uid = SmallMQTTSetting.uid
                    }, SmallMQTTSetting.SmallSubTopic);

                icmqtt.Disconnected += new ICClient.DisconnectedEventHandler(icmqttSmall_Disconnected);
                // Connected uses the DisconnectedEventHandler delegate type. Both handlers take no
                // arguments and only set SystemState.MQTTConnect.
                icmqtt.Connected += new ICClient.DisconnectedEventHandler(icmqttSmall_Connected);
                icmqtt.MessageReceived2 += new ICClient.AsyncCompleteEventHandler2(icmqttSmall_MessageReceived2);


                // Each loop republishes its state at a fixed interval with AtMostOnce, so a
                // dropped message is superseded by the next pass.
                SendSystemState();//发送系统状态
                SendCurWorkOrder();//发送该工序当前工单
                SendMiddleWorkOrder();//发送中间仓当前工单
                SendScaleRealTime();//发送该工序秤的实时信息
                SendWorkOrderList();//发送该工序的工单队列信息
                SendMiddleStorage();//发送中间仓状态
                SendAlarmMsg();//发送报警信息
                SendSmallCallHandshake();//发送小料呼叫信息
                SendSmallDischargeHandshake();//发送小料卸料完成信息
                // Each Send method starts its own Task running an endless loop and returns at
                // once, so the constructor finishes while the loops keep publishing.
                SendSmallResetHandshake();//发送小料复位应答
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }


        private void icmqttSmall_Connected()
        {
            // Tracks the broker connection in SystemState.
            SystemState.MQTTConnect = true;
        }

        /// <summary>
        /// Only the flag changes; the publish loops keep calling Publish while the client is
        /// disconnected.
        /// </summary>
        private void icmqttSmall_Disconnected()
        {
            SystemState.MQTTConnect = false;
        }

        /// <summary>
        /// 主题订阅，确认后的各类请求
        /// </summary>
        /// <param name="Topic"></param>
        /// <param name="SubMsg"></param>
        private void icmqttSmall_MessageReceived2(string Topic, string SubMsg)
        {
            try
            {
                // For a topic such as "x/y/WO", the segments are x, y and WO. Only the last one is
                // compared, so the leading segments do not affect routing.
                string[] str = Topic.Split('/');

                // The last topic segment selects the handler; a topic ending in "/CALL" goes to
                // the call handler. Matching is case-sensitive, and unknown suffixes are ignored.
                switch (str[str.Length - 1])
                {
                    case "WO":
                        IcmqttWO_MessageReceived(SubMsg);
                        break;
                    case "CALL":
                        IcmqttCALL_MessageReceived(SubMsg);
                        break;
                    case "Discharge":
                        IcmqttDischargeComplete_MessageReceived(SubMsg);
                        break;
                    case "RESET":
                        IcmqttReset_MessageReceived(SubMsg);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Runs under lockWorkOrder, so an order cannot be added while RunJudge is choosing the
        /// next order on another thread.
        /// </summary>
        private void IcmqttWO_MessageReceived(string SubMsg)
        {
            try
            {
                lock (lockWorkOrder)
                {
                    JsonSerializer serializer = new JsonSerializer();
                    StringReader sr = new StringReader(SubMsg);
                    object oWorkOrder = serializer.Deserialize(new JsonTextReader(sr), typeof(MQTTClass.MWorkOrder));
                    MWorkOrder receiveWorkOrder = oWorkOrder as MWorkOrder;
                    // An order is accepted only while the run button state is Running and no
                    // queued order has the same line, order number and batch. Anything else is
                    // dropped without a reply. A payload that deserializes to null throws here and
                    // is logged.
                    if (MachineAttribute.SystemButtonRun == SRunEnum.Running && ListWorkOrders != null && ListWorkOrders.Where(w => w.LineNo == receiveWorkOrder.LineNo && w.WorkOrderNo == receiveWorkOrder.WorkOrderNo && w.Batch == receiveWorkOrder.Batch).Count() == 0)
                    {
                        // Add raises OnInsert, which refreshes the display and calls RunJudge
                        // while this lock is still held. The new order may therefore start before
                        // the reply below is sent.
                        ListWorkOrders.Add(receiveWorkOrder);
                        string strs = JsonConvert.SerializeObject(ListWorkOrders);
                        // The reply goes only to the WOList topic of the sending line, but it
                        // carries the whole queue, including orders from every line.
                        icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, receiveWorkOrder.LineNo, "WOList"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Copies a line's call request into the slot for its line pair. SendSmallCallHandshake
        /// answers it on that slot's turn.
        /// </summary>
        private void IcmqttCALL_MessageReceived(string SubMsg)
        {
            try
            {
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                object oHandshake = serializer.Deserialize(new JsonTextReader(sr), typeof(MQTTClass.Handshake));
                Handshake receivedHandshake = oHandshake as MQTTClass.Handshake;

                if (receivedHandshake.LineNo == 1 || receivedHandshake.LineNo==3)
                {
                    if (receivedHandshake.Start && receivedHandshake.Request)
                    {
                        // A fresh request stores the formula code, line and order number. The
                        // batch is not taken from a call.
                        SmallCallHandshake_01.FormulaCode = receivedHandshake.FormulaCode;
                        SmallCallHandshake_01.LineNo = receivedHandshake.LineNo;
                        SmallCallHandshake_01.WorkOrderNo = receivedHandshake.WorkOrderNo;
                    }
                    else
                    {
                        // If the request is dropped after it was already acknowledged, the
                        // identifiers are kept so the release acknowledgement in
                        // SendSmallCallHandshake still reaches the calling line. Otherwise LineNo
                        // -1 makes that loop publish nothing, since it publishes only for LineNo >
                        // 0.
                        if (SmallCallHandshake_01.Receive && SmallCallHandshake_01.Complete)
                        {
                            SmallCallHandshake_01.FormulaCode = receivedHandshake.FormulaCode;
                            SmallCallHandshake_01.LineNo = receivedHandshake.LineNo;
                            SmallCallHandshake_01.WorkOrderNo = receivedHandshake.WorkOrderNo;
                        }
                        else
                        {
                            SmallCallHandshake_01.FormulaCode = "";
                            SmallCallHandshake_01.LineNo = -1;
                            SmallCallHandshake_01.WorkOrderNo = "";
                        }
                    }


                    // Start and Request are copied from every message, after the identifiers, so
                    // the loop's next turn sees the line's current bits together with matching
                    // identifiers.
                    SmallCallHandshake_01.Start = receivedHandshake.Start;
                    SmallCallHandshake_01.Request = receivedHandshake.Request;
                }
                else if (receivedHandshake.LineNo == 2 || receivedHandshake.LineNo == 4)
                {
                    if (receivedHandshake.Start && receivedHandshake.Request)
                    {
                        SmallCallHandshake_02.FormulaCode = receivedHandshake.FormulaCode;
                        SmallCallHandshake_02.LineNo = receivedHandshake.LineNo;
                        SmallCallHandshake_02.WorkOrderNo = receivedHandshake.WorkOrderNo;
                    }
                    else
                    {
                        if (SmallCallHandshake_02.Receive && SmallCallHandshake_02.Complete)
                        {
                            SmallCallHandshake_02.FormulaCode = receivedHandshake.FormulaCode;
                            SmallCallHandshake_02.LineNo = receivedHandshake.LineNo;
                            SmallCallHandshake_02.WorkOrderNo = receivedHandshake.WorkOrderNo;
                        }
                        else
                        {
                            SmallCallHandshake_02.FormulaCode = "";
                            SmallCallHandshake_02.LineNo = -1;
                            SmallCallHandshake_02.WorkOrderNo = "";
                        }
                    }
                    SmallCallHandshake_02.Start = receivedHandshake.Start;
                    SmallCallHandshake_02.Request = receivedHandshake.Request;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Copies a line's discharge-complete request into the slot for its line pair.
        /// SendSmallDischargeHandshake acknowledges it on that slot's turn.
        /// </summary>
        private void IcmqttDischargeComplete_MessageReceived(string SubMsg)
        {
            try
            {
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                object oHandshake = serializer.Deserialize(new JsonTextReader(sr), typeof(MQTTClass.Handshake));
                Handshake receivedHandshake = oHandshake as MQTTClass.Handshake;

                // Uses the same line-to-slot pairing as the call handler; a LineNo outside 1–4 is
                // ignored.
                if (receivedHandshake.LineNo == 1 || receivedHandshake.LineNo == 3)
                {
                    // Order number and batch are taken only when Start and Request are both set,
                    // while LineNo follows every message. A release message therefore keeps the
                    // identifiers of the request it ends.
                    if (receivedHandshake.Start && receivedHandshake.Request)
                    {
                        HandshakeDischareComplete_01.WorkOrderNo = receivedHandshake.WorkOrderNo;
                        HandshakeDischareComplete_01.Batch = receivedHandshake.Batch;
                    }
                    // FormulaCode is not taken from the line. ScaleDischargeComplete writes it
                    // when a batch for this slot's line reaches the bin.
                    HandshakeDischareComplete_01.LineNo = receivedHandshake.LineNo;
                    HandshakeDischareComplete_01.Start = receivedHandshake.Start;
                    HandshakeDischareComplete_01.Request = receivedHandshake.Request;
                }
                else if (receivedHandshake.LineNo == 2 || receivedHandshake.LineNo == 4)
                {
                    if (receivedHandshake.Start && receivedHandshake.Request)
                    {
                        HandshakeDischareComplete_02.WorkOrderNo = receivedHandshake.WorkOrderNo;
                        HandshakeDischareComplete_02.Batch = receivedHandshake.Batch;
                    }
                    HandshakeDischareComplete_02.LineNo = receivedHandshake.LineNo;
                    HandshakeDischareComplete_02.Start = receivedHandshake.Start;
                    HandshakeDischareComplete_02.Request = receivedHandshake.Request;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Two payload forms arrive on RESET: a JSON handshake for the line's reset slot, or any
        /// other text that requests an immediate restart.
        /// </summary>
        private void IcmqttReset_MessageReceived(string SubMsg)
        {
            try
            {
                // A plain "Reset" from a line is honoured only when the queue is empty; with any
                // order queued, the message is ignored. A JSON handshake goes to the line's reset
                // slot, and its HandshakeComplete does the same restart once per request.
                if (SubMsg.TrimStart().StartsWith("{"))
                {
                    Handshake receiveReset = JsonConvert.DeserializeObject<MQTTClass.Handshake>(SubMsg);
                    Handshake reset = receiveReset.LineNo == 1 || receiveReset.LineNo == 3 ? HandshakeReset_01 : receiveReset.LineNo == 2 || receiveReset.LineNo == 4 ? HandshakeReset_02 : null;
                    if (reset != null)
                    {
                        reset.LineNo = receiveReset.LineNo;
                        reset.Start = receiveReset.Start;
                        reset.Request = receiveReset.Request;
                    }
                }
                else if(ListWorkOrders.Count() == 0 )
                   Restart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }


        /// <summary>
        /// 发送系统状态
        /// </summary>
        private void SendSystemState()
        {
            try
            {
                Task publishTask = new Task(() =>
                {
                    // The try wraps the whole loop, so one failed publish ends this task for good.
                    // SendCurWorkOrder and SendMiddleWorkOrder catch inside their loops and keep
                    // going.
                    try
                    {
                        while (true)
                        {
                            // A new SystemParams is built on each pass from the current flags.
                            // Loading and MQTTConnect are not part of the message.
                            SystemParams SystemStateInfo = new SystemParams();
                            SystemStateInfo.Auto = SystemState.Auto;
                            SystemStateInfo.Manual = SystemState.Manual;
                            SystemStateInfo.Measurement = SystemState.Running;
                            SystemStateInfo.Pause = SystemState.Pause;
                            SystemStateInfo.PLCError = SystemState.PLCError;
                            SystemStateInfo.Ready = SystemState.Ready;
                            string strs = JsonConvert.SerializeObject(SystemStateInfo);
                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 1, "System"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 2, "System"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 发送当前工单
        /// </summary>
        public void SendCurWorkOrder()
        {
            try
            {
                Task publishTask = new Task(() =>
                {
                    while (true)
                    {
                        // The try sits inside the loop, so a failed serialization or publish is
                        // logged and the next pass still runs a second later.
                        try
                        {
                            if (CurrentWorkOrder != null)
                            {
                                // The whole order, including its scale list and per-scale states,
                                // is serialized on each pass.
                                string strs = JsonConvert.SerializeObject(CurrentWorkOrder);
                                
                                    // The current order goes only to the topic of its own line.
                                    icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, CurrentWorkOrder.LineNo, "SmallCurWorkOrder"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Publishes the buffered batch each second. The try inside the loop keeps the task running
        /// after a failure.
        /// </summary>
        public void SendMiddleWorkOrder()
        {
            try
            {
                Task publishTask = new Task(() =>
                {
                    while (true)
                    {
                        try
                        {
                            if (MiddleWorkOrder != null)
                            {
                                string strs = JsonConvert.SerializeObject(MiddleWorkOrder);
                                // With an order in the buffer, its state goes only to that order's
                                // line; an order without a number is published to both lines.
                                if (!string.IsNullOrWhiteSpace(MiddleWorkOrder.WorkOrderNo))
                                    icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, MiddleWorkOrder.LineNo, "SmallMiddleWorkOrder"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                else
                                {
                                    icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 1, "SmallMiddleWorkOrder"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                    icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 2, "SmallMiddleWorkOrder"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
        /// <summary>
        /// 发送秤的实时信息
        /// </summary>
        private void SendScaleRealTime()
        {
            try
            {
                // Four of the loops (this one, the queue, the buffer storage and the alarm loops)
                // return without starting when icmqtt is null; the others start regardless.
                if (icmqtt == null) return;
                Task publishTask = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // One message per non-null scale per second, sent to both lines.
                            MonitorJsonFormat.ScaleAttribute ConveyingParams = new MonitorJsonFormat.ScaleAttribute();
                            foreach (SmallScaleEx s in HostScales)
                            {
                                if (s != null)
                                {
                                    ConveyingParams = new MonitorJsonFormat.ScaleAttribute();
                                    ConveyingParams.ScaleType = (int)s.ScaleProperty.ScaleType;
                                    ConveyingParams.MaterialNo = s.ScaleProperty.MaterialNo;
                                    ConveyingParams.MaterialName = s.ScaleProperty.MaterialName;
                                    ConveyingParams.TankNo = s.ScaleProperty.TankNo;
                                    ConveyingParams.DischargeValve = s.ScaleProperty.DischargeValve;
                                    ConveyingParams.FanRun = s.ScaleProperty.FanRun;
                                    // ScaleAlarm reads the scale's single AlarmStateValue, not the
                                    // AlarmStateValues entries that DataChangeAlarmSubscription
                                    // sets.
                                    ConveyingParams.ScaleWeighing = s.ConduitStateValue.Value;
                                    ConveyingParams.ScaleAlarm = s.AlarmStateValue.Value;
                                    ConveyingParams.Discharge = s.ScaleProperty.Discharge;
                                    ConveyingParams.SetValue = s.ScaleProperty.SetValue;
                                    ConveyingParams.ScaleValue = s.ScaleProperty.ScaleValue;
                                    ConveyingParams.TotalMeteringValue = s.ScaleProperty.TotalMeteringValue;
                                    ConveyingParams.MiddleScaleValue = s.ScaleProperty.MiddleScaleValue;
                                    ConveyingParams.MiddleDischarge = s.ScaleProperty.MiddleDischarge;
                                    ConveyingParams.MiddleDischargeValve = s.ScaleProperty.MiddleDischargeValve;
                                    string strs = JsonConvert.SerializeObject(ConveyingParams);
                                    icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 1, "ScaleRealTime"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                    icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 2, "ScaleRealTime"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                }
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
        /// <summary>
        /// 发送工单队列信息
        /// </summary>
        private void SendWorkOrderList()
        {
            try
            {
                if (icmqtt == null) return;
                Task publishTask = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // The live queue, with orders from every line, is serialized and sent
                            // to both lines each second. The WO reply sends the same content to
                            // the sending line only.
                            string strs = JsonConvert.SerializeObject(ListWorkOrders);
                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 1, "WorkOrderList"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 2, "WorkOrderList"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// 发送中间仓状态
        /// </summary>
        private void SendMiddleStorage()
        {
            try
            {
                if (icmqtt == null) return;
                Task publishTask = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Only LowLevel and AbsorbingValveState_01 are carried; the other
                            // fields of the message keep their defaults.
                            SmallMiddleNotify storageInfo = new SmallMiddleNotify();
                            storageInfo.LowLevel = MiddleManualState.LowLevel;
                            storageInfo.AbsorbingValveState_01 = MiddleManualState.AbsorbingValveState_01;
                            string strs = JsonConvert.SerializeObject(storageInfo);
                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 1, "MiddleStorage"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 2, "MiddleStorage"), strs, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
        /// <summary>
        /// 发送报警信息
        /// </summary>
        private void SendAlarmMsg()
        {
            try
            {
                if (icmqtt == null) return;
                Task publishTask = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // ErrorMessage is sent as it is, without JSON serialization.
                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 1, "AlarmMsg"), AlarmMsg.ErrorMessage, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, 2, "AlarmMsg"), AlarmMsg.ErrorMessage, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Starts false, so slot 02 is served on the first pass that finds the run button state
        /// Running.
        /// </summary>
        bool callTurnIsSlot01 = false;
        /// <summary>
        /// Serves the two call slots in turn. callTurnIsSlot01 flips after each pass, and a pass runs every 1.5
        /// s only while the run button state is Running, so each slot is checked every 3 s.
        /// </summary>
        private void SendSmallCallHandshake()
        {
            try
            {
                Task publishTask = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // While the run button state is not Running, the turn does not flip
                            // and nothing is acknowledged; requests stay in their slots until it
                            // is.
                            if (MachineAttribute.SystemButtonRun == SRunEnum.Running)
                            {
                                if (callTurnIsSlot01)
                                {
                                    if (SmallCallHandshake_01.Start && SmallCallHandshake_01.Request)
                                    {
                                        // A call is acknowledged only when the buffer holds an
                                        // order for the calling line; LineNo 0 on MiddleWorkOrder
                                        // is treated as no buffered order.
                                        if (MiddleWorkOrder.LineNo != 0 && MiddleWorkOrder.LineNo == SmallCallHandshake_01.LineNo)
                                        {
                                            // Receive and Complete are set together once per
                                            // request, so SmallReady is published once. Both
                                            // return to false only after the line clears Start and
                                            // Request.
                                            if (!SmallCallHandshake_01.Receive && !SmallCallHandshake_01.Complete)
                                            {
                                                SmallCallHandshake_01.Receive = true;
                                                SmallCallHandshake_01.Complete = true;
                                                // MiddleWorkOrder records the taking line and gets a
                                                // new H_Operation carrying the ack bits. The whole
                                                // object is the SmallReady payload.
                                                MiddleWorkOrder.DischargeLineNo = SmallCallHandshake_01.LineNo;
                                                MiddleWorkOrder.H_Operation = new Handshake();
                                                MiddleWorkOrder.H_Operation.LineNo = SmallCallHandshake_01.LineNo;
                                                MiddleWorkOrder.H_Operation.FormulaCode = SmallCallHandshake_01.FormulaCode;
                                                MiddleWorkOrder.H_Operation.DischargeLineNo = SmallCallHandshake_01.LineNo;
                                                MiddleWorkOrder.H_Operation.Receive = SmallCallHandshake_01.Receive;
                                                MiddleWorkOrder.H_Operation.Complete = SmallCallHandshake_01.Complete;
                                                // The waiting order records which line takes it;
                                                // RefreshWorkOrderList shows this as DLineNo.
                                                MWorkOrder workOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.AwaitDischarge).FirstOrDefault();
                                                // With no AwaitDischarge order in the queue,
                                                // SmallReady is still published; only the display's
                                                // DLineNo stays unchanged.
                                                if (workOrder != null)
                                                {
                                                    workOrder.DischargeLineNo = SmallCallHandshake_01.LineNo;
                                                    RefreshWorkOrderList();
                                                }
                                                string AckMWorkOrder = JsonConvert.SerializeObject(MiddleWorkOrder);
                                                if (SmallCallHandshake_01.LineNo > 0)
                                                {
                                                    icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, SmallCallHandshake_01.LineNo, "SmallReady"), AckMWorkOrder, Protocol.MqttQualityOfServiceLevel.AtMostOnce);

                                                }
                                            }
                                        }
                                    }
                                    else if (!SmallCallHandshake_01.Start && !SmallCallHandshake_01.Request)
                                    {
                                        SmallCallHandshake_01.Receive = false;
                                        SmallCallHandshake_01.Complete = false;
                                        Handshake ack = new Handshake();
                                        ack.LineNo = SmallCallHandshake_01.LineNo;
                                        ack.WorkOrderNo = SmallCallHandshake_01.WorkOrderNo;
                                        ack.FormulaCode = SmallCallHandshake_01.FormulaCode;
                                        ack.DischargeLineNo = SmallCallHandshake_01.DischargeLineNo;
                                        ack.Receive = SmallCallHandshake_01.Receive;
                                        ack.Complete = SmallCallHandshake_01.Complete;
                                        string AckStr = JsonConvert.SerializeObject(ack);
                                        if (SmallCallHandshake_01.LineNo > 0)
                                        {
                                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, SmallCallHandshake_01.LineNo, "SmallCALL"), AckStr, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                        }
                                    }
                                }
                                else
                                {
                                    if (SmallCallHandshake_02.Start && SmallCallHandshake_02.Request)
                                    {
                                        // Same rules as slot 01: the buffered batch must belong to
                                        // the calling line, and SmallReady goes out once per
                                        // request.
                                        if (MiddleWorkOrder.LineNo != 0 && MiddleWorkOrder.LineNo == SmallCallHandshake_02.LineNo)
                                        {
                                            if (!SmallCallHandshake_02.Receive && !SmallCallHandshake_02.Complete)
                                            {
                                                SmallCallHandshake_02.Receive = true;
                                                SmallCallHandshake_02.Complete = true;
                                                MiddleWorkOrder.DischargeLineNo = SmallCallHandshake_02.LineNo;
                                                MiddleWorkOrder.H_Operation = new Handshake();
                                                MiddleWorkOrder.H_Operation.LineNo = SmallCallHandshake_02.LineNo;
                                                MiddleWorkOrder.H_Operation.FormulaCode = SmallCallHandshake_02.FormulaCode;
                                                MiddleWorkOrder.H_Operation.DischargeLineNo = SmallCallHandshake_02.LineNo;
                                                MiddleWorkOrder.H_Operation.Receive = SmallCallHandshake_02.Receive;
                                                MiddleWorkOrder.H_Operation.Complete = SmallCallHandshake_02.Complete;
                                                MWorkOrder workOrder = ListWorkOrders.Where(w => w.WoState == WorkOrderStateEnum.AwaitDischarge).FirstOrDefault();
                                                if (workOrder != null)
                                                {
                                                    workOrder.DischargeLineNo = SmallCallHandshake_02.LineNo;
                                                    RefreshWorkOrderList();
                                                }
                                                string AckMWorkOrder = JsonConvert.SerializeObject(MiddleWorkOrder);
                                                if (SmallCallHandshake_02.LineNo > 0)
                                                {
                                                    icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, SmallCallHandshake_02.LineNo, "SmallReady"), AckMWorkOrder, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                                }
                                            }
                                        }
                                    }
                                    else if (!SmallCallHandshake_02.Start && !SmallCallHandshake_02.Request)
                                    {
                                        // As for slot 01, clearing both bits drops Receive and
                                        // Complete and republishes SmallCALL each turn while
                                        // LineNo is positive.
                                        SmallCallHandshake_02.Receive = false;
                                        SmallCallHandshake_02.Complete = false;
                                        Handshake ack = new Handshake();
                                        ack.LineNo = SmallCallHandshake_02.LineNo;
                                        ack.WorkOrderNo = SmallCallHandshake_02.WorkOrderNo;
                                        ack.FormulaCode = SmallCallHandshake_02.FormulaCode;
                                        ack.DischargeLineNo = SmallCallHandshake_02.DischargeLineNo;
                                        ack.Receive = SmallCallHandshake_02.Receive;
                                        ack.Complete = SmallCallHandshake_02.Complete;
                                        string AckStr = JsonConvert.SerializeObject(ack);
                                        if (SmallCallHandshake_02.LineNo > 0)
                                        {
                                            icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, SmallCallHandshake_02.LineNo, "SmallCALL"), AckStr, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                        }
                                    }
                                }
                                callTurnIsSlot01 = !callTurnIsSlot01;
                            }
                            System.Threading.Thread.Sleep(1500);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// Starts false, so slot 02 is served first.
        /// </summary>
        bool dischargeTurnIsSlot01 = false;
        /// <summary>
        /// Uses the same turn-taking as SendSmallCallHandshake on a 1 s tick, so each discharge
        /// slot is served every 2 s. Unlike the call loop, an acknowledgement with the current
        /// Receive and Complete is published on every turn while the slot's LineNo is positive.
        /// </summary>
        private void SendSmallDischargeHandshake()
        {
            try
            {
                Task publishTask = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            if (MachineAttribute.SystemButtonRun == SRunEnum.Running)
                            {
                                if (dischargeTurnIsSlot01)
                                {
                                    // Receive and Complete follow the line's Start and Request. A
                                    // mixed state leaves them as they were but is still
                                    // acknowledged.
                                    if (HandshakeDischareComplete_01.Start && HandshakeDischareComplete_01.Request)
                                    {
                                        HandshakeDischareComplete_01.Receive = true;
                                        HandshakeDischareComplete_01.Complete = true;
                                    }
                                    else if (!HandshakeDischareComplete_01.Start && !HandshakeDischareComplete_01.Request)
                                    {
                                        HandshakeDischareComplete_01.Receive = false;
                                        HandshakeDischareComplete_01.Complete = false;
                                    }
                                    // The ack carries LineNo, FormulaCode, DischargeLineNo and the
                                    // two bits. WorkOrderNo and Batch are not sent.
                                    Handshake ack = new Handshake();
                                    ack.LineNo = HandshakeDischareComplete_01.LineNo;
                                    ack.FormulaCode = HandshakeDischareComplete_01.FormulaCode;
                                    ack.DischargeLineNo = HandshakeDischareComplete_01.DischargeLineNo;
                                    ack.Receive = HandshakeDischareComplete_01.Receive;
                                    ack.Complete = HandshakeDischareComplete_01.Complete;
                                    string AckStr = JsonConvert.SerializeObject(ack);
                                    if (HandshakeDischareComplete_01.LineNo > 0)
                                    {
                                        icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, HandshakeDischareComplete_01.LineNo, "SmallDischarge"), AckStr, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                    }
                                }
                                else
                                {
                                    if (HandshakeDischareComplete_02.Start && HandshakeDischareComplete_02.Request)
                                    {
                                        HandshakeDischareComplete_02.Receive = true;
                                        HandshakeDischareComplete_02.Complete = true;
                                    }
                                    else if (!HandshakeDischareComplete_02.Start && !HandshakeDischareComplete_02.Request)
                                    {
                                        HandshakeDischareComplete_02.Receive = false;
                                        HandshakeDischareComplete_02.Complete = false;
                                    }
                                    // Same ack content as slot 01, sent to the line that last
                                    // wrote slot 02.
                                    Handshake ack = new Handshake();
                                    ack.LineNo = HandshakeDischareComplete_02.LineNo;
                                    ack.FormulaCode = HandshakeDischareComplete_02.FormulaCode;
                                    ack.DischargeLineNo = HandshakeDischareComplete_02.DischargeLineNo;
                                    ack.Receive = HandshakeDischareComplete_02.Receive;
                                    ack.Complete = HandshakeDischareComplete_02.Complete;
                                    string AckStr = JsonConvert.SerializeObject(ack);
                                    if (HandshakeDischareComplete_02.LineNo > 0)
                                    {
                                        icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, HandshakeDischareComplete_02.LineNo, "SmallDischarge"), AckStr, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                    }
                                }
                                dischargeTurnIsSlot01 = !dischargeTurnIsSlot01;
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }
        /// <summary>
        /// Starts false, so reset slot 02 is served first.
        /// </summary>
        bool resetTurnIsSlot01 = false;
        /// <summary>
        /// Uses the same 1 s turn-taking as the discharge loop, for the reset slots. Receive and
        /// Complete rise once per request and fall when the line clears both bits. An ack with
        /// LineNo and the two bits goes out on every turn while LineNo is positive.
        /// </summary>
        private void SendSmallResetHandshake()
        {
            try
            {
                Task publishTask = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            if (MachineAttribute.SystemButtonRun == SRunEnum.Running)
                            {
                                if (resetTurnIsSlot01)
                                {
                                    if (HandshakeReset_01.Start && HandshakeReset_01.Request)
                                    {
                                        if (!HandshakeReset_01.Receive && !HandshakeReset_01.Complete)
                                        {
                                            HandshakeReset_01.Receive = true;
                                            HandshakeReset_01.Complete = true;
                                        }
                                    }
                                    else if (!HandshakeReset_01.Start && !HandshakeReset_01.Request)
                                    {
                                        HandshakeReset_01.Receive = false;
                                        HandshakeReset_01.Complete = false;
                                    }
                                    Handshake ack = new Handshake();
                                    ack.LineNo = HandshakeReset_01.LineNo;
                                    ack.Receive = HandshakeReset_01.Receive;
                                    ack.Complete = HandshakeReset_01.Complete;
                                    string AckStr = JsonConvert.SerializeObject(ack);
                                    if (HandshakeReset_01.LineNo > 0)
                                    {
                                        icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, HandshakeReset_01.LineNo, "SmallReset"), AckStr, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                    }
                                }
                                else
                                {
                                    if (HandshakeReset_02.Start && HandshakeReset_02.Request)
                                    {
                                        if (!HandshakeReset_02.Receive && !HandshakeReset_02.Complete)
                                        {
                                            HandshakeReset_02.Receive = true;
                                            HandshakeReset_02.Complete = true;
                                        }
                                    }
                                    else if (!HandshakeReset_02.Start && !HandshakeReset_02.Request)
                                    {
                                        HandshakeReset_02.Receive = false;
                                        HandshakeReset_02.Complete = false;
                                    }
                                    Handshake ack = new Handshake();
                                    ack.LineNo = HandshakeReset_02.LineNo;
                                    ack.Receive = HandshakeReset_02.Receive;
                                    ack.Complete = HandshakeReset_02.Complete;
                                    string AckStr = JsonConvert.SerializeObject(ack);
                                    if (HandshakeReset_02.LineNo > 0)
                                    {
                                        icmqtt.Publish(string.Format(SmallMQTTSetting.PubTopic, HandshakeReset_02.LineNo, "SmallReset"), AckStr, Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                                    }
                                }
                                resetTurnIsSlot01 = !resetTurnIsSlot01;
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
                    }
                });
                publishTask.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        /// <summary>
        /// A completed call changes nothing here. The call's effect is the SmallReady publish in
        /// SendSmallCallHandshake.
        /// </summary>
        private void SmallCallHandshake_HandshakeComplete()
        {
        }

        private void HandshakeDischareComplete_01_HandshakeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("1线小料 排料完成");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Small");
                HandshakeDischareComplete_01.DischargeLineNo = 0;
                HandshakeDischareComplete_01.FormulaCode = "";
                MiddleWorkOrder.Dispose();
                // Every AwaitDischarge order is marked Done, not only one from this slot's line;
                // ScaleDischargeRun keeps at most one in that state.
                ListWorkOrders.ForEach(w =>
                {
                    if (w.WoState == WorkOrderStateEnum.AwaitDischarge)
                    {
                        w.WoState = WorkOrderStateEnum.Done;
                    }
                });
                arrLog = new ArrayList();
                arrLog.Add(string.Format("1线工单号{0},1线批次{1}", HandshakeDischareComplete_01.WorkOrderNo, HandshakeDischareComplete_01.Batch));
                Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Small");
                // Removal matches WorkOrderNo and LineNo only. The batch is logged above but not
                // compared, and a Done order with another number or line stays in the queue.
                ListWorkOrders.RemoveAll(w => w.WoState == WorkOrderStateEnum.Done && w.WorkOrderNo == HandshakeDischareComplete_01.WorkOrderNo && w.LineNo == HandshakeDischareComplete_01.LineNo);
                // With no order in AwaitDischarge, a Discharge order that ScaleDischargeRun held
                // back now starts discharging.
                ScaleDischargeRun();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        private void HandshakeDischareComplete_02_HandshakeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("2线小料 排料完成");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Small");
                HandshakeDischareComplete_02.DischargeLineNo = 0;
                HandshakeDischareComplete_02.FormulaCode = "";
                MiddleWorkOrder.Dispose();
                ListWorkOrders.ForEach(w =>
                {
                    if (w.WoState == WorkOrderStateEnum.AwaitDischarge)
                    {
                        w.WoState = WorkOrderStateEnum.Done;
                    }
                });
                arrLog = new ArrayList();
                arrLog.Add(string.Format("2线工单号{0},2线批次{1}", HandshakeDischareComplete_02.WorkOrderNo, HandshakeDischareComplete_02.Batch));
                Common.Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Small");
                ListWorkOrders.RemoveAll(w => w.WoState == WorkOrderStateEnum.Done && w.WorkOrderNo == HandshakeDischareComplete_02.WorkOrderNo && w.LineNo == HandshakeDischareComplete_02.LineNo);
                ScaleDischargeRun();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        private void HandshakeReset_01_HandshakeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("1线复归");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Small");
                if (ListWorkOrders.Count() == 0)
                    Restart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        private void HandshakeReset_02_HandshakeComplete()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("2线复归");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.PROCESS, "Small");
                if (ListWorkOrders.Count() == 0)
                    Restart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYS_FATAL);
            }
        }

        #endregion MQTT

    }
}
