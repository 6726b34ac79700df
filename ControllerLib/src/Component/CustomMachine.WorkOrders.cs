/*
 * Loads the machine's pending work orders from the database and turns flat formula-detail rows
 * into a tree of work order, then scale, then section, then material, plus a per-section discharge
 * plan. The in-memory list listWorkOrders is the shared state: GetWorkOrder fills it, and
 * UpdateFormulaDetail, GetCurrentWorkOrder and UpdateWorkOrderBatch only find data after it has
 * run. Database writes for order state, finished batch, completion records and alarms run on
 * BackgroundWorker threads, and some of them refresh the schedule afterwards. List events reset
 * the mixer or clear the real-time display, and virtual hooks let derived machines supply
 * discharge and mixer behaviour.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using System.Data.SqlClient;
using ControllerLib.Business.Convert;
using MQTTClass;
using Common;
using ControllerDAL;
using LogType = Common.Log.LogType;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        #region 工单中的配方
        /// <summary>
        /// 工单数量
        /// </summary>
        /// <param name="Lines">机台号</param>
        /// <param name="isInit">是否是初始化</param>
        /// <returns></returns>
        private bool GetWorkOrder(string[] Lines, bool isInit = true)
        {
            // Stays false unless at least one loaded order has a row on scale 1 to 4, so a
            // successful query that yields only other scales still reports false.
            bool blReturn = false;
            try
            {
                //如果是初始化，就把工单队列清空 初始化就是系统启动
                if (isInit) { listWorkOrders.Clear(); }
                //如果有多条产线且是初始化，直接返回
                if (MachineAttribute.Lines.Count() > 1 && isInit)
                {
                    return true;
                }
                //获取所有待生产的工单:状态为 待生产、重量校准完成、生产中
                DataSet ds = dboWorkOrder.GetWorkOrder(Lines, MachineAttribute.MachineID);
                // A null result or a result with no tables leaves the list as it is and returns
                // false.
                if (ds != null && ds.Tables.Count > 0)
                {
                    List<FormulaDetailModel> formulaDetails = this.chFormulaDetailModel.ConvertToList(ds.Tables[0]);
                    //按产线 工单分组
                    var workOrderGroup = formulaDetails.GroupBy(lw => new
                    {
                        lw.LineNo,
                        lw.BU_Code,
                        lw.WorkOrderNo,
                        lw.Batch,
                        lw.CurrentBatch,
                        lw.FormulaNo,
                        lw.FormulaName
                    });

                    WorkOrderModel WorkOrder;
                    foreach (var groupItem in workOrderGroup)
                    {
                        // The three child lists are created before the order is added, so later
                        // code can add to them without null checks.
                        WorkOrder = new WorkOrderModel();
                        WorkOrder.ScaleFormulaModels = new List<ScaleFormulaModel>();
                        WorkOrder.SmallFormulaModels = new List<ScaleFormulaModel>();
                        WorkOrder.SectionDischarges = new List<SectionDischargeModel>();
                        WorkOrder.BU_Code = groupItem.Key.BU_Code;
                        WorkOrder.LineNo = groupItem.Key.LineNo;
                        WorkOrder.WorkOrderNo = groupItem.Key.WorkOrderNo;
                        WorkOrder.FormulaNo = groupItem.Key.FormulaNo;
                        WorkOrder.FormulaName = groupItem.Key.FormulaName;
                        // TargetBatch and Batch both start from the database batch;
                        // UpdateWorkOrderBatch may later change them separately.
                        WorkOrder.TargetBatch = groupItem.Key.Batch;
                        WorkOrder.Batch = groupItem.Key.Batch;
                        WorkOrder.CurrentBatch = groupItem.Key.CurrentBatch;

                        // The order is added before its scales are built, so if an exception is
                        // thrown further down, a partly filled order stays in the list.
                        listWorkOrders.Add(WorkOrder);

                        //按秤分组
                        var workOrderScaleGroup = groupItem.ToList().GroupBy(ft => new
                        {
                            ft.ScaleNo
                        });
                        ScaleFormulaModel scaleFormulaModel;
                        foreach (var itemScale in workOrderScaleGroup)
                        {
                            scaleFormulaModel = new ScaleFormulaModel();
                            scaleFormulaModel.Batch = WorkOrder.Batch;
                            scaleFormulaModel.CurrentBatch = WorkOrder.CurrentBatch;
                            scaleFormulaModel.TargetBatch = WorkOrder.TargetBatch;
                            // The numeric ScaleNo is cast straight to ScaleTypeEnum; Small_01 and
                            // Small_02 decide below which list the scale goes into.
                            scaleFormulaModel.ScaleType = (ScaleTypeEnum)itemScale.Key.ScaleNo;

                            scaleFormulaModel.SectionFormulaModels = new List<SectionFormulaModel>();
                            scaleFormulaModel.SmallFormulaDetailModels = new List<FormulaDetailModel>();
                            // Grouping is on both Section and Interval, so one section with two
                            // different Interval values on the same scale produces two
                            // SectionFormulaModels with the same Section number.
                            var workOrderScaleSectionGroup = itemScale.ToList().GroupBy(se => new
                            {
                                se.Section,
                                se.Interval
                            });
                            SectionFormulaModel sectionFormula;
                            // Sections are added in ascending Section order, whatever order the
                            // query returned them in.
                            foreach (var itemSection in workOrderScaleSectionGroup.OrderBy(se => se.Key.Section))
                            {
                                sectionFormula = new SectionFormulaModel();
                                sectionFormula.WorkOrderNo = WorkOrder.WorkOrderNo;
                                sectionFormula.FormulaNo = WorkOrder.FormulaNo;
                                sectionFormula.FormulaName = WorkOrder.FormulaName;
                                sectionFormula.Batch = WorkOrder.Batch;
                                sectionFormula.CurrentBatch = WorkOrder.CurrentBatch;
                                sectionFormula.Section = itemSection.Key.Section;
                                sectionFormula.Interval = itemSection.Key.Interval;
                                // Every section starts as waiting for measuring; later production
                                // code moves it on.
                                sectionFormula.SectionProductionEnum = SectionProductionEnum.WaitingMeasuring;
                                sectionFormula.FormulaDetailModels = new List<FormulaDetailModel>();
                                FormulaDetailModel item;
                                foreach (var itemMaterial in itemSection.ToList())
                                {
                                    item = new FormulaDetailModel();
                                    //配方详细Model
                                    item.MaterialNo = itemMaterial.MaterialNo;
                                    item.MaterialName = itemMaterial.MaterialName;
                                    item.MaterialType = itemMaterial.MaterialType;
                                    item.AreaNo = itemMaterial.AreaNo;
                                    item.BarrelNo = itemMaterial.BarrelNo;
                                    item.Batch = itemMaterial.Batch;
                                    item.ConduitNo = itemMaterial.ConduitNo;
                                    item.ChannelNo = itemMaterial.ChannelNo;
                                    item.CurrentBatch = itemMaterial.CurrentBatch;
                                    item.ScaleNo = itemMaterial.ScaleNo;
                                    item.LineNo = itemMaterial.LineNo;
                                    item.Section = itemMaterial.Section;
                                    item.SetValue = itemMaterial.SetValue;
                                    // The database holds these values as offsets below SetValue;
                                    // here they become absolute weights, clamped at zero. Example:
                                    // SetValue 50 and Speed 5 give 45; Speed 50 or 60 gives 0,
                                    // because the difference is not greater than zero.
                                    item.Speed = itemMaterial.SetValue - itemMaterial.Speed > 0 ? itemMaterial.SetValue - itemMaterial.Speed : 0;
                                    item.Drop = itemMaterial.SetValue - itemMaterial.Drop > 0 ? itemMaterial.SetValue - itemMaterial.Drop : 0;
                                    item.StopValue = itemMaterial.SetValue - itemMaterial.StopValue > 0 ? itemMaterial.SetValue - itemMaterial.StopValue : 0;

                                    // The upper tolerance is SetValue plus the offset and is not
                                    // clamped, e.g. SetValue 50 with OverproofUp 2 gives 52.
                                    item.OverproofUp = itemMaterial.SetValue + itemMaterial.OverproofUp;
                                    // The lower tolerance uses the same clamped subtraction as
                                    // Speed: SetValue 50 with OverproofDown 2 gives 48.
                                    item.OverproofDown = itemMaterial.SetValue - itemMaterial.OverproofDown > 0 ? itemMaterial.SetValue - itemMaterial.OverproofDown : 0;

                                    item.Inch = itemMaterial.SetValue - itemMaterial.Inch > 0 ? itemMaterial.SetValue - itemMaterial.Inch : 0;

                                    item.WorkOrderNo = itemMaterial.WorkOrderNo;
                                    item.Sequence = itemMaterial.Sequence;
                                    item.BucketNo = itemMaterial.BucketNo;
                                    item.BucketGroupNo = itemMaterial.BucketGroupNo;

                                    sectionFormula.FormulaDetailModels.Add(item);
                                    // On small-material scales the same item is also placed in
                                    // SmallFormulaDetailModels, so that list holds the scale's
                                    // materials across all sections in section order.
                                    if (scaleFormulaModel.ScaleType == ScaleTypeEnum.Small_01 || scaleFormulaModel.ScaleType == ScaleTypeEnum.Small_02)
                                    {
                                        scaleFormulaModel.SmallFormulaDetailModels.Add(item);
                                    }
                                }
                                scaleFormulaModel.SectionFormulaModels.Add(sectionFormula);
                            }
                            // Small-material scales go only into SmallFormulaModels and every
                            // other scale only into ScaleFormulaModels, so UpdateWorkOrderBatch
                            // and UpdateFormulaDetail, which walk ScaleFormulaModels, do not reach
                            // small scales.
                            if (scaleFormulaModel.ScaleType == ScaleTypeEnum.Small_01 || scaleFormulaModel.ScaleType == ScaleTypeEnum.Small_02)
                            {
                                WorkOrder.SmallFormulaModels.Add(scaleFormulaModel);
                            }
                            else
                            {
                                WorkOrder.ScaleFormulaModels.Add(scaleFormulaModel);
                            }
                        }

                        // Counts rows on scales 1 to 4; with none, the order gets no discharge
                        // plan and does not set the return value.
                        int Count = groupItem.ToList().Where(sn => sn.ScaleNo > 0 & sn.ScaleNo < 5).Count();
                        if (Count > 0)
                        {
                            // Builds one SectionDischargeModel per section across all scales
                            // numbered above zero, sorted by section, each listing the scales that
                            // take part in that section.
                            var sectionGroups = groupItem.ToList().Where(sn => sn.ScaleNo > 0).GroupBy(ft => new
                            {
                                ft.Section
                            });
                            foreach (var sectionGroup in sectionGroups.OrderBy(k => k.Key.Section))
                            {
                                var scaleGroups = sectionGroup.ToList().GroupBy(ft => new
                                {
                                    ft.ScaleNo
                                });
                                //按秤分组放料
                                var SectionDischarge = new SectionDischargeModel()
                                {
                                    WorkOrderNo = WorkOrder.WorkOrderNo,
                                    Batch = WorkOrder.Batch,
                                    CurrentBatch = WorkOrder.CurrentBatch,
                                    FormulaNo = WorkOrder.FormulaNo,
                                    SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge,
                                    Section = sectionGroup.Key.Section
                                };
                                SectionDischarge.ScaleDischarges = new List<ScaleDischargeModel>();
                                foreach (var scaleGroup in scaleGroups)
                                {
                                    // Each scale's Interval comes from its first row in the
                                    // section. Scales appear in the order in which they first
                                    // occur in the query rows.
                                    SectionDischarge.ScaleDischarges.Add(new ScaleDischargeModel()
                                    {
                                        ScaleType = (ScaleTypeEnum)scaleGroup.Key.ScaleNo,
                                        Interval = scaleGroup.First().Interval
                                    });
                                }

                                WorkOrder.SectionDischarges.Add(SectionDischarge);
                            }
                            blReturn = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method returns false, but orders added before the
                // exception stay in listWorkOrders.
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
            return blReturn;
        }

        /// <summary>
        /// 更新工单中配方信息
        /// </summary>
        /// <param name="strWorkOrderNO">工单号</param>
        /// <returns></returns>
        public bool UpdateFormulaDetail(string strWorkOrderNO)
        {
            // Re-reads one order's formula rows and recalculates the thresholds on the materials
            // already loaded in memory. The order's structure (scales, sections, materials) is not
            // rebuilt.
            try
            {
                DataSet ds = dboWorkOrder.GetUpdateFormulaDetail(strWorkOrderNO, MachineAttribute.MachineID);
                // With no data the method falls through and returns true without changing
                // anything.
                if (ds != null && ds.Tables.Count > 0)
                {
                    List<FormulaDetailModel> formulaDetails = this.chFormulaDetailModel.ConvertToList(ds.Tables[0]);
                    //按产线 工单分组
                    var workOrderGroup = formulaDetails.GroupBy(lw => new
                    {
                        lw.LineNo,
                        lw.WorkOrderNo,
                        lw.Batch,
                        lw.CurrentBatch
                    });

                    WorkOrderModel WorkOrder;
                    foreach (var groupItem in workOrderGroup)
                    {
                        // The lookup uses the strWorkOrderNO parameter rather than the group key,
                        // so every group is applied to the same loaded order; the first match in
                        // the list is used.
                        WorkOrder = listWorkOrders.Where(wo => wo.WorkOrderNo == strWorkOrderNO).FirstOrDefault();
                        // An order that is not loaded, or has no ScaleFormulaModels, makes the
                        // whole call return false, and any groups not yet processed are skipped.
                        if (WorkOrder != null && WorkOrder.ScaleFormulaModels != null)
                        {
                            //按秤分组
                            var workOrderScaleGroup = groupItem.ToList().GroupBy(ft => new
                            {
                                ft.ScaleNo
                            });
                            foreach (var itemScale in workOrderScaleGroup)
                            {
                                //按段分组
                                var workOrderScaleSectionGroup = itemScale.ToList().GroupBy(se => new
                                {
                                    se.Section,
                                    se.Interval
                                });
                                // Only scales in ScaleFormulaModels are matched by number; scales
                                // stored in SmallFormulaModels are not visited.
                                foreach (var scaleFormulaModel in WorkOrder.ScaleFormulaModels.Where(sn => (int)sn.ScaleType == itemScale.Key.ScaleNo))
                                {
                                    if (scaleFormulaModel.SectionFormulaModels != null)
                                    {
                                        foreach (var itemSection in workOrderScaleSectionGroup.OrderBy(se => se.Key.Section))
                                        {
                                            // Sections are matched on Section alone; Interval,
                                            // although part of the grouping key, is not compared
                                            // here.
                                            foreach (var sectionFormula in scaleFormulaModel.SectionFormulaModels.Where(ss => ss.Section == itemSection.Key.Section))
                                            {
                                                if (sectionFormula != null && sectionFormula.FormulaDetailModels != null)
                                                {
                                                    foreach (var itemMaterial in sectionFormula.FormulaDetailModels)
                                                    {
                                                        foreach (var material in itemSection.ToList())
                                                        {
                                                            // Materials are matched by MaterialNo. If a number
                                                            // occurs twice in a section, every matching row is
                                                            // applied in turn, and the last one wins.
                                                            if (itemMaterial.MaterialNo == material.MaterialNo)
                                                            {
                                                                // Uses the same offset-to-absolute conversion as
                                                                // GetWorkOrder, based on the newly read SetValue.
                                                                // SetValue on the loaded item itself is not
                                                                // reassigned, so only the derived thresholds change.
                                                                itemMaterial.Speed = material.SetValue - material.Speed > 0 ? material.SetValue - material.Speed : 0;
                                                                itemMaterial.Drop = material.SetValue - material.Drop > 0 ? material.SetValue - material.Drop : 0;
                                                                itemMaterial.StopValue = material.SetValue - material.StopValue > 0 ? material.SetValue - material.StopValue : 0;

                                                                itemMaterial.OverproofUp = material.SetValue + material.OverproofUp;
                                                                itemMaterial.OverproofDown = material.SetValue - material.OverproofDown > 0 ? material.SetValue - material.OverproofDown : 0;
                                                                itemMaterial.Inch = material.SetValue - material.Inch > 0 ? material.SetValue - material.Inch : 0;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception returns false, and items updated before it keep their new values.
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
                return false;
            }
            return true;
        }
 
        #endregion

        #region 公共方法
        /// <summary>
        /// 更改工单状态
        /// </summary>
        /// <param name="WorkOrderNo">工单号</param>
        /// <param name="OrderState">工单状态</param>
        protected void OnUpdateWorkOrderState(string WorkOrderNo, int OrderState)
        {
            // Returns at once; the state write happens later on a thread-pool thread, so callers
            // cannot assume the database already holds the new state.
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    // Database errors are caught and logged inside the worker, so
                    // RunWorkerCompleted always sees a normal finish.
                    bw.DoWork += new DoWorkEventHandler((send, args) =>
                    {
                        try
                        {
                            dboWorkOrder.UpdateWorkOrderState(WorkOrderNo, OrderState);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, LogType.ProductionProcess);
                        }
                    });
                    // The schedule is refreshed after the write attempt whether or not it
                    // succeeded. RunWorkerCompleted is raised on the synchronization context
                    // captured by RunWorkerAsync, if there is one.
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((send, args) =>
                    {
                        UpdateWorkOrderSchedule();
                        bw.Dispose();
                    });
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }

        /// <summary>
        /// 新增工单完成表称量记录
        /// </summary>
        /// <param name="workOrderCompletionModel">工单完成表model</param>
        protected void AddWorkOrderCompletion(ControllerModel.WorkOrderCompletionModel workOrderCompletionModel)
        {
            // Fire-and-forget insert of a completion record. Unlike the state and batch updates,
            // it does not refresh the schedule afterwards.
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += new DoWorkEventHandler((send, args) =>
                    {
                        try
                        {
                            dboWeighingRecord.AddWorkOrderCompletion(workOrderCompletionModel);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, LogType.ProductionProcess);
                        }
                    });
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((send, args) =>
                    {
                        bw.Dispose();
                    });
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }
        /// <summary>
        /// 更改工单批次
        /// </summary>
        /// <param name="WorkOrderNo">工单号</param>
        /// <param name="Batch">批次</param>
        protected void UpdateWorkOrderFinishBatch(string WorkOrderNo, int Batch)
        {
            // Same background pattern as OnUpdateWorkOrderState: write the finished batch count,
            // then call UpdateWorkOrderSchedule once the write attempt ends.
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += new DoWorkEventHandler((send, args) =>
                    {
                        try
                        {
                            dboWorkOrder.UpdateWorkOrderFinishBatch(WorkOrderNo, Batch);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, LogType.ProductionProcess);
                        }
                    });
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((send, args) =>
                    {
                        // Runs even when the database write failed and was only logged in the
                        // worker.
                        UpdateWorkOrderSchedule();
                        bw.Dispose();
                    });
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }

        /// <summary>
        /// 添加报警记录
        /// </summary>
        /// <param name="AlarmModel">报警Model</param>
        protected void AddMachineAlarm(ControllerModel.SysAlarmModel AlarmModel)
        {
            // Fire-and-forget alarm insert. Failures are only logged under ProductionProcess and
            // are never reported to the caller.
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += new DoWorkEventHandler((send, args) =>
                    {
                        try
                        {
                            dboSysAlarmLog.AddAlarmLog(AlarmModel);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, LogType.ProductionProcess);
                        }
                    });
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((send, args) =>
                    {
                        bw.Dispose();
                    });
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.ProductionProcess);
            }
        }
        private void GetAppConfigList()
        {
            try
            {
                // Reloads all configuration rows returned by GetAppConfig for the empty-string
                // argument and rebuilds the cached list.
                DataTable dt = dboAppConfig.GetAppConfig("");
                // The old list is replaced before rows are read, so if an error occurs the cache
                // holds only the rows parsed so far, or none.
                MachineAttribute.AppConfigList = new List<ControllerModel.AppConfigModel>();
                ControllerModel.AppConfigModel AppConfigModel;
                foreach (DataRow dr in dt.Rows)
                {
                    AppConfigModel = new ControllerModel.AppConfigModel();
                    // int.Parse throws on a null or non-numeric id; that is caught below and stops
                    // the loop at that row.
                    AppConfigModel.id = int.Parse(dr["id"].ToString());
                    AppConfigModel.GroupCode = dr["GroupCode"].ToString();
                    AppConfigModel.ConfigItem = dr["ConfigItem"].ToString();
                    AppConfigModel.ConfigTitle = dr["ConfigTitle"].ToString();
                    AppConfigModel.ConfigValue = dr["ConfigValue"].ToString();
                    AppConfigModel.SerialNumber = dr["SerialNumber"].ToString();
                    AppConfigModel.LanguageWordCode = dr["LanguageWordCode"].ToString();
                    MachineAttribute.AppConfigList.Add(AppConfigModel);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.ProductionProcess);
            }
        }

        #endregion 公共方法

        #region PList事件
        /// <summary>
        ///  监听 插入工单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListWorkOrders_OnInsert(object sender, NListEventArgs<WorkOrderModel> e)
        {

        }
        //清空工单列表时触发
        private void ListWorkOrders_OnDeleteALL(object sender, EventArgs e)
        {
            // Restart, MixerReset and the display update share one try block, so an exception in
            // Restart or MixerReset skips clearing the real-time order display.
            try
            {
                // Restart and MixerReset only run when the list is really empty after the delete. The real-time
                // order display is cleared every time.
                if (listWorkOrders.Count == 0)
                {
                    Restart(true);
                    MixerReset();
                }
                UpdateRealTimeWorkOrder(null);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }
        //工单列表清空时处罚
        private void ListWorkOrders_OnClear(object sender, EventArgs e)
        {
            // Unlike the delete-all handler, clearing only blanks the real-time order display and
            // does not restart the machine or reset the mixer.
            try
            {
                UpdateRealTimeWorkOrder(null);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }
        #endregion PList事件



        #region 虚方法  密炼机启动、重开 投药排料、停机

        /// <summary>
        /// 密炼机启动
        /// </summary>
        public virtual void MixerStart()
        {
        }
        /// <summary>
        /// 密炼机重开
        /// </summary>
        public virtual void MixerReset()
        {
        }

        /// <summary>
        /// 触发换料按键，主称排料
        /// </summary>
        protected virtual void ProcessHostDischarge()
        {
            // The base implementation does nothing; derived machines override it to run the
            // main-scale discharge.
            try
            {
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }
        /// <summary>
        /// 配方上可能有多种称类型，如主称、小料1、小料2，踩触发排料开关时，要判断当前这个组合的主小料是否可以进行放料
        /// 主称进行换料触发放料时，判断需要排料的主称是否可以排料；如果主称是小料中打包称的添加料，小料也参与换料排料。
        /// 小料进行换料触发时，需要判断小料排料和配方中与主称搭配的小料的，两个称是否可以放料。
        /// </summary>
        /// <returns></returns>
        protected virtual bool HostReadyDischargeJudge(bool SectionDischargeRemoteCall, bool RemoteCall)
        {
            // The base class allows discharge unconditionally and ignores both flags; overrides
            // apply the real readiness rules.
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
                return false;
            }
        }
        /// <summary>
        /// 首先判断当前有没有密炼机在叫主称的任意一段称量配料
        /// </summary>
        protected virtual void OnMixerCallHost()
        {
            try
            {
                // Reacts only in remote mode, and checks readiness for the first configured line
                // only.
                if (SystemState.Remote)
                {
                    // arrLog is a shared field that each log step replaces with a fresh
                    // one-message list before writing it.
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机叫主磅信号，主磅远端");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.Process, "Process");
                    // Both flags are passed as true to mark this as a remote call from the mixer;
                    // discharge runs only if the judge returns true.
                    bool blready = ButtonDischargeJudge(MachineAttribute.Lines[0], true, true);
                    if (blready)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("可以排料,执行排料");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.Process, "Process");
                        DischargeRun();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("没有段可以排料");
                        Log.GetIns().WriteReadmeLog(arrLog, LogType.Process, "Process");
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机叫主磅信号，主磅本地端");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }
        #endregion 虚方法  密炼机启动、重开 投药排料、停机

        /// <summary>
        /// 获取当前工单
        /// </summary>
        /// <param name="WorkOrderNo">工单号</param>
        /// <param name="CurrentBatch">批次</param>
        public void GetCurrentWorkOrder(out string WorkOrderNo, out int CurrentBatch)
        {
            try
            {
                // The current order is the first one in list order whose state is InProduction. An
                // empty string and 0 mean that no order is in production or that the lookup
                // failed.
                var WorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrder != null)
                {
                    WorkOrderNo = WorkOrder.WorkOrderNo;
                    CurrentBatch = WorkOrder.CurrentBatch;
                }
                else
                {
                    WorkOrderNo = "";
                    CurrentBatch = 0;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
                WorkOrderNo = "";
                CurrentBatch = 0;
            }
        }
        /// <summary>
        /// 更改配方目标批次
        /// </summary>
        /// <param name="WorkOrderEnd">工单是否完成</param>
        /// <param name="EndBatch">完成批次</param>
        /// <returns></returns>
        public virtual int UpdateWorkOrderBatch(bool WorkOrderEnd, int EndBatch = 0)
        {
            try
            {
                // Only the first in-production order is changed; with none, the method returns 0
                // and changes nothing.
                var WorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (WorkOrder != null)
                {
                    int UpdateBatch = WorkOrder.CurrentBatch;
                    // Example: with CurrentBatch 7 and WorkOrderEnd true, EndBatch 10 gives 10 and
                    // EndBatch 5 gives 7, and Batch is set to that value. With WorkOrderEnd false,
                    // only the target becomes 7 and Batch keeps its old value.
                    if (WorkOrderEnd)
                    {
                        if (EndBatch > WorkOrder.CurrentBatch)
                        {
                            UpdateBatch = EndBatch;
                        }
                        WorkOrder.Batch = UpdateBatch;
                    }
                    WorkOrder.TargetBatch = UpdateBatch;
                    // CurrentWorkOrder.Batch is set to the new value whenever the numbers match,
                    // even when WorkOrderEnd is false. If CurrentWorkOrder is null, the exception
                    // is caught and 0 is returned, after TargetBatch has already changed.
                    if (CurrentWorkOrder.WorkOrderNo == WorkOrder.WorkOrderNo)
                    {
                        CurrentWorkOrder.Batch = UpdateBatch;
                    }
                    // Only ScaleFormulaModels are updated; small-scale models and section models
                    // keep the batch values they were loaded with.
                    if (WorkOrder.ScaleFormulaModels != null)
                    {
                        WorkOrder.ScaleFormulaModels.ForEach(fb => fb.Batch = UpdateBatch);
                        WorkOrder.ScaleFormulaModels.ForEach(fb => fb.TargetBatch = UpdateBatch);
                    }
                    return UpdateBatch;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
                return 0;
            }
        }

        /// <summary>
        /// 修改工单批次
        /// </summary>
        /// <param name="WorkOrder"></param>
        /// <param name="Batch"></param>
        public void UpdateWorkOrder(string WorkOrder, int Batch)
        {
            try
            {
                // Runs synchronously on the caller's thread, unlike the BackgroundWorker helpers,
                // and changes only the database, not listWorkOrders.
                dboWorkOrder.UpdateWorkOrderTargetBatchNum(WorkOrder, Batch);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.ProductionProcess);
            }
        }
    }
}
