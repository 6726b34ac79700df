/*
 * Handles the end of a batch on the weighing station, checks whether discharge and weighing may
 * proceed, starts the system, and wires up the A and B call handshakes with the PLC. When no
 * discharge section of a work order is left waiting or discharging,
 * HostScaleALLSectionDischargeComplete does one of two things: it resets the sections and formulas
 * for the next batch and restarts weighing through WeighRun, or it ends the order through
 * WorkOrderEnd. With more than one line, it also parks the finished order and starts the next
 * order that has Call set. The judge methods read the shared listWorkOrders and HostScales state
 * and return false when anything throws. Each call handshake runs a fixed chain: the PLC request
 * is seen, the PC writes ON, Call_A or Call_B runs and the request OFF is awaited, then the PC
 * writes OFF.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using ControllerLib.Business;
using ControllerLib.Business.Component;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using Opc.Ua.Reference.Client.Handshake;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 称重控制站点
    /// </summary>
    public partial class CustomMachine
    {
        /// <summary>
        /// 对全部段完成后进行后续处理                                                                      
        /// </summary>
        /// <param name="workOrderModel"></param>
        private void HostScaleALLSectionDischargeComplete(WorkOrderModel workOrderModel)
        {
            try
            {
                // Nothing happens unless every section has left WaitingDischarge and Discharging.
                // For example, sections in the states [finished, Discharging] give a count of 1,
                // so the call returns without changes. A later completion then triggers the real
                // work.
                if (workOrderModel.SectionDischarges.Count(kr => kr.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge || kr.SectionDischargeStatus == SectionDischargeEnum.Discharging) == 0)
                {

                    //记录混合计量信息，先称小料后称主料，发送主料数据
                    SendHMixerWeight();
                    //双工位时将当前工单置为等待生产
                    if (MachineAttribute.Lines.Count() > 1)
                    {
                        // With several lines the finished order is parked. Call is cleared and the
                        // state goes to WaitProduction, which keeps the order out of the Call ==
                        // true lookup at the end of this method. CurrentWorkOrder is disposed
                        // before the next order is picked.
                        workOrderModel.Call = false;
                        workOrderModel.WorkOrderProductionEnum = WorkOrderProductionEnum.WaitProduction;
                        CurrentWorkOrder.Dispose();
                    }

                    // The batch counter is checked before it is incremented. With CurrentBatch 3
                    // and TargetBatch 5, the next batch is prepared and CurrentBatch becomes 4.
                    // With CurrentBatch 5, the order is finished instead. With CurrentBatch 4 it
                    // becomes 5, and the completion after that ends the order.
                    if (workOrderModel.CurrentBatch < workOrderModel.TargetBatch)
                    {
                        //非连续计量需要将所有段置为等待排料并清除磅秤备妥                                  
                        if (!MachineAttribute.IsContinuousBatch)
                        {
                            // In batch-by-batch mode each section goes back to WaitingDischarge,
                            // and every scale discharge entry is disposed to clear its ready
                            // signal. The log lines are built after the reset, so they show the
                            // new status, KeepReady and DischargeComplete values for each section.
                            arrLog = new ArrayList();
                            arrLog.Add("初始化所有排料段为等待排料和磅秤未备妥");
                            foreach (SectionDischargeModel sectionDischarge in workOrderModel.SectionDischarges)
                            {
                                sectionDischarge.SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge;

                                //清除备妥信号
                                foreach (ScaleDischargeModel stateValue in sectionDischarge.ScaleDischarges)
                                {
                                    stateValue.Dispose();
                                }

                                // The scale, ready and discharge lists are joined with commas in
                                // the same order as ScaleDischarges, so position N in each list
                                // refers to the same scale.
                                arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", sectionDischarge.WorkOrderNo, sectionDischarge.CurrentBatch, sectionDischarge.Section));
                                arrLog.Add(string.Format("段排料状态{0}", sectionDischarge.SectionDischargeStatus.ToString()));
                                arrLog.Add(string.Format("磅秤{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                                arrLog.Add(string.Format("备妥{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.KeepReady))));
                                arrLog.Add(string.Format("排料{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.DischargeComplete))));
                            }
                            Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");
                        }
                        else
                        {
                            // In continuous mode only the section status is reset. The scale
                            // entries are not disposed, so any KeepReady flags already set stay
                            // visible to ButtonDischargeJudge for the next discharge.
                            arrLog = new ArrayList();
                            arrLog.Add("连续计量，初始化所有排料段为等待排料，不初始化磅秤备妥");
                            Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");
                            foreach (SectionDischargeModel sectionDischarge in workOrderModel.SectionDischarges)
                            {
                                sectionDischarge.SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge;
                            }
                        }

                        //修改当前批次
                        workOrderModel.CurrentBatch++;

                        //双工位不执行处方计量刷新
                        if (MachineAttribute.Lines.Count() > 1)
                        {
                            // With several lines RefreshCurrentBatchFormula is not called here.
                            // Each section formula of a non-rubber scale copies Batch and
                            // CurrentBatch from its own scale formula and goes back to
                            // WaitingMeasuring. Weighing is not restarted in this branch; the
                            // restart for the called order happens at the end of the method.
                            foreach (ScaleFormulaModel item in workOrderModel.ScaleFormulaModels.Where(st => st.ScaleType != ScaleTypeEnum.RubberScale))
                            {
                                // A scale formula whose SectionFormulaModels is null is skipped
                                // rather than treated as an error.
                                if (item.SectionFormulaModels != null)
                                {
                                    foreach (SectionFormulaModel itemSec in item.SectionFormulaModels)
                                    {
                                        itemSec.Batch = item.Batch;
                                        itemSec.CurrentBatch = item.CurrentBatch;
                                        itemSec.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //更新到当前可称量批次处方
                            RefreshCurrentBatchFormula();
                            
                            //PLC连续计量不执行处方等待信号初始化
                            if (!MachineAttribute.IsContinuousBatch)
                            {
                                // For a single line in batch-by-batch mode, the formula is
                                // refreshed first, then the section formulas are reset, then
                                // WeighRun starts the next batch. In continuous mode only the
                                // refresh runs, so weighing is not restarted from this method.
                                foreach (ScaleFormulaModel item in workOrderModel.ScaleFormulaModels.Where(st => st.ScaleType != ScaleTypeEnum.RubberScale))
                                {
                                    if (item.SectionFormulaModels != null)
                                    {
                                        foreach (SectionFormulaModel itemSec in item.SectionFormulaModels)
                                        {
                                            itemSec.Batch = item.Batch;
                                            itemSec.CurrentBatch = item.CurrentBatch;
                                            itemSec.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
                                        }
                                    }
                                }
                                // WeighRun starts only after the section formulas have been reset,
                                // so the scales start on the new batch's data.
                                WeighRun();
                            }
                        }
                    }
                    else
                    {
                        // When the order is finished, the formula detail lists of CurrentWorkOrder
                        // are emptied. OnUpdateWorkOrderState then reports state 1 when
                        // TargetBatch is below Batch and 3 otherwise. WorkOrderEnd then removes
                        // the order from listWorkOrders.
                        CurrentWorkOrder.FormulaDetailModels.Clear();
                        CurrentWorkOrder.SmallFormulaDetailModels.Clear();
                        //完成批次
                        if (!(workOrderModel.CurrentBatch < workOrderModel.TargetBatch))
                        {
                            //PLC多发排料                                                           
                            OnUpdateWorkOrderState(workOrderModel.WorkOrderNo, workOrderModel.TargetBatch < workOrderModel.Batch ? 1 : 3);
                        }

                        //停止业务
                        WorkOrderEnd(true, workOrderModel.WorkOrderNo);
                    }

                    //双工位重新启动计量
                    if (MachineAttribute.Lines.Count() > 1)
                    {
                        // The first order in listWorkOrders with Call set becomes the active one.
                        // If no order has been called, no line is restarted and the station stays
                        // idle until a call comes in.
                        WorkOrderModel lineWork = listWorkOrders.Where(wc => wc.Call == true).FirstOrDefault();
                        if (lineWork != null)
                        {
                            // The order is marked InProduction before WeighRun runs, because
                            // WeighRun looks up the first InProduction order.
                            lineWork.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                            //开始称量
                            RefreshCurrentBatchFormula();
                            MixerStart();
                            WeighRun();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. Any status or batch changes made before the
                // exception stay in place.
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 对按钮进行判断执行条件
        /// </summary>
        /// <param name="IsDischarge">是否为排料动作</param>
        /// <returns>排料段是否备妥</returns>
        protected bool ButtonDischargeJudge(string LineNo, bool IsDischarge = true, bool RemoteCall = false)
        {
            try
            {
                bool flag = false;
                // Only the first order for the given line is checked. If that order is missing,
                // not InProduction, or has no section list, the result is false.
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.LineNo == LineNo).FirstOrDefault();
                if (workOrderModel != null && workOrderModel.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction && workOrderModel.SectionDischarges != null)
                {
                    // A discharge request is refused while any section of the order is
                    // Discharging. Otherwise the first WaitingDischarge section is checked.
                    if (IsDischarge)
                    {
                        //如果已经存在排料中跳过此次动作【已在排料中不能启动】
                        if (workOrderModel.SectionDischarges.Count(s => s.SectionDischargeStatus == SectionDischargeEnum.Discharging) > 0)
                        {
                            return false;
                        }

                        SectionDischargeModel sectionDischarge = workOrderModel.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                        // Every scale entry of the section must have KeepReady set. An empty
                        // ScaleDischarges list also gives a count of 0 and passes. The final
                        // answer comes from HostReadyDischargeJudge, called with the section's
                        // stored RemoteCall and the current request's flag.
                        if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                        {
                            //排料备妥
                            if (sectionDischarge.ScaleDischarges.Count(kr => kr.KeepReady == false) == 0)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("执行备妥判断");
                                arrLog.Add(string.Format("工单号{0},批次{1}，段{2}备妥", sectionDischarge.WorkOrderNo, sectionDischarge.CurrentBatch, sectionDischarge.Section));
                                arrLog.Add(string.Format("排料磅秤{0}", string.Join(",", sectionDischarge.ScaleDischarges.Select(sn => sn.ScaleType.ToString() + sn.KeepReady.ToString()))));
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");

                                // For example, scales [true, true] reach HostReadyDischargeJudge,
                                // while scales [true, false] only log that no scale is ready and
                                // leave flag false.
                                flag = HostReadyDischargeJudge(sectionDischarge.RemoteCall, RemoteCall);
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("执行备妥判断");
                                arrLog.Add(string.Format("工单号{0},批次{1}，无备妥磅秤", sectionDischarge.WorkOrderNo, sectionDischarge.CurrentBatch));
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");
                            }
                            // A remote request is recorded on the section after the judgement,
                            // whatever the result, so the next call passes it as the first
                            // argument. This method only ever sets the flag to true and never
                            // clears it.
                            if (RemoteCall)
                            {
                                sectionDischarge.RemoteCall = RemoteCall;
                            }
                        }
                        else
                        {
                            flag = false;
                            arrLog = new ArrayList();
                            arrLog.Add("无待排料段信息");
                            Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");
                        }
                    }
                    else
                    {
                        //排着的有备妥不允许排
                        SectionDischargeModel sectionDischarge = workOrderModel.SectionDischarges.Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge).FirstOrDefault();
                        // In the non-discharge check, the answer is true only when the first
                        // waiting section has all its scales ready. An already Discharging section
                        // is not checked here, and HostReadyDischargeJudge is not consulted.
                        if (sectionDischarge != null && sectionDischarge.ScaleDischarges != null)
                        {
                            if (sectionDischarge.ScaleDischarges.Count(kr => kr.KeepReady == false) == 0)
                            {
                                flag = true;
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                    }
                }
                else
                {
                    flag = false;
                }
                return flag;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                return false;
            }
        }

        /// <summary>
        /// 称量启动判断
        /// </summary>
        /// <returns></returns>
        private bool MeteringJudge()
        {
            try
            {
                bool flag = false;

                // Returns true when at least one host scale has any conduit state value that is
                // true. It returns false when HostScales is null or no scale reports one.
                if (HostScales != null)
                {
                    int countScaleHhosts = HostScales.Count(se => se.ConduitStateValues.Any(v => v.Value == true));
                    if (countScaleHhosts > 0) { flag = true; } else { flag = false; }
                }
                return flag;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                return false;
            }
        }

        /// <summary>
        /// 排料中是否存在【主称物料排料中返回 true】,双工位同时排料返回true
        /// </summary>
        /// <returns></returns>
        private bool DischargingJudge(string LineNo)
        {
            try
            {
                bool flag = false;
                // Only the first order for the given line counts. A line without an in-production
                // order reports false, even if it has sections marked Discharging.
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.LineNo == LineNo).FirstOrDefault();

                if (workOrderModel != null && workOrderModel.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction && workOrderModel.SectionDischarges != null)
                {
                    int countDischarging = workOrderModel.SectionDischarges.Count(s => s.SectionDischargeStatus == SectionDischargeEnum.Discharging);
                    if (countDischarging > 0)
                    {
                        flag = true;
                    }
                    else
                    {
                        flag = false;
                    }
                }
                else
                {
                    flag = false;
                }
                return flag;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                return false;
            }
        }


        /// <summary>
        /// 称量运行
        /// </summary>
        public void WeighRun()
        {
            try
            {
                // Acts on the first InProduction order across all lines, so on a multi-line
                // station the caller has to mark exactly the intended order first.
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (workOrderModel != null && workOrderModel.ScaleFormulaModels != null)
                {
                    //刷新数据
                    foreach (ScaleFormulaModel ItemScaleFormula in workOrderModel.ScaleFormulaModels.Where(s => s.ScaleType > ScaleTypeEnum.RubberScale))
                    {
                        ItemScaleFormula.CurrentBatch = workOrderModel.CurrentBatch;
                        // Batch is filled from TargetBatch, not from the order's Batch field.
                        ItemScaleFormula.Batch = workOrderModel.TargetBatch;

                        ScaleEx scaleEx = HostScales.Where(sp => sp.ScaleProperty.ScaleType == ItemScaleFormula.ScaleType).FirstOrDefault();
                        if (scaleEx != null)
                        {
                            scaleEx.MeasurementStart(Convert.Base.Base.OUTPUTONE);
                        }
                    }

                    // The small-scale order is sent after the main scales have started, even if no
                    // host scale matched.
                    SendSmallMeteringWorkOrder();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 工单结束
        /// </summary>
        /// <param name="HostScale">是否为主秤触发</param>
        /// <param name="WorkOrderNo">工单号</param>
        public virtual void WorkOrderEnd(bool HostScale, string WorkOrderNo)
        {
            try
            {
                // Every order with this number is removed, not just the first. The batch-change
                // event is then raised with an empty order number and batch 0.
                listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
                OnWorkOrderBatchChange(string.Empty, 0, true);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 工单批次数改变时
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        protected virtual void OnWorkOrderBatchChange(string WorkOrderNo, int Batch ,bool IsHost = true)
        {
            try
            {
                // The null-conditional invoke makes this a no-op when nothing is subscribed. An
                // exception from a subscriber is logged and does not reach the caller.
                WorkOrderBatchChange?.Invoke(WorkOrderNo, Batch);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 系统启动
        /// </summary>
        public void SystemStart()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("执行系统启动前");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");
                // SystemState.Loading guards against starting twice. It is set before any work and
                // reset on each failure path: the order fetch fails, the small-scale system is
                // offline, or an exception is thrown. After Ready it is left set.
                if (!SystemState.Loading)
                {
                    SystemState.Loading = true;

                    arrLog = new ArrayList();
                    arrLog.Add("执行系统启动");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");

                    if (GetWorkOrder(MachineAttribute.Lines, true))
                    {


                        // Only the first order's small formulas decide whether the small-scale
                        // system has to be online. With several lines the list is still empty
                        // here (orders come with the calls), so there is nothing to check.
                        if (listWorkOrders.FirstOrDefault()?.SmallFormulaModels.Count > 0)
                        {
                            // If the small-scale system is not available, the start is abandoned
                            // before Ready. The operator is shown a message, and Loading is
                            // cleared so the start can be retried.
                            if (!SmallSystemJudge())
                            {
                                SystemState.Loading = false;
                                ShowMsgBox("小料秤离线或未启动（请确认网络是否正常，若网络正常请启动小料秤）");
                                return;
                            }
                        }


                        arrLog = new ArrayList();
                        arrLog.Add("Ready方法执行前");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");

                        // Ready runs only after orders were fetched and, where needed, the
                        // small-scale check passed.
                        Ready(true);

                        arrLog = new ArrayList();
                        arrLog.Add("Ready方法执行后");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("获取工单失败，系统无法启动");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");
                        SystemState.Loading = false;
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("未执行系统启动");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "Station");
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                SystemState.Loading = false;
            }
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        public virtual void ChangeLanguage()
        {
            try
            {
                // Nothing is done when no alarm message object exists.
                if (AlarmMsg != null)
                {
                    AlarmMsg.ChangeLanguage();
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 根据configuration加载A地址点位握手信号服务
        /// </summary>
        private void InitLoadHandshakeACALL()
        {
            try
            {
                // ZJ communication uses the ZJ handshake type; every other type uses the generic
                // one. Both are bound to the configured group named "A_Call". If no such group
                // exists, FirstOrDefault passes null to the constructor.
                if (MachineOpcServer.CommType == CommType.ZJ)
                {
                    PLCRequestHandshakeA_Call = new ZJPLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "A_Call").FirstOrDefault());
                }
                else
                {
                    PLCRequestHandshakeA_Call = new PLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "A_Call").FirstOrDefault());
                }

                // The four handlers form one chain. A PLC request leads to ReceiveCompleteON,
                // which raises ReceiveONComplete. That runs Call_A and waits for the request to go
                // OFF, which raises RequestOFFComplete. That leads to ReceiveCompleteOFF and
                // finally ReceiveOFFComplete.
                PLCRequestHandshakeA_Call.DeviceActionComplete += PLCRequestHandshakeA_Call_DeviceActionComplete;
                PLCRequestHandshakeA_Call.ReceiveONComplete += PLCRequestHandshakeA_Call_ReceiveONComplete;
                PLCRequestHandshakeA_Call.RequestOFFComplete += PLCRequestHandshakeA_Call_RequestOFFComplete;
                PLCRequestHandshakeA_Call.ReceiveOFFComplete += PLCRequestHandshakeA_Call_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// First step: the PLC request is seen, and the PC answers by writing its acknowledge ON.
        /// </summary>
        private void PLCRequestHandshakeA_Call_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC ACall点位同时ON");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO,"ACALL");
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC ACall TRUE");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO,"ACALL");
                PLCRequestHandshakeA_Call.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        private void PLCRequestHandshakeA_Call_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC ACall信号开始写入 True 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "ACALL");
                // Call_A runs while the PC acknowledge is still ON and before the wait for the PLC
                // to drop its request begins. An exception in Call_A skips GetRequestOFF, so the
                // chain stops at this step.
                Call_A();
                PLCRequestHandshakeA_Call.GetRequestOFF();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// Third step: the PLC has dropped its request, so the PC writes its acknowledge OFF.
        /// </summary>
        private void PLCRequestHandshakeA_Call_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC ACall Requst OFF Complete,开始写入PC ACall OFF");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO,"ACALL");
                PLCRequestHandshakeA_Call.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// Last step of the chain; it only logs that the OFF write succeeded.
        /// </summary>
        private void PLCRequestHandshakeA_Call_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {

                arrLog = new ArrayList();
                arrLog.Add("PC ACall信号开始写入 False 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "ACALL");
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// 根据configuration加载B地址点位握手信号服务
        /// </summary>
        private void InitLoadHandshakeB_Call()
        {
            try
            {
                // Same setup as the A call, bound to the group named "B_Call", with the same
                // choice between the ZJ and generic handshake types.
                if (MachineOpcServer.CommType == CommType.ZJ)
                {
                    PLCRequestHandshakeB_Call = new ZJPLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "B_Call").FirstOrDefault());
                }
                else
                {
                    PLCRequestHandshakeB_Call = new PLCRepuestHandshake(MachineOpcuaSession, MachineOpcServer.Groups.Where(n => n.Name == "B_Call").FirstOrDefault());
                }

                // Same four-step chain as the A call, ending with Call_B in the ON-complete
                // handler.
                PLCRequestHandshakeB_Call.DeviceActionComplete += PLCRequestHandshakeB_Call_DeviceActionComplete;
                PLCRequestHandshakeB_Call.ReceiveONComplete += PLCRequestHandshakeB_Call_ReceiveONComplete;
                PLCRequestHandshakeB_Call.RequestOFFComplete += PLCRequestHandshakeB_Call_RequestOFFComplete;
                PLCRequestHandshakeB_Call.ReceiveOFFComplete += PLCRequestHandshakeB_Call_ReceiveOFFComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// First step for the B call: the PLC request is seen and the PC acknowledge is written ON.
        /// </summary>
        private void PLCRequestHandshakeB_Call_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PLC B_Call点位同时ON");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "B_Call");
                arrLog = new ArrayList();
                arrLog.Add("开始写入PC B_Call TRUE");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "B_Call");
                PLCRequestHandshakeB_Call.ReceiveCompleteON();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        private void PLCRequestHandshakeB_Call_ReceiveONComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("PC B_Call信号开始写入 True 成功");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "B_Call");
                // Call_B runs before the wait for the request to go OFF, so an exception in it
                // leaves the handshake waiting at this step.
                Call_B();
                PLCRequestHandshakeB_Call.GetRequestOFF();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }
        /// <summary>
        /// The PLC has dropped the B request, so the PC writes its acknowledge OFF.
        /// ReceiveOFFComplete then ends the chain.
        /// </summary>
        private void PLCRequestHandshakeB_Call_RequestOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("获取PLC B_Call Requst OFF Complete,开始写入PC B_Call OFF");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.INFO, "B_Call");
                PLCRequestHandshakeB_Call.ReceiveCompleteOFF();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }
        
    }
}
