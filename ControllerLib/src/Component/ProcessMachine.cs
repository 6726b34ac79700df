/*
 * Drives a mixer from a rubber-machine controller. The constructor picks the mixer's OPC server,
 * builds a MixerEx over it, wires the mixer's data, call and alarm events to handlers here, and
 * starts creating the half-year process databases in the background. Each mixer data event either
 * advances the current work order to its next batch or ends it, then writes a flag back to the
 * mixer. The mixer's host and rubber call events and the discharge overrides act only when
 * MixerValveState.MixerControlMode is set. Batch targets computed by the base class are copied
 * into MixerMachine.CurrentWorkOrder.Batch, which is the limit the data handler compares against.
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

    public class ProcessMachine : RubberMachine
    {
        #region 字段

        /// <summary>
        /// OPC server the mixer talks through, chosen in the constructor; it stays null when no
        /// configured server matches.
        /// </summary>
        private Server MixerMachineOpcServer;

        /// <summary>
        /// Assigned only when the chosen server uses WrapOpcUa; otherwise the inherited OpcuaConfig
        /// is passed to MixerEx and this field stays null.
        /// </summary>
        public IOpcuaConfig MixerOpcuaConfig;


        /// <summary>
        /// Becomes true once a January database creation call returns true, so later runs of
        /// CreateProcessDataBase skip it; a false result leaves it false, and a later call tries
        /// again.
        /// </summary>
        private bool isAdd01 = false;
        /// <summary>
        /// Same role as isAdd01, for the July database.
        /// </summary>
        private bool isAdd07 = false;

        /// <summary>
        /// Name of the last database CreateProcessDataBase asked for; it is written from the
        /// background task.
        /// </summary>
        private string dbName = string.Empty;

        #endregion 字段

        #region 构造函数

        /// <summary>
        /// 密炼机构造函数
        ///
        /// 初始化密炼机组件、密炼机配方、密炼机工艺
        /// </summary>
        public ProcessMachine(Dictionary<string, string> systemConfig,
            List<Server> OpcServers, Dictionary<int, Dictionary<string, string>> AlarmLanguage,
            Dictionary<string, Hashtable> LanguageDic)
            : base(systemConfig, OpcServers, AlarmLanguage, LanguageDic)
        {
            // A failure anywhere below, including when no server matches, is logged and the rest
            // of this setup is left undone; the base constructor has already run by then.
            try
            {
                // The default choice is the server with the machine's communication type and
                // number 10; & on two bools evaluates both sides but gives the same result as &&.
                MixerMachineOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType & nn.Num == 10).FirstOrDefault();

                // With high mixer control enabled, the choice is replaced by the server numbered
                // OpcServerEnum.HighMixer, again matched on communication type.
                if (MachineAttribute.UseHighMixerControl)
                    MixerMachineOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType & nn.Num == (int)OpcServerEnum.HighMixer).FirstOrDefault();

                // If neither lookup found a server, this read throws and the catch logs it, so no
                // mixer is created and CreateProcessDataBase is not started.
                if (MixerMachineOpcServer.CommType==Opc.Ua.Reference.Client.Enum.OpcType.WrapOpcUa)
                {
                    // Wrapped OPC UA servers get their own ZJConfig built from the chosen server.
                    MixerOpcuaConfig = new ZJConfig(MixerMachineOpcServer);

                    MixerMachine = new MixerEx(systemConfig, MixerOpcuaConfig, MixerMachineOpcServer, LanguageDic);

                    // Both branches subscribe the same four handlers; only the configuration
                    // handed to MixerEx differs.
                    MixerMachine.OnReceiveData += new MixerEx.ScaleActionEventArgs(MixerMachine_OnReceiveData);

                    MixerMachine.OnHostCALL += new MixerEx.ScaleActionEventArgs(MixerMachine_OnHostCALL);
                    MixerMachine.OnRubberCALL += new MixerEx.ScaleActionEventArgs(MixerMachine_OnRubberCALL);

                    MixerMachine.OnAlarm += new MixerEx.MixerAlarmEventArgs(MixerMachine_OnAlarm);

                }
                else
                {
                    // Other server types reuse the inherited OpcuaConfig.
                    MixerMachine = new MixerEx(systemConfig, OpcuaConfig, MixerMachineOpcServer, LanguageDic);

                    MixerMachine.OnReceiveData += new MixerEx.ScaleActionEventArgs(MixerMachine_OnReceiveData);

                    MixerMachine.OnHostCALL += new MixerEx.ScaleActionEventArgs(MixerMachine_OnHostCALL);
                    MixerMachine.OnRubberCALL += new MixerEx.ScaleActionEventArgs(MixerMachine_OnRubberCALL);

                    MixerMachine.OnAlarm += new MixerEx.MixerAlarmEventArgs(MixerMachine_OnAlarm);
                }

                // Returns at once, because the database work runs on a thread-pool task.
                CreateProcessDataBase();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }


        private void MixerMachine_OnReceiveData(MixerAttribute MixerProperty)
        {
            try
            {
                // Defaults to cancel and is switched to end only when the last batch has just
                // finished.
                short PEAK = (int)MESPEAK_TYPE.CANCEL_PEAK;

                // A batch result has arrived; the order is finished once CurrentBatch has reached
                // the Batch target. Example: with Batch 3 and CurrentBatch 2, the count is
                // incremented to 3 and cancel is written; the next event sees 3 >= 3, disposes the
                // order and writes end.
                if (MixerMachine.CurrentWorkOrder.CurrentBatch >= MixerMachine.CurrentWorkOrder.Batch)
                {
                    MixerMachine.CurrentWorkOrder.Dispose();
                    PEAK = (int)MESPEAK_TYPE.END_PEAK;
                }
                else
                {
                    MixerMachine.CurrentWorkOrder.CurrentBatch++;
                    // Lets the mixer load the process for the batch number that was just
                    // incremented.
                    MixerMachine.RefreshCurrentBatchProcess();
                }

                // Written in both branches, so each received batch result is answered with either
                // the end or the cancel flag.
                MixerMachine.NextFlagWrite(PEAK);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }



        private void MixerMachine_OnRubberCALL(MixerAttribute MixerProperty)
        {
            // Rubber calls from the mixer are acted on only in mixer control mode; otherwise the
            // event is ignored.
            if (MixerMachine.MixerValveState.MixerControlMode)
            {
                OnMixerCallRubber();
            }
        }
        protected override void OnMixerCallRubber()
        {
            // The override defers entirely to the base implementation.
            base.OnMixerCallRubber();
        }

        /// <summary>
        /// 上辅机排料
        /// </summary>
        protected override void ProcessRubberDischarge()
        {
            try
            {
                // Discharge needs all four conditions: mixer control mode, remote system state, an
                // existing rubber scale, and that scale's RemoteCall flag. RubberScale is
                // null-checked before its property is read.
                if (MixerMachine.MixerValveState.MixerControlMode && SystemState.Remote && RubberScale != null && RubberScale.ScaleProperty.RemoteCall)
                {
                    base.ProcessRubberDischarge();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        private void MixerMachine_OnHostCALL(MixerAttribute MixerProperty)
        {
            // Same control-mode gate as the rubber call handler.
            if (MixerMachine.MixerValveState.MixerControlMode)
            {
                OnMixerCallHost();
            }
        }

        /// <summary>
        /// 主辅机通讯下，激活主磅进行称量装置，
        ///         打开液压门进行排料
        /// </summary>
        protected override void ProcessHostDischarge()
        {
            try
            {
                // Outside control mode, or when the system is not remote, nothing happens and
                // nothing is logged.
                if (MixerMachine.MixerValveState.MixerControlMode && SystemState.Remote)
                {
                    arrLog = new ArrayList();
                    arrLog.Add($"密炼机工控执行自动排料判断，主磅远端");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.OpcData, "Process");

                    // Checks the first configured line, with the second argument true; only a
                    // positive result starts DischargeRun.
                    if (ButtonDischargeJudge(MachineAttribute.Lines[0], true))
                    {
                        arrLog = new ArrayList();
                        arrLog.Add($"主磅备妥,密炼机已提前叫料，执行排料");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.OpcData, "Process");

                        DischargeRun();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add($"密炼机已提前叫料，没有段可以排料");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.OpcData, "Process");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        protected override bool HostReadyDischargeJudge(bool SectionDischargeRemoteCall, bool RemoteCall)
        {
            try
            {
                // The non-short-circuit | evaluates all three values, and any one of them being
                // true is enough. For example, local mode alone returns true even when both call
                // flags are false.
                if (this.SystemState.Loacl | SectionDischargeRemoteCall | RemoteCall)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
                return false;
            }
        }
        #endregion 构造函数

        public override void MixerStart()
        {
            try
            {
                // Only the first order in production is started, and its CurrentBatch tells the
                // mixer which batch to resume at.
                WorkOrderModel wom = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();

                if (wom != null)
                {
                    arrLog = new ArrayList();
                    arrLog.Add($"主磅工单号" + wom.WorkOrderNo);
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.OpcData, "Mixer");
                    // Null-conditional, so when no mixer was created only the log entry is
                    // written.
                    MixerMachine?.MixerStart(wom.WorkOrderNo, wom.CurrentBatch);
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
                // Reset begins by clearing the pending remote call on the rubber scale.
                if (RubberScale != null)
                {
                    RubberScale.ScaleProperty.RemoteCall = false;
                }

                //清空远程召唤完成标志
                if (listWorkOrders != null && listWorkOrders.Count > 0)
                {
                    // Only orders still in production that have a section list are touched; null
                    // entries are skipped.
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

                // Dispose runs before Restart, so the mixer is shut down before it is started
                // again.
                MixerMachine?.Dispose();
                MixerMachine?.Restart();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        #region 语言切换

        public override void ChangeLanguage()
        {
            try
            {
                // Base texts are switched first, then the mixer's.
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

        /// <summary>
        /// 主磅批次变化
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        /// <param name="Batch"></param>
        /// <param name="IsHost"></param>
        protected override void OnWorkOrderBatchChange(string WorkOrderNo, int Batch, bool IsHost = true)
        {
            try
            {
                // In control mode, the mixer's own data events advance CurrentBatch in
                // MixerMachine_OnReceiveData, and only non-host batch changes reach the base class
                // here. Outside control mode, every change is passed on.
                if (MixerMachine.MixerValveState.MixerControlMode)
                {
                    if (!IsHost)
                    {
                        //小料工控批次变化
                        base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                    }

                }
                else
                {
                    base.OnWorkOrderBatchChange(WorkOrderNo, Batch, IsHost);
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        private void MixerMachine_OnAlarm(Item AlarmItem)
        {
            try
            {
                SysAlarmModel Alarm = new SysAlarmModel();
                Alarm.AlarmGroup = AlarmItem.Name;
                Alarm.AlarmCode = AlarmItem.LanguageCode;
                Alarm.MachineID = MachineAttribute.MachineID;

                // AlarmChange receives every change, whether raised or cleared; only a raised
                // alarm is also added to the machine alarm list.
                AlarmMsg.AlarmChange(10, AlarmItem);

                // The cast throws if Value is not a bool, and the catch logs it.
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
        public override int UpdateWorkOrderBatch(bool WorkOrderEnd, int EndBatch=0)
        {
            try
            {
                int Batch = 0;

                // When no order is in production, nothing is updated and 0 is returned.
                WorkOrderModel wom = listWorkOrders.Where(wps=>wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();


                if (wom != null)
                {
                    // The base class computes the new batch count, which is copied to the mixer
                    // only if the mixer is running the same order number.
                    Batch = base.UpdateWorkOrderBatch(WorkOrderEnd, EndBatch);

                    if (wom.WorkOrderNo == MixerMachine.CurrentWorkOrder.WorkOrderNo)
                    {
                        // This is the target MixerMachine_OnReceiveData compares against. For
                        // example, with CurrentBatch at 5, raising the target from 5 to 8 means
                        // the next three results increment the count instead of ending the order.
                        MixerMachine.CurrentWorkOrder.Batch = Batch;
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

        /// <summary>
        /// 排胶前处理过程
        /// </summary>
        /// <param name="MixerProperty"></param>
        private void MixerMachine_OnPreDischargeProcess(MixerAttribute MixerProperty)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.OpcOper);
            }
        }

        #endregion 私有方法

        #region 创建工艺数据库

        public void CreateProcessDataBase()
        {
            try
            {
                // The work runs on a thread-pool task. The outer catch sees only failures to start
                // it, and errors inside are logged under the Database type.
                Task.Run(() =>
                {
                    try
                    {
                        DateTime Now = DateTime.Now;

                        //上半年
                        DateTime FirstHalfYear = new DateTime(Now.Year, 1, 1);

                        //下半年
                        DateTime LastHalfYear = new DateTime(Now.Year, 7, 1);


                        // Uses the local time when the task runs. After December 1 the coming
                        // year's January database is requested, before July 1 the current year's;
                        // between those two points no January database is requested.
                        if (Now > new DateTime(Now.Year, 12, 1))
                        {
                            if (!isAdd01)
                            {
                                dbName = "AMMWS" + (Now.Year + 1).ToString() + "0101";
                                // isAdd01 takes whatever CreateProcessDataBase returns, so a
                                // failed attempt is retried on a later call.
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
                            && Now <= new DateTime(Now.Year+1, 1, 1))
                        {
                            // The July database is requested for any time after June 1, since the
                            // January 1 upper bound holds throughout the current year. For
                            // example, a run in mid-June requests this year's 0101 and 0701
                            // databases, mid-December requests next year's 0101 and this year's
                            // 0701, and March requests only this year's 0101.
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
