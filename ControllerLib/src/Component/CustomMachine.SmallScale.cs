/*
 * Writes the small-scale re-weigh limits to the controller over OPC UA and drives what follows.
 * WriteSamllScaleFormula sums the overproof limits of the first work order, writes them, and
 * starts a countdown. The write-complete handler either starts the discharge handshake or writes
 * again. The countdown handler also writes again. When the discharge handshake finishes, its
 * handler arms SmallDischargeComplete, marks the small scales ready, and saves the weighing
 * records in the background. The isWriteFormula flag lets only one write run at a time, and
 * listWorkOrders[0] is the shared work order. A separate one-second loop watches the MQTT feed and
 * clears the small-scale data when it goes silent.
 */
using MQTTClass;
using Opc.Ua.Reference.Client;
using ControllerDAL;
using ControllerModel;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Math = System.Math;
using MsgBox = ControllerLib.MsgBox;
using Device = Opc.Ua.Reference.Client.Device;
using Common;
using System.Threading;
using ControllerLib.Business.Component.AttributeNotify;
using System.Collections.Concurrent;
using System.Collections;
using ControllerLib.Business.Convert;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 制造小料
    /// </summary>
    public partial class CustomMachine
    {
        #region 写小料秤复称配方写入
        /// <summary>
        /// Returns at once. The outcome arrives later through
        /// OpcuaGroupSmallFormula_AsyncWriteComplete or DountdownSmallFormula_TimeElapsedComplete,
        /// and both of those can call back into this method.
        /// </summary>
        public void WriteSamllScaleFormula()
        {
            try
            {
                // isWriteFormula is false while a write is in flight. A call made then is only
                // logged and dropped, not queued.
                if (!isWriteFormula)
                {
                    // arrLog is a shared field that gets a fresh list before every log call, so
                    // each log write carries only its own message.
                    arrLog = new System.Collections.ArrayList();
                    arrLog.Add("写入小料秤复称配方过程中........");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                    return;
                }
                // The work runs on its own Task. Its exceptions go to the inner catch, because the
                // outer try only covers creating and starting the task.
                Task task = new Task(() =>
                {
                    try
                    {
                        // Typed zeros keep the boxed value the same width as the register: Byte 1
                        // items get a short and Byte 2 items get an int. Items with any other Byte
                        // value keep their old value in this pass.
                        short zeroShort = 0;
                        int zeroInt = 0;
                        foreach (Device.Item item in this.OpcuaGroupSmallFormula.Items)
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
                        // Limits add up across every detail of every small formula. For example,
                        // details with OverproofUp 0.5 and 0.25 give freCheckUp 0.75. An empty
                        // listWorkOrders throws here, so nothing is written and isWriteFormula
                        // stays true.
                        decimal freCheckUp = 0;
                        decimal freCheckLow = 0;
                        foreach (ScaleFormulaModel sme in listWorkOrders[0].SmallFormulaModels)
                        {
                            freCheckUp += sme.SmallFormulaDetailModels.Sum(s => s.OverproofUp);
                            freCheckLow += sme.SmallFormulaDetailModels.Sum(s => s.OverproofDown);
                        }
                        arrLog = new System.Collections.ArrayList();
                        arrLog.Add(String.Format("小料秤复称配方上限-{0},下限-{1}", freCheckUp, freCheckLow));
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                        foreach (Device.Item item in this.OpcuaGroupSmallFormula.Items)
                        {
                            // Type is matched without regard to case. An item that is neither UP
                            // nor DOWN keeps the zero set in the first loop.
                            if (item.Type.ToUpper() == "UP")
                            {
                                if (item.Byte == 1)
                                {
                                    // The limit is scaled to an integer by 10^DecimalDigit and
                                    // floored. For example, 1.234 with DecimalDigit 2 gives 123.4,
                                    // which becomes 123. A result outside the short range throws
                                    // OverflowException, which is caught below, and the write is
                                    // abandoned.
                                    item.Value = (short)Math.Floor(freCheckUp * (decimal)Math.Pow(10, item.DecimalDigit));
                                }
                                else
                                {
                                    // Every Byte value other than 1 gets an int, including values
                                    // other than 2.
                                    item.Value = (int)Math.Floor(freCheckUp * (decimal)Math.Pow(10, item.DecimalDigit));
                                }
                            }
                            if (item.Type.ToUpper() == "DOWN")
                            {
                                if (item.Byte == 1)
                                {
                                    item.Value = (short)Math.Floor(freCheckLow * (decimal)Math.Pow(10, item.DecimalDigit));
                                }
                                else
                                {
                                    item.Value = (int)Math.Floor(freCheckLow * (decimal)Math.Pow(10, item.DecimalDigit));
                                }
                            }
                            arrLog = new System.Collections.ArrayList();
                            arrLog.Add(String.Format("Type:{0},ClientHandle：{1},value:{2} send", item.Type, item.ClientHandle, item.Value));
                            Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Debug, "Small");
                        }
                        arrLog = new System.Collections.ArrayList();
                        arrLog.Add("开始写入小料秤复称配方数据");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                        // The flag is cleared before the timer and the write start, so a call
                        // during the write returns early. Only the completion handler or the
                        // timeout handler sets it back to true.
                        isWriteFormula = false;
                        // The countdown starts before the write. If the write never reports
                        // completion, the timeout handler fires and writes again.
                        this.DountdownSmallFormula.Start();
                        this.OpcuaGroupSmallFormula.AsyncWrite(this.OpcuaGroupSmallFormula.Items.ToArray(), 0);
                        // This logs right after AsyncWrite is issued. It does not mean the write
                        // has completed; the per-item results reach
                        // OpcuaGroupSmallFormula_AsyncWriteComplete.
                        arrLog = new System.Collections.ArrayList();
                        arrLog.Add("写入小料秤复称配方数据结束");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
                    }
                });
                task.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        #endregion 写小料秤复称配方数据

        #region 写小料秤复称秤配方反馈
        private void OpcuaGroupSmallFormula_AsyncWriteComplete(Device.Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The flag is reopened and the countdown stopped before anything else. This lets a
                // rewrite pass the guard and keeps the timeout from starting a second write.
                isWriteFormula = true;
                this.DountdownSmallFormula.Stop();
                // The write counts as successful only when no item has ResultID false. An empty
                // result array also counts as success.
                if (ItemValues.Where(b => !b.ResultID).Count() == 0)
                {
                    arrLog = new System.Collections.ArrayList();
                    arrLog.Add("小料秤复称配方数据写入成功，准备吸小料");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                    SmallDischargeRun();
                    if (HostScales != null && HostScales.Count() > 0)
                    {
                        // The host scale display shows the literal 小料 as the tank and the work
                        // order number as the material number and name.
                        // PCRequestHandshake_SmallDischarge_DeviceActionComplete clears these
                        // again.
                        HostScales[0].ScaleProperty.TankNo = "小料";
                        HostScales[0].ScaleProperty.MaterialNo = listWorkOrders[0].WorkOrderNo;
                        HostScales[0].ScaleProperty.MaterialName = listWorkOrders[0].WorkOrderNo;
                        HostScales[0].ConduitStateValue.Value = true;
                    }
                }
                else
                {
                    arrLog = new System.Collections.ArrayList();
                    arrLog.Add("PC 写入小料秤复称配方数据失败,重写");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                    arrLog = new System.Collections.ArrayList();
                    // Each failed write logs every item's NodeId and StatusCode and then starts a
                    // complete new write. Repeated failures keep rewriting.
                    foreach (var b in ItemValues)
                    {
                        arrLog.Add($"{b.NodeId},{b.StatusCode}");
                    }

                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Error, "Small");
                    WriteSamllScaleFormula();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        #endregion

        #region 小料秤复称超时
        private void DountdownSmallFormula_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                // The flag must be true again, or the guard in WriteSamllScaleFormula would drop
                // the retry. The retry calls DountdownSmallFormula.Start again.
                isWriteFormula = true;
                arrLog = new System.Collections.ArrayList();
                arrLog.Add("PC 写入小料秤复称配方超时,重写");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                WriteSamllScaleFormula();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        #endregion

        #region 小料吸料交握处理与反馈
        /// <summary>
        /// 小料吸料交握处理
        /// </summary>
        public void SmallDischargeRun()
        {
            try
            {
                // When no handshake object is assigned, nothing happens and nothing is logged.
                if (this.PCRequestHandshake_SmallDischarge != null)
                {
                    arrLog = new System.Collections.ArrayList();
                    arrLog.Add("启动吸小料交握");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                    this.PCRequestHandshake_SmallDischarge.DeviceAction(0);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        /// <summary>
        /// 小料吸料交握反馈
        /// </summary>
        public void PCRequestHandshake_SmallDischarge_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new System.Collections.ArrayList();
                arrLog.Add("吸小料交握完成");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                arrLog = new System.Collections.ArrayList();
                // This logs Start and Request as they were before this handler sets them.
                arrLog.Add(String.Format("小料排料完成 开始信号， Start-{0}，Request-{1} ", SmallDischargeComplete.Start, SmallDischargeComplete.Request));
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                // The batch comes from the first HostScale formula of the first work order. It is
                // 0 when there are no work orders or no such formula.
                var hostScaleFormula = listWorkOrders != null && listWorkOrders.Count > 0 ? listWorkOrders[0].ScaleFormulaModels.Where(st => st.ScaleType == ScaleTypeEnum.HostScale ).FirstOrDefault() : null;
                int currBatch = hostScaleFormula != null ? hostScaleFormula.CurrentBatch : 0;
                // The discharge-complete handshake is armed only when the first work order has
                // small formulas. Its state then becomes 现场需用无料 and the small scales are marked
                // ready.
                if (listWorkOrders != null && listWorkOrders.Count > 0 && listWorkOrders[0].SmallFormulaModels != null && listWorkOrders[0].SmallFormulaModels.Count > 0)
                {
                    SmallDischargeComplete.WorkOrderNo = listWorkOrders[0].WorkOrderNo; ;
                    SmallDischargeComplete.Batch = currBatch;
                    SmallDischargeComplete.LineNo = MachineAttribute.MachineID;
                    SmallDischargeComplete.Start = true;
                    SmallDischargeComplete.Request = true;
                    listWorkOrders[0].WoState = WorkOrderStateEnum.现场需用无料;
                    SmallKeepReady();
                }

                // Clears the host scale fields that were set when the formula write succeeded.
                if (HostScales != null && HostScales.Count() > 0)
                {
                    HostScales[0].ScaleProperty.TankNo = "";
                    HostScales[0].ScaleProperty.MaterialNo = "";
                    HostScales[0].ScaleProperty.MaterialName = "";
                    HostScales[0].ConduitStateValue.Value = false;
                }

                // A record is built for each detail on each SmallWorkOrder scale whose ActualValue
                // is above 0. AreaNo is stored plus one, so 0 becomes 1. Batch comes from
                // CurrentWorkOrder.CurrentBatch, not from currBatch above, and StepNo is fixed at
                // 1.
                List<WeighingRecordModel> WeighingRecordModels = new List<WeighingRecordModel>();
                foreach (var s in SmallWorkOrder.ListScales)
                {
                    foreach (var f in s.ListFormulaDetails)
                    {
                        if (f.ActualValue > 0)
                        {
                            WeighingRecordModel record = new WeighingRecordModel();
                            record.WorkOrderNo = f.WorkOrderNo;
                            record.WeighingValue = (double)f.ActualValue;
                            record.AreaNo = (f.AreaNo + 1);
                            record.Batch = CurrentWorkOrder.CurrentBatch;
                            record.BucketNo = f.BarrelNo;
                            record.ChannelNo = f.ConduitNoSort;
                            record.MaterialNo = f.MaterialNo;
                            record.ScaleNo = s.ScaleNo.ToString();
                            record.StepNo = 1;
                            record.StartTime = f.StartTime;
                            record.HighSpeedTime = f.HighSpeedTime;
                            record.LowSpeedTime = f.LowSpeedTime;
                            WeighingRecordModels.Add(record);
                        }
                    }
                }

                if (WeighingRecordModels.Count > 0)
                {
                    arrLog = new System.Collections.ArrayList();
                    arrLog.Add("保存小料秤称量纪录");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                    AddSmallWeighingRecord(WeighingRecordModels);
                }
                // Runs whether or not the handshake was armed or any records were saved.
                HostScaleReadyJudge(false);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        /// <summary>
        /// 小料秤备妥
        /// </summary>
        private void SmallKeepReady()
        {
            // Walks every section discharge of the first work order. Each scale discharge whose
            // ScaleType is at or above Small_01 in enum order gets KeepReady, and
            // smallSystemState.Ready is set on the first match. Null sections are skipped. These
            // lines go to the Station log, not the Small log.
            try
            {
                arrLog = new System.Collections.ArrayList();
                arrLog.Add("小料秤排料备妥");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Small");
                if (listWorkOrders != null && listWorkOrders.Count > 0)
                {
                    WorkOrderModel workOrder = listWorkOrders[0];
                    if (workOrder.SectionDischarges != null)
                    {
                        foreach (SectionDischargeModel SectionDischarge in workOrder.SectionDischarges)
                        {
                            if (SectionDischarge != null)
                            {
                                if (SectionDischarge.ScaleDischarges != null)
                                {
                                    foreach (ScaleDischargeModel ScaleDischarge in SectionDischarge.ScaleDischarges)
                                    {
                                        if (ScaleDischarge.ScaleType >= ScaleTypeEnum.Small_01)
                                        {
                                            ScaleDischarge.KeepReady = true;
                                            smallSystemState.Ready = true;
                                            arrLog = new System.Collections.ArrayList();
                                            arrLog.Add($"计量完成， 小料秤{ScaleDischarge.ScaleType.ToString()}备妥");
                                            Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.Control, "Station");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }

        }
        #endregion
        #region 保存小料秤称重记录
        protected void AddSmallWeighingRecord(List<WeighingRecordModel> WeighingRecordModels)
        {
            try
            {
                // The save runs on a BackgroundWorker. RunWorkerCompleted is raised through the
                // SynchronizationContext that is current when RunWorkerAsync is called.
                if (WeighingRecordModels.Count > 0)
                {
                    using (var bw = new BackgroundWorker())
                    {
                        bw.DoWork += (send, args) =>
                        {
                            try
                            {
                                // Save errors are logged as Exception type and swallowed. So
                                // RunWorkerCompleted still calls UpdateWorkOrderSchedule after a
                                // failed save.
                                dboWeighingRecord.AddWeighingRecord(WeighingRecordModels, false);
                            }
                            catch (Exception ex)
                            {
                                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Exception);
                            }
                        };
                        bw.RunWorkerCompleted += (send, args) =>
                        {
                            UpdateWorkOrderSchedule();
                            bw.Dispose();
                        };
                        bw.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        #endregion
        #region 小料吸料交握完成
        private void SmallDischargeComplete_HandshakeComplete()
        {
            try
            {
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        #endregion

        #region 小料秤运行
        /// <summary>
        /// 小料秤复位交握
        /// </summary>
        public void SmallReset()
        {
            try
            {
                // Arms the reset handshake: Start and Request go up, Receive and Complete are
                // cleared, and the machine's line number is stamped on it. This method sends
                // nothing directly.
                SmallResetHandshake.Start = true;
                SmallResetHandshake.Request = true;
                SmallResetHandshake.Receive = false;
                SmallResetHandshake.Complete = false;
                SmallResetHandshake.LineNo = MachineAttribute.MachineID;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        #endregion

        #region MQTT 在线检测
        /// <summary>
        /// MQTT 数据在线检测
        /// </summary>
        public void MqttClientOnLine()
        {
            // Each call starts another endless background loop that checks once a second, and all
            // of those loops share the same fields.
            Task.Run(() =>
            {
                // The literal is a starting marker. It is written again after a stall, so the next
                // received timestamp is compared against it afresh.
                lastCheckedTimeStamp = "123";
                decimal sameCount = 0;
                decimal offlineCount = 0;
                while (true)
                {
                    try
                    {
                        if (isMQTTLine)
                        {
                            // While online and receiving, an unchanged timestamp raises sameCount
                            // and a changed one resets it. After six unchanged checks in a row
                            // (sameCount 6 > 5, about six seconds) the feed counts as stalled and
                            // the data is cleared.
                            if (isReciveData)
                            {
                                offlineCount = 0;
                                if (lastCheckedTimeStamp.ToString() == lastReceivedTimeStamp.ToString())
                                {
                                    sameCount += 1;
                                }
                                else
                                {
                                    lastCheckedTimeStamp = lastReceivedTimeStamp.ToString();
                                    sameCount = 0;
                                }
                                if (sameCount > 5)
                                {
                                    isReciveData = false;
                                    sameCount = 0;
                                    lastCheckedTimeStamp = "123";
                                    MqttSourceClear();
                                }
                            }
                        }
                        else
                        {
                            // Four offline checks in a row (offlineCount 4 > 3) clear the data.
                            // Any pass with data received resets this count.
                            offlineCount++;
                            if (offlineCount > 3)
                            {
                                isReciveData = false;
                                offlineCount = 0;
                                MqttSourceClear();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
                    }
                    // The sleep sits outside the try, so an exception does not make the loop spin.
                    Thread.Sleep(1000);
                }
            });
        }
        /// <summary>
        /// 清除小料秤数据
        /// </summary>
        private void MqttSourceClear()
        {
            try
            {
                // Everything is inside one try, so a failure at any step skips the rest, including
                // the reset of each small formula detail to WaitMetering.
                for (int i = 0; i < SmallScaleAttributes.Count(); i++)
                {
                    SmallScaleAttributes[i].Dispose();
                }
                RealSSWorkOrders.Dispose();
                SmallMiddleState.Dispose();
                this.SmallSystemState.ErrorMessage = "";
                foreach (FormulaDetailModel detail in CurrentWorkOrder.SmallFormulaDetailModels)
                {
                    detail.MeteringEnum = MeteringEnum.WaitMetering;
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        #endregion

        #region 小料系统判断
        /// <summary>
        /// 小料系统状态判断
        /// </summary>
        public bool SmallSystemJudge()
        {
            try
            {
                // This returns true only when MQTT is connected and GetSmallSystem returns Auto
                // (the state in which the send loops publish) or the enum value 3 (Running).
                if (this.SystemState.MQTTConnect && this.SmallSystemState.GetSmallSystem() is MQTTClass.SRunEnum.Auto or MQTTClass.SRunEnum.Running)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
                // Any exception, for example from GetSmallSystem, reports the small system as
                // unavailable.
                return false;
            }
        }
        #endregion

        #region 报警提示
        private void ShowMsgBox(string Content)
        {
            try
            {
                // Dispatcher.Invoke is synchronous and ShowDialog is modal, so the calling thread
                // blocks until the alarm box is closed. When Application.Current is null, the
                // outer catch logs the exception.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        new MsgBox.WMsgBox("报警", Content).ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
                    }
                }));
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }
        }
        #endregion

        /// <summary>
        /// Delegate signatures: the first takes a work order model, the second an IOpcuaConfig, and
        /// the third a work order number with a batch.
        /// </summary>
        public delegate void CurrentWorkOrderChangeEventArgs(WorkOrderModel CurrentWorkOrder);
        public delegate void ManualWinEventArgs(IOpcuaConfig OpcuaConfig);
        public delegate void WorkOrderBatchEventArgs(string WorkOrderNo, int Batch);

    }
}
