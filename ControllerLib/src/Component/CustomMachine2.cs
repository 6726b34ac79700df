/*
 * Loads production work orders from the database, reshapes each order's flat formula rows into a
 * tree of scale formulas, sections and material details, and drives one material sub scale from
 * the order currently marked InProduction. The constructor builds the data-access objects, fills
 * the schedule list, creates the sub scale and hooks its alarm and formula-request events, then
 * resets scale properties and loads application settings. SystemStart fetches orders, marks them
 * InProduction, copies the active formula into CurrentWorkOrder and calls MixerStart.
 * Scale_OnSendFormula and SubScaleFormulaWrite deep-copy a section into the sub scale and write
 * it. Database writes for state, completions and alarms run on background workers, and several of
 * them refresh ScheduleModels afterwards under the shared MachineAttribute.ListLock.
 */
using MQTTClass;
using ControllerLib.Business.Component;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerDAL;
using ControllerModel;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Log = Common.Log;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 客户机组件类
    /// </summary>
    public class CustomMachine2
    {
        /// <summary>
        /// This class only reads it, in OnManualShow, where it is handed unchanged to ManualWinShow
        /// subscribers.
        /// </summary>
        public IOpcuaConfig OpcuaConfig;

        /// <summary>
        /// 声明一个ArrayList对象。用于存放当前日志信息流
        /// </summary>
        protected ArrayList arrLog;

        /// <summary>
        /// 系统参数列表
        /// </summary>
        private Dictionary<string, string> systemConfig;

        private Thread threadControl;

        #region 数据层 对象声明
        /// <summary>
        /// 工单表
        /// </summary>
        protected WorkOrder dboWorkOrder;
        /// <summary>
        /// 筒仓物料表
        /// </summary>
        protected BucketStock dboBucketStock;
        /// <summary>
        /// 称量记录表
        /// </summary>
        protected WeighingRecord dboWeighingRecord;
        /// <summary>
        /// 系统报警日志
        /// </summary>
        protected SysAlarmLog dboSysAlarmLog;
        /// <summary>
        /// 基础参数设置
        /// </summary>
        protected D_AppConfig dboAppConfig;
        /// <summary>
        /// 公共方法
        /// </summary>
        protected D_Common dboCommon;
        #endregion


        #region ProPerty

        /// <summary>
        /// 工单列表信息
        /// </summary>
        protected PList<WorkOrderModel> listWorkOrders
        {
            // Filled by GetWorkOrder. Every lookup in this class treats the first entry whose
            // WorkOrderProductionEnum is InProduction as the active order, so the order of entries
            // matters when several are in production. The constructor wires its insert, delete-all
            // and clear events.
            get;
            set;
        }

        /// <summary>
        /// 工单列表信息
        /// </summary>
        public AsyncObservableCollection<WorkOrderModel> ScheduleModels { get; }

        /// <summary>
        /// 工单对象 当前批次
        /// </summary>
        public WorkOrderModel CurrentWorkOrder
        {
            // Created once in the constructor with an empty FormulaDetailModels collection.
            // RefreshCurrentBatchFormula and UpdateWorkOrderBatch change it in place and never
            // replace it, so a RefreshWorkOrder subscriber holding the reference keeps seeing the
            // same instance.
            get;
            set;
        }

        /// <summary>
        /// 报警语言
        /// </summary>
        protected Dictionary<int, Dictionary<string, string>> AlarmLanguage
        {
            get;
            set;
        }

        /// <summary>
        /// 报警信息
        /// </summary>
        public AlarmNotify AlarmMsg { get; }

        /// <summary>
        /// 开炼机信息
        /// </summary>
        public MixerEx2 MixerMachine
        {
            // Not created in this class, yet SystemStart reads MixerMachine.MixerProperty and the
            // formula-sending methods read MixerMachine.CurrentWorkOrder. It must therefore be
            // assigned before either is called, or those calls throw and only log the error.
            get;
            set;
        }

        /// <summary>
        /// 添加物料秤
        /// </summary>
        public SubScaleEx SubScale
        {
            // Built in the constructor. Its OnAlarm and OnSendFormula events are routed to
            // Scale_OnAlarm and Scale_OnSendFormula, and every formula write in this class goes to
            // this single scale.
            get;
            set;
        }

        #endregion

        #region Invoke

        /// <summary>
        /// 刷新当前工单信息
        /// </summary>
        public event CurrentWorkOrderChangeEventArgs RefreshWorkOrder;

        /// <summary>
        /// 打开机械手手动操作
        /// </summary>
        public event ManualWinEventArgs ManualWinShow;


        #endregion

        /// <summary>
        /// Turns the rows of the first DataTable of a query result into FormulaDetailModel objects.
        /// GetWorkOrder and UpdateFormulaDetail both use this shared instance.
        /// </summary>
        ConvertHelper<FormulaDetailModel> chFormulaDetailModel = new ConvertHelper<FormulaDetailModel>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="systemConfig">系统参数</param>
        /// <param name="OpcServers">Opc参数</param>
        /// <param name="AlarmLanguage">报警语言</param>
        /// <param name="LanguageDic">字符串语言</param>
        public CustomMachine2(Dictionary<string, string> systemConfig, List<Server> OpcServers, Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic)
        {
            // The whole setup sits in one try block. If a step throws, the error is logged, the
            // remaining steps are skipped, and later members such as SubScale can stay null for
            // the life of the object.
            try
            {
                this.systemConfig = systemConfig;

                // The handlers are attached before anything is loaded. The Clear inside
                // GetWorkOrder therefore raises OnClear, which pushes a null work order to
                // RefreshWorkOrder subscribers.
                listWorkOrders = new PList<WorkOrderModel>();
                listWorkOrders.OnDeleteALL += new EventHandler(ListWorkOrders_OnDeleteALL);
                listWorkOrders.OnInsert += new EventHandler<NListEventArgs<WorkOrderModel>>(ListWorkOrders_OnInsert);
                listWorkOrders.OnClear += new EventHandler(ListWorkOrders_OnClear);

                // Starting with an empty detail collection lets RefreshCurrentBatchFormula call
                // Clear without first checking for null.
                CurrentWorkOrder = new WorkOrderModel();
                CurrentWorkOrder.FormulaDetailModels = new AsyncObservableCollection<FormulaDetailModel>();


                this.AlarmLanguage = AlarmLanguage;
                // AlarmNotify receives the same alarm-language dictionary and system configuration
                // that this class keeps.
                AlarmMsg = new AlarmNotify(AlarmLanguage, systemConfig);

                ScheduleModels = new AsyncObservableCollection<WorkOrderModel>();


                #region Model 层 构造
                // Both keys must be present. The connstring value is used as a format string, with
                // DBIP as argument 0 and 15 as argument 1. Each data object receives its own copy
                // of the result.
                if (systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP"))
                {
                    dboWorkOrder = new WorkOrder(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboWeighingRecord = new WeighingRecord(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboSysAlarmLog = new SysAlarmLog(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboAppConfig = new D_AppConfig(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboCommon = new D_Common(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                    dboBucketStock = new BucketStock(string.Format(systemConfig["connstring"], systemConfig["DBIP"], 15));
                }
                else
                {
                    // When either key is missing, each data object uses its parameterless
                    // constructor.
                    dboWorkOrder = new WorkOrder();
                    dboWeighingRecord = new WeighingRecord();
                    dboSysAlarmLog = new SysAlarmLog();
                    dboAppConfig = new D_AppConfig();
                    dboCommon = new D_Common();
                    dboBucketStock = new BucketStock();
                }

                #endregion

                // The schedule is loaded here, after the data objects exist, because
                // UpdateWorkOrderSchedule queries through dboWorkOrder.
                UpdateWorkOrderSchedule();
                #region 添加物料秤
                // Picks the server whose CommType matches MachineAttribute.CommType and whose Num
                // equals the SubScale enum value. If no entry matches, FirstOrDefault gives null
                // and that null is passed on to OpcuaConfig and SubScaleEx.
                Server oScaleAdd = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == (int)OpcServerEnum.SubScale).FirstOrDefault();
                IOpcuaConfig opcuaScaleAdd = new OpcuaConfig(oScaleAdd);
                // The sub scale is given a ScaleAttribute of type HostScale together with the
                // language dictionary.
                SubScale = new SubScaleEx(systemConfig, new ScaleAttribute() { ScaleType = ScaleTypeEnum.HostScale }, opcuaScaleAdd, oScaleAdd, LanguageDic);
                SubScale.OnAlarm += Scale_OnAlarm;
                SubScale.OnSendFormula += Scale_OnSendFormula;
                #endregion

                // Must run after SubScale exists, because SubScalePropertyClear writes through
                // SubScale.ScaleProperty.
                SystemReset();

                GetAppConfigList();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 根据 当前批次 加载 当前工单
        /// </summary>
        protected void RefreshCurrentBatchFormula()
        {
            // Copies the active order's header fields and flattens its scale, section and detail
            // tree into CurrentWorkOrder.FormulaDetailModels. RefreshWorkOrder subscribers are
            // then notified.
            try
            {
                // Clearing comes first. When no order is active, the details end up empty but the
                // header fields keep their previous values.
                CurrentWorkOrder.FormulaDetailModels.Clear();
                WorkOrderModel wo = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                // The copy runs only if at least one scale formula has a ScaleType ordered after
                // RubberScale in the enum. Otherwise only the clear and the notification below
                // happen.
                if (wo != null && wo.ScaleFormulaModels != null && wo.ScaleFormulaModels.Count(ft => ft.ScaleType > ScaleTypeEnum.RubberScale) > 0)
                {
                    CurrentWorkOrder.WorkOrderNo = wo.WorkOrderNo;
                    CurrentWorkOrder.FormulaNo = wo.FormulaNo;
                    CurrentWorkOrder.FormulaName = wo.FormulaName;
                    CurrentWorkOrder.Batch = wo.Batch;
                    CurrentWorkOrder.CurrentBatch = wo.CurrentBatch;
                    CurrentWorkOrder.LineNo = wo.LineNo;
                    CurrentWorkOrder.SectionDischarges = wo.SectionDischarges;
                    foreach (ScaleFormulaModel sf in wo.ScaleFormulaModels)
                    {
                        // Once the copy runs, every scale except RubberScale contributes,
                        // including types ordered before it. The Count test above decides only
                        // whether the copy happens at all.
                        if (sf.ScaleType != ScaleTypeEnum.RubberScale)
                        {
                            if (sf.SectionFormulaModels != null)
                            {
                                foreach (SectionFormulaModel sfm in sf.SectionFormulaModels)
                                {
                                    if (sfm.FormulaDetailModels != null)
                                    {
                                        foreach (FormulaDetailModel fd in sfm.FormulaDetailModels)
                                        {
                                            // Only the listed fields are carried over. ScaleNo
                                            // comes from the parent scale's enum value and Section
                                            // from the parent section, not from the detail row.
                                            // For example, a detail in section 2 of scale value 3
                                            // yields ScaleNo 3 and Section 2.
                                            CurrentWorkOrder.FormulaDetailModels.Add(new FormulaDetailModel()
                                            {
                                                Sequence = fd.Sequence,
                                                WorkOrderNo = wo.WorkOrderNo,
                                                CurrentBatch = wo.CurrentBatch,
                                                ScaleNo = (int)sf.ScaleType,
                                                Section = sfm.Section,
                                                MaterialNo = fd.MaterialNo,
                                                MaterialName = fd.MaterialName,
                                                SetValue = fd.SetValue,
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The schedule is reloaded only when details were copied.
                    UpdateWorkOrderSchedule();
                }
                // Subscribers receive CurrentWorkOrder on both paths, either filled or with
                // emptied details.
                UpdateRealTimeWorkOrder(CurrentWorkOrder);

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 工单全部下料完成
        /// </summary>
        /// <param name="HostScale">主磅秤秤抢动作</param>
        /// <param name="WorkOrderNo">工单号</param>
        public virtual void WorkOrderEnd(bool HostScale, string WorkOrderNo)
        {
            try
            {
                // Removes every entry with a matching WorkOrderNo; an unknown number leaves the
                // list unchanged. The method is virtual so derived machines can add steps around
                // the removal.
                listWorkOrders.RemoveAll(w => w.WorkOrderNo == WorkOrderNo);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 系统启动方法
        /// </summary>
        public void SystemStart()
        {
            // Each stage is written to the Station readme log, so the log shows how far a start
            // attempt got.
            try
            {
                #region 日志信息记录
                arrLog = new ArrayList();
                arrLog.Add("执行系统启动前");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Station");
                #endregion
                // Loading works as a re-entry guard. It is set before the orders are fetched, and
                // a call made while it is true only logs. This method clears it only on the
                // failure branch below; a successful start leaves it true.
                if (!MixerMachine.MixerProperty.Loading)
                {
                    MixerMachine.MixerProperty.Loading = true;

                    #region 日志信息记录
                    arrLog = new ArrayList();
                    arrLog.Add("执行系统启动");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Station");
                    #endregion
                    // When MachineAttribute.Lines holds more than one line, GetWorkOrder returns
                    // true after clearing the list without querying. The Count check below then
                    // skips the start.
                    if (GetWorkOrder(MachineAttribute.Lines))
                    {
                        #region 日志信息记录
                        arrLog = new ArrayList();
                        arrLog.Add("生产工单获取成功");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Station");
                        #endregion
                        if (listWorkOrders.Count > 0)
                        {
                            // The state write uses only the first order's number, but every loaded
                            // order is then flagged InProduction. The flag must be set before
                            // RefreshCurrentBatchFormula, which searches for an InProduction
                            // order.
                            OnUpdateWorkOrderState(listWorkOrders[0].WorkOrderNo, (int)WorkOrderStatus.Produce);
                            listWorkOrders.ForEach(ps => ps.WorkOrderProductionEnum = WorkOrderProductionEnum.InProduction);
                            RefreshCurrentBatchFormula();

                            // MixerStart is empty here. Derived classes override it to start the
                            // machine once the formula is in place.
                            MixerStart();
                        }
                    }
                    else
                    {
                        #region 日志信息记录
                        arrLog = new ArrayList();
                        arrLog.Add("系统启动失败");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Station");
                        #endregion
                        // Clearing the guard lets a later SystemStart call try again.
                        MixerMachine.MixerProperty.Loading = false;
                    }
                }
                else
                {
                    /// [秒开]本次启动操作太过频繁，不予于执行
                    arrLog = new ArrayList();
                    arrLog.Add("未执行系统启动");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Station");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }


        /// <summary>
        /// 切换语言
        /// </summary>
        public virtual void ChangeLanguage()
        {
            try
            {
                // AlarmMsg is assigned in the constructor, so it can be null only if the
                // constructor failed before that point.
                if (AlarmMsg != null)
                {
                    AlarmMsg.ChangeLanguage();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 获取工单信息(最多一个)
        /// </summary>
        /// <param name="Lines">产线 工单列表</param>
        /// <param name="isInit">是否是初始化读取工单</param>
        /// <returns>返回工单是否存在</returns>
        private bool GetWorkOrder(string[] Lines, bool isInit = true)
        {
            // Rebuilds the list of orders from one query result. Rows are grouped into orders,
            // each order into scale formulas, and each scale formula into sections ordered by
            // section number. The result is true only if at least one order has a row on ScaleNo 1
            // to 4.
            bool isOrder = false;
            try
            {
                // Clearing raises OnClear, so subscribers receive a null order before the new
                // orders load.
                if (isInit)
                    listWorkOrders.Clear();

                // This checks the line count in MachineAttribute.Lines, not the Lines argument.
                // With more than one line and isInit set, it returns true with an empty list and
                // no database read.
                if (MachineAttribute.Lines.Count() > 1 && isInit)
                {
                    return true;
                }

                DataSet dsWorkOrder = dboWorkOrder.GetWorkOrder(Lines, MachineAttribute.MachineID);
                if (dsWorkOrder != null && dsWorkOrder.Tables.Count > 0)
                {
                    // Only the first table of the result is used.
                    List<FormulaDetailModel> listFormulaDetailModel = chFormulaDetailModel.ConvertToList(dsWorkOrder.Tables[0]);
                    // Rows that share all seven key values form one work order. For example, rows
                    // for one order spread over scales 1 and 2 fall into a single group and are
                    // split by scale below.
                    var WorkOrders = listFormulaDetailModel.GroupBy(lw => new { lw.LineNo, lw.BU_Code, lw.WorkOrderNo, lw.Batch, lw.CurrentBatch, lw.FormulaNo, lw.FormulaName });

                    foreach (var workorders in WorkOrders)
                    {
                        WorkOrderModel ModelWorkOrder = new WorkOrderModel();

                        ModelWorkOrder.ScaleFormulaModels = new List<ScaleFormulaModel>();
                        ModelWorkOrder.SmallFormulaModels = new List<ScaleFormulaModel>();
                        ModelWorkOrder.SectionDischarges = new List<SectionDischargeModel>();

                        ModelWorkOrder.BU_Code = workorders.Key.BU_Code;
                        ModelWorkOrder.LineNo = workorders.Key.LineNo;
                        ModelWorkOrder.WorkOrderNo = workorders.Key.WorkOrderNo;
                        ModelWorkOrder.FormulaNo = workorders.Key.FormulaNo;
                        ModelWorkOrder.FormulaName = workorders.Key.FormulaName;
                        ModelWorkOrder.TargetBatch = workorders.Key.Batch;
                        ModelWorkOrder.Batch = workorders.Key.Batch;
                        ModelWorkOrder.CurrentBatch = workorders.Key.CurrentBatch;
                        // The order is added before its scale formulas are built. The list holds
                        // the same object, so the later additions appear in the listed order too.
                        // The OnInsert handler is empty.
                        listWorkOrders.Add(ModelWorkOrder);
                        //添加物料配方 筒仓配方
                        var Scales = workorders.ToList().GroupBy(ft => new { ft.ScaleNo });
                        foreach (var scales in Scales)
                        {
                            ScaleFormulaModel ModelScaleFormula = new ScaleFormulaModel();
                            ModelScaleFormula.Batch = ModelWorkOrder.Batch;
                            ModelScaleFormula.CurrentBatch = ModelWorkOrder.CurrentBatch;
                            ModelScaleFormula.TargetBatch = ModelWorkOrder.TargetBatch;
                            // The raw ScaleNo is cast straight to ScaleTypeEnum, so the database
                            // numbering must match the enum values.
                            ModelScaleFormula.ScaleType = (ScaleTypeEnum)scales.Key.ScaleNo;
                            ModelScaleFormula.SectionFormulaModels = new List<SectionFormulaModel>();
                            ModelScaleFormula.SmallFormulaDetailModels = new List<FormulaDetailModel>();

                            // Sections are keyed by both Section and Interval. The same section
                            // number with two intervals becomes two SectionFormulaModels, placed
                            // next to each other by the ascending Section order.
                            var Sections = scales.ToList().GroupBy(se => new { se.Section, se.Interval });

                            foreach (var sections in Sections.OrderBy(se => se.Key.Section))
                            {
                                SectionFormulaModel ModelSectionFormula = new SectionFormulaModel();

                                ModelSectionFormula.WorkOrderNo = ModelWorkOrder.WorkOrderNo;
                                ModelSectionFormula.FormulaNo = ModelWorkOrder.FormulaNo;
                                ModelSectionFormula.FormulaName = ModelWorkOrder.FormulaName;
                                ModelSectionFormula.Batch = ModelWorkOrder.Batch;
                                ModelSectionFormula.CurrentBatch = ModelWorkOrder.CurrentBatch;
                                ModelSectionFormula.Section = sections.Key.Section;
                                ModelSectionFormula.Interval = sections.Key.Interval;
                                ModelSectionFormula.FormulaDetailModels = new List<FormulaDetailModel>();

                                foreach (FormulaDetailModel model in sections.ToList())
                                {
                                    FormulaDetailModel FormulaDetailModel = new FormulaDetailModel();
                                    FormulaDetailModel.MaterialNo = model.MaterialNo;
                                    FormulaDetailModel.MaterialName = model.MaterialName;
                                    FormulaDetailModel.MaterialType = model.MaterialType;
                                    FormulaDetailModel.AreaNo = model.AreaNo;
                                    FormulaDetailModel.BarrelNo = model.BarrelNo;
                                    FormulaDetailModel.Batch = model.Batch;
                                    FormulaDetailModel.ConduitNo = model.ConduitNo;
                                    FormulaDetailModel.ChannelNo = model.ChannelNo;
                                    FormulaDetailModel.CurrentBatch = model.CurrentBatch;
                                    FormulaDetailModel.ScaleNo = model.ScaleNo;
                                    FormulaDetailModel.LineNo = model.LineNo;
                                    FormulaDetailModel.Section = model.Section;
                                    FormulaDetailModel.SetValue = model.SetValue;
                                    // Offsets from the database become absolute weights: Speed,
                                    // Drop, StopValue, OverproofDown and Inch are SetValue minus
                                    // the offset, clamped at 0. For example, SetValue 10 with
                                    // Speed 2 gives 8, while Speed 12 gives 0. OverproofUp is
                                    // SetValue plus its offset, with no clamp.
                                    FormulaDetailModel.Speed = model.SetValue - model.Speed > 0 ? model.SetValue - model.Speed : 0;
                                    FormulaDetailModel.Drop = model.SetValue - model.Drop > 0 ? model.SetValue - model.Drop : 0;
                                    FormulaDetailModel.StopValue = model.SetValue - model.StopValue > 0 ? model.SetValue - model.StopValue : 0;
                                    FormulaDetailModel.OverproofUp = model.SetValue + model.OverproofUp;
                                    FormulaDetailModel.OverproofDown = model.SetValue - model.OverproofDown > 0 ? model.SetValue - model.OverproofDown : 0;
                                    FormulaDetailModel.Inch = model.SetValue - model.Inch > 0 ? model.SetValue - model.Inch : 0;
                                    FormulaDetailModel.WorkOrderNo = model.WorkOrderNo;
                                    FormulaDetailModel.Sequence = model.Sequence;
                                    FormulaDetailModel.BucketNo = model.BucketNo;
                                    FormulaDetailModel.BucketGroupNo = model.BucketGroupNo;
                                    ModelSectionFormula.FormulaDetailModels.Add(FormulaDetailModel);
                                    // On Small_01 and Small_02 the same detail object is also
                                    // added to the scale's flat SmallFormulaDetailModels list.
                                    if (ModelScaleFormula.ScaleType == ScaleTypeEnum.Small_01 || ModelScaleFormula.ScaleType == ScaleTypeEnum.Small_02)
                                    {
                                        ModelScaleFormula.SmallFormulaDetailModels.Add(FormulaDetailModel);
                                    }
                                }
                                ModelScaleFormula.SectionFormulaModels.Add(ModelSectionFormula);
                            }


                            // Small scale formulas go only to SmallFormulaModels.
                            // RefreshCurrentBatchFormula, UpdateFormulaDetail, Scale_OnSendFormula
                            // and SubScaleFormulaWrite read ScaleFormulaModels and never see them.
                            if (ModelScaleFormula.ScaleType == ScaleTypeEnum.Small_01 || ModelScaleFormula.ScaleType == ScaleTypeEnum.Small_02)
                            {
                                ModelWorkOrder.SmallFormulaModels.Add(ModelScaleFormula);
                            }
                            else
                            {
                                ModelWorkOrder.ScaleFormulaModels.Add(ModelScaleFormula);
                            }
                        }
                        // Section discharge tracking is built, and the method reports success,
                        // only for orders with a row on ScaleNo 1 to 4. An order without such rows
                        // is still in listWorkOrders but does not make the result true.
                        if (workorders.ToList().Where(sn => sn.ScaleNo > 0 && sn.ScaleNo < 5).ToList().Count() > 0)
                        {
                            // The discharge sections include every row with ScaleNo above 0, not
                            // only 1 to 4. For example, section 1 with rows on scales 2 and 6
                            // yields one SectionDischargeModel holding two ScaleDischargeModels.
                            var Sections = workorders.ToList().Where(sn => sn.ScaleNo > 0).GroupBy(ft => new { ft.Section });
                            foreach (var sections in Sections.OrderBy(k => k.Key.Section))
                            {
                                var scale = sections.GroupBy(ft => new { ft.ScaleNo });
                                ModelWorkOrder.SectionDischarges.Add(new SectionDischargeModel()
                                {
                                    WorkOrderNo = ModelWorkOrder.WorkOrderNo,
                                    Batch = ModelWorkOrder.Batch,
                                    CurrentBatch = ModelWorkOrder.CurrentBatch,
                                    FormulaNo = ModelWorkOrder.FormulaNo,
                                    SectionDischargeStatus = SectionDischargeEnum.WaitingDischarge,
                                    Section = sections.Key.Section,
                                    ScaleDischarges = new List<ScaleDischargeModel>()
                                });
                                foreach (var itemScale in scale)
                                {
                                    // Last() is the SectionDischargeModel added just above, so
                                    // each scale entry attaches to its own section.
                                    ModelWorkOrder.SectionDischarges.Last().ScaleDischarges.Add(new ScaleDischargeModel()
                                    {
                                        ScaleType = (ScaleTypeEnum)itemScale.Key.ScaleNo
                                    });
                                }
                            }
                            // Once set, isOrder stays true for the rest of the loop, even if later
                            // orders do not qualify.
                            isOrder = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
            // If an exception stops the loop partway, the value reached so far is returned, so the
            // result can be true with a partly built list.
            return isOrder;
        }

        /// <summary>
        /// 添加工单
        /// </summary>
        /// <param name="strWorkOrderNO">工单号</param>
        public bool UpdateFormulaDetail(string strWorkOrderNO)
        {
            // Re-reads the threshold values for one loaded order and patches its existing detail
            // models in place. Details are matched by scale number, section number and material
            // number. SetValue and all other fields stay as they are.
            try
            {
                DataSet dsWorkOrder = dboWorkOrder.GetUpdateFormulaDetail(strWorkOrderNO, MachineAttribute.MachineID);
                if (dsWorkOrder != null && dsWorkOrder.Tables.Count > 0)
                {
                    List<FormulaDetailModel> listFormulaDetailModel = chFormulaDetailModel.ConvertToList(dsWorkOrder.Tables[0]);
                    // Each group is grouped by line, order and batch, but every group looks up the
                    // same strWorkOrderNO, so the group key only splits the rows.
                    var WorkOrders = listFormulaDetailModel.GroupBy(lw => new { lw.LineNo, lw.WorkOrderNo, lw.Batch, lw.CurrentBatch });
                    foreach (var workorders in WorkOrders)
                    {
                        WorkOrderModel ModelWorkOrder = listWorkOrders.Where(wo => wo.WorkOrderNo == strWorkOrderNO).FirstOrDefault();
                        // Returns false as soon as the order is not loaded or has no
                        // ScaleFormulaModels. A null or table-less query result falls through to
                        // true without any change.
                        if (ModelWorkOrder != null && ModelWorkOrder.ScaleFormulaModels != null)
                        {
                            //添加物料配方 筒仓配方
                            var Scales = workorders.ToList().GroupBy(ft => new { ft.ScaleNo });
                            foreach (var itemScale in Scales)
                            {
                                var Sections = itemScale.ToList().GroupBy(se => new { se.Section, se.Interval });
                                // Only ScaleFormulaModels are searched, so Small_01 and Small_02
                                // details are not patched.
                                foreach (ScaleFormulaModel scaleFormula in ModelWorkOrder.ScaleFormulaModels.Where(sn => (int)sn.ScaleType == itemScale.Key.ScaleNo))
                                {
                                    if (scaleFormula.SectionFormulaModels != null)
                                    {
                                        // Interval is part of the grouping key but not of the
                                        // match. Two intervals of one section both patch every
                                        // section model with that number, and the later group's
                                        // values win.
                                        foreach (var itemSection in Sections.OrderBy(se => se.Key.Section))
                                        {
                                            (scaleFormula.SectionFormulaModels.Where(ss => ss.Section == itemSection.Key.Section)).ToList().ForEach(sss =>
                                            {
                                                if (sss != null && sss.FormulaDetailModels != null)
                                                {
                                                    foreach (FormulaDetailModel FormulaDetailModel in sss.FormulaDetailModels)
                                                    {
                                                        foreach (FormulaDetailModel model in itemSection.ToList())
                                                        {
                                                            // The arithmetic is the same as in GetWorkOrder.
                                                            // When a material appears more than once in the
                                                            // incoming rows, the last matching row decides the
                                                            // values.
                                                            if (FormulaDetailModel.MaterialNo == model.MaterialNo)
                                                            {
                                                                FormulaDetailModel.Speed = model.SetValue - model.Speed > 0 ? model.SetValue - model.Speed : 0;
                                                                FormulaDetailModel.Drop = model.SetValue - model.Drop > 0 ? model.SetValue - model.Drop : 0;
                                                                FormulaDetailModel.StopValue = model.SetValue - model.StopValue > 0 ? model.SetValue - model.StopValue : 0;
                                                                FormulaDetailModel.OverproofUp = model.SetValue + model.OverproofUp;
                                                                FormulaDetailModel.OverproofDown = model.SetValue - model.OverproofDown > 0 ? model.SetValue - model.OverproofDown : 0;
                                                                FormulaDetailModel.Inch = model.SetValue - model.Inch > 0 ? model.SetValue - model.Inch : 0;
                                                            }
                                                        }
                                                    }
                                                }
                                            });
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

                return true;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
                return false;
            }
        }

        #region 更新数据库方法
        /// <summary>
        /// 更新工单状态
        /// </summary>
        /// <param name="WorkOrderNo">工单号</param>
        /// <param name="OrderState">更新状态</param>
        protected void OnUpdateWorkOrderState(string WorkOrderNo, int OrderState)
        {
            try
            {
                // The database write runs on a thread-pool thread, and DoWork catches and logs its
                // own errors as DataBase entries. RunWorkerCompleted is raised through the
                // synchronization context captured when the work starts, which is where the
                // schedule reload happens.
                using (BackgroundWorker work = new BackgroundWorker())
                {
                    work.DoWork += delegate (object send, DoWorkEventArgs args)
                    {
                        try
                        {
                            dboWorkOrder.UpdateWorkOrderState(WorkOrderNo, OrderState);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.DataBase);
                        }
                    };
                    work.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args)
                    {
                        UpdateWorkOrderSchedule();
                        work.Dispose();
                    };
                    // RunWorkerAsync returns at once. Callers continue before the state is
                    // written, and the schedule reload follows the write whether or not it
                    // succeeded.
                    work.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 更新工单 完成数量
        /// </summary>
        /// <param name="workOrderCompletionModel">工单完成信息</param>
        protected void AddWorkOrderCompletion(WorkOrderCompletionModel workOrderCompletionModel)
        {
            try
            {
                // Same background pattern as OnUpdateWorkOrderState, but completion only disposes
                // the worker and does not reload the schedule.
                using (BackgroundWorker work = new BackgroundWorker())
                {
                    work.DoWork += delegate (object send, DoWorkEventArgs args)
                    {
                        try
                        {
                            dboWeighingRecord.AddWorkOrderCompletion(workOrderCompletionModel);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.DataBase);
                        }
                    };
                    work.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args)
                    {
                        work.Dispose();
                    };
                    work.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 更新工单 完成数量
        /// </summary>
        /// <param name="WorkOrderNo">工单号</param>
        /// <param name="Batch">批次编号</param>
        protected void UpdateWorkOrderFinishBatch(string WorkOrderNo, int Batch)
        {
            try
            {
                // Writes the finished batch count in the background, then reloads the schedule so
                // ScheduleModels shows the database's new counts.
                using (BackgroundWorker work = new BackgroundWorker())
                {
                    work.DoWork += delegate (object send, DoWorkEventArgs args)
                    {
                        try
                        {
                            dboWorkOrder.UpdateWorkOrderFinishBatch(WorkOrderNo, Batch);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.DataBase);
                        }
                    };
                    work.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args)
                    {
                        UpdateWorkOrderSchedule();
                        work.Dispose();
                    };
                    work.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 写入生产报警信息
        /// </summary>
        /// <param name="AlarmModel"></param> 
        protected void AddMachineAlarm(SysAlarmModel AlarmModel)
        {
            try
            {
                // The alarm row is written in the background, so Scale_OnAlarm returns without
                // waiting on the database.
                using (BackgroundWorker work = new BackgroundWorker())
                {
                    work.DoWork += delegate (object send, DoWorkEventArgs args)
                    {
                        try
                        {
                            dboSysAlarmLog.AddAlarmLog(AlarmModel);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.DataBase);
                        }
                    };
                    work.RunWorkerCompleted += delegate (object send, RunWorkerCompletedEventArgs args)
                    {
                        work.Dispose();
                    };
                    work.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DataBase);
            }
        }
        #endregion


        /// <summary>
        /// 加载系统参数
        /// </summary>
        private void GetAppConfigList()
        {
            try
            {
                DataTable dt = dboAppConfig.GetAppConfig("");
                // The static list is replaced before any row is read. If a row fails, for example
                // when int.Parse meets a non-numeric id, the list keeps only the rows read before
                // it and the error is logged.
                MachineAttribute.AppConfigList = new List<AppConfigModel>();

                foreach (DataRow dr in dt.Rows)
                {
                    AppConfigModel Model = new AppConfigModel();
                    Model.id = int.Parse(dr["id"].ToString());
                    Model.GroupCode = dr["GroupCode"].ToString();
                    Model.ConfigItem = dr["ConfigItem"].ToString();
                    Model.ConfigTitle = dr["ConfigTitle"].ToString();
                    Model.ConfigValue = dr["ConfigValue"].ToString();
                    Model.SerialNumber = dr["SerialNumber"].ToString();
                    Model.LanguageWordCode = dr["LanguageWordCode"].ToString();
                    MachineAttribute.AppConfigList.Add(Model);
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DataBase);
            }
        }

        #region listWorkOrders_Event
        /// <summary>
        /// 工单表 添加事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListWorkOrders_OnInsert(object sender, NListEventArgs<WorkOrderModel> e)
        {

        }

        /// <summary>
        /// 老的工单全部移除 事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListWorkOrders_OnDeleteALL(object sender, EventArgs e)
        {
            // The mixer and scale are reset only when the list is now empty. Subscribers are told
            // there is no current order in every case.
            try
            {
                if (listWorkOrders.Count == 0)
                {
                    /// 刷新系统属性
                    MixerReset();
                }
                UpdateRealTimeWorkOrder(null);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 工单列表 清空事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListWorkOrders_OnClear(object sender, EventArgs e)
        {
            try
            {
                // Pushes a null order so bound views drop the previous work order as soon as the
                // list is cleared.
                UpdateRealTimeWorkOrder(null);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }
        #endregion

        /// <summary>
        /// 开启系统
        /// </summary>
        public virtual void MixerStart()
        {

        }

        /// <summary>
        /// 控件属性 清除
        /// </summary>
        public virtual void MixerReset()
        {
            // Clears scale properties and queues a state write through SystemReset, then restarts
            // the sub scale. Derived classes can override this to reset more.
            try
            {
                /// 刷新系统属性
                SystemReset();
                SubScale.Restart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 系统属性刷新
        /// </summary>
        public void SystemReset()
        {
            try
            {
                // Queues a background state write that reloads the schedule when it completes. The
                // scale property clear below runs right away without waiting for that write.
                OnUpdateWorkOrderState("", 1);
                /// 物料秤属性
                SubScalePropertyClear();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 开炼机称量请求
        /// </summary>
        protected virtual void OnMixerCallHost()
        {
            try
            {
                // Logs the mixer's request and asks the sub scale to start weighing. The method is
                // virtual so derived machines can add checks first.
                arrLog = new ArrayList();
                arrLog.Add("密炼机叫主磅信号");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, "Mixer");
                SubScale.GetWeighing();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 开炼机请求工单结束
        /// </summary>
        public void MixerWorkOrderEnd()
        {
            // Only the sub scale's displayed properties are cleared. listWorkOrders and
            // CurrentWorkOrder are left as they are.
            try
            {
                /// 物料秤属性
                SubScalePropertyClear();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }


        /// <summary>
        /// 获取当前工单号
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        /// <param name="CurrentBatch"></param>
        public void GetCurrentWorkOrder(out string WorkOrderNo, out int CurrentBatch)
        {
            // Both out values are assigned on every path. With no InProduction order, or after an
            // exception, the caller gets an empty order number and batch 0.
            try
            {
                WorkOrderModel wo = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (wo != null)
                {
                    WorkOrderNo = wo.WorkOrderNo;
                    CurrentBatch = wo.CurrentBatch;
                }
                else
                {
                    WorkOrderNo = "";
                    CurrentBatch = 0;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
                WorkOrderNo = "";
                CurrentBatch = 0;
            }
        }

        /// <summary>
        /// 更新工单批次
        /// </summary>
        /// <param name="WorkOrderEnd">是否完成工单</param>
        /// <param name="EndBatch">完成批次</param>
        /// <returns>更新批次</returns>
        public virtual int UpdateWorkOrderBatch(bool WorkOrderEnd, int EndBatch = 0)
        {
            // Computes the batch count to store on the active order. When WorkOrderEnd is set, the
            // larger of CurrentBatch and EndBatch is used. For example, CurrentBatch 5 with
            // EndBatch 8 gives 8, and with EndBatch 3 gives 5. Without WorkOrderEnd, Batch is left
            // alone and TargetBatch becomes CurrentBatch.
            try
            {
                WorkOrderModel wo = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (wo != null)
                {
                    int UpdateBatch = wo.CurrentBatch;
                    if (WorkOrderEnd)
                    {
                        if (EndBatch > wo.CurrentBatch)
                        {
                            UpdateBatch = EndBatch;
                        }
                        wo.Batch = UpdateBatch;
                    }

                    wo.TargetBatch = UpdateBatch;
                    // CurrentWorkOrder is a separate object filled by RefreshCurrentBatchFormula,
                    // so it is updated only when it still holds this order's number.
                    if (CurrentWorkOrder.WorkOrderNo == wo.WorkOrderNo)
                    {
                        CurrentWorkOrder.Batch = UpdateBatch;
                    }

                    if (wo.ScaleFormulaModels != null)
                    {
                        // Only the scale formulas get the new batch values. Section models and
                        // SmallFormulaModels keep their own Batch.
                        wo.ScaleFormulaModels.ForEach(fb => fb.Batch = UpdateBatch);
                        wo.ScaleFormulaModels.ForEach(fb => fb.TargetBatch = UpdateBatch);
                    }

                    // Returns the stored value, or 0 when no order is active or an error was
                    // logged.
                    return UpdateBatch;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
                return 0;
            }

        }


        /// <summary>
        /// 更新工单数据库 目标批次
        /// </summary>
        /// <param name="WorkOrder">工单号</param>
        /// <param name="Batch">当前批次</param>
        public void UpdateWorkOrder(string WorkOrder, int Batch)
        {
            try
            {
                // Unlike the methods in the database region, this write runs synchronously on the
                // caller's thread.
                dboWorkOrder.UpdateWorkOrderTargetBatchNum(WorkOrder, Batch);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DataBase);
            }
        }


        /// <summary>
        /// Rebuilds ScheduleModels from the orders in the Produce state. The query runs outside the
        /// lock, and the clear and refill run inside the shared MachineAttribute.ListLock.
        /// </summary>
        public void UpdateWorkOrderSchedule()
        {
            try
            {
                DataTable dtWorkOrder = dboWorkOrder.GetWorkOrderList((int)WorkOrderStatus.Produce);
                lock (MachineAttribute.ListLock)
                {
                    ScheduleModels.Clear();

                    if (dtWorkOrder.Rows.Count > 0)
                    {
                        // SerialNo numbers the rows from 1 in the order the query returns them.
                        int i = 1;
                        foreach (DataRow dr in dtWorkOrder.Rows)
                        {
                            // Batch is read from TargetBatchNum and TargetBatch from BatchNum.
                            // Each numeric column becomes 0 when it holds DBNull, and the weights
                            // are parsed as double before conversion to decimal.
                            WorkOrderModel scheduleRow = new WorkOrderModel()
                            {
                                SerialNo = i.ToString(),
                                WorkOrderNo = dr["WorkOrderNo"].ToString(),
                                FormulaNo = dr["ProductNo"].ToString(),
                                Batch = dr["TargetBatchNum"] != DBNull.Value ? System.Convert.ToInt32(dr["TargetBatchNum"].ToString()) : 0,
                                TargetBatch = dr["BatchNum"] != DBNull.Value ? System.Convert.ToInt32(dr["BatchNum"].ToString()) : 0,
                                OrderState = dr["OrderState"] != DBNull.Value ? System.Convert.ToInt32(dr["OrderState"].ToString()) : 0,
                                OrderWeight = dr["OrderWeight"] != DBNull.Value ? (decimal)double.Parse(dr["OrderWeight"].ToString()) : 0,
                                FinishWeight = dr["FinishWeight"] != DBNull.Value ? (decimal)double.Parse(dr["FinishWeight"].ToString()) : 0,
                                LineNo = dr["LineID"].ToString(),
                            };
                            ScheduleModels.Add(scheduleRow);
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.DataBase);
            }
        }

        /// <summary>
        /// 在线用料
        /// </summary>
        /// <param name="WorkOrder"></param>
        private void UpdateRealTimeWorkOrder(WorkOrderModel WorkOrder)
        {
            try
            {
                // Does nothing when no handler is attached. An exception thrown by a subscriber is
                // logged here instead of reaching the caller.
                RefreshWorkOrder?.Invoke(WorkOrder);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        public void OnManualShow()
        {
            // Sends the OpcuaConfig field to whoever opens the manual window. Nothing is raised
            // when there is no subscriber.
            ManualWinShow?.Invoke(OpcuaConfig);
        }

        /// <summary>
        /// Signature for RefreshWorkOrder, whose argument is either CurrentWorkOrder or null when
        /// the list is cleared.
        /// </summary>
        public delegate void CurrentWorkOrderChangeEventArgs(WorkOrderModel CurrentWorkOrder);


        public delegate void ManualWinEventArgs(IOpcuaConfig OpcuaConfig);

        /// <summary>
        /// 添加物料秤报警返回
        /// </summary>
        /// <param name="AlarmItem"></param>
        private void Scale_OnAlarm(Item AlarmItem)
        {
            // Each alarm item from the sub scale updates AlarmMsg. A database row is written only
            // when the item's value is true, so a cleared alarm updates the display but writes no
            // row.
            try
            {
                SysAlarmModel AlarmModel = new SysAlarmModel();
                AlarmModel.AlarmGroup = AlarmItem.Name;
                AlarmModel.AlarmCode = AlarmItem.LanguageCode;
                AlarmModel.MachineID = MachineAttribute.MachineID;
                if (AlarmItem.Type == "1")
                {
                    // The work order and batch are filled here, before the alarm row is written
                    // below. The alarm state array is bound to the UI, so it is updated on the
                    // dispatcher thread and asynchronously.
                    if (SubScale.MeasuringSection != null)
                    {
                        AlarmModel.WorkOrderNo = SubScale.MeasuringSection.WorkOrderNo;
                        AlarmModel.Batch = SubScale.MeasuringSection.CurrentBatch;
                    }
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // ServerHandle is treated as 1-based. For example, handle 3 sets
                            // element 2, and only if the array has at least 3 entries.
                            if (SubScale.AlarmStateValues.Count() >= AlarmItem.ServerHandle)
                            {
                                SubScale.AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
                        }
                    }));
                }
                AlarmMsg.AlarmChange((int)OpcServerEnum.SubScale, AlarmItem);
                // The value is cast directly to bool. A non-bool value throws, and the catch below
                // logs it before any row is written.
                if ((bool)AlarmItem.Value)
                {
                    AddMachineAlarm(AlarmModel);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 物料秤下载配方
        /// </summary>
        /// <param name="ScaleProperty"></param>
        public void Scale_OnSendFormula(ScaleAttribute ScaleProperty)
        {
            try
            {
                // Picks the lowest-numbered section of the requesting scale that is still
                // WaitingMeasuring in the active order. If nothing fits at any level, a readme
                // entry is logged under the scale type's name.
                WorkOrderModel wo = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (wo != null && wo.ScaleFormulaModels != null)
                {
                    ScaleFormulaModel sf = wo.ScaleFormulaModels.Where(st => st.ScaleType == ScaleProperty.ScaleType).FirstOrDefault();
                    if (sf != null && sf.SectionFormulaModels != null)
                    {
                        SectionFormulaModel scs = sf.SectionFormulaModels.
                            Where(sc => sc.SectionProductionEnum == SectionProductionEnum.WaitingMeasuring).OrderBy(se => se.Section).FirstOrDefault();
                        if (scs != null)
                        {
                            // The batch numbers are written onto the section inside listWorkOrders
                            // itself. The scale then gets a deep copy, so later changes on the
                            // scale side do not flow back into the list.
                            scs.Batch = MixerMachine.CurrentWorkOrder.Batch;
                            scs.CurrentBatch = MixerMachine.CurrentWorkOrder.CurrentBatch;
                            SubScale.MeasuringSection = XMLConvert.DeepCopy<SectionFormulaModel>(scs);
                            // The scale shows the first detail's material and set value. A section
                            // with no details makes FirstOrDefault return null, the access throws,
                            // and the catch logs it before FormulaWrite runs.
                            SubScale.ScaleProperty.MaterialNo = scs.FormulaDetailModels.FirstOrDefault().MaterialNo;
                            SubScale.ScaleProperty.SetValue = (double)scs.FormulaDetailModels.FirstOrDefault().SetValue;
                            if (SubScale != null)
                            {
                                SubScale.MeasuringSection = XMLConvert.DeepCopy<SectionFormulaModel>(scs);
                                SubScale.FormulaWrite();
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("未查询到当前磅秤信息OnSendFormula");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, ScaleProperty.ScaleType.ToString());
                            }
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("未查询到需要下载段配方OnSendFormula 段没有等待计量的配方");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, ScaleProperty.ScaleType.ToString());
                        }
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("未查询到需要下载磅秤配方OnSendFormula 当前秤没有配方需要下载");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, ScaleProperty.ScaleType.ToString());
                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("未查询到正在下载的工单OnSendFormula 不存在生产的工单");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, ScaleProperty.ScaleType.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 清除物料秤属性
        /// </summary>
        public void SubScalePropertyClear()
        {
            try
            {
                // Empties the tank, material and set value the scale shows. Nothing is written to
                // the scale device here.
                SubScale.ScaleProperty.TankNo = "";
                SubScale.ScaleProperty.MaterialNo = "";
                SubScale.ScaleProperty.MaterialName = "";
                SubScale.ScaleProperty.SetValue = 0;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

        /// <summary>
        /// 子秤配方下载
        /// </summary>
        public void SubScaleFormulaWrite()
        {
            try
            {
                // Unlike Scale_OnSendFormula, this walks every scale formula of the active order
                // and takes each one's lowest-numbered section whatever its state. All of them are
                // written to the single SubScale, so the last scale formula's section is what
                // MeasuringSection holds at the end.
                WorkOrderModel wo = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (wo != null && wo.ScaleFormulaModels != null)
                {
                    foreach (ScaleFormulaModel sf in wo.ScaleFormulaModels)
                    {
                        SectionFormulaModel scs = sf.SectionFormulaModels.OrderBy(se => se.Section).FirstOrDefault();
                        if (scs != null)
                        {
                            // As in Scale_OnSendFormula, the batch numbers come from
                            // MixerMachine.CurrentWorkOrder and are stored on the live section
                            // before the copy.
                            scs.Batch = MixerMachine.CurrentWorkOrder.Batch;
                            scs.CurrentBatch = MixerMachine.CurrentWorkOrder.CurrentBatch;
                            SubScale.MeasuringSection = XMLConvert.DeepCopy<SectionFormulaModel>(scs);
                            SubScale.ScaleProperty.MaterialNo = scs.FormulaDetailModels.FirstOrDefault().MaterialNo;
                            SubScale.ScaleProperty.SetValue = (double)scs.FormulaDetailModels.FirstOrDefault().SetValue;
                            if (SubScale != null)
                            {
                                SubScale.MeasuringSection = XMLConvert.DeepCopy<SectionFormulaModel>(scs);
                                SubScale.FormulaWrite();
                            }
                            else
                            {
                                arrLog = new ArrayList();
                                arrLog.Add("未查询到当前磅秤信息OnSendFormula");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, sf.ScaleType.ToString());
                            }
                        }
                        else
                        {
                            arrLog = new ArrayList();
                            arrLog.Add("未查询到需要下载段配方OnSendFormula 段没有等待计量的配方");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Readme, sf.ScaleType.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.CustomMachine);
            }
        }

    }
}
