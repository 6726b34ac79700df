/*
 * Sets up a machine once its OPC UA session connects, and reacts to scale events. On connect it
 * builds one handshake object for each named handshake group and one plain OPC group for each
 * other named group. It subscribes to their completion events, starts the handshake and alarm
 * subscriptions, and loads work orders and bucket stock. It then restarts the machine, clears
 * SystemState.Loading and starts a thread that writes the light. The scale callbacks share
 * listWorkOrders, HostScales and arrLog, and move section formulas from WaitingMeasuring to
 * InMeasurement to Complete. Sending a formula downloads the next waiting section to the scale;
 * receiving data completes that section and, for non-middle scales, marks the discharge ready and
 * re-evaluates host readiness.
 */
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Newtonsoft.Json;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows;
using Common;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        #region OPCUA设备连接  
        /// <summary>
        /// Status is never read, so setup runs for any value. An exception at any step ends setup
        /// there and is only logged, which leaves the later steps undone: the subscriptions,
        /// clearing Loading and starting the control thread.
        /// </summary>
        private void MachineOpcuaSession_ConnectComplete(bool Status)
        {
            try
            {
                // A new HandshakeValue is created on every connect, and its ValueChange handler is
                // attached before InitHandshakeSubscription runs further down.
                RunningHandshakeValue = new HandshakeValue();
                RunningHandshakeValue.ValueChange += RunningHandshakeValue_ValueChange;

                //山木称默认值信号条件
                InitLoadHandshakeACALL();
                InitLoadHandshakeB_Call();

                // Each group is found by name in MachineOpcServer.Groups. If no group has that
                // name, FirstOrDefault returns null, reading Items throws, and the catch stops the
                // whole setup. ZJ02 servers get ZJPCRequestHandshake and all others get
                // PCRequestHandshake; both are stored in the same field and raise
                // DeviceActionComplete.
                if (MachineOpcServer.CommType == ServerType.ZJ02)
                    PCRequestHandshakeRestart = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Restart").FirstOrDefault().Items, "Restart");
                else
                    PCRequestHandshakeRestart = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Restart").FirstOrDefault().Items, "Restart");
                // The completion handler is attached after whichever handshake variant was built,
                // so both server types report through the same method.
                PCRequestHandshakeRestart.DeviceActionComplete += PCRequestHandshakeRestart_DeviceActionComplete;

                if (MachineOpcServer.CommType == ServerType.ZJ02)
                    PCRequestHandshakeStop = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Stop").FirstOrDefault().Items, "Stop");
                else
                    PCRequestHandshakeStop = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "Stop").FirstOrDefault().Items, "Stop");
                PCRequestHandshakeStop.DeviceActionComplete += PCRequestHandshakeStop_DeviceActionComplete;

                // The A and B discharge-complete handshakes are built the same way as Restart and
                // Stop, each bound to its own group name and handler.
                if (MachineOpcServer.CommType == ServerType.ZJ02)
                    PCRequestHandshakeA_DischargeComplete = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "A_DischargeComplete").FirstOrDefault().Items, "A_DischargeComplete");
                else
                    PCRequestHandshakeA_DischargeComplete = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "A_DischargeComplete").FirstOrDefault().Items, "A_DischargeComplete");
                PCRequestHandshakeA_DischargeComplete.DeviceActionComplete += PCRequestHandshakeA_DischargeComplete_DeviceActionComplete;

                if (MachineOpcServer.CommType == ServerType.ZJ02)
                    PCRequestHandshakeB_DischargeComplete = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "B_DischargeComplete").FirstOrDefault().Items, "B_DischargeComplete");
                else
                    PCRequestHandshakeB_DischargeComplete = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "B_DischargeComplete").FirstOrDefault().Items, "B_DischargeComplete");
                PCRequestHandshakeB_DischargeComplete.DeviceActionComplete += PCRequestHandshakeB_DischargeComplete_DeviceActionComplete;

                // SmallDischarge is the last handshake; it follows the same ZJ02 rule as the four
                // above it.
                if (MachineOpcServer.CommType == ServerType.ZJ02)
                    PCRequestHandshake_SmallDischarge = new ZJPCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "SmallDischarge").FirstOrDefault().Items, "SmallDischarge");
                else
                    PCRequestHandshake_SmallDischarge = new PCRequestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(g => g.Name == "SmallDischarge").FirstOrDefault().Items, "SmallDischarge");
                PCRequestHandshake_SmallDischarge.DeviceActionComplete += PCRequestHandshake_SmallDischarge_DeviceActionComplete;

                // Pause, Ready, AM, Light and Reset are plain groups created straight on the
                // session, not handshake wrappers, so only their async write completion is
                // observed. The same lookup-by-name rule and null failure apply.
                OpcGroupPause = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Pause").FirstOrDefault().Items, "Pause");
                OpcGroupPause.AsyncWriteComplete += OpcGroupPause_AsyncWriteComplete;

                OpcGroupReady = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Ready").FirstOrDefault().Items, "Ready");
                OpcGroupReady.AsyncWriteComplete += OpcGroupReady_AsyncWriteComplete;

                OpcGroupAM = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "AM").FirstOrDefault().Items, "AM");
                OpcGroupAM.AsyncWriteComplete += OpcGroupAM_AsyncWriteComplete;

                OpcGroupLight = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Light").FirstOrDefault().Items, "Light");
                OpcGroupLight.AsyncWriteComplete += OpcGroupLight_AsyncWriteComplete;

                OpcGroupReset = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(g => g.Name == "Reset").FirstOrDefault().Items, "Reset");
                OpcGroupReset.AsyncWriteComplete += OpcGroupReset_AsyncWriteComplete;

                // These steps run only after every handshake and group field above has been
                // assigned.
                InitLoadSendHmixerWeight();

                InitLoadSamllScaleFormula();

                InitHandshakeSubscription();

                InitAlarmSubscription();

                //开始加载工单
                UpdateWorkOrderSchedule();

                //开始加载罐对桶
                UpdateBucketStockList();

                //设备重启之前需要先加载报警信息
                Restart(false);

                // Loading is cleared here after the restart call, and again on each true running
                // signal in RunningHandshakeValue_ValueChange.
                SystemState.Loading = false;

                // A new thread is created and started on every successful connect. It runs
                // ControlThread, which calls WriteLight once and logs anything it throws.
                threadControl = new Thread(ControlThread);
                threadControl.Start();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed connect setup leaves the machine
                // partly built.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Result);
            }
        }

        /// <summary>
        ///PCRunningHandshake秤处于运行状态
        ///监听到信号变化时出现变动
        ///首次变为运行状态也要触发一次
        /// </summary>
        /// <param name="Value"></param>
        private void RunningHandshakeValue_ValueChange(int AttributeIndex, bool Value)
        {
            // Only a true value does anything; false is ignored and AttributeIndex is unused. Each
            // true signal clears Loading and calls SystemRunning again.
            try
            {
                //Runing OK
                if (Value)
                {
                    SystemState.Loading = false;
                    SystemRunning();
                }
            }
            catch (Exception e)
            {
                Log.GetIns().WriteErrorLog(e, Log.LogType.Result);
            }
        }
        #endregion

        /// <summary>
        /// obj is the thread start argument and is not used.
        /// </summary>
        private void ControlThread(object obj)
        {
            try
            {
                //处理灯的问题
                WriteLight();
            }
            catch (Exception e)
            {
                // Exceptions are logged here because an unhandled one on this thread would not
                // reach the connect handler's catch.
                Log.GetIns().WriteErrorLog(e, Log.LogType.Result);
            }
        }

        #region 磅秤构造

        /// <summary>
        /// 对于主秤？子秤B？需要将配方发送给电子秤
        /// 对于中间称A称走全部配方内容
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void Scale_OnSendFormula(ScaleAttribute ScaleProperty)
        {
            // The scale matching this scale type may be null; that case is only checked after the
            // section has been chosen and updated.
            try
            {
                var measuringScale = HostScales.Where(sp => sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType)//本体秤/子秤
                    .FirstOrDefault();

                // Only the first work order in InProduction state is used; any other in-production
                // orders are ignored here.
                var workOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (workOrder != null && workOrder.ScaleFormulaModels != null)
                {
                    var ScaleFormula = workOrder.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                    if (ScaleFormula != null && ScaleFormula.SectionFormulaModels != null)
                    {
                        // Takes the waiting section with the lowest Section number. For example,
                        // with section 1 Complete and sections 2 and 3 WaitingMeasuring, section 2
                        // is chosen.
                        var SectionFormula = ScaleFormula.SectionFormulaModels.Where(scs => scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring).ToList().OrderBy(se => se.Section).FirstOrDefault();
                        if (SectionFormula != null)
                        {
                            // Batch and CurrentBatch are copied from the scale formula onto the
                            // section before it is handed to the scale. The section is set to
                            // InMeasurement before the scale null check, so it stays InMeasurement
                            // even when no scale matches and nothing is written.
                            SectionFormula.Batch = ScaleFormula.Batch;
                            SectionFormula.CurrentBatch = ScaleFormula.CurrentBatch;
                            SectionFormula.SectionProductionEnum = SectionProductionEnum.InMeasurement;
                            if (measuringScale != null)
                            {
                                //Measuring需要的追料配方
                                measuringScale.MeasuringSection = XMLConvert.DeepCopy(SectionFormula);

                                // MeasuringSection is assigned before FormulaWrite is called.
                                // Scale_OnReceiveData later reads its WorkOrderNo to find the work
                                // order again.
                                measuringScale.FormulaWrite();
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("未查询到当前磅秤信息CustomMachine_OnSendFormula");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System, ScaleProperty.ScaleType.ToString());
                            }
                        }
                        else
                        {
                            // When no section is waiting, every section's number and status, as an
                            // integer, is logged in Section order, followed by a separate
                            // explanatory message.
                            arrLog = new ArrayList();
                            foreach (var section in ScaleFormula.SectionFormulaModels.OrderBy(se => se.Section))
                            {
                                arrLog.Add(string.Format("段序-{0}，段状态-{1}", section.Section, (int)section.SectionProductionEnum));
                            }
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System, ScaleProperty.ScaleType.ToString());
                            arrLog = new ArrayList();
                            arrLog.Add("未查询到需要下载段配方CustomMachine_OnSendFormula 段没有等待计量的配方");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System, ScaleProperty.ScaleType.ToString());
                        }
                    }
                    else
                    {
                        // Reached when the work order has no formula for this scale type, or that
                        // formula has no section list.
                        arrLog = new ArrayList();
                        arrLog.Add("未查询到需要下载磅秤配方CustomMachine_OnSendFormula 当前秤没有配方需要下载");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System, ScaleProperty.ScaleType.ToString());
                    }
                }
                else
                {
                    // Reached when no work order is in production, or the one found has no scale
                    // formulas.
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到正在下载的工单CustomMachine_OnSendFormula 不存在生产的工单");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Result);
            }
        }

        /// <summary>
        /// 对于主秤小称计量结束需要通知PLC
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void Scale_OnReceiveData(ScaleAttribute ScaleProperty)
        {
            // The results are matched back to the work order through the scale's MeasuringSection,
            // not through the in-production status used when sending.
            try
            {
                #region 重新刷新最新的计量结果

                //重新刷新最新的计量结果
                arrLog = new ArrayList();
                arrLog.Add("称量结束，数据上传");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System, ScaleProperty.ScaleType.ToString());
                var measuringScale = HostScales.Where(sp => sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType)//本体秤/子秤
                    .FirstOrDefault();

                #endregion

                #region 中间称计量完成

                // Completion needs a matching scale whose MeasuringSection has a non-blank
                // WorkOrderNo. Without one, nothing is updated and only a log line is written.
                if (measuringScale != null && measuringScale.MeasuringSection != null && !string.IsNullOrWhiteSpace(measuringScale.MeasuringSection.WorkOrderNo))
                {
                    // The scale's own MeasuringSection and the work order's section are two
                    // separate objects, so both are set to Complete.
                    measuringScale.MeasuringSection.SectionProductionEnum = SectionProductionEnum.Complete;
                    var workOrder = listWorkOrders.Where(wps => wps.WorkOrderNo == measuringScale.MeasuringSection.WorkOrderNo).FirstOrDefault();
                    if (workOrder != null && workOrder.ScaleFormulaModels != null)
                    {
                        var ScaleFormula = workOrder.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                        if (ScaleFormula != null && ScaleFormula.SectionFormulaModels != null)
                        {
                            // The lowest-numbered InMeasurement section of this scale's formula is
                            // taken as the one just finished.
                            var SectionFormula = ScaleFormula.SectionFormulaModels.Where(scs => scs.SectionProductionEnum == SectionProductionEnum.InMeasurement).ToList().OrderBy(se => se.Section).FirstOrDefault();
                            if (SectionFormula != null)
                            {
                                SectionFormula.SectionProductionEnum = SectionProductionEnum.Complete;
                                // For a middle scale, discharge starts at once only if a
                                // StaySection is still WaitingMeasuring; otherwise nothing further
                                // happens here.
                                if (measuringScale.ScaleProperty.IsMiddleScale)
                                {
                                    //存在等待磅秤的数据
                                    if (measuringScale.StaySection != null && measuringScale.StaySection.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring)
                                    {
                                        measuringScale.DischargeRun();
                                    }
                                }

                                #region 主秤计量完成，如果不存在中间桶或者发送给本体秤则直接卸料

                                // The rest applies only to non-middle scales, which discharge
                                // directly.
                                if (!measuringScale.ScaleProperty.IsMiddleScale)
                                {
                                    // Only the host scale clears Metering and starts the small
                                    // scale call; sub scales skip this step.
                                    if (ScaleProperty.ScaleType == ScaleTypeEnum.HostScale)
                                    {
                                        Metering = false;
                                        SmallCallRun();
                                    }

                                    // In the discharge entry for the finished section, every scale
                                    // discharge with this scale's type is marked KeepReady and
                                    // logged under the Station log.
                                    if (workOrder.SectionDischarges != null)
                                    {
                                        var SectionDischarge = workOrder.SectionDischarges.Where(s => s.Section == SectionFormula.Section).FirstOrDefault();
                                        if (SectionDischarge != null && SectionDischarge.ScaleDischarges != null)
                                        {
                                            foreach (var sdc in SectionDischarge.ScaleDischarges)
                                            {
                                                if (sdc.ScaleType == ScaleProperty.ScaleType)//本体秤/子秤
                                                {
                                                    sdc.KeepReady = true;
                                                    arrLog = new ArrayList();
                                                    arrLog.Add(string.Format("计量完成，不存在中间桶，磅秤{3} 工单号{0},批次{1}，段{2}备妥", SectionDischarge.WorkOrderNo, SectionDischarge.CurrentBatch, SectionDischarge.Section, ScaleProperty.ScaleType.ToString()));
                                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System, "Station");
                                                }
                                            }
                                        }
                                    }

                                    // Readiness is re-evaluated after every non-middle completion,
                                    // even when no discharge entry was found or marked.
                                    HostScaleReadyJudge(true);
                                }

                                #endregion

                            }
                        }
                    }
                }
                else
                {
                    // Also reached when the scale exists but has no MeasuringSection, or its
                    // WorkOrderNo is blank.
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnReceiveData");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.System, ScaleProperty.ScaleType.ToString());
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Result);
            }
        }


        /// <summary>
        /// 主秤子秤卸料条件判断
        /// 对于中间称需要强行卸料
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void CustomMachine_OnDischargeFlagComplete(ScaleAttribute ScaleProperty)
        {
            // Middle scales take the forced discharge path; all other scales use the normal
            // discharge path.
            try
            {
                // If no scale has this type, FirstOrDefault returns null, the property access
                // throws, and the catch only logs it.
                var measuringScale = HostScales.Where(sp => sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                if (measuringScale.ScaleProperty.IsMiddleScale)
                {
                    measuringScale.MiddleDischargeRun();
                }
                else
                {
                    measuringScale.DischargeRun();
                }
            }
            catch (Exception ex)
            {
                // A failed discharge start is logged and not retried here.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Result);
            }
        }

        #endregion

    }
}
