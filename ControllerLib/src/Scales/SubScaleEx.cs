/*
 * Connects one scale to a PLC over an OPC UA session and runs its formula download, weighing
 * readout and alarm and status tracking. When the session reports a connection, it subscribes to
 * the alarm and real-time tags and builds the formula handshake, the formula and weighing-data
 * groups, and the auto/manual and reset groups, then resets the reset tags. A formula download is
 * a chain of handshake events: PLC request seen, PC receive flag ON, OnSendFormula raised,
 * FormulaWrite, Request OFF, receive flag OFF. FormulaWrite and GetWeighing each allow one
 * operation at a time through a flag and a 5-unit countdown, and they retry on failure or timeout.
 * Weighing results are scaled into the formula steps, saved as records in the background, and
 * advance the batch counter.
 */
using Common;
using ControllerDAL;
using ControllerLib.Business.Component;
using ControllerLib.Business.Model;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using Opc.Ua.Reference.Client.Handshake;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 子磅秤
    /// </summary>
    public class SubScaleEx
    {
        #region 变量
        /// <summary>
        /// Shared buffer for log messages. Each logging step replaces it with a new ArrayList
        /// before adding its text, and both the event handlers and the background tasks use it.
        /// </summary>
        private ArrayList arrLog;
        #region Language
        /// <summary>
        /// 语言字典
        /// </summary>
        private Dictionary<string, Hashtable> LanguageDic;
        #endregion
        #region System Config
        /// <summary>
        /// 系统设置
        /// </summary>
        private Dictionary<string, string> systemConfig;
        #endregion
        /// <summary>
        /// OPC Session
        /// </summary>
        private IOpcuaSession OpcuaSession;
        /// <summary>
        /// 磅秤状态订阅组
        /// </summary>
        private IOpcuaSubscription OpcuaHandshakeScalesSubscription;
        /// <summary>
        /// 警告信息订阅组
        /// </summary>
        private IOpcuaSubscription[] OpcuaAlarmScalesSubscription;
        /// <summary>
        /// 配方握手
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeFormula;
        /// <summary>
        /// 磅秤配方组
        /// </summary>
        private IOpcuaGroup OpcuaGroupFormula;
        /// <summary>
        /// 磅秤配方写入超时时间5秒
        /// </summary>
        private Dountdown DountdownFormula;
        /// <summary>
        /// 称量数据组
        /// </summary>
        public IOpcuaGroup OpcuaGroupDataUpload;
        /// <summary>
        /// 称量数据超时时间5秒
        /// </summary>
        protected Dountdown DountdownWeighing;
        /// <summary>
        /// 自动手动组
        /// </summary>
        private IOpcuaGroup OpcGroupAM;
        /// <summary>
        /// 复位
        /// </summary>
        private IOpcuaGroup OpcGroupReset;
        /// <summary>
        /// 称量记录数据访问/控制层接口
        /// </summary>
        protected WeighingRecord dboWeighingRecord;
        /// <summary>
        /// 系统日志数据访问/控制层接口
        /// </summary>
        protected SysAlarmLog dboSysAlarmLog;
        /// <summary>
        /// 磅秤配方写入成功后 PLC 开始下料
        /// </summary>
        public HandshakeValue WeighingHandshakeValue;
        /// <summary>
        /// 配方可写入
        /// </summary>
        private bool isFormulaWrite = true;
        /// <summary>
        /// 称量数据可读取
        /// </summary>
        protected bool isWeighingRead = true;
        #endregion
        #region 属性
        /// <summary>
        /// 磅秤属性
        /// </summary>
        public ScaleAttribute ScaleProperty { get; set; }
        /// <summary>
        /// 系统状态
        /// </summary>
        public SystemState SystemState { get; set; }
        /// <summary>
        /// OPC 配置
        /// </summary>
        private IOpcuaConfig OPCConfig { get; set; }
        /// <summary>
        /// OPC 协议设备
        /// </summary>
        private Server OpcServer { get; set; }
        /// <summary>
        /// 称量段
        /// </summary>
        public SectionFormulaModel MeasuringSection { get; set; }
        /// <summary>
        /// 警告全局状态
        /// </summary>
        public StateValueModel AlarmStateValue { get; set; }
        /// <summary>
        /// 警告状态,用于控制警告模块内容
        /// </summary>
        public StateValueModel[] AlarmStateValues { get; set; }
        #endregion
        #region 外部事件
        /// <summary>
        /// 异常警告
        /// </summary>
        public event MixerAlarmEventArgs OnAlarm;
        /// <summary>
        /// 下发配方
        /// </summary>
        public event ScaleActionEventArgs OnSendFormula;
        #endregion
        #region 构造函数
        /// <summary>
        /// 默认构造
        /// </summary>
        public SubScaleEx(Dictionary<string, string> systemConfig, ScaleAttribute ScaleProperty, IOpcuaConfig OPCConfig, Server OpcServer, Dictionary<string, Hashtable> LanguageDic)
        {
            // Any exception in construction is logged and swallowed, so fields assigned after the
            // failing step stay null, possibly including the session.
            try
            {
                this.LanguageDic = LanguageDic;
                this.systemConfig = systemConfig;
                // A connection string needs both keys: "connstring" is a format string whose {0}
                // receives DBIP and {1} receives 15. If either key is missing, both data access
                // objects fall back to their parameterless constructors.
                if (systemConfig.ContainsKey("connstring")&&systemConfig.ContainsKey("DBIP"))
                {
                    dboWeighingRecord = new WeighingRecord(string.Format(systemConfig["connstring"], systemConfig["DBIP"],15));
                    dboSysAlarmLog=new SysAlarmLog(string.Format(systemConfig["connstring"],systemConfig["DBIP"],15));
                }
                else
                {
                    dboWeighingRecord=new WeighingRecord() ;
                    dboSysAlarmLog=new SysAlarmLog();
                }
                // MeasuringSection starts empty. FormulaWrite and the weighing read handler both
                // read it, so whatever it holds when they run decides what is written to the PLC
                // and what is recorded.
                this.ScaleProperty = ScaleProperty;
                SystemState = new SystemState();
                MeasuringSection = new SectionFormulaModel();

                // The aggregate alarm state uses index 0 and the children use indices from 1. With
                // the array sized to one, there is a single child with index 1.
                AlarmStateValue = new StateValueModel(0);
                AlarmStateValues = new StateValueModel[1];
                for (int i = 0; i < AlarmStateValues.Count(); i++)
                {
                    AlarmStateValues[i] = new StateValueModel(i + 1);
                    // Each child change recomputes the aggregate in Alarm_ValueChange.
                    AlarmStateValues[i].ValueChange += Alarm_ValueChange;
                }
                // OpcServer and OPCConfig are set before the session is created because every Init
                // method called from ConnectComplete reads OpcServer.Groups.
                this.OpcServer = OpcServer;
                this.OPCConfig = OPCConfig;
                // CommType 0 selects the ZJ session, and any other value selects OpcuaSession,
                // which also receives the scale type name. The same CommType test picks the
                // matching subscription and handshake types later, so all of them fit the session
                // type.
                if (OpcServer.CommType == 0)
                {
                    OpcuaSession = new ZJSession(OPCConfig, OpcServer);
                    // The handler is attached before Create, so a completion raised during Create
                    // still triggers the setup.
                    OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                    OpcuaSession.Create();
                }
                else
                {
                    OpcuaSession = new OpcuaSession(OPCConfig, OpcServer, this.ScaleProperty.ScaleType.ToString());
                    OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                    OpcuaSession.Create();
                }
                
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        #endregion
        #region Session
        /// <summary>
        /// Session连接完成
        /// </summary>
        private void OpcuaSession_ConnectComplete(bool Status)
        {
            // Runs on every ConnectComplete whatever Status is, and each run builds a new
            // HandshakeValue, new subscriptions and new groups. WeighingHandshakeValue is created
            // first because the real-time handler writes to it for ClientHandle 11.
            try
            {
                WeighingHandshakeValue = new HandshakeValue();
                WeighingHandshakeValue.ValueChange += WeighingHandshakeValue_ValueChange;
                //初始化警告订阅
                InitAlarmSubscription();
                //初始化状态订阅
                InitHandshakeSubscription();
                //磅秤配方写入握手
                InitLoadHandshakeFormula();
                //初始化磅秤配方写入
                InitLoadFormula();
                //初始化磅秤称量数据读取
                InitLoadDataUpload();
                // AM and Reset groups are found by name. If either is missing, FirstOrDefault
                // returns null and the .Items access throws; the catch logs it and the remaining
                // steps, including Restart, are skipped.
                OpcGroupAM = OpcuaSession.CreateGroup(OpcServer.Groups.Where(g => g.Name == "AM").FirstOrDefault().Items, "AM");
                OpcGroupAM.AsyncWriteComplete += OpcGroupAM_AsyncWriteComplete;
                OpcGroupReset = OpcuaSession.CreateGroup(OpcServer.Groups.Where(g => g.Name == "Reset").FirstOrDefault().Items, "Reset");
                OpcGroupReset.AsyncWriteComplete += OpcGroupReset_AsyncWriteComplete;
                // Restart runs last because it needs OpcGroupReset to exist.
                Restart();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }

        #region 警告
        /// <summary>
        /// 初始化警告订阅
        /// </summary>
        private void InitAlarmSubscription()
        {
            try
            {
                // With a null OpcServer, or no group named "Alarm" with Num 1, or a null item
                // list, no alarm subscription is created and OpcuaAlarmScalesSubscription keeps
                // its old value (null on the first connect).
                if (OpcServer != null)
                {
                    var AlarmGroup = OpcServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (AlarmGroup != null && AlarmGroup.Items != null)
                    {

                        List<List<Item>> ItemValues = new List<List<Item>>();
                        // Alarm items are split into chunks of 100, with one subscription per
                        // chunk. Take(sliceEnd).Skip(i) selects items i to sliceEnd-1; for 250
                        // items the chunks are 0–99, 100–199 and 200–249, which gives three
                        // subscriptions.
                        int sliceEnd = 100;
                        for (int i = 0; i < AlarmGroup.Items.Count(); i += 100)
                        {
                            ItemValues.Add(AlarmGroup.Items.Take(sliceEnd).Skip(i).ToList());
                            sliceEnd += 100;
                        }
                        // The array is sized to the chunk count, so an empty item list gives an
                        // empty array.
                        OpcuaAlarmScalesSubscription = new IOpcuaSubscription[ItemValues.Count()];
                        for (int i = 0; i < OpcuaAlarmScalesSubscription.Length; i++)
                        {
                            if (OpcServer.CommType == 0)
                            {
                                // Every chunk subscription reports to DataChangeAlarmSubscription
                                // under the name "Alarm".
                                OpcuaAlarmScalesSubscription[i] = new ZJSubscription(OpcuaSession, ItemValues[i], "Alarm", DataChangeAlarmSubscription);
                            }
                            else
                            {
                                OpcuaAlarmScalesSubscription[i] = new OpcuaSubscription(OpcuaSession, ItemValues[i], "Alarm", DataChangeAlarmSubscription);
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 警告信息值改变
        /// </summary>
        /// <param name="values">改变的线圈号</param>
        private void DataChangeAlarmSubscription(Item[] values, object requestHandle)
        {
            // Passes each changed alarm item whose ResultID is true to OnAlarm unchanged. Failed
            // items are dropped, and the item's value is not interpreted here.
            try
            {
                foreach (var value in values)
                {
                    if (value.ResultID)
                    {
                        OnAlarm?.Invoke(value);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        #endregion
        #region 状态订阅
        /// <summary>
        /// 初始化状态订阅
        /// </summary>
        private void InitHandshakeSubscription()
        {
            try
            {
                if (OpcServer != null)
                {
                    // Only the first group named "RealTime" is used. All its items go into one
                    // subscription named after the scale type plus "Handshake".
                    var ScaleHandshakeGroup = OpcServer.Groups.Where(n => n.Name == "RealTime").FirstOrDefault();
                    if (ScaleHandshakeGroup != null && ScaleHandshakeGroup.Items != null)
                    {
                        if (OpcServer.CommType == 0)
                        {
                            OpcuaHandshakeScalesSubscription = new ZJSubscription(OpcuaSession, ScaleHandshakeGroup.Items, ScaleProperty.ScaleType.ToString() + "Handshake", DataChangeHandshakeSubscription);
                        }
                        else
                        {
                            OpcuaHandshakeScalesSubscription = new OpcuaSubscription(OpcuaSession, ScaleHandshakeGroup.Items, ScaleProperty.ScaleType.ToString() + "Handshake", DataChangeHandshakeSubscription);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 状态信息值改变
        /// </summary>
        /// <param name="values">改变的线圈号</param>
        private void DataChangeHandshakeSubscription(Item[] values, object requestHandle)
        {
            // Dispatches each changed item on ClientHandle. Items with a false ResultID and
            // handles not listed below are ignored. The unboxing casts need Value to be boxed as
            // exactly the target type (short, int or bool); any other type throws, and the catch
            // then skips the rest of that batch.
            try
            {
                foreach (var value in values)
                {
                    if (value.ResultID)
                    {
                        switch (value.ClientHandle)
                        {
                            case 1:
                                // Byte 1 means the raw value is a short and any other Byte means
                                // an int. The raw value is divided by 10^DecimalDigit; for
                                // example, raw 12345 with DecimalDigit 2 gives 123.45.
                                if (value.Byte == 1)
                                {
                                    ScaleProperty.ScaleValue = double.Parse(((short)value.Value / Math.Pow(10, (double)value.DecimalDigit)).ToString());
                                }
                                else
                                {
                                    ScaleProperty.ScaleValue = double.Parse(((int)value.Value / Math.Pow(10, (double)value.DecimalDigit)).ToString());
                                }

                                break;
                            case 2:
                                // Same scaling as handle 1, stored as WeighingValue.
                                if (value.Byte == 1)
                                {
                                    ScaleProperty.WeighingValue = double.Parse(((short)value.Value / Math.Pow(10, (double)value.DecimalDigit)).ToString());
                                }
                                else
                                {
                                    ScaleProperty.WeighingValue = double.Parse(((int)value.Value / Math.Pow(10, (double)value.DecimalDigit)).ToString());
                                }
                                break;
                            case 4:
                                // Handles 4 and 5 hold the auto and manual flags that AM() reads
                                // and toggles.
                                SystemState.Auto = (bool)value.Value;
                                break;
                            case 5:
                                SystemState.Manual = (bool)value.Value;
                                break;
                            case 10:
                                ScaleProperty.FeedValve = (bool)value.Value;
                                break;
                            case 11:
                                // Discharge is also copied into
                                // WeighingHandshakeValue.SinglePoint, the object whose ValueChange
                                // is handled by WeighingHandshakeValue_ValueChange to stamp a
                                // step's start time.
                                ScaleProperty.Discharge = (bool)value.Value;
                                WeighingHandshakeValue.SinglePoint = (bool)value.Value;
                                break;
                            case 21:
                                ScaleProperty.HighLevel = (bool)value.Value;
                                break;
                            case 201:
                                // Handles 201–204 copy the PLC's Start, Request, Receive and
                                // Complete points into the formula handshake object. Before
                                // InitLoadHandshakeFormula has run, PLCRequestHandshakeFormula is
                                // null, and these cases throw into the catch.
                                PLCRequestHandshakeFormula.handshakeValue.Start = (bool)value.Value;
                                break;
                            case 202:
                                PLCRequestHandshakeFormula.handshakeValue.Request = (bool)value.Value;
                                break;
                            case 203:
                                PLCRequestHandshakeFormula.handshakeValue.Receive = (bool)value.Value;
                                break;
                            case 204:
                                PLCRequestHandshakeFormula.handshakeValue.Complete = (bool)value.Value;
                                break;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        #endregion
        /// <summary>
        /// 初始化磅秤配方写入握手
        /// </summary>
        private void InitLoadHandshakeFormula()
        {
            try
            {
                // The handshake is built from the group named "FormulaHandshake", with the ZJ
                // variant for CommType 0.
                if (OpcServer.CommType == 0)
                {
                    PLCRequestHandshakeFormula = new ZJPLCRepuestHandshake(OpcuaSession, OpcServer.Groups.Where(n => n.Name == "FormulaHandshake").FirstOrDefault());
                }
                else
                {
                    PLCRequestHandshakeFormula = new PLCRepuestHandshake(OpcuaSession, OpcServer.Groups.Where(n => n.Name == "FormulaHandshake").FirstOrDefault());
                }
                // These four handlers form the download sequence: DeviceActionComplete writes
                // receive ON; ReceiveONComplete raises OnSendFormula; after a successful formula
                // write, GetRequestOFF leads to RequestOFFComplete, which writes receive OFF;
                // ReceiveOFFComplete ends the cycle.
                PLCRequestHandshakeFormula.DeviceActionComplete += PLCRequestHandshakeFormula_DeviceActionComplete;
                PLCRequestHandshakeFormula.ReceiveONComplete += PLCRequestHandshakeFormula_ReceiveONComplete;
                PLCRequestHandshakeFormula.RequestOFFComplete += PLCRequestHandshakeFormula_RequestOFFComplete;
                PLCRequestHandshakeFormula.ReceiveOFFComplete += PLCRequestHandshakeFormula_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 磅秤配方读取PLC 状态成功
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PLCRequestHandshakeFormula_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            // First step of the handshake. It logs that the PLC download points are ON, then
            // starts writing the PC receive flag as true.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC 配方下载点位同时ON");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 配方交握 TRUE");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                PLCRequestHandshakeFormula.ReceiveCompleteON();
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 磅秤配方写 Receive On 成功,写入配方
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PLCRequestHandshakeFormula_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            // The receive flag is now ON. The handshake only raises OnSendFormula with this
            // scale's properties here and does not call FormulaWrite, so the formula is written
            // only if a subscriber starts it.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 配方下载信号开始写入 True 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());

                OnSendFormula?.Invoke(ScaleProperty);
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 磅秤配方读 Request Off完成
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PLCRequestHandshakeFormula_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            // The PLC has dropped its request after a successful formula write, so the PC receive
            // flag is written OFF.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 配方下载 Requst OFF Complete,开始写入PC 配方交握OFF");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                PLCRequestHandshakeFormula.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }

        /// <summary>
        /// Last step of the download handshake. It only logs that receive OFF was written.
        /// </summary>
        private void PLCRequestHandshakeFormula_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 配方下载信号开始写入 False 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
            }
            catch (Exception ex)
            {

                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 磅秤
        /// </summary>
        private void InitLoadFormula()
        {
            // The formula group is looked up by name "Formula". A missing group passes null to
            // CreateGroup, and the line after it then fails. The countdown of 5 bounds each write,
            // and its expiry retries through DountdownFormula_TimeElapsedComplete.
            try
            {
                OpcuaGroupFormula = OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "Formula").FirstOrDefault());
                OpcuaGroupFormula.AsyncWriteComplete += OpcuaGroupFormula_AsyncWriteComplete;
                DountdownFormula = new Dountdown(5);
                DountdownFormula.TimeElapsedComplete += DountdownFormula_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// Fills the formula group from MeasuringSection and writes it on a background task. It
        /// returns after logging if a previous write is still waiting for its completion or
        /// timeout.
        /// </summary>
        public void FormulaWrite()
        {
            try
            {
                if (!isFormulaWrite)
                {
                    arrLog = new ArrayList();
                    arrLog.Add($"写入配方过程中........");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                    return;
                }
                // Typed zeros make each item's value a boxed Int16 or Int32 that matches the tag
                // width. Items with any other Byte keep their previous value and priority.
                short zeroShort = 0;
                Int32 zeroInt = 0;

                foreach (var item in OpcuaGroupFormula.Items)
                {
                    // Every formula item with Byte 1 is first set to a short zero and every item
                    // with Byte 2 to an Int32 zero. The per-step loops below then overwrite the
                    // items they match.
                    switch (item.Byte)
                    {
                        case 1:
                            item.Value = zeroShort;
                            item.WritePriority = 1;
                            break;
                        case 2:
                            item.Value = zeroInt;
                            item.WritePriority = 1;
                            break;
                    }

                }
                // With no section or no detail list, only the zeros set above are written, which
                // clears every Byte 1 and Byte 2 formula tag.
                if (MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                {
                    // Steps are taken in Sequence order. For each parameter name, a step matches
                    // the first tag whose ServerHandle equals its Sequence, and break stops at
                    // that tag, so later tags with the same name and handle are left at zero.
                    foreach (FormulaDetailModel step in (from s in MeasuringSection.FormulaDetailModels orderby s.Sequence select s))
                    {
                        foreach (var TagItem in OpcuaGroupFormula.Items.Where(t => t.Name == "SetValue"))
                        {
                            if (step.Sequence == TagItem.ServerHandle)
                            {
                                if (TagItem.Byte == 1)
                                {
                                    // The decimal value is scaled by 10^DecimalDigit and floored:
                                    // SetValue 12.345 with DecimalDigit 2 gives 1234.5, then 1234,
                                    // and -1.5 with 0 digits gives -2. A result outside the Int16
                                    // or Int32 range throws OverflowException (400.00 at 2 digits
                                    // is 40000 > 32767), and the outer catch then logs it and no
                                    // write starts.
                                    TagItem.Value = (Int16)Math.Floor(step.SetValue * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                else
                                {
                                    TagItem.Value = (Int32)Math.Floor(step.SetValue * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // Same match and scaling as SetValue, applied to the step's Speed.
                        foreach (var TagItem in OpcuaGroupFormula.Items.Where(t => t.Name == "Speed"))
                        {
                            if (step.Sequence == TagItem.ServerHandle)
                            {
                                if (TagItem.Byte == 1)
                                {
                                    TagItem.Value = (Int16)Math.Floor(step.Speed * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                else
                                {
                                    TagItem.Value = (Int32)Math.Floor(step.Speed * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // Same pattern for Drop.
                        foreach (var TagItem in OpcuaGroupFormula.Items.Where(t => t.Name == "Drop"))
                        {
                            if (step.Sequence == TagItem.ServerHandle)
                            {
                                if (TagItem.Byte == 1)
                                {
                                    TagItem.Value = (Int16)Math.Floor(step.Drop * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                else
                                {
                                    TagItem.Value = (Int32)Math.Floor(step.Drop * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // The "Stop" tags take the step's StopValue, with the same scaling.
                        foreach (var TagItem in OpcuaGroupFormula.Items.Where(t => t.Name == "Stop"))
                        {
                            if (step.Sequence == TagItem.ServerHandle)
                            {
                                if (TagItem.Byte == 1)
                                {
                                    TagItem.Value = (Int16)Math.Floor(step.StopValue * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                else
                                {
                                    TagItem.Value = (Int32)Math.Floor(step.StopValue * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // Same pattern for the lower tolerance, OverproofDown.
                        foreach (var TagItem in OpcuaGroupFormula.Items.Where(t => t.Name == "OverproofDown"))
                        {
                            if (step.Sequence == TagItem.ServerHandle)
                            {
                                if (TagItem.Byte == 1)
                                {
                                    TagItem.Value = (Int16)Math.Floor(step.OverproofDown * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                else
                                {
                                    TagItem.Value = (Int32)Math.Floor(step.OverproofDown * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // Same pattern for the upper tolerance, OverproofUp.
                        foreach (var TagItem in OpcuaGroupFormula.Items.Where(t => t.Name == "OverproofUp"))
                        {
                            if (step.Sequence == TagItem.ServerHandle)
                            {
                                if (TagItem.Byte == 1)
                                {
                                    TagItem.Value = (Int16)Math.Floor(step.OverproofUp * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                else
                                {
                                    TagItem.Value = (Int32)Math.Floor(step.OverproofUp * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // Same pattern for Inch, the last parameter written per step.
                        foreach (var TagItem in OpcuaGroupFormula.Items.Where(t => t.Name == "Inch"))
                        {
                            if (step.Sequence == TagItem.ServerHandle)
                            {
                                if (TagItem.Byte == 1)
                                {
                                    TagItem.Value = (Int16)Math.Floor(step.Inch * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                else
                                {
                                    TagItem.Value = (Int32)Math.Floor(step.Inch * (decimal)Math.Pow(10, TagItem.DecimalDigit));
                                }
                                break;
                            }
                        }
                        // One log line per step records all of its values, the work order and the
                        // current batch, before anything is written.
                        arrLog = new ArrayList();
                        arrLog.Add($"磅秤:{step.ScaleNo},下料顺序号：{step.Sequence},管道号:{step.ConduitNo},设置值:{step.SetValue}，一段变速:{step.Speed},落差:{step.Drop}，停止重量:{step.StopValue},允差下限:{step.OverproofDown},允差上限:{step.OverproofUp},寸动:{step.Inch},原料区号:{step.AreaNo},桶号:{step.BucketNo+ "PLC:" + step.BarrelNo},工单编号:{MeasuringSection.WorkOrderNo},批次:{MeasuringSection.CurrentBatch} send");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssued, ScaleProperty.ScaleType.ToString());
                    }
                }
                // The write runs on a thread-pool task, so FormulaWrite returns as soon as the
                // task starts. The busy flag is cleared and the countdown started inside the task,
                // just before AsyncWrite.
                Task task = new Task(() =>
               {
                   try
                   {
                       arrLog = new ArrayList();
                       arrLog.Add("开始写入配方数据");
                       Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                       isFormulaWrite = false;
                       // The countdown starts before the write request, so the timeout covers the
                       // whole round trip. The write completion handler stops it.
                       DountdownFormula.Start();

                       // All formula items, including the zeroed ones, go in one write request
                       // with handle 0.
                       OpcuaGroupFormula.AsyncWrite(OpcuaGroupFormula.Items.ToArray(), 0);


                       // This logs when AsyncWrite returns. The outcome arrives later in
                       // OpcuaGroupFormula_AsyncWriteComplete.
                       arrLog = new ArrayList();
                       arrLog.Add("写入配方数据结束");
                       Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                   }
                   catch (Exception ex)
                   {
                       Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
                   }
               });
                task.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 磅秤配方写入完成
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        private void OpcuaGroupFormula_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            // The flag is reset and the countdown stopped first, so the retry below passes the
            // guard in FormulaWrite and the timeout does not start a second retry.
            try
            {
                isFormulaWrite = true;
                DountdownFormula.Stop();
                //状态失败数量
                if (ItemValues.Where(b => !(b.ResultID)).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("配方写入成功,开始获取配方下载 PLC Request OFF");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                    // Moves the handshake to its next step, which waits for the PLC to drop
                    // Request.
                    PLCRequestHandshakeFormula.GetRequestOFF();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入配方详细资料失败,重写写配方");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                    arrLog = new ArrayList();
                    // Each item's NodeId and StatusCode is logged, then FormulaWrite rebuilds and
                    // rewrites the whole formula. Nothing limits the number of retries.
                    foreach (var itemValue in ItemValues)
                    {
                        arrLog.Add(string.Format("{0},{1}", itemValue.NodeId, itemValue.StatusCode));
                    }
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Stablizer, ScaleProperty.ScaleType.ToString());
                    FormulaWrite();
                }

            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 写入配方超时
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        private void DountdownFormula_TimeElapsedComplete(object[] ActionEventArgs)
        {
            // Runs when no write completion arrived within the countdown. Clearing the flag lets
            // the retry through the guard. If the late completion still arrives, it stops the
            // countdown again and may retry or continue the handshake on its own.
            try
            {
                isFormulaWrite = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 写入配方详细资料失败,重写写配方,写入超时");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                FormulaWrite();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// The group named "ConduitWeighing" holds the per-step weighing results. Its countdown of
        /// 5 bounds each read and retries on expiry.
        /// </summary>
        private void InitLoadDataUpload()
        {
            try
            {
                OpcuaGroupDataUpload = OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "ConduitWeighing").FirstOrDefault());
                OpcuaGroupDataUpload.AsyncReadComplete += OpcuaGroupDataUpload_AsyncReadComplete;
                DountdownWeighing = new Dountdown(5);
                DountdownWeighing.TimeElapsedComplete += DountdownWeighing_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 开始获取称量数据
        /// </summary>
        public void GetWeighing()
        {
            // Same one-at-a-time guard as FormulaWrite, using isWeighingRead.
            try
            {
                if (!isWeighingRead)
                {
                    arrLog = new ArrayList();
                    arrLog.Add($"读取称量数据过程中........");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                    return;
                }
                // The read runs on a thread-pool task. The flag is cleared and the countdown
                // started inside it, before the read request.
                Task task = new Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add($"开始读取称量数据");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                        isWeighingRead = false;
                        DountdownWeighing.Start();
                        // All items are read in one request with handle 0. The results arrive in
                        // OpcuaGroupDataUpload_AsyncReadComplete.
                        OpcuaGroupDataUpload.AsyncRead(OpcuaGroupDataUpload.Items.ToArray(), 0);
                        arrLog = new ArrayList();
                        arrLog.Add("读取称量数据结束");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
                    }
                });
                task.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 称量数据完成
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        public void OpcuaGroupDataUpload_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            // Stops the read timeout and frees the guard before handling the result, so a retry
            // from the failure branch is accepted. A null array counts as failure here, and so
            // does any item with a false ResultID.
            try
            {
                isWeighingRead = true;
                DountdownWeighing.Stop();
                if (ItemValues != null && ItemValues.Where(b => !(b.ResultID)).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取重量成功");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                    if (MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                    {
                        List<WeighingRecordModel> WeighingRecordModels = new List<WeighingRecordModel>();
                        // Steps are taken in Sequence order and each is matched by ServerHandle to
                        // the first Weight, HighSpeed and LowSpeed tag with that handle.
                        foreach (FormulaDetailModel step in (from s in MeasuringSection.FormulaDetailModels orderby s.Sequence select s))
                        {
                            foreach (var TagItem in ItemValues.Where(t => t.Name == "Weight"))
                            {
                                if (step.Sequence == TagItem.ServerHandle)
                                {
                                    // Weight is always unboxed as int, whatever its Byte. For
                                    // example, raw 15025 with DecimalDigit 2 gives 150.25. A step
                                    // with no matching Weight tag keeps its earlier ActualValue.
                                    step.ActualValue = decimal.Parse(((int)TagItem.Value / Math.Pow(10, (double)TagItem.DecimalDigit)).ToString());
                                    break;
                                }
                            }
                            // High-speed feed time is read per step with the same handle matching.
                            foreach (var TagItem in ItemValues.Where(t => t.Name == "HighSpeed"))
                            {
                                if (step.Sequence == TagItem.ServerHandle)
                                {
                                    if (TagItem.Byte == 2)
                                    {
                                        // The scaled time is cut to whole units: raw 125 with
                                        // DecimalDigit 1 gives 12. Here Byte 2 means int and every
                                        // other value means short.
                                        step.HighSpeedTime = (int)(((int)TagItem.Value / Math.Pow(10, (double)TagItem.DecimalDigit)));
                                    }
                                    else
                                    {
                                        step.HighSpeedTime = (int)(((short)TagItem.Value / Math.Pow(10, (double)TagItem.DecimalDigit)));
                                    }
                                    break;
                                }
                            }
                            // Same as HighSpeed, stored in LowSpeedTime, and cut to whole units
                            // the same way.
                            foreach (var TagItem in ItemValues.Where(t => t.Name == "LowSpeed"))
                            {
                                if (step.Sequence == TagItem.ServerHandle)
                                {
                                    if (TagItem.Byte == 2)
                                    {
                                        step.LowSpeedTime = (int)(((int)TagItem.Value / Math.Pow(10, (double)TagItem.DecimalDigit)));
                                    }
                                    else
                                    {
                                        step.LowSpeedTime = (int)(((short)TagItem.Value / Math.Pow(10, (double)TagItem.DecimalDigit)));
                                    }
                                    break;
                                }
                            }
                            // Only steps with a positive weight produce a record, so a step that
                            // weighed 0 is not saved.
                            if (step.ActualValue > 0)
                            {
                                //称量纪录保存
                                WeighingRecordModel WeighingRecordModel = new WeighingRecordModel();
                                WeighingRecordModel.WorkOrderNo = step.WorkOrderNo;
                                WeighingRecordModel.WeighingValue = (double)step.ActualValue;
                                // The saved AreaNo is the step's AreaNo plus one.
                                WeighingRecordModel.AreaNo = step.AreaNo + 1;
                                WeighingRecordModel.Batch = MeasuringSection.CurrentBatch;
                                // The record's BucketNo is filled from the step's BarrelNo, not
                                // from its BucketNo.
                                WeighingRecordModel.BucketNo = step.BarrelNo;
                                WeighingRecordModel.ChannelNo = step.ChannelNo;
                                WeighingRecordModel.MaterialNo = step.MaterialNo;
                                WeighingRecordModel.ScaleNo = step.ScaleNo.ToString();
                                WeighingRecordModel.StepNo = MeasuringSection.Section;
                                // A start time more than a year old is replaced by the current
                                // time, and that includes DateTime.MinValue for a step whose start
                                // was never stamped. Both branches use millisecond precision.
                                WeighingRecordModel.StartTime = step.StartTime < DateTime.Now.AddYears(-1) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") : step.StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                WeighingRecordModel.HighSpeedTime = step.HighSpeedTime;
                                WeighingRecordModel.LowSpeedTime = step.LowSpeedTime;
                                // The operator comes from the static MachineAttribute.UserName,
                                // and null becomes an empty string.
                                WeighingRecordModel.OperatorID = MachineAttribute.UserName ?? "";
                                WeighingRecordModels.Add(WeighingRecordModel);
                            }
                        }
                        arrLog = new ArrayList();
                        arrLog.Add($"保存称量纪录");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                        // The records carry the batch number from before the increment below. An
                        // empty list saves nothing.
                        AddWeighingRecord(WeighingRecordModels);
                        // The batch advances only while it is below the total. With Batch 3,
                        // CurrentBatch goes 1→2→3 and then stays at 3 on later reads.
                        if (MeasuringSection.CurrentBatch < MeasuringSection.Batch)
                        {
                            MeasuringSection.CurrentBatch += 1;
                            arrLog = new ArrayList();
                            arrLog.Add($"磅秤批次加 1 ,当前批次{MeasuringSection.CurrentBatch}");
                            Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                        }
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取重量失败，重新获取");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                    // Retries at once, with no limit on attempts.
                    GetWeighing();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 读取称量数据超时
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        protected virtual void DountdownWeighing_TimeElapsedComplete(object[] ActionEventArgs)
        {
            // Can be overridden by subclasses. This version frees the guard and retries the read.
            try
            {
                isWeighingRead = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 读取称量纪录失败,重写读取称量纪录,读取超时");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                GetWeighing();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 配方 OFF ON 变化
        /// </summary>
        /// <param name="AttributeIndex"></param>
        /// <param name="Value"></param>
        public void WeighingHandshakeValue_ValueChange(int AttributeIndex, bool Value)
        {
            // Acts only when the value becomes true. AttributeIndex is overwritten with 1 whatever
            // was passed in, so only the step with Sequence 1 gets its StartTime set to now, and
            // the first match ends the loop.
            try
            {
                if (Value)
                {
                    AttributeIndex = 1;
                    //设置顺序号开始时间
                    if (MeasuringSection != null && MeasuringSection.FormulaDetailModels != null)
                    {
                        foreach (FormulaDetailModel FormulaDetailModel in (from s in MeasuringSection.FormulaDetailModels orderby s.Sequence select s))
                        {
                            if (FormulaDetailModel.Sequence == AttributeIndex)
                            {
                                FormulaDetailModel.StartTime = DateTime.Now;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 警告状态值改变
        /// </summary>
        /// <param name="AttributeIndex"></param>
        /// <param name="Value"></param>
        private void Alarm_ValueChange(int AttributeIndex, bool Value)
        {
            // The aggregate alarm is true when any child state is true and false only when all are
            // false. It is recomputed on every child change.
            try
            {
                var values = AlarmStateValues.Select(v => v.Value).ToArray();
                AlarmStateValue.Value = values.Where(s => s).Count() > 0;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 自动手动
        /// </summary>
        public void AM()
        {
            // Toggles the mode by reading the current Auto flag: ClientHandle 1 receives !Auto and
            // ClientHandle 2 receives Auto. For example, Auto true writes false to handle 1 and
            // true to handle 2. Items with other handles are written with their current values.
            try
            {
                bool AM = SystemState.Auto;
                foreach (Item item in OpcGroupAM.Items)
                {
                    if (item.ClientHandle == 1)
                    {
                        item.Value = !AM;
                    }
                    else if (item.ClientHandle == 2)
                    {
                        item.Value = AM;
                    }
                }
                OpcGroupAM.AsyncWrite(OpcGroupAM.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 自动手动切换完成
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        private void OpcGroupAM_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        /// <summary>
        /// 录入称量数据到数据库
        /// </summary>
        /// <param name="WeighingRecordModels"></param>
        protected void AddWeighingRecord(List<WeighingRecordModel> WeighingRecordModels)
        {
            // An empty list does nothing. Otherwise the insert runs on a BackgroundWorker so the
            // OPC callback thread is not held by the database. Insert errors are logged under the
            // Extruder log type, separate from this class's Stablizer log.
            try
            {
                if (WeighingRecordModels.Count > 0)
                {
                    using (BackgroundWorker Ins = new BackgroundWorker())
                    {
                        Ins.DoWork += (send, args) =>
                        {
                            try
                            {
                                dboWeighingRecord.AddWeighingRecord(WeighingRecordModels, false);
                            }
                            catch (Exception ex)
                            {
                                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Extruder);
                            }
                        };
                        Ins.RunWorkerCompleted += (send, args) =>
                        {
                            Ins.Dispose();
                        };
                        Ins.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        #endregion
        /// <summary>
        /// 系统启动复位
        /// </summary>
        public void Restart()
        {
            // Sets every item in the Reset group to false and writes them all in one request. The
            // completion only logs.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("递减磅点位复位开始");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
                OpcGroupReset.Items.ForEach(v => v.Value = false);
                OpcGroupReset.AsyncWrite(OpcGroupReset.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }

        /// <summary>
        /// Only logs that the reset write finished. The per-item results are not examined.
        /// </summary>
        private void OpcGroupReset_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // requestHandle is unboxed to int, so a null or non-int handle throws and the
                // completion log is skipped.
                int writeHandle = (int)requestHandle;
                arrLog = new ArrayList();
                arrLog.Add("递减磅点位复位完成");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FormulaIssuedSwitch, ScaleProperty.ScaleType.ToString());
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Stablizer);
            }
        }
        #region 事件参数和代理事件
        /// <summary>
        /// Signature of OnAlarm, which receives the raw alarm item that changed.
        /// </summary>
        public delegate void MixerAlarmEventArgs(Item AlarmItem);
        /// <summary>
        /// Signature of OnSendFormula, which receives this scale's ScaleProperty.
        /// </summary>
        public delegate void ScaleActionEventArgs(ScaleAttribute ScaleProperty);
        #endregion
    }
}
