/*
 * Drives one batching scale over an OPC UA session. It copies live PLC tags into ScaleProperty and
 * the state models, runs four handshakes with the PLC, writes a work order's formula and reads
 * back the weighing results. The constructor only opens the session; the ConnectComplete callback
 * builds the subscription, handshakes, groups and countdowns. Formula download and data upload
 * each chain handshake events: PLC request seen, PC receive set ON, data written or read, PLC
 * request OFF, PC receive cleared. CurrentWorkOrder is the shared data source, matched by scale
 * number, and two busy flags with countdowns guard the asynchronous write and read.
 */
using Common;
using ControllerDAL;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ControllerLib.Business.Scales
{

    /// <summary>
    /// Subclasses can replace the weighing reads, the timeout handling and the formula-complete
    /// hook through the virtual members. Every other step is private and runs in the order wired in
    /// OpcuaSession_ConnectComplete.
    /// </summary>
    public class SmallScaleEx
    {
        /// <summary>
        /// Shared log buffer. Each log step replaces it with a new list, fills that list and hands
        /// it to the logger, including from the background tasks started by FormulaWrite and
        /// GetWeighing.
        /// </summary>
        protected ArrayList arrLog;
        /// <summary>
        /// Signature for the three public events; each passes the ScaleProperty that this object
        /// keeps updating.
        /// </summary>
        public delegate void ScaleActionEventArgs(ScaleAttribute ScaleProperty);
        /// <summary>
        /// Raised from PLCRequestHandshakeFormula_ReceiveONComplete, after the PC receive signal of
        /// the formula handshake is written ON. The formula itself is written by FormulaWrite, and
        /// a successful write continues the handshake.
        /// </summary>
        public event ScaleActionEventArgs OnSendFormula;
        /// <summary>
        /// Raised after a full weighing read succeeds and GetRequestOFF has been called on the
        /// data-upload handshake, whether or not the work order had an entry for this scale.
        /// </summary>
        public event ScaleActionEventArgs OnReceiveData;
        /// <summary>
        /// Raised when the discharge handshake completes and IsMiddleScale is false; when
        /// IsMiddleScale is true, completion is only logged.
        /// </summary>
        public event ScaleActionEventArgs OnDischargeComplete;
        /// <summary>
        /// Session shared by the subscription, every group and every handshake this object creates;
        /// all of them are built in the ConnectComplete callback.
        /// </summary>
        protected IOpcuaSession OpcuaSession = null;
        /// <summary>
        /// Subscription on the server's RealTime group. Its callback,
        /// DataChangeHandshakeSubscription, is how live PLC values and handshake bits reach this
        /// object.
        /// </summary>
        private IOpcuaSubscription OpcuaHandshakeScalesSubscription = null;

        /// <summary>
        /// PC-initiated handshake for starting metering; its four bits are copied in from client
        /// handles 401 to 404 of the subscription.
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeMeasurementRun;
        /// <summary>
        /// PLC-initiated handshake for formula download, fed by handles 201 to 204; its four events
        /// chain the download steps.
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeFormula;
        /// <summary>
        /// Group built from the server's Formula definition. FormulaWrite fills its items and
        /// writes all of them in one asynchronous call.
        /// </summary>
        private IOpcuaGroup OpcuaGroupFormula = null;
        /// <summary>
        /// Countdown created with 5 in InitLoadFormula. It is started before each formula write and
        /// stopped when the write completes; if it elapses first, the formula is written again.
        /// </summary>
        private Dountdown DountdownFormula = null;
        /// <summary>
        /// PLC-initiated handshake for data upload, fed by handles 301 to 304.
        /// </summary>
        public IPLCRepuestHandshake PLCRequestHandshakeDataUpload;
        /// <summary>
        /// Group built from the server's ConduitWeighing definition, kept apart from
        /// OpcuaGroupConduitWeighing even though both come from that definition; GetWeighing reads
        /// all of its items at once.
        /// </summary>
        private IOpcuaGroup OpcuaGroupDataUpload = null;
        /// <summary>
        /// Countdown created with 5 in InitLoadDataUpload; it guards the full weighing read the way
        /// DountdownFormula guards the formula write.
        /// </summary>
        protected Dountdown DountdownWeighing = null;
        /// <summary>
        /// PC-initiated discharge handshake, fed by handles 501 to 504.
        /// </summary>
        public IPCRequestHandshake PCRequestHandshakeDischargeRun;

        #region 配料秤属性
        /// <summary>
        /// True while no formula write is in flight. FormulaWrite refuses to start while it is
        /// false; write completion, the write timeout and Dispose set it back to true.
        /// </summary>
        private bool isFormulaWrite = true;
        /// <summary>
        /// Plays the same role as isFormulaWrite for the full weighing read in GetWeighing; read
        /// completion, the read timeout and Dispose set it back to true.
        /// </summary>
        protected bool isWeighingRead = true;
        /// <summary>
        /// Group for single-conduit weight reads in GetConduitWeighing, which picks the Weight item
        /// whose ServerHandle is the conduit number.
        /// </summary>
        protected IOpcuaGroup OpcuaGroupConduitWeighing = null;
        /// <summary>
        /// Live state of this scale, updated by the subscription and the handlers and passed to
        /// every event. ScaleType's string names the session, suffixes the subscription name and
        /// tags every log entry.
        /// </summary>
        public ScaleAttribute ScaleProperty { get; set; }
        /// <summary>
        /// Work order that formulas and results are matched against. Only the ListScales entry
        /// whose ScaleNo equals the integer value of ScaleProperty.ScaleType is used. It starts as
        /// a newly constructed order.
        /// </summary>
        public MQTTClass.MWorkOrder CurrentWorkOrder { get; set; }
        #endregion

        #region 基类
        private ControllerDAL.WeighingRecord dboWeighingRecord = null;

        private IOpcuaConfig OPCConfig { get; set; }
        /// <summary>
        /// Server definition whose named groups are looked up by the Init methods: RealTime,
        /// StartHandshake, FormulaHandshake, Formula, DataUpload, ConduitWeighing and
        /// DischargeHandshake.
        /// </summary>
        protected Server OpcServer { get; set; }
        /// <summary>
        /// 管道状态
        /// </summary>
        public StateValueModel ConduitStateValue { get; set; }
        /// <summary>
        /// Twelve conduit state models numbered 1 to 12. The subscription sets the first six, and
        /// any change recomputes ConduitStateValue and either starts metering for a detail or reads
        /// its weight.
        /// </summary>
        public StateValueModel[] ConduitStateValues { get; set; }
        /// <summary>
        /// 报警状态
        /// </summary>
        public StateValueModel AlarmStateValue { get; set; }
        /// <summary>
        /// Twelve alarm state models. Any change recomputes AlarmStateValue; no subscription handle
        /// in this class maps to them.
        /// </summary>
        public StateValueModel[] AlarmStateValues { get; set; }
        #endregion

        /// <summary>
        /// Builds the state models and the record store, then creates the OPC UA session and calls
        /// Create; all further setup waits for ConnectComplete. Any exception is logged and
        /// swallowed, so a failed construction still returns an object, and fields assigned after
        /// the failing step stay at their defaults.
        /// </summary>
        public SmallScaleEx(Dictionary<string, string> systemConfig, ScaleAttribute ScaleProperty, IOpcuaConfig OPCConfig,
                            Server OpcServer)
        {
            try
            {
                this.ScaleProperty = ScaleProperty;
                this.CurrentWorkOrder = new MQTTClass.MWorkOrder();
                this.ConduitStateValues = new StateValueModel[12];
                this.ConduitStateValue = new StateValueModel(0);
                this.AlarmStateValues = new StateValueModel[12];
                this.AlarmStateValue = new StateValueModel(0);
                // Each model is constructed with i + 1, so the numbers run 1 to 12. The conduit
                // handler compares the number it receives against formula Sequence values.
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
                // Both keys are needed. connstring is a format template whose {0} receives DBIP
                // and {1} receives 15; with either key missing, the parameterless WeighingRecord
                // constructor is used.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    dboWeighingRecord = new WeighingRecord(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    dboWeighingRecord = new WeighingRecord();
                }

                this.OpcServer = OpcServer;
                this.OPCConfig = OPCConfig;
                // The scale type string names the session, so sessions of different scale types
                // are told apart by name.
                OpcuaSession = new OpcuaSession(this.OPCConfig, this.OpcServer, this.ScaleProperty.ScaleType.ToString());
                // The handler is attached before Create is called, so a completion raised during
                // Create still reaches it.
                OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                OpcuaSession.Create();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// Runs all setup in a fixed order, whatever Status reports. The subscription is created
        /// first, and its handler writes into the handshake objects that the following calls
        /// create. Each Init method catches and logs its own exceptions, so a failed step does not
        /// stop the later ones.
        /// </summary>
        private void OpcuaSession_ConnectComplete(bool Status)
        {
            try
            {
                //配料秤
                InitHandshakeSubscription();
                InitLoadMeasurementRun();
                InitLoadHandshakeFormula();
                InitLoadFormula();
                InitLoadHandshakeDataUpload();
                InitLoadDataUpload();
                InitLoadConduitWeighing();
                InitLoadDischargeRun();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        /// <summary>
        /// Looks up the RealTime group. If there is no server, or the group or its item list is
        /// missing, no subscription is created and no live values or handshake bits arrive.
        /// </summary>
        private void InitHandshakeSubscription()
        {
            try
            {
                if (this.OpcServer != null)
                {
                    Group group = this.OpcServer.Groups.Where(n => n.Name == "RealTime").FirstOrDefault();
                    if (group != null && group.Items != null)
                    {
                        OpcuaHandshakeScalesSubscription = new OpcuaSubscription(OpcuaSession, group.Items, this.ScaleProperty.ScaleType.ToString() + "Handshake", DataChangeHandshakeSubscription);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// Dispatches each changed item by its ClientHandle. Items whose ResultID is false are
        /// skipped, and handles not listed below leave all state unchanged. Values are cast
        /// directly to the type each case expects; an exception abandons the rest of the batch and
        /// is logged.
        /// </summary>
        private void DataChangeHandshakeSubscription(Item[] values, Object requestHandle)
        {
            try
            {
                foreach (var item in values)
                {
                    if (item.ResultID)
                    {
                        switch (item.ClientHandle)
                        {
                            case 1://称量值
                                {
                                    // Byte 1 means a 16-bit value and any other Byte a 32-bit one.
                                    // The raw integer is divided by 10 to the power DecimalDigit,
                                    // so raw 1234 with DecimalDigit 1 gives 123.4.
                                    if (item.Byte == 1)
                                        this.ScaleProperty.ScaleValue = double.Parse((((Int16)item.Value) / (Math.Pow(10, item.DecimalDigit))).ToString());
                                    else
                                        this.ScaleProperty.ScaleValue = double.Parse((((Int32)item.Value) / (Math.Pow(10, item.DecimalDigit))).ToString());

                                    break;
                                }
                            // Handle 11 carries the discharge valve bit of the scale.
                            case 11:
                                {
                                    this.ScaleProperty.DischargeValve = (bool)item.Value;
                                    break;
                                }
                            // Handles 101 to 106 set conduit models 0 to 5. Assigning Value is
                            // what can raise ValueChange and so run Conduit_ValueChange.
                            case 101://管道1状态
                                {
                                    this.ConduitStateValues[0].Value = (bool)item.Value;
                                    break;
                                }
                            case 102://管道2状态
                                {
                                    this.ConduitStateValues[1].Value = (bool)item.Value;
                                    break;
                                }
                            case 103://管道3状态
                                {
                                    this.ConduitStateValues[2].Value = (bool)item.Value;
                                    break;
                                }
                            case 104://管道4状态
                                {
                                    this.ConduitStateValues[3].Value = (bool)item.Value;
                                    break;
                                }
                            case 105://管道5状态
                                {
                                    this.ConduitStateValues[4].Value = (bool)item.Value;
                                    break;
                                }
                            case 106://管道6状态
                                {
                                    this.ConduitStateValues[5].Value = (bool)item.Value;
                                    break;
                                }
                            // Handles 201 to 204 copy the PLC's Start, Request, Receive and
                            // Complete bits into the formula handshake's handshakeValue. Handles
                            // 301 to 304, 401 to 404 and 501 to 504 do the same for the other
                            // three handshakes.
                            case 201://配方下载交握Start
                                {
                                    this.PLCRequestHandshakeFormula.handshakeValue.Start = (bool)item.Value;
                                    break;
                                }
                            case 202://配方下载交握Request时
                                {
                                    this.PLCRequestHandshakeFormula.handshakeValue.Request = (bool)item.Value;
                                    break;
                                }
                            case 203://配方下载交握Receive
                                {
                                    this.PLCRequestHandshakeFormula.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                }
                            case 204://配方下载交握Complete
                                {
                                    this.PLCRequestHandshakeFormula.handshakeValue.Complete = (bool)item.Value;
                                    break;
                                }
                            case 301://数据上传交握Start
                                {
                                    this.PLCRequestHandshakeDataUpload.handshakeValue.Start = (bool)item.Value;
                                    break;
                                }
                            case 302://数据上传交握Request时
                                {
                                    this.PLCRequestHandshakeDataUpload.handshakeValue.Request = (bool)item.Value;
                                    break;
                                }
                            case 303://数据上传交握Receive
                                {
                                    this.PLCRequestHandshakeDataUpload.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                }
                            case 304://数据上传交握Complete
                                {
                                    this.PLCRequestHandshakeDataUpload.handshakeValue.Complete = (bool)item.Value;
                                    break;
                                }
                            // The metering and discharge handshakes are started by the PC, yet
                            // their bits are fed from the subscription in the same way.
                            case 401://开始称量交握
                                {
                                    this.PCRequestHandshakeMeasurementRun.handshakeValue.Start = (bool)item.Value;
                                    break;
                                }
                            case 402://开始称量交握
                                {
                                    this.PCRequestHandshakeMeasurementRun.handshakeValue.Request = (bool)item.Value;
                                    break;
                                }
                            case 403://开始称量交握
                                {
                                    this.PCRequestHandshakeMeasurementRun.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                }
                            case 404://开始称量交握
                                {
                                    this.PCRequestHandshakeMeasurementRun.handshakeValue.Complete = (bool)item.Value;
                                    break;
                                }
                            case 501://排料启动交握
                                {
                                    this.PCRequestHandshakeDischargeRun.handshakeValue.Start = (bool)item.Value;
                                    break;
                                }
                            case 502://排料启动交握
                                {
                                    this.PCRequestHandshakeDischargeRun.handshakeValue.Request = (bool)item.Value;
                                    break;
                                }
                            case 503://排料启动交握
                                {
                                    this.PCRequestHandshakeDischargeRun.handshakeValue.Receive = (bool)item.Value;
                                    break;
                                }
                            case 504://排料启动交握
                                {
                                    this.PCRequestHandshakeDischargeRun.handshakeValue.Complete = (bool)item.Value;
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }


        /// <summary>
        /// 计量/配料启动交握
        /// </summary>
        private void InitLoadMeasurementRun()
        {
            try
            {
                // Built from the StartHandshake group; its completion only writes a log entry.
                PCRequestHandshakeMeasurementRun = new PCRequestHandshake(OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "StartHandshake").FirstOrDefault());
                PCRequestHandshakeMeasurementRun.DeviceActionComplete += PCRequestHandshakeMeasurementRun_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 配料/计量启动交握
        /// </summary>
        public void MeteringStartRun()
        {
            try
            {
                // Starts the PC-initiated metering handshake with argument 0. If
                // InitLoadMeasurementRun has not run or failed, nothing happens beyond the log
                // entry.
                arrLog = new ArrayList();
                arrLog.Add("PC 执行计量启动交握 Start");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                if (this.PCRequestHandshakeMeasurementRun != null)
                {
                    PCRequestHandshakeMeasurementRun.DeviceAction(0);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        private void PCRequestHandshakeMeasurementRun_DeviceActionComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                // Completion of the metering handshake is only logged; no state changes here.
                arrLog = new ArrayList();
                arrLog.Add("PC 执行计量启动交握 Complete");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        /// <summary>
        /// 加载配方交握
        /// </summary>
        private void InitLoadHandshakeFormula()
        {
            try
            {
                // Wires the four events into one chain. DeviceActionComplete sets the PC receive
                // signal ON; ReceiveONComplete raises OnSendFormula; RequestOFFComplete sets PC
                // receive OFF; ReceiveOFFComplete calls ONFormulaWriteComplete. Between the second
                // and third steps sits the formula write, whose success calls GetRequestOFF.
                PLCRequestHandshakeFormula = new PLCRepuestHandshake(OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "FormulaHandshake").FirstOrDefault());
                PLCRequestHandshakeFormula.DeviceActionComplete += PLCRequestHandshakeFormula_DeviceActionComplete;
                PLCRequestHandshakeFormula.ReceiveONComplete += PLCRequestHandshakeFormula_ReceiveONComplete;
                PLCRequestHandshakeFormula.RequestOFFComplete += PLCRequestHandshakeFormula_RequestOFFComplete;
                PLCRequestHandshakeFormula.ReceiveOFFComplete += PLCRequestHandshakeFormula_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// PLC Request ON Complete
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PLCRequestHandshakeFormula_DeviceActionComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                // Runs when the PLC's request bits are seen ON. The PC answers by writing its
                // receive signal ON; the next handler in this chain is ReceiveONComplete.
                arrLog = new ArrayList();
                arrLog.Add("PLC 配方下载点位同时ON");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 配方交握 TRUE");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                PLCRequestHandshakeFormula.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PLCRequestHandshakeFormula_ReceiveONComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 配方下载信号开始写入 True 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                // Hands control to the event's subscribers. The handshake does not advance until a
                // FormulaWrite succeeds on every item and calls GetRequestOFF.
                OnSendFormula(this.ScaleProperty);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PLCRequestHandshakeFormula_RequestOFFComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 配方下载 Requst OFF Complete,开始写入PC 配方交握OFF");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                // Clears the PC receive signal once the PLC request has gone OFF, which starts the
                // return half of the formula handshake.
                PLCRequestHandshakeFormula.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PLCRequestHandshakeFormula_ReceiveOFFComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 配方下载信号开始写入 False 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                // Last step of the formula download. The base hook is empty, so only a subclass
                // that overrides ONFormulaWriteComplete reacts here.
                this.ONFormulaWriteComplete();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        /// <summary>
        /// 加载配方
        /// </summary>
        private void InitLoadFormula()
        {
            try
            {
                // Group and countdown are created together; FormulaWrite and its completion
                // handlers use both.
                OpcuaGroupFormula = OpcuaSession.CreateGroup(this.OpcServer.Groups.Where(n => n.Name == "Formula").FirstOrDefault());
                OpcuaGroupFormula.AsyncWriteComplete += OpcuaGroupFormula_AsyncWriteComplete;
                // The argument 5 is passed as is. When the countdown elapses, the pending write is
                // treated as timed out.
                DountdownFormula = new Dountdown(5);
                DountdownFormula.TimeElapsedComplete += DountdownFormula_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 写配方
        /// </summary>
        public void FormulaWrite()
        {
            try
            {
                // Refuses a second write while one is in flight. The call only logs and returns;
                // the pending write's completion or timeout decides what happens next.
                if (!this.isFormulaWrite)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入配方过程中........");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                    return;
                }
                // Typed zeros keep each item's boxed value at the width its Byte declares: Int16
                // for Byte 1, Int32 for Byte 2.
                Int16 zeroShort = 0;
                Int32 zeroInt = 0;

                // Every item with Byte 1 or 2 is reset to zero and given write priority 1 before
                // the formula is applied. Sequences absent from the work order are therefore
                // written as zero rather than keeping old values; items with any other Byte keep
                // what they had.
                foreach (var item in OpcuaGroupFormula.Items)
                {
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

                // If there is no work order, no scale list or no entry for this scale, the zeroed
                // items are still written by the task below.
                if (this.CurrentWorkOrder != null && this.CurrentWorkOrder.ListScales != null
                    && this.CurrentWorkOrder.ListScales.Where(sn => sn.ScaleNo == (int)this.ScaleProperty.ScaleType).FirstOrDefault() != null)
                {
                    MQTTClass.MScale ScalesInfo = this.CurrentWorkOrder.ListScales.Where(sn => sn.ScaleNo == (int)this.ScaleProperty.ScaleType).FirstOrDefault();
                    // Details are processed in ascending Sequence. For each detail, every tag
                    // family is searched for the item whose ServerHandle equals that Sequence, and
                    // only the first match is set.
                    foreach (var s in this.CurrentWorkOrder.ListScales.Where(sn => sn.ScaleNo == (int)this.ScaleProperty.ScaleType).FirstOrDefault().ListFormulaDetails.OrderBy(s => s.Sequence))
                    {
                        // Channel takes the conduit sort number unscaled, narrowed to Int16 when
                        // Byte is 1.
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "Channel"))
                        {
                            if (s.Sequence == item.ServerHandle)
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (Int16)s.ConduitNoSort;
                                }
                                else
                                {
                                    item.Value = s.ConduitNoSort;
                                }
                                break;
                            }
                        }
                        // Decimal settings are multiplied by 10 to the power DecimalDigit and
                        // floored. SetValue 12.345 with DecimalDigit 2 gives 1234.5, which is
                        // written as 1234. Speed, Drop, Stop, OverproofDown, OverproofUp and Inch
                        // below follow the same rule.
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "SetValue"))
                        {
                            if (s.Sequence == item.ServerHandle)
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (Int16)Math.Floor(s.SetValue * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                else
                                {
                                    item.Value = (Int32)Math.Floor(s.SetValue * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                break;
                            }
                        }
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "Speed"))
                        {
                            if (s.Sequence == item.ServerHandle)
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (Int16)Math.Floor(s.Speed * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                else
                                {
                                    item.Value = (Int32)Math.Floor(s.Speed * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                break;
                            }
                        }
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "Drop"))
                        {
                            if (s.Sequence == item.ServerHandle)
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (Int16)Math.Floor(s.Drop * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                else
                                {
                                    item.Value = (Int32)Math.Floor(s.Drop * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                break;
                            }
                        }
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "Stop"))
                        {
                            if (s.Sequence == item.ServerHandle)
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (Int16)Math.Floor(s.StopValue * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                else
                                {
                                    item.Value = (Int32)Math.Floor(s.StopValue * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                break;
                            }
                        }
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "OverproofDown"))
                        {
                            if (s.Sequence == item.ServerHandle)
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (Int16)Math.Floor(s.OverproofDown * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                else
                                {
                                    item.Value = (Int32)Math.Floor(s.OverproofDown * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                break;
                            }
                        }
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "OverproofUp"))
                        {
                            if (s.Sequence == item.ServerHandle)
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (Int16)Math.Floor(s.OverproofUp * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                else
                                {
                                    item.Value = (Int32)Math.Floor(s.OverproofUp * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                break;
                            }
                        }
                        // 寸动
                        foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "Inch"))
                        {
                            if (s.Sequence == item.ServerHandle)
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (Int16)Math.Floor(s.Inch * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                else
                                {
                                    item.Value = (Int32)Math.Floor(s.Inch * (decimal)(Math.Pow(10, item.DecimalDigit)));
                                }
                                break;
                            }
                        }

                        // Writes one Formula log line per detail. Placeholders {10} and {11} carry
                        // Sequence and Inch, which come last in the argument list.
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("磅秤:{0},下料顺序号：{10},管道号:{1},设置值:{2}，一段变速:{3},落差:{4}，停止重量:{5},允差下限:{6},允差上限:{7},寸动:{11},工单编号:{8},批次:{9} send",
                                                                                                            this.ScaleProperty.ScaleType.ToString(),
                                                                                                            s.ConduitNo, s.SetValue, s.Speed, s.Drop, s.StopValue, s.OverproofDown,
                                                                                                            s.OverproofUp, this.CurrentWorkOrder.WorkOrderNo, CurrentWorkOrder.Batch, s.Sequence,s.Inch));
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Formula, this.ScaleProperty.ScaleType.ToString());
                    }

                    // Check items hold totals over all details of this scale: Type UP gets the sum
                    // of OverproofUp and DOWN the sum of OverproofDown, compared
                    // case-insensitively. Upper limits 0.5 and 0.3 with DecimalDigit 1 give 0.8 ×
                    // 10 = 8. Check items of any other type keep the zero set earlier if their
                    // Byte is 1 or 2.
                    foreach (var item in OpcuaGroupFormula.Items.Where(t => t.Name == "Check"))
                    {
                        if (item.Type.ToUpper() == "UP")
                        {
                            if (item.Byte == 1)
                            {
                                item.Value = (Int16)Math.Floor(ScalesInfo.ListFormulaDetails.Sum(s => s.OverproofUp) * (decimal)(Math.Pow(10, item.DecimalDigit)));
                            }
                            else
                            {
                                item.Value = (Int32)Math.Floor(ScalesInfo.ListFormulaDetails.Sum(s => s.OverproofUp) * (decimal)(Math.Pow(10, item.DecimalDigit)));
                            }
                        }
                        else if (item.Type.ToUpper() == "DOWN")
                        {
                            if (item.Byte == 1)
                            {
                                item.Value = (Int16)Math.Floor(ScalesInfo.ListFormulaDetails.Sum(s => s.OverproofDown) * (decimal)(Math.Pow(10, item.DecimalDigit)));
                            }
                            else
                            {
                                item.Value = (Int32)Math.Floor(ScalesInfo.ListFormulaDetails.Sum(s => s.OverproofDown) * (decimal)(Math.Pow(10, item.DecimalDigit)));
                            }
                        }

                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("Type:{0},ClientHandle：{1},value:{2} send", item.Type, item.ClientHandle, item.Value));
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Formula, this.ScaleProperty.ScaleType.ToString());
                    }
                    // Logs both totals once more, together with the work order number and batch.
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("磅秤:{0},复称上限：{1},复称下限:{2},工单编号:{3},批次:{4} send",
                                                                                                        this.ScaleProperty.ScaleType.ToString(),
                                                                                                        ScalesInfo.ListFormulaDetails.Sum(s => s.OverproofUp),
                                                                                                        ScalesInfo.ListFormulaDetails.Sum(s => s.OverproofDown),
                                                                                                        this.CurrentWorkOrder.WorkOrderNo, this.CurrentWorkOrder.Batch));
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Formula, this.ScaleProperty.ScaleType.ToString());
                }

                // The write runs on a background task, so the caller returns at once. The busy
                // flag and the countdown are set inside the task, just before AsyncWrite.
                Task task = new Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("开始写入配方数据");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                        this.isFormulaWrite = false;
                        DountdownFormula.Start();
                        // All items of the group are written in one call with request handle 0,
                        // not only those the formula touched.
                        OpcuaGroupFormula.AsyncWrite(OpcuaGroupFormula.Items.ToArray(), 0);
                        arrLog = new ArrayList();
                        arrLog.Add("写入配方数据结束");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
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
                // Clears the busy flag and stops the countdown first, so the rewrite below is not
                // refused.
                this.isFormulaWrite = true;
                DountdownFormula.Stop();
                // If every item succeeded, the handshake moves on to waiting for the PLC request
                // to go OFF. If any item failed, the NodeId and StatusCode of every item are
                // logged and the whole formula is rebuilt from the current work order and
                // rewritten.
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("配方写入成功,开始获取配方下载 PLC Request OFF");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                    PLCRequestHandshakeFormula.GetRequestOFF();
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("PC 写入配方详细资料失败,重写写配方");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());

                    arrLog = new ArrayList();
                    foreach (Item item in ItemValues)
                    {
                        arrLog.Add(string.Format("{0},{1}", item.NodeId, item.StatusCode));
                    }
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.error, this.ScaleProperty.ScaleType.ToString());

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
            try
            {
                // On timeout the flag is cleared and the formula is written again from the current
                // work order; the handshake stays at its current step.
                this.isFormulaWrite = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 写入配方详细资料失败,重写写配方,写入超时");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                FormulaWrite();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// Hook run after the formula handshake's PC receive signal has been cleared; it is empty
        /// in this class.
        /// </summary>
        protected virtual void ONFormulaWriteComplete()
        {

        }

        private void Conduit_ValueChange(int AttributeIndex, bool Value)
        {
            try
            {
                // Recomputes the any-conduit flag from all twelve models before acting on the
                // model that changed.
                bool[] isvalue = this.ConduitStateValues.Select(v => v.Value).ToArray();
                this.ConduitStateValue.Value = isvalue.Count(s => s) > 0;

                // ON marks the detail whose Sequence equals AttributeIndex as metering, stamps its
                // start time to the millisecond and copies its bucket, material and set value into
                // ScaleProperty. OFF reads that conduit's weight.
                if (Value)
                {
                    if (this.CurrentWorkOrder != null && this.CurrentWorkOrder.ListScales != null)
                    {
                        var ScalesInfo = this.CurrentWorkOrder.ListScales.Where(sn => sn.ScaleNo == (int)this.ScaleProperty.ScaleType).FirstOrDefault();
                        if (ScalesInfo != null && ScalesInfo.ListFormulaDetails != null)
                        {
                            var info = ScalesInfo.ListFormulaDetails.Where(spp => spp.Sequence == AttributeIndex).OrderBy(s => s.Sequence).FirstOrDefault();
                            if (info != null)
                            {
                                info.MeteringEnum = (int)MeteringEnum.Metering;
                                info.StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                this.ScaleProperty.TankNo = info.BucketNo;
                                this.ScaleProperty.MaterialNo = info.MaterialNo;
                                this.ScaleProperty.MaterialName = info.MaterialName;
                                this.ScaleProperty.SetValue = (double)info.SetValue;
                                arrLog = new ArrayList();
                                arrLog.Add("原料计量启动，" + string.Format("SetValue：{0}，BucketNo：{1}，MaterialNo：{2}", info.SetValue, info.BucketNo, info.MaterialNo));
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                            }
                        }
                    }
                }
                else
                {
                    // AttributeIndex widens to long here, and that long is what the read
                    // completion unboxes from its request handle.
                    GetConduitWeighing(AttributeIndex);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        #region 配料秤
        /// <summary>
        /// 创建配料秤称量Group
        /// </summary>
        private void InitLoadConduitWeighing()
        {
            try
            {
                // Built from the same ConduitWeighing definition as OpcuaGroupDataUpload but held
                // as its own group with its own completion handler, so single-conduit reads and
                // the full upload read do not share a callback.
                OpcuaGroupConduitWeighing = OpcuaSession.CreateGroup(this.OpcServer.Groups.Where(n => n.Name == "ConduitWeighing").FirstOrDefault());
                OpcuaGroupConduitWeighing.AsyncReadComplete += OpcuaGroupConduitWeighing_AsyncReadComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        protected virtual void GetConduitWeighing(long ConduitNo)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add(string.Format("开始读取{0}称量数据", ConduitNo));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());

                // Selects only the Weight item whose ServerHandle equals the conduit number; if
                // none matches, an empty array is passed. No busy flag or countdown guards this
                // read.
                var item = OpcuaGroupConduitWeighing.Items.Where(c => c.ServerHandle == ConduitNo && c.Name == "Weight").ToList();

                OpcuaGroupConduitWeighing.AsyncRead(item.ToArray(), ConduitNo);
                arrLog = new ArrayList();
                arrLog.Add(string.Format("读取{0}称量数据结束", ConduitNo));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        protected virtual void OpcuaGroupConduitWeighing_AsyncReadComplete(Item[] ItemValues, Object requestHandle)
        {
            try
            {
                // The handle must be a boxed long, as GetConduitWeighing supplies; any other boxed
                // type makes this unboxing throw, and the result is only logged as an error.
                long handle = (long)requestHandle;
                if (ItemValues != null && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("读取{0}称量数据成功", handle));
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());

                    if (this.CurrentWorkOrder != null && this.CurrentWorkOrder.ListScales != null)
                    {
                        var ScalesInfo = this.CurrentWorkOrder.ListScales.Where(sn => sn.ScaleNo == (int)this.ScaleProperty.ScaleType).FirstOrDefault();
                        if (ScalesInfo != null && ScalesInfo.ListFormulaDetails != null)
                        {
                            var info = ScalesInfo.ListFormulaDetails.Where(spp => spp.Sequence == handle).OrderBy(s => s.Sequence).FirstOrDefault();
                            if (info != null)
                            {
                                info.MeteringEnum = (int)MeteringEnum.MeteringComplete;
                                // Only the first returned item is used, and it is always read as
                                // Int32. Raw 25340 with DecimalDigit 2 gives 253.4, stored as the
                                // detail's actual value alongside the MeteringComplete state.
                                info.ActualValue = decimal.Parse((((Int32)ItemValues[0].Value) / (Math.Pow(10, ItemValues[0].DecimalDigit))).ToString());
                                arrLog = new ArrayList();
                                arrLog.Add("原料计量完成，" + string.Format("SetValue：{0}，BucketNo：{1}，MaterialNo：{2}", info.SetValue, info.BucketNo, info.MaterialNo));
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                            }
                        }
                    }
                }
                else
                {
                    // A failed single-conduit read is only logged; unlike the full weighing read,
                    // it is not retried.
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("读取{0}称量数据失败", handle));
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        #endregion

        #region 数据上传
        /// <summary>
        /// 加载数据上传交握
        /// </summary>
        private void InitLoadHandshakeDataUpload()
        {
            try
            {
                // Follows the same four-event chain as the formula handshake, but
                // ReceiveONComplete starts the full weighing read and ReceiveOFFComplete only
                // logs.
                PLCRequestHandshakeDataUpload = new PLCRepuestHandshake(OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "DataUpload").FirstOrDefault());
                PLCRequestHandshakeDataUpload.DeviceActionComplete += PLCRequestHandshakeDataUpload_DeviceActionComplete;
                PLCRequestHandshakeDataUpload.ReceiveONComplete += PLCRequestHandshakeDataUpload_ReceiveONComplete;
                PLCRequestHandshakeDataUpload.RequestOFFComplete += PLCRequestHandshakeDataUpload_RequestOFFComplete;
                PLCRequestHandshakeDataUpload.ReceiveOFFComplete += PLCRequestHandshakeDataUpload_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        /// <summary>
        /// PLC Request ON Complete
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PLCRequestHandshakeDataUpload_DeviceActionComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC 数据上传交握点位同时ON");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());


                arrLog = new ArrayList();
                arrLog.Add("开始写入PC 数据上传 TRUE");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());

                // Writes the PC receive signal ON. The weighing read starts from
                // ReceiveONComplete, not here.
                PLCRequestHandshakeDataUpload.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PLCRequestHandshakeDataUpload_ReceiveONComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 数据上传信号开始写入 True 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                // Weighing data is read only after the PC side has acknowledged the PLC request.
                this.GetDataUpload();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PLCRequestHandshakeDataUpload_RequestOFFComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC 数据上传 Requst OFF Complete,开始写入PC 数据上传OFF");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                // This step follows the GetRequestOFF call made after a successful weighing read.
                PLCRequestHandshakeDataUpload.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void PLCRequestHandshakeDataUpload_ReceiveOFFComplete(Object ActionEventArgs, Object requestHandle)
        {
            try
            {
                // End of the upload handshake. Only a log entry is written, because the data was
                // already delivered through OnReceiveData.
                arrLog = new ArrayList();
                arrLog.Add("PC 数据上传信号开始写入 False 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 创建数据上传Group
        /// </summary>
        private void InitLoadDataUpload()
        {
            try
            {
                // The countdown argument 5 is passed as is; when it elapses,
                // DountdownWeighing_TimeElapsedComplete starts a fresh read.
                OpcuaGroupDataUpload = OpcuaSession.CreateGroup(this.OpcServer.Groups.Where(n => n.Name == "ConduitWeighing").FirstOrDefault());
                OpcuaGroupDataUpload.AsyncReadComplete += OpcuaGroupDataUpload_AsyncReadComplete;
                DountdownWeighing = new Dountdown(5);
                DountdownWeighing.TimeElapsedComplete += DountdownWeighing_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        protected virtual void GetDataUpload()
        {
            try
            {
                // Clears the current-material fields and the set value of ScaleProperty before the
                // read, so they no longer describe the last conduit while results come in.
                this.ScaleProperty.TankNo = "";
                this.ScaleProperty.MaterialNo = "";
                this.ScaleProperty.MaterialName = "";
                this.ScaleProperty.SetValue = 0;
                GetWeighing();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void GetWeighing()
        {
            try
            {
                // Guarded by isWeighingRead in the same way as FormulaWrite: a call made while a
                // read is pending is logged and dropped.
                if (!this.isWeighingRead)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("读取称量数据过程中........");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                    return;
                }
                // The busy flag, the countdown and the read are all set on a background task. The
                // read covers every item of the group, with request handle 0.
                Task task = new Task(() =>
                {
                    try
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("开始读取称量数据");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                        this.isWeighingRead = false;
                        DountdownWeighing.Start();
                        OpcuaGroupDataUpload.AsyncRead(OpcuaGroupDataUpload.Items.ToArray(), 0);
                        arrLog = new ArrayList();
                        arrLog.Add("读取称量数据结束");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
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
        protected virtual void DountdownWeighing_TimeElapsedComplete(Object[] ActionEventArgs)
        {
            try
            {
                // On timeout the flag is cleared and a fresh full read is started; this repeats
                // for as long as reads keep timing out.
                this.isWeighingRead = true;
                arrLog = new ArrayList();
                arrLog.Add("PC 读取称量纪录失败,重写读取称量纪录,读取超时");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                GetWeighing();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void OpcuaGroupDataUpload_AsyncReadComplete(Item[] ItemValues, Object requestHandle)
        {
            try
            {
                // Clears the busy flag and stops the countdown before anything else, so the retry
                // in the failure branch is accepted.
                this.isWeighingRead = true;
                DountdownWeighing.Stop();
                // On success, this scale's task is marked complete and Weight, HighSpeed and
                // LowSpeed values are copied into the details by matching Sequence to
                // ServerHandle. If any item failed, everything is read again.
                if (ItemValues != null && ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取重量成功");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());



                    if (this.CurrentWorkOrder != null && this.CurrentWorkOrder.ListScales != null)
                    {
                        var ScalesInfo = this.CurrentWorkOrder.ListScales.Where(sn => sn.ScaleNo == (int)this.ScaleProperty.ScaleType).FirstOrDefault();
                        if (ScalesInfo != null && ScalesInfo.ListFormulaDetails != null)
                        {
                            ScalesInfo.ScaleState = MQTTClass.ScaleStateEnum.TaskComplete;
                            foreach (var detail in ScalesInfo.ListFormulaDetails)
                            {
                                foreach (var tagItem in ItemValues.Where(t => t.Name == "Weight"))
                                {
                                    if (detail.Sequence == tagItem.ServerHandle)
                                    {
                                        // Weight is always read as Int32 and kept as a decimal:
                                        // raw 12050 with DecimalDigit 1 gives 1205.
                                        detail.ActualValue = decimal.Parse((((Int32)tagItem.Value) / (Math.Pow(10, tagItem.DecimalDigit))).ToString());
                                        break;
                                    }
                                }
                                foreach (var tagItem in ItemValues.Where(t => t.Name == "HighSpeed"))
                                {
                                    if (detail.Sequence == tagItem.ServerHandle)
                                    {
                                        // The width test here is the reverse of the one in the
                                        // subscription: only Byte 2 is read as Int32 and every
                                        // other value as Int16. The scaled time is cut to whole
                                        // units: raw 125 with DecimalDigit 1 gives 12.
                                        if(tagItem.Byte == 2)
                                            detail.HighSpeedTime = (int)(((Int32)tagItem.Value) / (Math.Pow(10, tagItem.DecimalDigit)));
                                        else
                                            detail.HighSpeedTime = (int)(((Int16)tagItem.Value) / (Math.Pow(10, tagItem.DecimalDigit)));
                                        break;
                                    }
                                }
                                foreach (var tagItem in ItemValues.Where(t => t.Name == "LowSpeed"))
                                {
                                    if (detail.Sequence == tagItem.ServerHandle)
                                    {
                                        if (tagItem.Byte == 2)
                                            detail.LowSpeedTime = (int)(((Int32)tagItem.Value) / (Math.Pow(10, tagItem.DecimalDigit)));
                                        else
                                            detail.LowSpeedTime = (int)(((Int16)tagItem.Value) / (Math.Pow(10, tagItem.DecimalDigit)));
                                        break;
                                    }
                                }
                            }
                        }
                        arrLog = new ArrayList();
                        arrLog.Add("保存称量纪录");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                    }
                    // Advances the upload handshake and notifies listeners even when the work
                    // order had no entry for this scale.
                    this.PLCRequestHandshakeDataUpload.GetRequestOFF();
                    OnReceiveData?.Invoke(this.ScaleProperty);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("获取重量失败，重新获取");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                    // The countdown was stopped above; GetWeighing starts a new one together with
                    // the new read.
                    this.GetWeighing();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        #endregion

        #region 排料
        /// <summary>
        /// 加载排料启动交握
        /// </summary>
        private void InitLoadDischargeRun()
        {
            try
            {
                // Built from the DischargeHandshake group; its completion chooses between the
                // middle-scale path and the discharge-complete event.
                PCRequestHandshakeDischargeRun = new PCRequestHandshake(OpcuaSession, this.OpcServer.Groups.Where(n => n.Name == "DischargeHandshake").FirstOrDefault());
                PCRequestHandshakeDischargeRun.DeviceActionComplete += PCRequestHandshakeDischargeRun_DeviceActionComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        /// <summary>
        /// 排料启动交握
        /// </summary>
        public void DischargeRun()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC 执行排料启动交握 Start");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                if (this.PCRequestHandshakeDischargeRun != null)
                {
                    // Discharge is set only when the handshake exists, and it is cleared again
                    // when the handshake completes, so it is set before the handshake starts.
                    this.ScaleProperty.Discharge = true;
                    PCRequestHandshakeDischargeRun.DeviceAction(0);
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
                // On the middle-scale path nothing follows the log entry. Otherwise
                // OnDischargeComplete is raised with the current ScaleProperty.
                this.ScaleProperty.Discharge = false;
                arrLog = new ArrayList();
                arrLog.Add("PC 执行排料启动交握 Complete");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                if (this.ScaleProperty.IsMiddleScale)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("有中间桶，执行检重");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("无中间桶，执行排料完成");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
                    OnDischargeComplete?.Invoke(this.ScaleProperty);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        #endregion

        private void Alarm_ValueChange(int AttributeIndex, bool Value)
        {
            try
            {
                // Only aggregates: AlarmStateValue becomes true when any of the twelve alarm
                // models is true, and nothing else changes.
                bool[] isvalue = this.AlarmStateValues.Select(v => v.Value).ToArray();
                this.AlarmStateValue.Value = isvalue.Count(s => s) > 0;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        public void Dispose()
        {
            // Returns both busy flags and the scale fields to idle values, so a later FormulaWrite
            // or GetWeighing is accepted. The class declares no interface, so this method runs
            // only when called directly.
            this.isFormulaWrite = true;
            this.isWeighingRead = true;
            this.ScaleProperty.Discharge = false;
            this.ScaleProperty.MiddleDischarge = false;
            this.ScaleProperty.TankNo = "";
            this.ScaleProperty.MaterialNo = "";
            this.ScaleProperty.MaterialName = "";
            this.ScaleProperty.SetValue = 0;
            this.ScaleProperty.TotalMeteringValue = 0;
        }
    }
}
