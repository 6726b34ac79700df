/*
 * Runs a mixer under CustomMachine2. The constructor finds the OPC server numbered 10 for the
 * machine's communication type, builds a MixerEx2 over it, wires the mixer's data, host call and
 * alarm events to handlers here, and starts creating the half-year process databases on a
 * background task. Each mixer data event records a work-order completion for the current batch,
 * then either ends the order with an end flag or advances to the next batch with a cancel flag.
 * Batch targets computed by the base class are pushed to the mixer's current order and, when
 * present, to the sub-scale's measuring section.
 */
namespace ControllerLib.Business.Component
{
    #region 引用命名空间

    using ControllerModel;

    using Opc.Ua.Reference.Client;
    using Opc.Ua.Reference.Client.Device;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using ControllerLib.Business.Enum;
    using ControllerLib.Business.Model;
    using ControllerLib.Business.Scales;

    using Common;
    using System.Threading.Tasks;
    using MixerAttribute = MonitorJsonFormat.MixerAttribute;

    #endregion 引用命名空间

    public class ProcessMachine2 : CustomMachine2
    {
        #region 字段

        /// <summary>
        /// Chosen in the constructor; null when no server matches.
        /// </summary>
        private Server MixerMachineOpcServer;

        /// <summary>
        /// Set only for WrapOpcUa servers, as a ZJConfig instance separate from the one assigned to
        /// OpcuaConfig.
        /// </summary>
        public IOpcuaConfig MixerOpcuaConfig;


        /// <summary>
        /// Becomes true once a January database creation call returns true; a false result leaves
        /// it false, so a later call tries again.
        /// </summary>
        private bool isAdd01 = false;
        /// <summary>
        /// Same role as isAdd01, for the July database.
        /// </summary>
        private bool isAdd07 = false;

        private string dbName = string.Empty;

        #endregion 字段

        #region 构造函数

        /// <summary>
        /// 密炼机构造函数
        ///
        /// 初始化密炼机组件、密炼机配方、密炼机工艺
        /// </summary>
        public ProcessMachine2(Dictionary<string, string> systemConfig,
            List<Server> OpcServers, Dictionary<int, Dictionary<string, string>> AlarmLanguage,
            Dictionary<string, Hashtable> LanguageDic)
            : base(systemConfig, OpcServers, AlarmLanguage, LanguageDic)
        {
            try
            {
                // Only number 10 is considered here, with no high-mixer alternative. If nothing
                // matches, the next line throws and the catch logs it, which skips both mixer
                // creation and database setup.
                MixerMachineOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType & nn.Num == 10).FirstOrDefault();

                if (MixerMachineOpcServer.CommType == Opc.Ua.Reference.Client.Enum.OpcType.WrapOpcUa)
                {
                    // The inherited OpcuaConfig and MixerOpcuaConfig are replaced by two distinct
                    // ZJConfig instances over the same server; MixerEx2 receives MixerOpcuaConfig.
                    OpcuaConfig = new ZJConfig(MixerMachineOpcServer);
                    MixerOpcuaConfig = new ZJConfig(MixerMachineOpcServer);

                    MixerMachine = new MixerEx2(systemConfig, MixerOpcuaConfig, MixerMachineOpcServer, LanguageDic);

                    // Only the data, host call and alarm events are subscribed in this class; no
                    // rubber call handler is attached.
                    MixerMachine.OnReceiveData += new MixerEx2.ScaleActionEventArgs(MixerMachine_OnReceiveData);
                    MixerMachine.OnHostCALL += new MixerEx2.ScaleActionEventArgs(MixerMachine_OnHostCALL);

                    MixerMachine.OnAlarm += new MixerEx2.MixerAlarmEventArgs(MixerMachine_OnAlarm);

                }
                else
                {
                    // Other server types overwrite the inherited OpcuaConfig with a plain
                    // OpcuaConfig, which is then handed to MixerEx2.
                    OpcuaConfig = new OpcuaConfig(MixerMachineOpcServer);

                    MixerMachine = new MixerEx2(systemConfig, OpcuaConfig, MixerMachineOpcServer, LanguageDic);

                    MixerMachine.OnReceiveData += new MixerEx2.ScaleActionEventArgs(MixerMachine_OnReceiveData);

                    MixerMachine.OnHostCALL += new MixerEx2.ScaleActionEventArgs(MixerMachine_OnHostCALL);

                    MixerMachine.OnAlarm += new MixerEx2.MixerAlarmEventArgs(MixerMachine_OnAlarm);
                }

                // Returns immediately; database creation continues on a thread-pool task.
                CreateProcessDataBase();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }


