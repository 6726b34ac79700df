/*
 * Handles the scale callbacks and the call and start logic for a machine that runs weigh, check
 * and discharge cycles against work orders. The three scale handlers take a ScaleAttribute and
 * find the matching ScaleEx in HostScales by ScaleType. They find the work order in listWorkOrders
 * by the section's work order number, mark that scale's entry in the matching
 * SectionDischargeModel, and decide whether measuring must start again. SystemRunning and Call_A
 * put work orders into production and then always run RefreshCurrentBatchFormula, MixerStart and
 * WeighRun in that order. The methods share the arrLog field, HostScales, listWorkOrders,
 * CurrentWorkOrder and MachineAttribute, and each catches its own exceptions and writes them to
 * the error log.
 */
#region

using System;
using System.Collections;
using System.Linq;
using System.Windows;
using CommonControl;
using Common;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Newtonsoft.Json.Linq;
using LogType = Common.Log.LogType;
using ScaleAttribute = ControllerLib.Business.Scales.ScaleAttribute;

#endregion

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 自定义机台(根据人机界面选取的就有的DLL实现 半自动生产线)
    /// </summary>
    public partial class CustomMachine

    {
        #region 属性

        #region 磅秤 (P1,P2 磅秤操作)

        /// <summary>
        /// 称重排料完成
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void Scale_OnDischargeComplete(ScaleAttribute ScaleProperty)
        {
            // The whole body sits in a try block, so a failure at any step is written to the error
            // log and not thrown to the caller. Any steps after the failing one are skipped.
            try
            {
                // arrLog is a shared field that is replaced with a new ArrayList before each log
                // write, so lines from an earlier message never carry into this one.
                arrLog = new ArrayList();
                arrLog.Add("计量磅秤排料完成");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                // Takes the first host scale whose ScaleType equals the event's type. The result
                // is null when no scale matches.
                ScaleEx ScaleEx =
                    HostScales.Where(sp => sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                // Work continues only when the scale exists and is measuring a section with a
                // non-blank work order number. Otherwise the else branch logs the miss and changes
                // no state.
                if (ScaleEx != null && ScaleEx.MeasuringSection != null &&
                    !string.IsNullOrWhiteSpace(ScaleEx.MeasuringSection.WorkOrderNo))
                {
                    // The result may be null. Each later block checks it on its own, so the
                    // measuring section is still disposed and the completion judge still runs when
                    // the work order is not found.
                    WorkOrderModel PreSectionWorkOrder =
                        listWorkOrders.Where(wps => wps.WorkOrderNo == ScaleEx.MeasuringSection.WorkOrderNo).FirstOrDefault
                            ();
                    #region 修改机台排料信息的卸料状态

                    // A missing work order or a null SectionDischarges list skips only the status
                    // update.
                    if (PreSectionWorkOrder != null && PreSectionWorkOrder.SectionDischarges != null)
                    {
                        // The discharge record is chosen by the section number of the section this
                        // scale was measuring.
                        SectionDischargeModel SectionDischarge = PreSectionWorkOrder.SectionDischarges.Where(s =>
                            s.Section ==
                            ScaleEx.MeasuringSection.Section).FirstOrDefault();
                        if (SectionDischarge != null && SectionDischarge.ScaleDischarges != null)
                        {
                            // A section's discharge record can hold entries for several scales.
                            // Only the entries whose ScaleType matches this scale are flagged
                            // DischargeComplete.
                            foreach (ScaleDischargeModel ScaleDischargeModel in SectionDischarge.ScaleDischarges)
                            {
                                if (ScaleDischargeModel.ScaleType == ScaleProperty.ScaleType)
                                    ScaleDischargeModel.DischargeComplete = true;
                            }
                        }
                    }

                    #endregion

                    // The measuring section is disposed only after its work order number and
                    // section have been used above. Nothing further in this method reads
                    // ScaleEx.MeasuringSection.
                    ScaleEx.MeasuringSection.Dispose();

                    #region 是否发送段计量工单

                    // Batch and restart decisions use the work order's formula for this scale
                    // type, not the disposed measuring section.
                    if (PreSectionWorkOrder != null && PreSectionWorkOrder.ScaleFormulaModels != null)
                    {
                        ScaleFormulaModel ScaleFormulaModel =
                            PreSectionWorkOrder.ScaleFormulaModels.Where(
                                st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                        if (ScaleFormulaModel != null && ScaleFormulaModel.SectionFormulaModels != null)
                        {
                            // All sections count as done when the number marked Complete equals
                            // the list size, for example 3 of 3. An empty section list gives 0 ==
                            // 0 and is also treated as all complete.
                            if (ScaleFormulaModel.SectionFormulaModels.Count(scs =>
                                        scs.SectionProductionEnum == SectionProductionEnum.Complete) ==
                                ScaleFormulaModel.SectionFormulaModels.Count)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("所有段计量完成");
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());

                                // Continuous production here needs exactly one line and
                                // IsContinuousBatch. The check-complete handler tests only
                                // IsContinuousBatch.
                                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1 &&
                                    MachineAttribute.IsContinuousBatch)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前为连续生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());

                                    // The batch moves forward only while CurrentBatch is below
                                    // Batch. With Batch 5 and CurrentBatch 4, it becomes 5 and the
                                    // sections reset. At 5 the sections stay Complete, so the
                                    // check below does not start measuring again.
                                    if (ScaleFormulaModel.CurrentBatch < ScaleFormulaModel.Batch)
                                    {
                                        ScaleFormulaModel.CurrentBatch = ScaleFormulaModel.CurrentBatch + 1;

                                        arrLog = new ArrayList();
                                        arrLog.Add(string.Format("磅秤批次加 1 ,当前批次{0}", ScaleFormulaModel.CurrentBatch));
                                        arrLog.Add("段计量状态修改为等待计量中");
                                        Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                                        // Putting every section back to WaitingMeasuring is what
                                        // makes the check at the end of this block write the
                                        // measurement flag for the next batch.
                                        ScaleFormulaModel.SectionFormulaModels.ForEach(scs =>
                                            scs.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring);

                                        // Only the host scale sends the small metering work order
                                        // when a new batch begins.
                                        if (ScaleEx.ScaleProperty.ScaleType == ScaleTypeEnum.HostScale)
                                        {
                                            SendSmallMeteringWorkOrder();
                                        }
                                    }
                                }
                            }

                            // This runs whether or not a batch was rolled over. Any section still
                            // waiting, whether left over or just reset, writes the measurement
                            // start flag with OUTPUTONE.
                            if (ScaleFormulaModel.SectionFormulaModels.Count(scs =>
                                        scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring) > 0)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("有待计量的段，执行写入计量旗标");
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                                ScaleEx.MeasurementStart(Convert.Base.Base.OUTPUTONE);
                            }
                        }
                    }

                    #endregion

                    // The section-level completion judge runs after this scale's DischargeComplete
                    // flag is set, so it sees the updated state. It runs only on the path where
                    // the scale and work order number were found.
                    HostScaleSectionDischargeCompleteJudge();
                }
                else
                {
                    // Reached when no scale matched or the scale had no measuring section with a
                    // work order. The event is logged and ignored.
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnDischargeComplete");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error);
            }
        }

        /// <summary>
        /// 检重完成排料完成
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void CustomMachine_OnCheckComplete(ScaleAttribute ScaleProperty)
        {
            // The body works like the discharge handler, but it parks the measured section as the
            // stay section instead of marking it discharged.
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("检重完成");
                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                ScaleEx ScaleEx =
                    HostScales.Where(sp => sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                // The same guard as the discharge handler applies: a matching scale with a
                // measuring section that has a work order number.
                if (ScaleEx != null && ScaleEx.MeasuringSection != null &&
                    !string.IsNullOrWhiteSpace(ScaleEx.MeasuringSection.WorkOrderNo))
                {
                    WorkOrderModel PreSectionWorkOrder =
                        listWorkOrders.Where(wps => wps.WorkOrderNo == ScaleEx.MeasuringSection.WorkOrderNo).FirstOrDefault
                            ();

                    #region 修改卸料状态准备完成

                    // Finds the discharge record of the measured section, in the same way as the
                    // discharge-complete handler.
                    if (PreSectionWorkOrder != null && PreSectionWorkOrder.SectionDischarges != null)
                    {
                        SectionDischargeModel SectionDischarge = PreSectionWorkOrder.SectionDischarges.Where(s =>
                            s.Section ==
                            ScaleEx.MeasuringSection.Section).FirstOrDefault();
                        if (SectionDischarge != null && SectionDischarge.ScaleDischarges != null)
                        {
                            foreach (ScaleDischargeModel ScaleDischargeModel in SectionDischarge.ScaleDischarges)
                            {
                                if (ScaleDischargeModel.ScaleType == ScaleProperty.ScaleType)
                                {
                                    // A check marks the scale's entry KeepReady, not
                                    // DischargeComplete. DischargeComplete is set later in
                                    // Scale_OnMiddleDischargeComplete, once the stay section has
                                    // been sent on.
                                    ScaleDischargeModel.KeepReady = true;

                                    arrLog = new ArrayList();
                                    arrLog.Add(string.Format("检重完成，磅秤{3} 工单号{0},批次{1}，段{2}备妥", SectionDischarge.WorkOrderNo,
                                        SectionDischarge.CurrentBatch, SectionDischarge.Section,
                                        ScaleProperty.ScaleType.ToString()));
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                                }
                            }
                        }
                    }

                    #endregion

                    #region 修改滞留段计量完成状态

                    // The deep copy is taken before the measuring section is disposed on the next
                    // lines. StaySection then holds the work order number and section apart from
                    // that object, and it is marked Complete.
                    ScaleEx.StaySection = XMLConvert.DeepCopy<SectionFormulaModel>(ScaleEx.MeasuringSection);
                    ScaleEx.StaySection.SectionProductionEnum = SectionProductionEnum.Complete;
                    ScaleEx.MeasuringSection.Dispose();
                    // HostScaleReadyJudge runs after StaySection is filled and the measuring
                    // section is released, so it sees the scale free to measure again.
                    HostScaleReadyJudge(true);

                    #endregion

                    #region 是否发送段计量工单

                    // The batch rollover logic repeats the discharge handler's logic, with two
                    // differences. The single-line condition is absent, and the small metering
                    // work order is never sent from here.
                    if (PreSectionWorkOrder != null && PreSectionWorkOrder.ScaleFormulaModels != null)
                    {
                        ScaleFormulaModel ScaleFormulaModel =
                            PreSectionWorkOrder.ScaleFormulaModels.Where(
                                st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                        if (ScaleFormulaModel != null && ScaleFormulaModel.SectionFormulaModels != null)
                        {
                            // As in the discharge handler, an empty section list counts as all
                            // complete, because the Complete count and the list size are both 0.
                            if (ScaleFormulaModel.SectionFormulaModels.Count(scs =>
                                        scs.SectionProductionEnum == SectionProductionEnum.Complete) ==
                                ScaleFormulaModel.SectionFormulaModels.Count)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("所有段计量完成");
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                                // Only IsContinuousBatch is tested here, so rollover can also
                                // happen on a machine with more than one line.
                                if (MachineAttribute.IsContinuousBatch)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前为连续生产");
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());

                                    // Batch limit example: with Batch 2 and CurrentBatch 2,
                                    // nothing changes. With CurrentBatch 1, it becomes 2 and all
                                    // sections return to WaitingMeasuring.
                                    if (ScaleFormulaModel.CurrentBatch < ScaleFormulaModel.Batch)
                                    {
                                        ScaleFormulaModel.CurrentBatch = ScaleFormulaModel.CurrentBatch + 1;

                                        arrLog = new ArrayList();
                                        arrLog.Add(string.Format("磅秤批次加 1 ,当前批次{0}", ScaleFormulaModel.CurrentBatch));
                                        arrLog.Add("段计量状态修改为等待计量中");
                                        Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());

                                        ScaleFormulaModel.SectionFormulaModels.ForEach(scs =>
                                            scs.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring);
                                    }
                                }
                            }

                            // Any section still waiting, left over or just reset, restarts
                            // measuring by writing the start flag with OUTPUTONE.
                            if (ScaleFormulaModel.SectionFormulaModels.Count(scs =>
                                        scs.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring) > 0)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("有待计量的段，执行写入计量旗标");
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                                ScaleEx.MeasurementStart(Convert.Base.Base.OUTPUTONE);
                            }
                        }
                    }

                    #endregion
                }
                else
                {
                    // Scale or measuring work order not found: the event is logged and no state
                    // changes.
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到当前磅秤信息或正在计量的工单 CustomMachine_OnDischargeComplete");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error);
            }
        }

        /// <summary>
        /// 滞留检重发出完成后
        /// </summary>
        /// <param name="ScaleProperty"></param>
        private void Scale_OnMiddleDischargeComplete(ScaleAttribute ScaleProperty)
        {
            // Errors are logged and not rethrown.
            try
            {
                // Finds the scale by type. If none matches, the method does nothing, and it writes
                // no log line either.
                ScaleEx ScaleEx =
                    HostScales.Where(sp => sp.ScaleProperty.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                if (ScaleEx != null)
                {
                    // StaySection is filled by CustomMachine_OnCheckComplete. The discharge status
                    // is updated and the stay section released only when one is present with a
                    // work order number.
                    if (ScaleEx.StaySection != null && !string.IsNullOrWhiteSpace(ScaleEx.StaySection.WorkOrderNo))
                    {
                        WorkOrderModel PreSectionWorkOrder =
                            listWorkOrders.Where(wps => wps.WorkOrderNo == ScaleEx.StaySection.WorkOrderNo).FirstOrDefault();

                        #region 修改卸料状态排料完成

                        // The discharge record is found through the stay section's work order and
                        // section, not the measuring section's, because the scale may already be
                        // measuring the next section.
                        if (PreSectionWorkOrder != null && PreSectionWorkOrder.SectionDischarges != null)
                        {
                            SectionDischargeModel SectionDischarge = PreSectionWorkOrder.SectionDischarges.Where(s =>
                                s.Section ==
                                ScaleEx.StaySection.Section).FirstOrDefault();
                            if (SectionDischarge != null && SectionDischarge.ScaleDischarges != null)
                            {
                                foreach (ScaleDischargeModel ScaleDischargeModel in SectionDischarge.ScaleDischarges)
                                {
                                    if (ScaleDischargeModel.ScaleType == ScaleProperty.ScaleType)
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("修改排料状态为排料完成");
                                        Log.GetIns().WriteReadmeLog(arrLog, LogType.System, ScaleProperty.ScaleType.ToString());
                                        // This completes the entry that the check handler flagged
                                        // KeepReady for this scale.
                                        ScaleDischargeModel.DischargeComplete = true;
                                    }
                                }
                            }
                        }

                        #endregion

                        // Disposing the stay section after the update means a later middle
                        // discharge event with no new check finds nothing to mark.
                        ScaleEx.StaySection.Dispose();
                    }
                    // The section completion judge runs whenever the scale was found, even if
                    // there was no stay section.
                    HostScaleSectionDischargeCompleteJudge();
                    // If the scale finished measuring another section while the previous one was
                    // staying, that section is Complete. Its discharge starts here, so it does not
                    // wait for a new call.
                    if (ScaleEx.MeasuringSection != null &&
                        !string.IsNullOrWhiteSpace(ScaleEx.MeasuringSection.WorkOrderNo) &&
                        ScaleEx.MeasuringSection.SectionProductionEnum == SectionProductionEnum.Complete)
                    {
                        ScaleEx.DischargeRun();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error);
            }
        }

        #endregion

        #endregion

        #region 方法

        /// <summary>
        /// 系统运行
        /// </summary>
        public virtual void SystemRunning()
        {
            // Any exception is logged and production is not started.
            try
            {
                // With several lines, this method does nothing. In that case Call_A starts
                // production line by line.
                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                {
                    return;
                }

                // A null Lines or an empty work order list leaves the method without effect.
                if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                {
                    if (listWorkOrders.Count > 0)
                    {
                        // The Produce state is reported only for the first work order, but every
                        // loaded work order is marked InProduction in memory.
                        OnUpdateWorkOrderState(listWorkOrders[0].WorkOrderNo, (int)WorkOrderStatus.Produce);
                        listWorkOrders.ForEach(
                            ps => ps.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction);
                        // The formula is refreshed before the mixer and weighing start, so
                        // CurrentWorkOrder holds the details of the order just put into
                        // production.
                        RefreshCurrentBatchFormula();
                        MixerStart();
                        WeighRun(); // 启动称重
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error);
            }
        }

        /// <summary>
        /// 刷新当前批次配方
        /// </summary>
        protected void RefreshCurrentBatchFormula()
        {
            // Errors are logged. In that case CurrentWorkOrder may be left with its details
            // cleared but not rebuilt.
            try
            {
                // The details are cleared first so that repeated calls rebuild the list instead of
                // adding to it. If no work order qualifies below, the list stays empty.
                CurrentWorkOrder.FormulaDetailModels.Clear();
                // The first work order marked InProduction is used. Others in production are
                // ignored.
                WorkOrderModel CurrentProductionWorkOrder =
                        listWorkOrders.Where(
                            wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                // This relies on the enum order. At least one scale formula must have a ScaleType
                // greater than RubberScale, or the header and detail fields are left unchanged.
                if (CurrentProductionWorkOrder != null && CurrentProductionWorkOrder.ScaleFormulaModels != null &&
                     CurrentProductionWorkOrder.ScaleFormulaModels.Count(ft => ft.ScaleType > ScaleTypeEnum.RubberScale) > 0)
                {
                    CurrentWorkOrder.WorkOrderNo = CurrentProductionWorkOrder.WorkOrderNo;
                    CurrentWorkOrder.FormulaNo = CurrentProductionWorkOrder.FormulaNo;
                    CurrentWorkOrder.FormulaName = CurrentProductionWorkOrder.FormulaName;
                    CurrentWorkOrder.Batch = CurrentProductionWorkOrder.Batch;
                    CurrentWorkOrder.CurrentBatch = CurrentProductionWorkOrder.CurrentBatch;
                    CurrentWorkOrder.LineNo = CurrentProductionWorkOrder.LineNo;
                    CurrentWorkOrder.SectionDischarges = CurrentProductionWorkOrder.SectionDischarges;

                    // This holds the rubber scale's own batch number. It stays 0 when the work
                    // order has no rubber scale formula.
                    int CurrentBatch = 0;
                    foreach (ScaleFormulaModel ScaleFormula in CurrentProductionWorkOrder.ScaleFormulaModels)
                    {
                        // The rubber scale's sections are left out. Every detail of every other
                        // scale is flattened into one list, tagged with the scale number as the
                        // enum's integer value, the section and the work order's current batch.
                        if (ScaleFormula.ScaleType != ScaleTypeEnum.RubberScale && ScaleFormula.SectionFormulaModels != null)
                        {
                            foreach (SectionFormulaModel sectionFormula in ScaleFormula.SectionFormulaModels)
                            {
                                if (sectionFormula.FormulaDetailModels != null)
                                {

                                    foreach (FormulaDetailModel formulaDetail in sectionFormula.FormulaDetailModels)
                                    {
                                        CurrentWorkOrder.FormulaDetailModels.Add(new FormulaDetailModel
                                        {
                                            Sequence = formulaDetail.Sequence,
                                            WorkOrderNo = CurrentProductionWorkOrder.WorkOrderNo,
                                            CurrentBatch = CurrentProductionWorkOrder.CurrentBatch,
                                            ScaleNo = (int)ScaleFormula.ScaleType,
                                            Section = sectionFormula.Section,
                                            MaterialNo = formulaDetail.MaterialNo,
                                            MaterialName = formulaDetail.MaterialName,
                                            SetValue = formulaDetail.SetValue,
                                        });
                                    }
                                }
                            }
                        }
                        // If several rubber scale entries exist, the batch of the last one in the
                        // list is kept.
                        if (ScaleFormula.ScaleType == ScaleTypeEnum.RubberScale)
                        {
                            CurrentBatch = ScaleFormula.CurrentBatch;
                        }
                    }
                    // The batch change event is raised only when a rubber scale formula exists and
                    // its batch is behind the work order's. For example, rubber batch 2 against
                    // work order batch 3 raises the event for batch 3 with true.
                    if (CurrentProductionWorkOrder.ScaleFormulaModels.Count(ft => ft.ScaleType == ScaleTypeEnum.RubberScale) > 0)
                    {
                        if (CurrentBatch < CurrentProductionWorkOrder.CurrentBatch)
                        {
                            OnWorkOrderBatchChange(CurrentProductionWorkOrder.WorkOrderNo,
                                CurrentProductionWorkOrder.CurrentBatch, true);
                        }
                    }
                    // The schedule is updated only when a work order in production was found.
                    UpdateWorkOrderSchedule();
                }

                // The real-time work order is always pushed, even when nothing is in production
                // and the detail list is empty.
                UpdateRealTimeWorkOrder(CurrentWorkOrder);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error);
            }
        }

        #region 叫料

        /// <summary>
        /// 叫料
        /// </summary>
        private void Call_A()
        {
            // Errors are logged and the call is not acted on.
            try
            {
                // Each call logs the run mode and the local and remote states before any decision,
                // under the ACALL category.
                arrLog = new ArrayList();
                arrLog.Add("A 叫料信号 执行判断");
                arrLog.Add("机台状态" + MachineAttribute.SystemButtonRun.ToString());
                arrLog.Add(string.Format("机台本地{0}", SystemState.Loacl));
                arrLog.Add(string.Format("机台远端{0}", SystemState.Remote));
                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                // A call is acted on only when SystemButtonRun equals SRunEnum.手动. In any other
                // mode, only the log above is written.
                if (MachineAttribute.SystemButtonRun == SRunEnum.手动)
                {
                    // With several lines, only the first entry of Lines is handled.
                    if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("多线");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                        #region 多线叫料

                        // Takes the first loaded work order for that line, which may be null.
                        WorkOrderModel WorkOrder =
                            listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                        if (WorkOrder != null)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("存在下料的工单");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                            // A work order that was already called is discharged if the judge
                            // allows it and the work order is in production.
                            if (WorkOrder.Call)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("已经叫料，执行判断判断");
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                // The discharge judge is evaluated before the production state is
                                // checked, so it runs even when the result is then ignored.
                                bool val = ButtonDischargeJudge(MachineAttribute.Lines[0], true);
                                if (WorkOrder.WorkOrderProductionEnum ==
                                    WorkOrderProductionEnum.InProduction)
                                {
                                    if (val)
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("可以排料，执行排料动作");
                                        Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                        DischargeRun();
                                    }
                                    else
                                    {
                                        arrLog = new ArrayList();
                                        arrLog.Add("不可以可以排料");
                                        Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                    }
                                }
                                else
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("当前工单还未生产，不可以可以排料");
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                }
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("未叫料");
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                // Not called yet: if no work order is in production, this one
                                // starts production now. Otherwise it is reported as Produce and
                                // flagged Call, but it is left waiting without starting the mixer
                                // or weighing.
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction) == 0)
                                {
                                    arrLog = new ArrayList();
                                    arrLog.Add("叫料成功，执行计量动作");
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                    // The steps run in this order: report Produce, set Call, set
                                    // InProduction, refresh the formula, start the mixer, then
                                    // weigh. The refresh needs the InProduction flag to select
                                    // this work order.
                                    OnUpdateWorkOrderState(WorkOrder.WorkOrderNo, (int)WorkOrderStatus.Produce);
                                    WorkOrder.Call = true;
                                    WorkOrder.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                    RefreshCurrentBatchFormula();
                                    MixerStart();
                                    WeighRun();
                                }
                                else
                                {
                                    OnUpdateWorkOrderState(WorkOrder.WorkOrderNo, (int)WorkOrderStatus.Produce);
                                    WorkOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                }
                            }
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add(
                                "不存在下料的工单,执行获取数据库工单");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                            // No loaded work order is on the line, so work orders for that line
                            // are fetched and the list is searched again. The same start-or-wait
                            // rule then applies.
                            GetWorkOrder(new[] { MachineAttribute.Lines[0] }, false);
                            WorkOrder =
                                listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                            if (WorkOrder != null)
                            {
                                arrLog = new ArrayList();
                                arrLog.Add(
                                    "有需要生产的工单");
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                if (listWorkOrders.Count(ps => ps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction) == 0)
                                {
                                    OnUpdateWorkOrderState(WorkOrder.WorkOrderNo, (int)WorkOrderStatus.Produce);
                                    WorkOrder.Call = true;
                                    WorkOrder.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction;
                                    RefreshCurrentBatchFormula();
                                    MixerStart();
                                    WeighRun();
                                }
                                else
                                {
                                    // Another work order is already in production. This one is
                                    // reported and flagged Call, and waits.
                                    OnUpdateWorkOrderState(WorkOrder.WorkOrderNo, (int)WorkOrderStatus.Produce);
                                    WorkOrder.Call = true;
                                    arrLog = new ArrayList();
                                    arrLog.Add("有正在生产的工单");
                                    Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                                }
                            }
                            else
                            {
                                // Nothing is available for the line, so only a log line is
                                // written.
                                arrLog = new ArrayList();
                                arrLog.Add("没有需要生产的工单");
                                Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                            }
                        }

                        #endregion
                    }
                    else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                    {
                        #region 单线叫料

                        // With a single line, a call only decides whether to discharge. Production
                        // on a single line is started by SystemRunning, not here.
                        arrLog = new ArrayList();
                        arrLog.Add("单线,执行排料判断");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                        // The discharge judge decides for the only line whether the machine-level
                        // DischargeRun may start.
                        bool val = ButtonDischargeJudge(MachineAttribute.Lines[0], true);
                        if (val)
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("可以排料,执行排料");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                            DischargeRun();
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("不可以排料");
                            Log.GetIns().WriteReadmeLog(arrLog, LogType.System, "ACALL");
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error);
            }
        }

        #endregion 叫料
        #endregion
    }
}
