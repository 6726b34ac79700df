/*
 * Runs one batching scale's side of several PLC handshakes over an OPC session and reports each
 * stage through events that carry ScaleProperty. The constructor builds the conduit and alarm
 * state arrays, the weighing-record store and the session. On ConnectComplete, handshakes, groups
 * and two Dountdown timers are created, and RealTime is subscribed last; the subscription callback
 * routes values by ClientHandle. In a cycle, the formula handshake raises OnSendFormula for
 * FormulaWrite. The data-upload handshake then reads weights into MeasuringSection and the work
 * order and saves records. DischargeRun, the check handshake and MiddleDischargeRun finish it.
 */
using Common;
using ControllerLib.Business.Component;
using ControllerLib.Business.Model;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 主线投料秤（本体秤/子秤）：与PLC以OPC组交握，
    /// 计量旗标、配方下载、数据上传（称量纪录）、排料旗标、排料、检重与中间桶排料。
    /// PLC点位（服务器 Num = 秤号）：RealTime 订阅 1 秤值、2 中间桶值、11 排料阀、12 中间桶排料阀、101-112 管道，
    /// 201-204 FormulaHandshake、301-304 DataUpload、501-504 DischargeHandshake、601-604 CheckHandshake、
    /// 701-704 MiddleDischargeHandshake 的 Start/Request/Receive/Complete；
    /// 组 Formula、ConduitWeighing（ServerHandle = 下料顺序号）、MeasurementFlag、DischargeFlag（Name "Line" 为线别）。
    /// </summary>
    public class ScaleEx : IDisposable
    {
        /// <summary>
        /// Shared by WriteLog and FormulaWrite; each replaces it with a new list before adding
        /// messages.
        /// </summary>
        protected ArrayList arrLog;
        /// <summary>
        /// 每个事件都带回本秤的 ScaleProperty
        /// </summary>
        public delegate void ScaleActionEventArgs(ScaleAttribute ScaleProperty);
        public event ScaleActionEventArgs OnSendFormula;
        /// <summary>
        /// Raised after a successful weighing read, once the records have been handed to the
        /// background save and the data-upload Request OFF wait has started.
        /// </summary>
        public event ScaleActionEventArgs OnReceiveData;
        /// <summary>
        /// Raised only after every DischargeFlag item reports success; a failed write is retried
        /// instead.
        /// </summary>
        public event ScaleActionEventArgs OnDischargeFlagComplete;
        /// <summary>
        /// Raised when the discharge handshake completes, but only for a scale without a middle
        /// bucket.
        /// </summary>
        public event ScaleActionEventArgs OnDischargeComplete;
        /// <summary>
        /// Raised when the PC has answered the PLC check handshake with Receive ON.
        /// </summary>
        public event ScaleActionEventArgs OnCheckComplete;
        public event ScaleActionEventArgs OnMiddleDischargeComplete;
        /// <summary>
        /// Raised from the background worker's completion, and only when saving the weighing
        /// records raised no error.
        /// </summary>
        public event ScaleActionEventArgs OnBucketStockChangeComplete;

        protected IOpcuaSession OpcuaSession = null;
        private IOpcuaSubscription OpcuaHandshakeScalesSubscription = null;
        /// <summary>
        /// These handshake objects stay null until the connection completes; the subscription
        /// callback writes into their handshakeValue.
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeFormula;
        public IPLCRepuestHandshake PLCRequestHandshakeDataUpload;
        public IPLCRepuestHandshake PLCRequestHandshakeCheck;
        public IPCRequestHandshake PCRequestHandshakeDischargeRun;
        public IPCRequestHandshake PCRequestHandshakeMiddleDischargeRun;
        private IOpcuaGroup OpcuaGroupFormula = null;
        private IOpcuaGroup OpcuaGroupConduitWeighing = null;
        private IOpcuaGroup OpcuaGroupMeasurementFlag = null;
        private IOpcuaGroup OpcuaGroupDischargeFlag = null;
        /// <summary>
        /// Started with each formula write or weighing read and stopped by the matching completion;
        /// if a timer elapses first, its handler resets the busy flag and retries.
        /// </summary>
        private Dountdown DountdownFormula = null;
        private Dountdown DountdownWeighing = null;

        #region 配料秤属性
        /// <summary>
        /// False while a formula write or weighing read is outstanding; repeated calls return early
        /// until a completion or timeout sets the flag true again.
        /// </summary>
        private bool isFormulaWrite = true;
        private bool isWeighingRead = true;
        public ScaleAttribute ScaleProperty { get; set; }
        /// <summary>
        /// 正在计量的段配方
        /// </summary>
        public SectionFormulaModel MeasuringSection { get; set; }
        /// <summary>
        /// 检重后滞留在中间桶的段配方
        /// </summary>
        public SectionFormulaModel StaySection { get; set; }
        /// <summary>
        /// 当前批次配方（界面），实际值在数据上传时写回
        /// </summary>
        protected WorkOrderModel CurrentWorkOrder { get; set; }
        /// <summary>
        /// 管道状态
        /// </summary>
        public StateValueModel ConduitStateValue { get; set; }
        /// <summary>
        /// Element i holds conduit i+1, which is fed by ClientHandle 101+i and matched against step
        /// Sequence i+1.
        /// </summary>
        public StateValueModel[] ConduitStateValues { get; set; }
        /// <summary>
        /// 报警状态
        /// </summary>
        public StateValueModel AlarmStateValue { get; set; }
        /// <summary>
        /// Twelve alarm states numbered 1 to 12; AlarmStateValue is their OR.
        /// </summary>
        public StateValueModel[] AlarmStateValues { get; set; }
        #endregion

        /// <summary>
        /// Persists weighing records in AddWeighingRecord.
        /// </summary>
        private ControllerDAL.WeighingRecord dboWeighingRecord = null;
        private IOpcuaConfig OPCConfig { get; set; }
        protected Server OpcServer { get; set; }

        public ScaleEx(WorkOrderModel CurrentWorkOrder, Dictionary<string, string> systemConfig, ScaleAttribute ScaleProperty,
                       IOpcuaConfig OPCConfig, Server OpcServer)
        {
            try
            {
                this.CurrentWorkOrder = CurrentWorkOrder;
                this.ScaleProperty = ScaleProperty;
                // 空的段配方：StaySection 为等待计量时表示中间桶空闲
                this.MeasuringSection = new SectionFormulaModel();
                this.StaySection = new SectionFormulaModel();
                // 序号从1开始，与下料顺序号 Sequence 对应
                this.ConduitStateValues = new StateValueModel[12];
                // Aggregate conduit state, recomputed in Conduit_ValueChange as the OR of all
                // twelve.
                this.ConduitStateValue = new StateValueModel(0);
                this.AlarmStateValues = new StateValueModel[12];
                this.AlarmStateValue = new StateValueModel(0);
                // Gives the models numbers 1 to 12; Conduit_ValueChange looks up a formula step
                // whose Sequence equals its AttributeIndex.
                for (int i = 0; i < this.ConduitStateValues.Count(); i++)
                {
                    this.ConduitStateValues[i] = new StateValueModel(i + 1);
                    this.ConduitStateValues[i].ValueChange += Conduit_ValueChange;
                }
                for (int i = 0; i < this.AlarmStateValues.Count(); i++)
                {
                    this.AlarmStateValues[i] = new StateValueModel(i + 1);
                    this.AlarmStateValues[i].ValueChange += Alarm_ValueChange;
                }
                // Both keys must exist; the connstring template is formatted with DBIP as argument
                // {0} and 15 as argument {1}. Otherwise the parameterless WeighingRecord
                // constructor is used.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    dboWeighingRecord = new ControllerDAL.WeighingRecord(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    dboWeighingRecord = new ControllerDAL.WeighingRecord();
                }

                this.OpcServer = OpcServer;
                this.OPCConfig = OPCConfig;
                // CommType 0 selects ZJSession; any other value uses OpcuaSession tagged with the
                // scale type name.
                if (this.OpcServer.CommType == 0)
                {
                    OpcuaSession = new ZJSession(this.OPCConfig, this.OpcServer);
                }
                else
                {
                    OpcuaSession = new OpcuaSession(this.OPCConfig, this.OpcServer, this.ScaleProperty.ScaleType.ToString());
                }
                // The handler is attached before Create, so it is in place whenever the session
                // reports completion.
                OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                OpcuaSession.Create();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 连接后先建交握与组，最后建订阅，订阅回调时交握对象已存在
        /// </summary>
        private void OpcuaSession_ConnectComplete(bool Status)
        {
            try
            {
                // Formula, DataUpload and Check are PLC-initiated handshakes that share the wiring
                // in InitLoadPLCRequest; each supplies its own Receive ON handler.
                PLCRequestHandshakeFormula = InitLoadPLCRequest("FormulaHandshake", PLCRequestHandshakeFormula_ReceiveONComplete);
                PLCRequestHandshakeDataUpload = InitLoadPLCRequest("DataUpload", PLCRequestHandshakeDataUpload_ReceiveONComplete);
                PLCRequestHandshakeCheck = InitLoadPLCRequest("CheckHandshake", PLCRequestHandshakeCheck_ReceiveONComplete);
                // Discharge and middle discharge are PC-initiated: DeviceAction starts them, and
                // DeviceActionComplete fires when they end.
                PCRequestHandshakeDischargeRun = new PCRequestHandshake(OpcuaSession, GetGroup("DischargeHandshake"));
                PCRequestHandshakeDischargeRun.DeviceActionComplete += PCRequestHandshakeDischargeRun_DeviceActionComplete;
                PCRequestHandshakeMiddleDischargeRun = new PCRequestHandshake(OpcuaSession, GetGroup("MiddleDischargeHandshake"));
                PCRequestHandshakeMiddleDischargeRun.DeviceActionComplete += PCRequestHandshakeMiddleDischargeRun_DeviceActionComplete;

                OpcuaGroupFormula = OpcuaSession.CreateGroup(GetGroup("Formula"));
                OpcuaGroupFormula.AsyncWriteComplete += OpcuaGroupFormula_AsyncWriteComplete;
                // Both countdowns are built with the same argument, 5.
                DountdownFormula = new Dountdown(5);
                DountdownFormula.TimeElapsedComplete += DountdownFormula_TimeElapsedComplete;
                OpcuaGroupConduitWeighing = OpcuaSession.CreateGroup(GetGroup("ConduitWeighing"));
                OpcuaGroupConduitWeighing.AsyncReadComplete += OpcuaGroupConduitWeighing_AsyncReadComplete;
                DountdownWeighing = new Dountdown(5);
                DountdownWeighing.TimeElapsedComplete += DountdownWeighing_TimeElapsedComplete;
                OpcuaGroupMeasurementFlag = OpcuaSession.CreateGroup(GetGroup("MeasurementFlag"));
                OpcuaGroupMeasurementFlag.AsyncWriteComplete += OpcuaGroupMeasurementFlag_AsyncWriteComplete;
                // Virtual, so a derived scale can change how the DischargeFlag group is set up and
                // handled.
                InitLoadDischargeFlag(OpcuaSession, GetGroup("DischargeFlag"));

                InitHandshakeSubscription();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// Returns the first group with an exact name match, or null when no group has that name.
        /// </summary>
        private Group GetGroup(string Name)
        {
            return this.OpcServer.Groups.Where(n => n.Name == Name).FirstOrDefault();
        }

        /// <summary>
        /// Wires the standard PLC-request sequence for one group and returns the handshake;
        /// GroupName is used only in log text.
        /// </summary>
        private IPLCRepuestHandshake InitLoadPLCRequest(string GroupName, Opc.Ua.Reference.Client.Event.ReceiveEvent.DeviceActionEventArgs ReceiveONComplete)
        {
            IPLCRepuestHandshake Handshake = new PLCRepuestHandshake(OpcuaSession, GetGroup(GroupName));
            // PLC Request ON → PC Receive ON → ReceiveONComplete；PLC Request OFF → PC Receive OFF
            Handshake.DeviceActionComplete += (ActionEventArgs, requestHandle) =>
            {
                WriteLog(string.Format("PLC {0} 交握点位同时ON,开始写入PC TRUE", GroupName));
                Handshake.ReceiveCompleteON();
            };
            Handshake.ReceiveONComplete += ReceiveONComplete;
            Handshake.RequestOFFComplete += (ActionEventArgs, requestHandle) =>
            {
                WriteLog(string.Format("获取PLC {0} Requst OFF Complete,开始写入PC OFF", GroupName));
                Handshake.ReceiveCompleteOFF();
            };
            Handshake.ReceiveOFFComplete += (ActionEventArgs, requestHandle) => WriteLog(string.Format("PC {0} 信号写入 False 成功", GroupName));
            return Handshake;
        }

        private void InitHandshakeSubscription()
        {
            // If the RealTime group or its Items is missing, no subscription is made, so no live
            // values or handshake states arrive.
            Group group = GetGroup("RealTime");
            if (group != null && group.Items != null)
            {
                if (this.OpcServer.CommType == 0)
                    OpcuaHandshakeScalesSubscription = new ZJSubscription(OpcuaSession, group.Items, this.ScaleProperty.ScaleType.ToString() + "Handshake", DataChangeHandshakeSubscription);
                else
                    OpcuaHandshakeScalesSubscription = new OpcuaSubscription(OpcuaSession, group.Items, this.ScaleProperty.ScaleType.ToString() + "Handshake", DataChangeHandshakeSubscription);
            }
        }

        /// <summary>
        /// 数值点位按 DecimalDigit 缩放
        /// </summary>
        private static double ItemValue(Item item)
        {
            // Divides the raw value by 10 to the power DecimalDigit; for example, raw 12345 with
            // DecimalDigit 2 gives 123.45.
            return System.Convert.ToDouble(item.Value) / Math.Pow(10, item.DecimalDigit);
        }

        private void DataChangeHandshakeSubscription(Item[] values, Object requestHandle)
        {
            // Items with ResultID false are skipped, and each item has its own try, so one bad
            // value does not stop the rest.
            foreach (var item in values.Where(v => v.ResultID))
            {
                try
                {
                    // Handles 1 and 2 are scaled weights and 11 and 12 are valve booleans. Handles
                    // 101 to 112 set conduit states, so handle 105 sets ConduitStateValues[4],
                    // conduit 5. All other handles fall through to the handshake routing.
                    int h = item.ClientHandle;
                    if (h == 1) this.ScaleProperty.ScaleValue = ItemValue(item);//称量值
                    else if (h == 2) this.ScaleProperty.MiddleScaleValue = ItemValue(item);//中间桶称量值
                    else if (h == 11) this.ScaleProperty.DischargeValve = (bool)item.Value;
                    else if (h == 12) this.ScaleProperty.MiddleDischargeValve = (bool)item.Value;
                    else if (h > 100 && h <= 100 + this.ConduitStateValues.Count()) this.ConduitStateValues[h - 101].Value = (bool)item.Value;//管道状态
                    else
                    {
                        // 2xx 配方下载、3xx 数据上传、5xx 排料、6xx 检重、7xx 中间桶排料 的 Start/Request/Receive/Complete
                        HandshakeValue hv = null;
                        // The hundreds digit picks the handshake; for example, 503 gives 5, the
                        // discharge handshake.
                        switch (h / 100)
                        {
                            case 2: hv = PLCRequestHandshakeFormula.handshakeValue; break;
                            case 3: hv = PLCRequestHandshakeDataUpload.handshakeValue; break;
                            case 5: hv = PCRequestHandshakeDischargeRun.handshakeValue; break;
                            case 6: hv = PLCRequestHandshakeCheck.handshakeValue; break;
                            case 7: hv = PCRequestHandshakeMiddleDischargeRun.handshakeValue; break;
                        }
                        // The units digit picks the field; for example, 503 gives 3, Receive.
                        // Unmatched hundreds leave hv null and become case 0, which does nothing.
                        switch (hv == null ? 0 : h % 100)
                        {
                            case 1: hv.Start = (bool)item.Value; break;
                            case 2: hv.Request = (bool)item.Value; break;
                            case 3: hv.Receive = (bool)item.Value; break;
                            case 4: hv.Complete = (bool)item.Value; break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
                }
            }
        }

        #region 计量旗标、排料旗标
        /// <summary>
        /// 写入计量旗标，PLC 据此开始计量并请求配方
        /// </summary>
        public void MeasurementStart(int Flag)
        {
            try
            {
                WriteLog(string.Format("PC 写入计量旗标 {0}", Flag));
                // Writes Flag to every item of the group; the 0 line index only reaches an item
                // named Line.
                FlagWrite(OpcuaGroupMeasurementFlag, Flag, 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 写入排料旗标：线别 1=Lines[0]，2=Lines[1]，0=单线；写入成功后 OnDischargeFlagComplete
        /// </summary>
        public void DischargeStart(short lineIndex)
        {
            try
            {
                WriteLog(string.Format("PC 写入排料旗标，线别 {0}", lineIndex));
                // Always writes flag 1, and lineIndex goes to the Line item.
                FlagWrite(OpcuaGroupDischargeFlag, 1, lineIndex);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 名为 "Line" 的点位写线别，其余写旗标
        /// </summary>
        private void FlagWrite(IOpcuaGroup Group, int Flag, int LineIndex)
        {
            foreach (Item item in Group.Items)
            {
                // For example, DischargeStart(2) puts 2 into Line and 1 into every other item.
                int value = item.Name == "Line" ? LineIndex : Flag;
                // Byte 1 writes an Int16 and byte 2 an Int32; any other size writes a boolean that
                // is true for any non-zero value.
                item.Value = item.Byte == 1 ? (object)(Int16)value : item.Byte == 2 ? (object)value : value != 0;
                item.WritePriority = 1;
            }
            // All items go out in one asynchronous write, and the group's completion handler
            // judges the result.
            Group.AsyncWrite(Group.Items.ToArray(), 0);
        }

        protected virtual void InitLoadDischargeFlag(IOpcuaSession Session, Group DischargeFlag)
        {
            OpcuaGroupDischargeFlag = Session.CreateGroup(DischargeFlag);
            OpcuaGroupDischargeFlag.AsyncWriteComplete += OpcuaGroupDischargeFlag_AsyncWriteComplete;
        }

        private void OpcuaGroupMeasurementFlag_AsyncWriteComplete(Item[] ItemValues, Object requestHandle)
        {
            // A failed measurement flag write is only logged; nothing here writes it again.
            WriteLog(ItemValues.All(b => b.ResultID) ? "计量旗标写入成功" : "计量旗标写入失败");
        }

        private void OpcuaGroupDischargeFlag_AsyncWriteComplete(Item[] ItemValues, Object requestHandle)
        {
            try
            {
                // Every item must succeed. Otherwise the same values are written again, and
                // OnDischargeFlagComplete waits for a successful write.
                if (ItemValues.All(b => b.ResultID))
                {
                    WriteLog("排料旗标写入成功");
                    OnDischargeFlagComplete?.Invoke(this.ScaleProperty);
                }
                else
                {
                    WriteLog("排料旗标写入失败，重新写入");
                    OpcuaGroupDischargeFlag.AsyncWrite(OpcuaGroupDischargeFlag.Items.ToArray(), 0);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        #endregion

        #region 配方下载
        private void PLCRequestHandshakeFormula_ReceiveONComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                WriteLog("PC 配方下载信号写入 True 成功");
                // 由订阅者设定 MeasuringSection 并调用 FormulaWrite
                OnSendFormula?.Invoke(this.ScaleProperty);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 写 MeasuringSection 的配方：先全部清零，再按 ServerHandle = Sequence 写各步的值
        /// </summary>
        public void FormulaWrite()
        {
            try
            {
                // isFormulaWrite is cleared inside the task and set again on completion or
                // timeout, so calls made meanwhile only log.
                if (!this.isFormulaWrite)
                {
                    WriteLog("写入配方过程中........");
                    return;
                }
                // Every formula item is zeroed first, so a slot with no matching step in
                // MeasuringSection goes down as 0.
                foreach (var item in OpcuaGroupFormula.Items)
                {
                    item.Value = item.Byte == 1 ? (object)(Int16)0 : 0;
                    item.WritePriority = 1;
                }
                // With no section or no details, the all-zero formula is still written.
                if (this.MeasuringSection != null && this.MeasuringSection.FormulaDetailModels != null)
                {
                    arrLog = new ArrayList();
                    // Sequence order matters only for the log; values reach the items whose
                    // ServerHandle equals the step's Sequence and whose Name is a dictionary key.
                    foreach (var s in this.MeasuringSection.FormulaDetailModels.OrderBy(s => s.Sequence))
                    {
                        Dictionary<string, decimal> values = new Dictionary<string, decimal> {
                            { "Channel", s.ChannelNo }, { "SetValue", s.SetValue }, { "Speed", s.Speed }, { "Drop", s.Drop }, { "Stop", s.StopValue },
                            { "OverproofDown", s.OverproofDown }, { "OverproofUp", s.OverproofUp }, { "Inch", s.Inch } };
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.ServerHandle == s.Sequence && values.ContainsKey(t.Name)))
                        {
                            // Scaled and floored; for example, SetValue 12.345 with DecimalDigit 2
                            // gives 1234. It is then boxed as Int16 for byte 1 items and as Int32
                            // otherwise.
                            decimal value = Math.Floor(values[item.Name] * (decimal)Math.Pow(10, item.DecimalDigit));
                            item.Value = item.Byte == 1 ? (object)(Int16)value : (Int32)value;
                        }
                        arrLog.Add($"磅秤:{s.ScaleNo},下料顺序号：{s.Sequence},管道号:{s.ChannelNo},设置值:{s.SetValue}，一段变速:{s.Speed},落差:{s.Drop}，停止重量:{s.StopValue},允差下限:{s.OverproofDown},允差上限:{s.OverproofUp},寸动:{s.Inch},桶号:{s.BucketNo},工单编号:{MeasuringSection.WorkOrderNo},批次:{MeasuringSection.CurrentBatch},段:{MeasuringSection.Section} send");
                    }
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Formula, this.ScaleProperty.ScaleType.ToString());
                }
                // The busy flag, timer start and write run on a task, and the method returns
                // without waiting.
                Task task = new Task(() =>
                {
                    try
                    {
                        this.isFormulaWrite = false;
                        DountdownFormula.Start();
                        OpcuaGroupFormula.AsyncWrite(OpcuaGroupFormula.Items.ToArray(), 0);
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
                    }
                });
                task.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void OpcuaGroupFormula_AsyncWriteComplete(Item[] ItemValues, Object requestHandle)
        {
            try
            {
                // Clears the busy state and stops the timer before checking results, so the retry
                // through FormulaWrite is not ignored.
                this.isFormulaWrite = true;
                DountdownFormula.Stop();
                if (ItemValues.All(b => b.ResultID))
                {
                    WriteLog("配方写入成功,开始获取配方下载 PLC Request OFF");
                    // Only a fully successful write moves the handshake on to wait for PLC Request
                    // OFF.
                    PLCRequestHandshakeFormula.GetRequestOFF();
                }
                else
                {
                    WriteLog("PC 写入配方详细资料失败,重写写配方");
                    FormulaWrite();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void DountdownFormula_TimeElapsedComplete(Object[] ActionEventArgs)
        {
            // Resets the busy flag first; otherwise FormulaWrite would return early and no retry
            // would happen.
            this.isFormulaWrite = true;
            WriteLog("PC 写入配方详细资料失败,重写写配方,写入超时");
            FormulaWrite();
        }
        #endregion

        /// <summary>
        /// 管道开始下料：对应步记下开始时间，并显示物料
        /// </summary>
        private void Conduit_ValueChange(int AttributeIndex, bool Value)
        {
            try
            {
                // Any conduit that is on makes the aggregate true.
                this.ConduitStateValue.Value = this.ConduitStateValues.Any(v => v.Value);
                // Only a conduit turning on with a loaded section fills the display, and only for
                // the step whose Sequence equals the conduit number.
                if (Value && this.MeasuringSection != null && this.MeasuringSection.FormulaDetailModels != null)
                {
                    var info = this.MeasuringSection.FormulaDetailModels.Where(s => s.Sequence == AttributeIndex).FirstOrDefault();
                    if (info != null)
                    {
                        info.StartTime = DateTime.Now;
                        this.ScaleProperty.TankNo = info.BucketNo;
                        this.ScaleProperty.MaterialNo = info.MaterialNo;
                        this.ScaleProperty.MaterialName = info.MaterialName;
                        this.ScaleProperty.SetValue = (double)info.SetValue;
                        WriteLog(string.Format("原料计量启动，SetValue：{0}，BucketNo：{1}，MaterialNo：{2}", info.SetValue, info.BucketNo, info.MaterialNo));
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        #region 数据上传
        private void PLCRequestHandshakeDataUpload_ReceiveONComplete(Object ActionEventArgs, Object requestHandle)
        {
            WriteLog("PC 数据上传信号写入 True 成功");
            // Clears the material display that Conduit_ValueChange filled, before reading the
            // weights.
            this.ScaleProperty.TankNo = "";
            this.ScaleProperty.MaterialNo = "";
            this.ScaleProperty.MaterialName = "";
            this.ScaleProperty.SetValue = 0;
            GetWeighing();
        }

        private void GetWeighing()
        {
            try
            {
                // Returns early while a read is outstanding, since the timeout or completion
                // resets the flag.
                if (!this.isWeighingRead)
                {
                    WriteLog("读取称量数据过程中........");
                    return;
                }
                // The busy flag, timer start and read run on a task, and the method returns
                // without waiting.
                Task task = new Task(() =>
                {
                    try
                    {
                        this.isWeighingRead = false;
                        DountdownWeighing.Start();
                        OpcuaGroupConduitWeighing.AsyncRead(OpcuaGroupConduitWeighing.Items.ToArray(), 0);
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
                    }
                });
                task.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void DountdownWeighing_TimeElapsedComplete(Object[] ActionEventArgs)
        {
            // Resets the busy flag first, so the GetWeighing retry is not ignored.
            this.isWeighingRead = true;
            WriteLog("PC 读取称量纪录失败,重写读取称量纪录,读取超时");
            GetWeighing();
        }

        /// <summary>
        /// 各步取 ServerHandle = Sequence 的 Weight/HighSpeed/LowSpeed，实际值写回当前批次配方，
        /// 保存称量纪录，然后等待 PLC Request OFF 并通知 OnReceiveData
        /// </summary>
        private void OpcuaGroupConduitWeighing_AsyncReadComplete(Item[] ItemValues, Object requestHandle)
        {
            try
            {
                this.isWeighingRead = true;
                DountdownWeighing.Stop();
                // A null array or any failed item starts another read, and nothing is saved.
                if (ItemValues == null || !ItemValues.All(b => b.ResultID))
                {
                    WriteLog("获取重量失败，重新获取");
                    GetWeighing();
                    return;
                }
                WriteLog("获取重量成功");
                List<WeighingRecordModel> WeighingRecordModels = new List<WeighingRecordModel>();
                if (this.MeasuringSection != null && this.MeasuringSection.FormulaDetailModels != null)
                {
                    foreach (var step in this.MeasuringSection.FormulaDetailModels)
                    {
                        // A step's items have ServerHandle equal to its Sequence. Name selects the
                        // field, each value is scaled by DecimalDigit, and HighSpeed and LowSpeed
                        // are truncated to int.
                        foreach (var TagItem in ItemValues.Where(t => t.ServerHandle == step.Sequence))
                        {
                            if (TagItem.Name == "Weight") step.ActualValue = (decimal)ItemValue(TagItem);
                            else if (TagItem.Name == "HighSpeed") step.HighSpeedTime = (int)ItemValue(TagItem);
                            else if (TagItem.Name == "LowSpeed") step.LowSpeedTime = (int)ItemValue(TagItem);
                        }
                        if (this.CurrentWorkOrder != null && this.CurrentWorkOrder.FormulaDetailModels != null)
                        {
                            // Copies the actual value into work-order details whose ScaleNo is
                            // this ScaleType's number and whose Section and Sequence match.
                            foreach (var Detail in this.CurrentWorkOrder.FormulaDetailModels.Where(d => d.ScaleNo == (int)this.ScaleProperty.ScaleType
                                                   && d.Section == this.MeasuringSection.Section && d.Sequence == step.Sequence))
                            {
                                Detail.ActualValue = step.ActualValue;
                            }
                        }
                        // Steps with an actual value of zero or less get no record.
                        if (step.ActualValue > 0)
                        {
                            WeighingRecordModel WeighingRecordModel = new WeighingRecordModel();
                            WeighingRecordModel.WorkOrderNo = this.MeasuringSection.WorkOrderNo;
                            WeighingRecordModel.WeighingValue = (double)step.ActualValue;
                            // Stored one above the step's AreaNo; for example, 0 becomes 1.
                            WeighingRecordModel.AreaNo = step.AreaNo + 1;
                            WeighingRecordModel.Batch = this.MeasuringSection.CurrentBatch;
                            WeighingRecordModel.BucketNo = step.BarrelNo;
                            WeighingRecordModel.ChannelNo = step.ChannelNo;
                            WeighingRecordModel.MaterialNo = step.MaterialNo;
                            WeighingRecordModel.ScaleNo = ((int)this.ScaleProperty.ScaleType).ToString();
                            WeighingRecordModel.StepNo = this.MeasuringSection.Section;
                            // A StartTime more than a year old, such as the default when
                            // Conduit_ValueChange never set it, is replaced by the current time.
                            WeighingRecordModel.StartTime = (step.StartTime < DateTime.Now.AddYears(-1) ? DateTime.Now : step.StartTime).ToString("yyyy-MM-dd HH:mm:ss.fff");
                            WeighingRecordModel.HighSpeedTime = step.HighSpeedTime;
                            WeighingRecordModel.LowSpeedTime = step.LowSpeedTime;
                            WeighingRecordModel.OperatorID = MachineAttribute.UserName ?? "";
                            WeighingRecordModels.Add(WeighingRecordModel);
                        }
                    }
                }
                // Saving runs in the background, and Request OFF and OnReceiveData follow without
                // waiting for it.
                AddWeighingRecord(WeighingRecordModels);
                this.PLCRequestHandshakeDataUpload.GetRequestOFF();
                OnReceiveData?.Invoke(this.ScaleProperty);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 称量纪录入库（后台），入库后料桶库存已变，通知 OnBucketStockChangeComplete
        /// </summary>
        private void AddWeighingRecord(List<WeighingRecordModel> WeighingRecordModels)
        {
            // An empty list saves nothing and raises no stock-change event.
            if (WeighingRecordModels.Count == 0)
                return;
            WriteLog("保存称量纪录");
            BackgroundWorker Ins = new BackgroundWorker();
            Ins.DoWork += (send, args) => dboWeighingRecord.AddWeighingRecord(WeighingRecordModels, false);
            Ins.RunWorkerCompleted += (send, args) =>
            {
                // Errors thrown in DoWork arrive here as args.Error and are logged; the stock
                // event fires only when there is no error.
                if (args.Error != null)
                    Common.Log.GetIns().WriteErrorLog(args.Error, Log.LogType.error);
                else
                    OnBucketStockChangeComplete?.Invoke(this.ScaleProperty);
                // The worker is disposed inside its own completion handler.
                Ins.Dispose();
            };
            Ins.RunWorkerAsync();
        }
        #endregion

        #region 排料、检重、中间桶排料
        /// <summary>
        /// 排料交握；无中间桶时完成即 OnDischargeComplete，有中间桶时料进中间桶，等待PLC检重交握
        /// </summary>
        public void DischargeRun()
        {
            try
            {
                WriteLog("PC 执行排料启动交握 Start");
                // Before the connection completes the handshake is null, and the call only logs.
                if (this.PCRequestHandshakeDischargeRun != null)
                {
                    PCRequestHandshakeDischargeRun.DeviceAction(0);
                    // Set right after the handshake starts and cleared in DeviceActionComplete.
                    this.ScaleProperty.Discharge = true;
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PCRequestHandshakeDischargeRun_DeviceActionComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                this.ScaleProperty.Discharge = false;
                WriteLog("PC 执行排料启动交握 Complete");
                // With a middle bucket no event is raised here; OnCheckComplete comes later from
                // the check handshake's Receive ON.
                if (this.ScaleProperty.IsMiddleScale)
                {
                    WriteLog("有中间桶，执行检重");
                }
                else
                {
                    WriteLog("无中间桶，执行排料完成");
                    OnDischargeComplete?.Invoke(this.ScaleProperty);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PLCRequestHandshakeCheck_ReceiveONComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                WriteLog("检重完成");
                // Starts the wait for PLC Request OFF before notifying subscribers.
                PLCRequestHandshakeCheck.GetRequestOFF();
                OnCheckComplete?.Invoke(this.ScaleProperty);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 中间桶排料交握，完成后 OnMiddleDischargeComplete
        /// </summary>
        public void MiddleDischargeRun()
        {
            try
            {
                WriteLog("PC 执行中间桶排料交握 Start");
                // Before the connection completes the handshake is null, and the call only logs.
                if (this.PCRequestHandshakeMiddleDischargeRun != null)
                {
                    PCRequestHandshakeMiddleDischargeRun.DeviceAction(0);
                    // Set right after the handshake starts and cleared in DeviceActionComplete.
                    this.ScaleProperty.MiddleDischarge = true;
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PCRequestHandshakeMiddleDischargeRun_DeviceActionComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                // Clears the running state before subscribers are notified.
                this.ScaleProperty.MiddleDischarge = false;
                WriteLog("PC 执行中间桶排料交握 Complete");
                OnMiddleDischargeComplete?.Invoke(this.ScaleProperty);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        #endregion

        private void Alarm_ValueChange(int AttributeIndex, bool Value)
        {
            // True when any of the twelve alarm states is true.
            this.AlarmStateValue.Value = this.AlarmStateValues.Any(v => v.Value);
        }

        private void WriteLog(string Message)
        {
            arrLog = new ArrayList();
            arrLog.Add(Message);
            // Each message goes to the Communication log category under the scale type name.
            Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
        }

        /// <summary>
        /// 复位：忙碌旗标、排料状态、物料显示，并释放正在计量与滞留的段配方
        /// </summary>
        public void Dispose()
        {
            // Resetting the busy flags lets the next FormulaWrite or GetWeighing run; the session,
            // groups, timers and subscription are left as they are.
            this.isFormulaWrite = true;
            this.isWeighingRead = true;
            this.ScaleProperty.Discharge = false;
            this.ScaleProperty.MiddleDischarge = false;
            this.ScaleProperty.TankNo = "";
            this.ScaleProperty.MaterialNo = "";
            this.ScaleProperty.MaterialName = "";
            this.ScaleProperty.SetValue = 0;
            this.ScaleProperty.TotalMeteringValue = 0;
            // Null-conditional because both sections are public settable properties, even though
            // the constructor creates them.
            this.MeasuringSection?.Dispose();
            this.StaySection?.Dispose();
        }
    }
}
