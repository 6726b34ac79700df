/*
 * Drives the B-line call signal and the discharge side of a batching machine. Call_B answers a
 * B-line call in one of two ways: it starts production of that line's work order (formula refresh,
 * mixer start, weighing), or, once the order is already called and in production, it triggers
 * DischargeRun. DischargeRun moves the first waiting section of the in-production order to
 * Discharging and starts each of its scales on a background worker after that scale's delay.
 * HostScaleSectionDischargeCompleteJudge closes a Discharging section once its main scales report
 * discharge complete, runs HostScaleReadyJudge (batch recording and the hand-off to
 * ProcessHostDischarge), then routes to a remote or local completion handler. All methods share
 * listWorkOrders, where the current order is the first one marked InProduction, and the arrLog
 * field.
 */
using CommonControl;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xaml;

namespace ControllerLib.Business.Component
{
    using Log = Common.Log;

    /// <summary>
    /// 自定义机台
    /// </summary>
    public partial class CustomMachine
    {
        /// <summary>
        /// B线叫料信号
        /// </summary>
        private void Call_B()
        {
            try
            {
                // arrLog is a shared field; each log step assigns a fresh list so that entries
                // already written are not written again with the next step.
                arrLog = new ArrayList();
                arrLog.Add("A 叫料信号 执行判断");
                arrLog.Add(string.Format("机台状态{0}", MachineAttribute.SystemButtonRun.ToString()));
                arrLog.Add(string.Format("机台本地{0}", SystemState.Loacl));
                arrLog.Add(string.Format("机台远端{0}", SystemState.Remote));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");
                // Nothing happens unless the run button state is Start; in any other state the
                // call is only logged above.
                if (MachineAttribute.SystemButtonRun == SRunEnum.Start)
                {
                    
                    // B-line handling needs at least two configured lines, because the B line is
                    // taken to be Lines[1]; with one line or none, the else branch only logs.
                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("多线");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");

                        // Takes the first cached work order whose LineNo equals the B line;
                        // listWorkOrders is the in-memory list shared with the discharge and
                        // ready-judge methods.
                        WorkOrderModel workorder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1])?.FirstOrDefault();

                        if (workorder != null)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("存在生产的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");
                            // Call already true means an earlier signal accepted this order, so a
                            // repeated call signal is treated as a request to discharge rather
                            // than to start.
                            if (workorder.Call)//已经叫料
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("已经叫料，判断是否排料");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");

                                //排料判断
                                bool dischargeby = ButtonDischargeJudge(MachineAttribute.Lines[1], true, false);
                                // The judge result is computed first, but discharge runs only when
                                // this B-line order is itself InProduction; a called order still
                                // queued behind another order is not discharged here.
                                if (workorder.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction)
                                {
                                    if (dischargeby)
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("可以排料，执行排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");

                                        // DischargeRun looks up the in-production order and its
                                        // waiting section itself; it does not receive this
                                        // workorder.
                                        DischargeRun();
                                    }
                                    else
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("不可以可以排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");
                                    }
                                }
                                else
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前工单还未生产,不可以可以排料");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");
                                }
                            }
                            else
                            {
                                //修改工单叫料状态
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction) == 0)
                                {
                                    // This order starts only when no order of any line is in
                                    // production; the check spans the whole list, so an A-line
                                    // order in production also holds it back.
                                    arrLog = new ArrayList();
                                    arrLog.Add("无正在生产的工单，执行生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");

                                    // The cached order is marked called and InProduction before
                                    // RefreshCurrentBatchFormula, MixerStart and WeighRun run;
                                    // those calls receive no work order, so this order reaches
                                    // them only through the updated shared state.
                                    OnUpdateWorkOrderState(workorder.WorkOrderNo, (int)WorkOrderStatus.Produce);
                                    workorder.Call = true;
                                    workorder.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                    //获取配方
                                    RefreshCurrentBatchFormula();
                                    MixerStart();

                                    //开始称量
                                    WeighRun();
                                }
                                else
                                {
                                    // Another order is already in production, so this one is
                                    // stored as Produce and flagged Call but not set InProduction;
                                    // the next B call reaches the already-called branch, which
                                    // refuses discharge until the order is InProduction.
                                    OnUpdateWorkOrderState(workorder.WorkOrderNo, (int)WorkOrderStatus.Produce);
                                    workorder.Call = true;

                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");
                                }
                            }

                        }
                        else
                        {
                            // With no cached order for the B line, GetWorkOrder is asked for that
                            // line only and the list is searched again, so the same start-or-queue
                            // rules as above apply to whatever it loaded.
                            arrLog = new ArrayList();
                            arrLog.Add("不存在生产的工单，获取数据库所需要的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");

                            // 获取工单；
                            GetWorkOrder(new string[] { MachineAttribute.Lines[1] }, false);
                            //执行生产
                            WorkOrderModel workorderTwo = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1])?.FirstOrDefault();

                            // If the reload still finds nothing for the B line, only a log entry
                            // is written and the signal has no other effect.
                            if (workorderTwo != null)
                            {
                                //修改工单叫料状态
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction) == 0)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("获取到工单，执行生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");

                                    OnUpdateWorkOrderState(workorderTwo.WorkOrderNo, (int)WorkOrderStatus.Produce);
                                    workorderTwo.Call = true;
                                    workorderTwo.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                    //获取配方
                                    RefreshCurrentBatchFormula();
                                    MixerStart();
                                    //开始称量
                                    WeighRun();
                                }
                                else
                                {
                                    OnUpdateWorkOrderState(workorderTwo.WorkOrderNo, (int)WorkOrderStatus.Produce);
                                    workorderTwo.Call = true;

                                    arrLog = new ArrayList();
                                    arrLog.Add("获取到工单，有工单正在生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");
                                }
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("没有获取到工单，执行生产");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");
                            }
                        }
                    }
                    else
                    {
                        // With a single configured line there is no B line, so the call is ignored
                        // apart from logging.
                        arrLog = new ArrayList();
                        arrLog.Add("单线,B线不存在单线叫料");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "BCALL");
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failing call signal does not propagate
                // to the caller.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 排料执行
        /// </summary>
        protected void DischargeRun()
        {
            try
            {
                // This list collects every step of one discharge and is written once at the end
                // under the Station tag, even when no section was found.
                arrLog = new ArrayList();
                arrLog.Add("开始排料");

                // The current order is the first InProduction order in listWorkOrders; with none,
                // or with no section list, no scale is started.
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction)?.FirstOrDefault();
                if (workOrderModel != null && workOrderModel.SectionDischarges != null)
                {
                    // Sections are served in list order: each call takes only the first section
                    // still WaitingDischarge.
                    SectionDischargeModel checkSection = workOrderModel.SectionDischarges
                        .Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge)?.FirstOrDefault();

                    if (checkSection != null && checkSection.ScaleDischarges != null)
                    {
                        arrLog.Add(string.Format("工单号{0},批次{1}，排料段{2}", checkSection.WorkOrderNo, checkSection.CurrentBatch, checkSection.Section));
                        arrLog.Add(string.Format("排料磅秤{0}", string.Join(",", checkSection.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                        arrLog.Add("修改为正在排料");

                        // The status changes to Discharging before any worker starts, so a second
                        // call moves on to the next waiting section instead of starting the same
                        // scales again, and HostScaleSectionDischargeCompleteJudge can later find
                        // this section by that status.
                        checkSection.SectionDischargeStatus = SectionDischargeEnum.Discharging;

                        foreach (var ItemDischarge in checkSection.ScaleDischarges)
                        {
                            // Each scale gets its own BackgroundWorker, so all scales of the
                            // section run in parallel and this method returns without waiting for
                            // any of them.
                            BackgroundWorker bgwDischarge = new BackgroundWorker();
                            bgwDischarge.DoWork += (object send, DoWorkEventArgs args) =>
                            {
                                try
                                {
                                    // The host scale is matched by ScaleType; if none matches, the
                                    // delay still elapses but no discharge is started for that
                                    // entry.
                                    ScaleEx checkScale = HostScales.Where(sp => sp.ScaleProperty.ScaleType == ItemDischarge.ScaleType)?.FirstOrDefault();
                                    short lineIndex_1 = 0;

                                    // Interval is in seconds and each worker counts it from its
                                    // own start, so delays are offsets from the moment
                                    // DischargeRun ran, not cumulative: with intervals 0 and 5,
                                    // the first scale starts at once and the second about 5
                                    // seconds later.
                                    Thread.Sleep(ItemDischarge.Interval * 1000);

                                    // The line index passed to the scale is 1 when the order
                                    // belongs to Lines[0] and 2 when it belongs to Lines[1] on a
                                    // multi-line machine, and 0 on a single-line machine; it also
                                    // stays 0 when Lines is null or empty, or when the order's
                                    // line matches neither entry.
                                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                                    {
                                        if (workOrderModel.LineNo == MachineAttribute.Lines[0])
                                        {
                                            lineIndex_1 = 1;
                                        }
                                        else if (workOrderModel.LineNo == MachineAttribute.Lines[1])
                                        {
                                            lineIndex_1 = 2;
                                        }
                                    }
                                    else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                                    {
                                        lineIndex_1 = 0;
                                    }
                                    if (checkScale != null)
                                    {
                                        checkScale.DischargeStart(lineIndex_1);
                                    }

                                    args.Result = 0;
                                }
                                catch (Exception ex)
                                {
                                    Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                                }
                            };
                            // The worker is disposed once DoWork finishes, whether it completed or
                            // logged an exception.
                            bgwDischarge.RunWorkerCompleted += (object send, RunWorkerCompletedEventArgs args) =>
                            {
                                bgwDischarge.Dispose();
                            };
                            bgwDischarge.RunWorkerAsync();
                        }
                    }
                }
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "Station");
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        ///  主称量斗料满判断是否备妥
        /// </summary>
        private void HostScaleReadyJudge(bool isMainScale = true)
        {
            try
            {
                //获取当前工单
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction)?.FirstOrDefault();

                // Acts on the first InProduction order; without one, or without sections, the
                // method does nothing.
                if (workOrderModel != null && workOrderModel.SectionDischarges != null)
                {
                    // The number of sections still WaitingDischarge decides whether a batch ends
                    // here: when it is exactly 1, the section now being judged is the last one of
                    // the batch.
                    int waitingSectionCount = workOrderModel.SectionDischarges
                        .Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge)?.Count() ?? 0;

                    if (waitingSectionCount > 0)
                    {
                        // Only the first waiting section is judged, the same one DischargeRun will
                        // next switch to Discharging.
                        SectionDischargeModel itemSectionDischargeModel = workOrderModel.SectionDischarges
                            .Where(s => s.SectionDischargeStatus == SectionDischargeEnum.WaitingDischarge)?.FirstOrDefault();

                        if (itemSectionDischargeModel != null && itemSectionDischargeModel.ScaleDischarges != null)
                        {
                            if (isMainScale)
                            {
                                // Only scale types whose enum value lies below Small_01 are
                                // checked for the main scale; a count of zero means all of them in
                                // this section have KeepReady set, and small-scale entries are
                                // ignored here.
                                if (itemSectionDischargeModel.ScaleDischarges.Count(kr => kr.ScaleType < ScaleTypeEnum.Small_01 && !kr.KeepReady) == 0)
                                {
                                    if (waitingSectionCount == 1)
                                    {
                                        // Completion is recorded under the order's CurrentBatch.
                                        WorkOrderCompletionModel workOrderCompletionModel = new WorkOrderCompletionModel();
                                        workOrderCompletionModel.WorkOrderNo = workOrderModel.WorkOrderNo;
                                        workOrderCompletionModel.Batch = workOrderModel.CurrentBatch;
                                        // FinishBatch keeps the same batch from being recorded
                                        // twice: with CurrentBatch 5 and FinishBatch 4, batch 5 is
                                        // added and FinishBatch becomes 5; a repeat call for batch
                                        // 5 then finds 5 > 5 false and records nothing.
                                        if (workOrderCompletionModel.Batch > workOrderModel.FinishBatch)
                                        {
                                            workOrderModel.FinishBatch = workOrderCompletionModel.Batch;
                                            AddWorkOrderCompletion(workOrderCompletionModel);
                                            UpdateWorkOrderFinishBatch(workOrderCompletionModel.WorkOrderNo, workOrderCompletionModel.Batch);
                                        }
                                        //判断工单批次是否完成
                                        if (!(workOrderModel.CurrentBatch < workOrderModel.TargetBatch))
                                        {
                                            // The state update runs once CurrentBatch has reached
                                            // or passed TargetBatch, for example CurrentBatch 10
                                            // with TargetBatch 10; the code sent is 1 when
                                            // TargetBatch is below the order's Batch and 3
                                            // otherwise, and it is not guarded by FinishBatch, so
                                            // each qualifying call sends it.
                                            OnUpdateWorkOrderState(workOrderModel.WorkOrderNo, workOrderModel.TargetBatch < workOrderModel.Batch ? 1 : 3);
                                        }
                                    }
                                }
                                // This log is written whenever isMainScale is true, whether or not
                                // all the main scales were ready.
                                arrLog = new ArrayList();
                                arrLog.Add("磅秤计量和排完完成 备妥判断");
                                arrLog.Add(string.Format("工单号{0},批次{1}，段{2}备妥", itemSectionDischargeModel.WorkOrderNo, itemSectionDischargeModel.CurrentBatch, itemSectionDischargeModel.Section));
                                arrLog.Add(string.Format("排料磅秤{0}", string.Join(",", itemSectionDischargeModel.ScaleDischarges.Select(sn => sn.ScaleType.ToString() + sn.KeepReady.ToString()))));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "Station");
                            }

                            // Whatever isMainScale is, ProcessHostDischarge runs only when every
                            // scale entry of the section, small ones included, is KeepReady; an
                            // empty ScaleDischarges list also passes, since its count is zero.
                            if (itemSectionDischargeModel.ScaleDischarges.Count(kr => !kr.KeepReady) == 0)
                                ProcessHostDischarge();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 主称量所有计量段排完完成判断
        /// </summary>
        private void HostScaleSectionDischargeCompleteJudge()
        {

            try
            {
                // smallSystemState.Ready is cleared at the start of every call, before any check,
                // even when no section ends up completing.
                smallSystemState.Ready = false;

                //获取当前工单
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction)?.FirstOrDefault();
                if (workOrderModel != null && workOrderModel.SectionDischarges != null)
                {
                    // Writes the state of every section of the current order for tracing before
                    // the Discharging section is checked.
                    arrLog = new ArrayList();
                    arrLog.Add("所有排料段状态_Start");
                    foreach (SectionDischargeModel sectionDischargeModel in workOrderModel.SectionDischarges)
                    {
                        arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", sectionDischargeModel.WorkOrderNo, sectionDischargeModel.CurrentBatch, sectionDischargeModel.Section));
                        arrLog.Add(string.Format("段排料状态{0}", sectionDischargeModel.SectionDischargeStatus.ToString()));
                        arrLog.Add(string.Format("磅秤{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                        arrLog.Add(string.Format("备妥{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.KeepReady))));
                        arrLog.Add(string.Format("排料{0}", string.Join(",", sectionDischargeModel.ScaleDischarges.Select(sn => sn.DischargeComplete))));
                    }
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "Station");

                    // Only the first section in Discharging state is checked; each DischargeRun
                    // call sets at most one section to that state.
                    SectionDischargeModel checkSection = workOrderModel.SectionDischarges
                        .Where(s => s.SectionDischargeStatus == SectionDischargeEnum.Discharging)?.FirstOrDefault();

                    if (checkSection != null && checkSection.ScaleDischarges != null)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("段排料完成判断");
                        arrLog.Add(string.Format("工单号{0},批次{1}，当前排料段{2}", checkSection.WorkOrderNo, checkSection.CurrentBatch, checkSection.Section));
                        arrLog.Add(string.Format("段排料状态{0}", checkSection.SectionDischargeStatus.ToString()));
                        arrLog.Add(string.Format("磅秤{0}", string.Join(",", checkSection.ScaleDischarges.Select(sn => sn.ScaleType.ToString()))));
                        arrLog.Add(string.Format("备妥{0}", string.Join(",", checkSection.ScaleDischarges.Select(sn => sn.KeepReady))));
                        arrLog.Add(string.Format("排料{0}", string.Join(",", checkSection.ScaleDischarges.Select(sn => sn.DischargeComplete))));
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "Station");
                        // A section completes when every scale entry with a type below Small_01
                        // has DischargeComplete set, and small-scale entries do not hold it back;
                        // with no such main-scale entries the count is zero and the section
                        // completes at once.
                        if (checkSection.ScaleDischarges.Count(kr => kr.ScaleType < ScaleTypeEnum.Small_01 && !kr.DischargeComplete) == 0)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("修改为排料完成");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "Station");

                            // Marking the section Complete keeps later calls from judging it
                            // again, since they look only for Discharging sections; RemoteCall is
                            // reset for it as well.
                            checkSection.SectionDischargeStatus = SectionDischargeEnum.Complete;

                            checkSection.RemoteCall = false;

                            // Each scale entry of the finished section is disposed before the
                            // ready judgement moves on to the next waiting section.
                            foreach (var itemScaleDischarge in checkSection.ScaleDischarges)
                            {
                                itemScaleDischarge.Dispose();
                            }

                            // HostScaleReadyJudge runs before the completion routing, so batch
                            // recording and the hand-off to ProcessHostDischarge for the next
                            // waiting section are handled first.
                            HostScaleReadyJudge(true);

                            // In remote mode, completion goes to the per-line handlers through
                            // RemoteDischargeJudge; in local mode, the whole order is passed to
                            // HostScaleALLSectionDischargeComplete.
                            if (SystemState.Remote)
                            {
                                RemoteDischargeJudge(workOrderModel);
                            }
                            else
                            {
                                HostScaleALLSectionDischargeComplete(workOrderModel);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// Routes a finished discharge to A_DischargeComplete when the order belongs to Lines[0]
        /// and to B_DischargeComplete when it belongs to Lines[1]; a single-line machine uses only
        /// the A handler, and an order on no configured line, or a null Lines, triggers neither.
        /// </summary>
        private void RemoteDischargeJudge(WorkOrderModel workOrderModel)
        {
            try
            {
                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                {
                    if (workOrderModel.LineNo == MachineAttribute.Lines[0])
                    {
                        A_DischargeComplete();
                    }
                }
                else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                {
                    if (workOrderModel.LineNo == MachineAttribute.Lines[0])
                    {
                        A_DischargeComplete();
                    }
                    else if (workOrderModel.LineNo == MachineAttribute.Lines[1])
                    {
                        B_DischargeComplete();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }
    }
}