        public void MixerMachine_OnReceiveData(MixerAttribute MixerProperty)
        {
            try
            {
                // The completion is recorded before the end check, so every finished batch,
                // including the last, is stored with its batch number.
                WorkOrderCompletionModel completion = new WorkOrderCompletionModel();
                completion.WorkOrderNo = MixerMachine.CurrentWorkOrder.WorkOrderNo;
                completion.Batch = MixerMachine.CurrentWorkOrder.CurrentBatch;
                AddWorkOrderCompletion(completion);
                // Keeps the base class's finished-batch count in step with the completion just
                // recorded.
                UpdateWorkOrderFinishBatch(completion.WorkOrderNo, completion.Batch);

                short PEAK = (int)MESPEAK_TYPE.CANCEL_PEAK;

                // Example: with target Batch 4 and CurrentBatch 4, the last batch is done and the
                // order is closed; with CurrentBatch 3, the count moves to 4 and the mixer gets
                // cancel.
                if (MixerMachine.CurrentWorkOrder.CurrentBatch >= MixerMachine.CurrentWorkOrder.Batch)
                {
                    MixerWorkOrderEnd();
                    // The order number is read here, before Dispose is called on CurrentWorkOrder
                    // below.
                    OnUpdateWorkOrderState(MixerMachine.CurrentWorkOrder.WorkOrderNo, 3);
                    MixerMachine.CurrentWorkOrder.Dispose();
                    PEAK = (int)MESPEAK_TYPE.END_PEAK;
                }
                else
                {
                    MixerMachine.CurrentWorkOrder.CurrentBatch++;
                    // Loads the process for the new batch number.
                    MixerMachine.RefreshCurrentBatchProcess();
                }

                // Each received batch is answered with either the end or the cancel flag.
                MixerMachine.NextFlagWrite(PEAK);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        private void MixerMachine_OnHostCALL(MixerAttribute MixerProperty)
        {
            // Host calls from the mixer are acted on only in mixer control mode.
            if (MixerMachine.MixerValveState.MixerControlMode)
            {
                OnMixerCallHost();
            }
        }
        #endregion 构造函数




        #region 公共方法

        public override void MixerStart()
        {
            try
            {
                // The first in-production order is started at its stored CurrentBatch; if
                // MixerMachine is null, only the log entry is written.
                WorkOrderModel workOrderModel = listWorkOrders.Where(wps=>wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();

                if (workOrderModel != null)
                {
                    arrLog = new ArrayList();
                    arrLog.Add($"密炼机准备启动工单号" + workOrderModel.WorkOrderNo);
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.OpcData, "Mixer");
                    MixerMachine?.MixerStart(workOrderModel.WorkOrderNo, workOrderModel.CurrentBatch);
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add($"没有正在生产的工单");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.OpcData, "Mixer");
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        /// <summary>
        /// 密炼机重新初始化
        /// </summary>
        public override void MixerReset()
        {
            try
            {
                // The base reset runs first, before the section call flags are cleared and the
                // mixer is restarted.
                base.MixerReset();

                //清空远程召唤完成标志
                if (listWorkOrders != null && listWorkOrders.Count > 0)
                {
                    // Only in-production orders that have a section list get their RemoteCall
                    // flags cleared; null entries are skipped.
                    foreach (WorkOrderModel wom in listWorkOrders)
                    {
                        if (wom != null
                            && wom.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction
                            && wom.SectionDischarges != null)
                        {
                            //遍历当前工单投入段，修改料口远程召唤标志
                            wom.SectionDischarges.ForEach(rc => rc.RemoteCall = false);
                        }
                    }
                }

                // The mixer is disposed first and then restarted.
                MixerMachine?.Dispose();
                MixerMachine?.Restart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        #endregion

        #region 语言切换

        public override void ChangeLanguage()
        {
            try
            {
                // Base language texts are switched first, then the mixer's.
                base.ChangeLanguage();

                MixerMachine?.ChangeLanguage();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        

        #endregion

        #region 私有方法

        private void MixerMachine_OnAlarm(Item AlarmItem)
        {
            try
            {
                SysAlarmModel Alarm = new SysAlarmModel();
                Alarm.AlarmGroup = AlarmItem.Name;
                Alarm.AlarmCode = AlarmItem.LanguageCode;
                Alarm.MachineID = MachineAttribute.MachineID;

                // Every alarm change, raised or cleared, goes to AlarmMsg, but only raised alarms
                // are added to the machine list. A Value that is not a bool makes the cast throw
                // into the catch.
                AlarmMsg.AlarmChange(10, AlarmItem);

                if ((bool)AlarmItem.Value) //报警触发
                {
                    AddMachineAlarm(Alarm);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        /// <summary>
        /// 更新工单批次
        /// </summary>
        /// <returns></returns>
        public override int UpdateWorkOrderBatch(bool WorkOrderEnd, int EndBatch = 0)
        {
            try
            {
                int Batch = 0;

                // When no order is in production, nothing changes and 0 is returned.
                WorkOrderModel wom = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();

                if (wom != null)
                {
                    Batch = base.UpdateWorkOrderBatch(WorkOrderEnd, EndBatch);

                    // The new count is applied only when the mixer is running the same order. For
                    // example, if the base returns 6 for that order, MixerMachine_OnReceiveData
                    // now ends the order after batch 6.
                    if (wom.WorkOrderNo == MixerMachine.CurrentWorkOrder.WorkOrderNo)
                    {
                        MixerMachine.CurrentWorkOrder.Batch = Batch;

                        // The sub-scale's measuring section gets the same target when both the
                        // scale and its section exist.
                        if (SubScale != null && SubScale.MeasuringSection != null)
                            SubScale.MeasuringSection.Batch = Batch;
                    }


                    return Batch;
                }

                return 0;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
                return 0;
            }
        }

        #endregion 私有方法

        #region 创建工艺数据库

        public void CreateProcessDataBase()
        {
            try
            {
                // Errors inside the task are logged under the Database type; the outer catch only
                // covers starting the task.
                Task.Run(() =>
                {
                    try
                    {
                        DateTime Now = DateTime.Now;

                        //上半年
                        DateTime FirstHalfYear = new DateTime(Now.Year, 1, 1);

                        //下半年
                        DateTime LastHalfYear = new DateTime(Now.Year, 7, 1);


                        // After December 1 the next year's January database is requested, before
                        // July 1 the current year's; between those two points no January database
                        // is requested.
                        if (Now > new DateTime(Now.Year, 12, 1))
                        {
                            if (!isAdd01)
                            {
                                dbName = "AMMWS" + (Now.Year + 1).ToString() + "0101";
                                isAdd01 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                        else if (Now < new DateTime(Now.Year, 7, 1))
                        {
                            if (!isAdd01)
                            {
                                dbName = "AMMWS" + Now.Year.ToString() + "0101";
                                isAdd01 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                        else
                        {
                        }
                        //新建下半年数据库
                        if (Now > new DateTime(Now.Year, 6, 1)
                            && Now <= new DateTime(Now.Year + 1, 1, 1))
                        {
                            // The July database is requested at any time after June 1 in the
                            // current year; for example, a run in mid-June requests both the
                            // January and the July databases of the current year.
                            if (!isAdd07)
                            {
                                dbName = "AMMWS" + Now.Year.ToString() + "0701";
                                isAdd07 = dboCommon.CreateProcessDataBase(dbName);
                            }
                        }
                        else
                        {
                        }
                    }
                    catch (Exception ex2)
                    {
                        Log.GetIns().WriteErrorLog(ex2, Log.LogType.Database);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }


        #endregion

    }
}
