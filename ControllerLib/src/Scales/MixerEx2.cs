/*
 * Drives a mixer over OPC: the constructor opens a session, and once it connects the handshakes
 * and write groups are built, the RealTime and Alarm subscriptions started and the PLC's work
 * order and flag rewritten. RealTime changes are routed by ClientHandle either into a request
 * handshake, whose cycle ends by raising an event, or by name into the three state models.
 * MixerStart and RefreshCurrentBatchProcess push the work order, NextFlagWrite the next-batch
 * flag. Writes called before the connection completes find the groups null and only log the
 * exception.
 */
using Common;
using ControllerDAL;
using ControllerLib.Business.Component;
using MonitorJsonFormat;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 开炼机（密炼机 MixerEx 的基本部分）：与PLC以OPC组交握。PLC点位（服务器 Num 10，高速密炼机 20）：
    /// RealTime 订阅 201-204 HostCallHandshake（叫主磅）、301-304 DataUpload（批次完成）的 Start/Request/Receive/Complete，
    /// 其余点位的 Name 为 MixerAttribute、MixerValveModel、MixerProcessModel 的属性名时写入 MixerProperty、MixerValveState、
    /// CurrentWorkOrder（decimal 按 DecimalDigit 缩放）；组 Alarm 订阅报警；
    /// 组 WorkOrder（Name WorkOrderNo、FormulaNo、Batch、CurrentBatch）下发当前工单与批次；组 NextFlag 下发下一批旗标。
    /// </summary>
    public class MixerEx2 : IDisposable
    {
        protected ArrayList arrLog;
        /// <summary>
        /// 每个事件都带回本机的 MixerProperty
        /// </summary>
        public delegate void ScaleActionEventArgs(MixerAttribute MixerProperty);
        public delegate void MixerAlarmEventArgs(Item AlarmItem);
        /// <summary>
        /// 批次完成（排胶）
        /// </summary>
        public event ScaleActionEventArgs OnReceiveData;
        /// <summary>
        /// 密炼机叫主磅
        /// </summary>
        public event ScaleActionEventArgs OnHostCALL;
        /// <summary>
        /// 报警点位变化（触发与解除）
        /// </summary>
        public event MixerAlarmEventArgs OnAlarm;

        /// <summary>
        /// Protected so derived classes can build handshakes on the same session.
        /// </summary>
        protected IOpcuaSession OpcuaSession = null;
        private IOpcuaSubscription OpcuaRealTimeSubscription = null;
        private IOpcuaSubscription OpcuaAlarmSubscription = null;
        /// <summary>
        /// PLC 请求交握，键为 RealTime 点位 ClientHandle 的百位
        /// </summary>
        private Dictionary<int, IPLCRepuestHandshake> Handshakes = new Dictionary<int, IPLCRepuestHandshake>();
        private IOpcuaGroup OpcuaGroupWorkOrder = null;
        private IOpcuaGroup OpcuaGroupNextFlag = null;
        /// <summary>
        /// Data access that MixerStart uses to read formula and batch count for a work order.
        /// </summary>
        private WorkOrder dboWorkOrder = null;
        /// <summary>
        /// Read for the database settings in the constructor and for the Language key in GetWord.
        /// </summary>
        private Dictionary<string, string> systemConfig;
        private Dictionary<string, Hashtable> LanguageDic;
        private IOpcuaConfig OPCConfig { get; set; }
        protected Server OpcServer { get; set; }

        /// <summary>
        /// 运行状态；Loading 为系统启动中（由机台设定，Dispose 清除）
        /// </summary>
        public MixerAttribute MixerProperty { get; set; }
        /// <summary>
        /// 阀门与到位信号
        /// </summary>
        public MixerValveModel MixerValveState { get; set; }
        /// <summary>
        /// 当前工单（工单号、配方、设定批数、当前批次）与当前工艺步
        /// </summary>
        public MixerProcessModel CurrentWorkOrder { get; set; }

        /// <summary>
        /// The three state models are created before connecting so subscription callbacks always
        /// have objects to write into.
        /// </summary>
        public MixerEx2(Dictionary<string, string> systemConfig, IOpcuaConfig OPCConfig, Server OpcServer, Dictionary<string, Hashtable> LanguageDic)
        {
            try
            {
                this.systemConfig = systemConfig;
                this.LanguageDic = LanguageDic;
                this.MixerProperty = new MixerAttribute();
                this.MixerValveState = new MixerValveModel();
                this.CurrentWorkOrder = new MixerProcessModel();
                // With both connstring and DBIP configured, the connection string template is
                // filled with DBIP as first argument and 15 as second; otherwise WorkOrder's
                // parameterless constructor is used.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    dboWorkOrder = new WorkOrder(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    dboWorkOrder = new WorkOrder();
                }

                this.OpcServer = OpcServer;
                this.OPCConfig = OPCConfig;
                // CommType 0 selects ZJSession, any other value OpcuaSession; the same choice is
                // made again for the subscriptions.
                if (this.OpcServer.CommType == 0)
                {
                    OpcuaSession = new ZJSession(this.OPCConfig, this.OpcServer);
                }
                else
                {
                    OpcuaSession = new OpcuaSession(this.OPCConfig, this.OpcServer, "Mixer");
                }
                // The handler is attached before Create so it is in place whenever the connection
                // completes.
                OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                OpcuaSession.Create();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        /// <summary>
        /// 连接后先建交握与组，再建订阅，最后复位PLC的工单与旗标
        /// </summary>
        private void OpcuaSession_ConnectComplete(bool Status)
        {
            try
            {
                // Handshakes are registered before the RealTime subscription starts, so the first
                // data change can already be routed to them.
                InitHandshake();
                OpcuaGroupWorkOrder = OpcuaSession.CreateGroup(GetGroup("WorkOrder"));
                // A write is logged as successful only when every item in it reports ResultID
                // true.
                OpcuaGroupWorkOrder.AsyncWriteComplete += (ItemValues, requestHandle) => WriteLog(ItemValues.All(b => b.ResultID) ? "工单写入成功" : "工单写入失败");
                OpcuaGroupNextFlag = OpcuaSession.CreateGroup(GetGroup("NextFlag"));
                OpcuaGroupNextFlag.AsyncWriteComplete += (ItemValues, requestHandle) => WriteLog(ItemValues.All(b => b.ResultID) ? "下一批旗标写入成功" : "下一批旗标写入失败");

                if (this.OpcServer.CommType == 0)
                {
                    OpcuaRealTimeSubscription = new ZJSubscription(OpcuaSession, GetGroup("RealTime").Items, "MixerRealTime", DataChangeRealTimeSubscription);
                    OpcuaAlarmSubscription = new ZJSubscription(OpcuaSession, GetGroup("Alarm").Items, "Alarm", DataChangeAlarmSubscription);
                }
                else
                {
                    OpcuaRealTimeSubscription = new OpcuaSubscription(OpcuaSession, GetGroup("RealTime").Items, "MixerRealTime", DataChangeRealTimeSubscription);
                    OpcuaAlarmSubscription = new OpcuaSubscription(OpcuaSession, GetGroup("Alarm").Items, "Alarm", DataChangeAlarmSubscription);
                }
                // Restart writes through the WorkOrder and NextFlag groups, so it has to come
                // after both are created.
                Restart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        /// <summary>
        /// Returns the first configured group with this name, or null when none matches.
        /// </summary>
        private Group GetGroup(string Name)
        {
            return this.OpcServer.Groups.Where(n => n.Name == Name).FirstOrDefault();
        }

        /// <summary>
        /// PLC 请求交握：叫主磅、批次完成
        /// </summary>
        protected virtual void InitHandshake()
        {
            // The first argument is the ClientHandle hundreds digit that
            // DataChangeRealTimeSubscription uses to find the handshake.
            AddHandshake(2, "HostCallHandshake", () => OnHostCALL?.Invoke(this.MixerProperty));
            AddHandshake(3, "DataUpload", () => OnReceiveData?.Invoke(this.MixerProperty));
        }

        /// <summary>
        /// PLC Request ON → PC Receive ON → 等待 Request OFF 并通知；PLC Request OFF → PC Receive OFF
        /// </summary>
        protected void AddHandshake(int No, string GroupName, Action Raise)
        {
            // Each handshake runs one PLC request cycle on its own group; the handlers below chain
            // its steps.
            IPLCRepuestHandshake Handshake = new PLCRepuestHandshake(OpcuaSession, GetGroup(GroupName));
            Handshake.DeviceActionComplete += (ActionEventArgs, requestHandle) =>
            {
                WriteLog(string.Format("PLC {0} 交握点位同时ON,开始写入PC TRUE", GroupName));
                // When the PLC signals are ON together, the PC answers by writing Receive ON.
                Handshake.ReceiveCompleteON();
            };
            Handshake.ReceiveONComplete += (ActionEventArgs, requestHandle) =>
            {
                try
                {
                    WriteLog(string.Format("PC {0} 信号写入 True 成功", GroupName));
                    // GetRequestOFF is started before Raise, so waiting for the PLC to drop
                    // Request begins before event handlers run; an exception from a handler is
                    // caught and logged here.
                    Handshake.GetRequestOFF();
                    Raise();
                }
                catch (Exception ex)
                {
                    Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
                }
            };
            Handshake.RequestOFFComplete += (ActionEventArgs, requestHandle) =>
            {
                WriteLog(string.Format("获取PLC {0} Requst OFF Complete,开始写入PC OFF", GroupName));
                // Once the PLC drops Request, Receive is written OFF to close the cycle.
                Handshake.ReceiveCompleteOFF();
            };
            Handshake.ReceiveOFFComplete += (ActionEventArgs, requestHandle) => WriteLog(string.Format("PC {0} 信号写入 False 成功", GroupName));
            // Indexed assignment replaces any handshake already under this number instead of
            // throwing.
            Handshakes[No] = Handshake;
        }

        /// <summary>
        /// Each item has its own try block, so a bad value is logged and the rest of the batch
        /// still applies.
        /// </summary>
        private void DataChangeRealTimeSubscription(Item[] values, object requestHandle)
        {
            foreach (var item in values.Where(v => v.ResultID))
            {
                try
                {
                    // ClientHandle / 100 picks the handshake and ClientHandle % 100 the signal:
                    // e.g. 302 goes to handshake 3 and sets Request, while 105 finds no key 1 and
                    // falls through to the models.
                    if (Handshakes.TryGetValue(item.ClientHandle / 100, out IPLCRepuestHandshake Handshake))
                    {
                        switch (item.ClientHandle % 100)
                        {
                            case 1: Handshake.handshakeValue.Start = (bool)item.Value; break;
                            case 2: Handshake.handshakeValue.Request = (bool)item.Value; break;
                            case 3: Handshake.handshakeValue.Receive = (bool)item.Value; break;
                            case 4: Handshake.handshakeValue.Complete = (bool)item.Value; break;
                        }
                        continue;
                    }
                    // The item Name is looked up as a property on each model in turn; the first
                    // writable match takes the value and the loop stops, so a name present on two
                    // models only updates the earlier one.
                    foreach (object model in new object[] { this.MixerProperty, this.MixerValveState, this.CurrentWorkOrder })
                    {
                        var property = model.GetType().GetProperty(item.Name);
                        if (property == null || !property.CanWrite)
                            continue;
                        // Decimals arrive as scaled integers: e.g. raw 1234 with DecimalDigit 2
                        // becomes 1234 / 100 = 12.34.
                        if (property.PropertyType == typeof(decimal))
                            property.SetValue(model, System.Convert.ToDecimal(item.Value) / (decimal)Math.Pow(10, item.DecimalDigit));
                        else
                            property.SetValue(model, System.Convert.ChangeType(item.Value, property.PropertyType));
                        break;
                    }
                    //工艺文字随词条代码
                    if (item.Name == "WordCode" || item.Name == "ConditionWordCode")
                        ChangeLanguage();
                }
                catch (Exception ex)
                {
                    Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
                }
            }
        }

        /// <summary>
        /// One try wraps the whole loop, so an exception from an OnAlarm handler skips the
        /// remaining items of that batch.
        /// </summary>
        private void DataChangeAlarmSubscription(Item[] values, object requestHandle)
        {
            try
            {
                foreach (var value in values.Where(v => v.ResultID))
                {
                    OnAlarm?.Invoke(value);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        /// <summary>
        /// 启动工单：配方与设定批数取自工单，从 CurrentBatch 批开始，下发到PLC
        /// </summary>
        public void MixerStart(string WorkOrderNo, int CurrentBatch)
        {
            try
            {
                WriteLog(string.Format("密炼机启动，工单号：{0}，批次：{1}", WorkOrderNo, CurrentBatch));
                // WorkOrderNo and CurrentBatch are set before the query, so they take effect even
                // when no row is found; FormulaNo, FormulaName and Batch then keep their previous
                // values.
                this.CurrentWorkOrder.WorkOrderNo = WorkOrderNo;
                this.CurrentWorkOrder.CurrentBatch = CurrentBatch;
                DataTable dt = dboWorkOrder.GetUpdateFormulaDetail(WorkOrderNo, MachineAttribute.MachineID).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    this.CurrentWorkOrder.FormulaNo = dt.Rows[0]["FormulaNo"].ToString();
                    this.CurrentWorkOrder.FormulaName = dt.Rows[0]["FormulaName"].ToString();
                    this.CurrentWorkOrder.Batch = System.Convert.ToInt32(dt.Rows[0]["Batch"]);
                }
                // The result is sent to the PLC at once through the WorkOrder group.
                RefreshCurrentBatchProcess();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        /// <summary>
        /// 下发当前工单与批次（WorkOrder 组），PLC 据此炼当前批
        /// </summary>
        public void RefreshCurrentBatchProcess()
        {
            try
            {
                WriteLog(string.Format("PC 写入工单 {0}，批次 {1}/{2}", this.CurrentWorkOrder.WorkOrderNo, this.CurrentWorkOrder.CurrentBatch, this.CurrentWorkOrder.Batch));
                // Only items named WorkOrderNo, FormulaNo, Batch or CurrentBatch are set; any
                // other item in the group is written with the Value it already holds.
                foreach (Item item in OpcuaGroupWorkOrder.Items)
                {
                    switch (item.Name)
                    {
                        case "WorkOrderNo": item.Value = this.CurrentWorkOrder.WorkOrderNo; break;
                        case "FormulaNo": item.Value = this.CurrentWorkOrder.FormulaNo; break;
                        case "Batch": item.Value = IntValue(item, this.CurrentWorkOrder.Batch); break;
                        case "CurrentBatch": item.Value = IntValue(item, this.CurrentWorkOrder.CurrentBatch); break;
                    }
                }
                // The whole group goes out in one asynchronous call; its success or failure is
                // logged by the AsyncWriteComplete handler attached on connect.
                OpcuaGroupWorkOrder.AsyncWrite(OpcuaGroupWorkOrder.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        /// <summary>
        /// 写入下一批旗标（MESPEAK_TYPE）
        /// </summary>
        public void NextFlagWrite(short PEAK)
        {
            try
            {
                WriteLog(string.Format("PC 写入下一批旗标 {0}", PEAK));
                // Every item in the group gets the same flag: 0 resets it, MESPEAK_TYPE gives 1 to
                // continue and 2 to end the work order.
                foreach (Item item in OpcuaGroupNextFlag.Items)
                {
                    item.Value = IntValue(item, PEAK);
                }
                OpcuaGroupNextFlag.AsyncWrite(OpcuaGroupNextFlag.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        /// <summary>
        /// Byte 1 为 Int16，其余 Int32
        /// </summary>
        private static object IntValue(Item item, int Value)
        {
            // The item's data width decides the boxed type: Byte 1 yields a 16-bit value, e.g. 5
            // becomes (Int16)5; any other width keeps Int32.
            return item.Byte == 1 ? (object)(Int16)Value : Value;
        }

        /// <summary>
        /// 复位：PLC 的工单、批次与下一批旗标清零（连接完成及 Dispose 之后）
        /// </summary>
        public void Restart()
        {
            // Writes whatever CurrentWorkOrder holds, then flag 0; on connect that is the model as
            // created in the constructor unless MixerStart has already changed it.
            RefreshCurrentBatchProcess();
            NextFlagWrite(0);
        }

        /// <summary>
        /// 工艺文字按当前语言（LanguageDic[词条代码][systemConfig "Language"]），取不到保持原文字
        /// </summary>
        public void ChangeLanguage()
        {
            try
            {
                this.CurrentWorkOrder.ProcessMassage = GetWord(this.CurrentWorkOrder.WordCode, this.CurrentWorkOrder.ProcessMassage);
                this.CurrentWorkOrder.ConditionMassage = GetWord(this.CurrentWorkOrder.ConditionWordCode, this.CurrentWorkOrder.ConditionMassage);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        private string GetWord(string Code, string Text)
        {
            // Each condition guards the lookup: a null code, missing dictionary, unknown code or
            // missing Language setting returns Text, and a Hashtable gives null for a missing
            // language key, which also falls back to Text.
            if (Code != null && LanguageDic != null && LanguageDic.ContainsKey(Code) && systemConfig.ContainsKey("Language")
                && LanguageDic[Code][systemConfig["Language"]] != null)
            {
                return LanguageDic[Code][systemConfig["Language"]].ToString();
            }
            return Text;
        }

        private void WriteLog(string Message)
        {
            // A new list is built per message, so the shared arrLog field only holds the latest
            // message.
            arrLog = new ArrayList();
            arrLog.Add(Message);
            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.OpcData, "Mixer");
        }

        /// <summary>
        /// 工单结束或复位：清空当前工单与工艺步，系统可再次启动
        /// </summary>
        public void Dispose()
        {
            // Only local state is cleared; the session, groups and subscriptions stay active, and
            // the PLC keeps its values until Restart or RefreshCurrentBatchProcess writes again.
            this.CurrentWorkOrder.Dispose();
            this.MixerProperty.Loading = false;
        }
    }
}
