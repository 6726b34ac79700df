/*
 * Keeps this machine's in-memory lists and state in step with the database, the OPC UA server and
 * an MQTT broker. The work-order and material stock lists are rebuilt from database rows under
 * MachineAttribute.ListLock, so readers holding that lock never see a half-built list. The
 * discharge weight is sent through a retry loop. HmixerWeightWrite clears isWeightWrite and starts
 * a countdown before an async OPC UA write. Then either the write-complete callback or the
 * countdown expiry sets the flag again and, on failure or timeout, calls HmixerWeightWrite again
 * with the same weight. MQTT messages enter through icmqttSmall_MessageReceived2, which checks the
 * line number in the topic and dispatches on its last segment to handlers that deserialize JSON
 * into shared state objects; errors everywhere are logged and swallowed.
 */
using ControllerLib.Business.Convert;
using ControllerLib.Business.Function;
using ControllerLib.Business.Model;
using ControllerDAL;
using Common;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ICMQTT;
using ControllerLib.Business.Enum;
using System.IO;
using Newtonsoft.Json;
using MQTTClass;
using ScaleAttribute = MonitorJsonFormat.ScaleAttribute;
using Opc.Ua.Reference.Client;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        #region 工单管理
        /// <summary>
        /// 更新工单调度
        /// </summary>
        public void UpdateWorkOrderSchedule()
        {
            // The table is declared outside the try so the database query can run before the lock
            // is taken.
            DataTable dtWorkOrderList;
            try
            {
                // Only work orders in the Produce status are loaded. The query runs before the
                // lock and before Clear, so if it throws, the previous ScheduleModels contents
                // stay in place.
                dtWorkOrderList = dboWorkOrder.GetWorkOrderList((int)WorkOrderStatus.Produce);
                // ScheduleModels is shared with other code that takes the same ListLock, so
                // clearing and refilling inside it keeps readers from seeing a partly rebuilt
                // list.
                lock (MachineAttribute.ListLock)
                {
                    // The list is cleared even when the query returns no rows, so an empty result
                    // leaves an empty schedule rather than stale entries.
                    ScheduleModels.Clear();
                    if (dtWorkOrderList.Rows.Count > 0)
                    {
                        // SerialNo is the 1-based position in the query's row order, so the third
                        // row gets "3" regardless of its work order number.
                        int intIndex = 1;
                        foreach (DataRow dr in dtWorkOrderList.Rows)
                        {
                            // A database null in a numeric column becomes 0. Batch is read from
                            // TargetBatchNum and TargetBatch from BatchNum. Weights go through
                            // double.Parse and are then cast to decimal. If a value cannot be
                            // parsed, the exception reaches the catch below after Clear, leaving
                            // only the rows added so far.
                            WorkOrderModel workOrderModel = new WorkOrderModel
                            {
                                SerialNo = intIndex.ToString(),
                                WorkOrderNo = dr["WorkOrderNo"].ToString(),
                                FormulaNo = dr["ProductNo"].ToString(),
                                Batch = dr["TargetBatchNum"] != DBNull.Value ? System.Convert.ToInt32(dr["TargetBatchNum"].ToString()) : 0,//配方批次
                                TargetBatch = dr["BatchNum"] != DBNull.Value ? System.Convert.ToInt32(dr["BatchNum"].ToString()) : 0,//实际完成批次
                                OrderState = dr["OrderState"] != DBNull.Value ? System.Convert.ToInt32(dr["OrderState"].ToString()) : 0,
                                OrderWeight = dr["OrderWeight"] != DBNull.Value ? (decimal)double.Parse(dr["OrderWeight"].ToString()) : 0,
                                FinishWeight = dr["FinishWeight"] != DBNull.Value ? (decimal)double.Parse(dr["FinishWeight"].ToString()) : 0,
                                LineNo = dr["LineID"].ToString()
                            };
                            // Rows are added in query order, which is the order SerialNo numbers
                            // them.
                            ScheduleModels.Add(workOrderModel);

                            intIndex++;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are logged as database errors and not rethrown, so the caller cannot
                // tell a failed refresh from a successful one.
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.数据库运行日志);
            }
        }
        /// <summary>
        /// 更新原材料库存
        /// </summary>
        public void UpdateBucketStockList()
        {
            DataTable dtBucketStockList;
            try
            {
                // As with the work orders, the stock query runs before the lock, so a failing
                // query keeps the old BucketStockModels.
                dtBucketStockList = dboBucketStock.GetBucketStock();
                // BucketStockModels shares ListLock with ScheduleModels, so both rebuilds exclude
                // each other and any reader using that lock.
                lock (MachineAttribute.ListLock)
                {
                    // Cleared unconditionally, so an empty stock table gives an empty list.
                    BucketStockModels.Clear();
                    if (dtBucketStockList.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtBucketStockList.Rows)
                        {
                            // A database null in the text columns still gives "" because
                            // DBNull.Value.ToString() returns an empty string. MaterialStock is
                            // round-tripped through double, so "12.50" in Qty2 is stored as
                            // "12.5", and a null Qty2 becomes "0".
                            BucketStockModel bucketStockModel = new BucketStockModel
                            {
                                AreaNo = dr["AreaNo"] != null ? dr["AreaNo"].ToString() : "",
                                BucketNo = dr["BucketNo"] != null ? dr["BucketNo"].ToString() : "",
                                MaterialNo = dr["MaterialNo"] != null ? dr["MaterialNo"].ToString() : "",
                                MaterialName = dr["PartName"] != null ? dr["PartName"].ToString() : "",
                                MaterialStock = double.Parse(dr["Qty2"] != DBNull.Value ? dr["Qty2"].ToString() : "0").ToString()
                            };
                            // Each row yields exactly one model; there is no de-duplication by
                            // bucket or material.
                            BucketStockModels.Add(bucketStockModel);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.数据库运行日志);
            }
        }
        /// <summary>
        /// 检查是否可以更新工单顺序状态
        /// </summary>
        /// <returns></returns>
        public bool CanJumpOrderQueue()
        {
            try
            {
                // A database failure is reported as false, so callers treat an error the same as
                // "the queue may not be reordered".
                return dboWorkOrder.CanJumpOrderQueue();
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.数据库运行日志);
                return false;
            }
        }
        /// <summary>
        /// 获取应变更的工单
        /// </summary>
        /// <returns></returns>
        public string GetJumpWorkOrderNo()
        {
            try
            {
                // On error the empty string is returned, which callers must treat as "no work
                // order to move".
                return dboWorkOrder.GetJumpWorkOrderNo();
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.数据库运行日志);
                return "";
            }
        }
        /// <summary>
        /// 更新工单顺序状态
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        /// <param name="jWorkOrderNo"></param>
        public void UpdateJumpState(string WorkOrderNo, string jWorkOrderNo)
        {
            try
            {
                // The result of the update is not reported; failures only appear in the database
                // log.
                dboWorkOrder.UpdateJumpState(WorkOrderNo, jWorkOrderNo);
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.数据库运行日志);
            }
        }
        //刷新工单界面
        private void UpdateRealTimeWorkOrder(WorkOrderModel WorkOrder)
        {
            try
            {
                // The null check lets this run when no view has subscribed. Exceptions thrown by a
                // subscriber are caught here and logged, so a view error does not stop the caller.
                if (RefreshWorkOrder != null)
                    RefreshWorkOrder(WorkOrder);//刷新工单界面
            }
            catch(Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// 手动功能
        /// </summary>
        public void OnManualShow()
        {
            // Subscribers receive OpcuaConfig so the manual window can talk to the same OPC UA
            // configuration; with no subscriber nothing happens.
            if (ManualWinShow != null)
                ManualWinShow(OpcuaConfig);
        }
        /// <summary>
        /// 测试远程数据库连接
        /// </summary>
        private void TestDBConn()
        {
            try
            {
                // Without a RemoteDBIP setting the check is skipped entirely and the alarm group
                // is never written.
                if (systemConfig.ContainsKey("RemoteDBIP"))
                {
                    // The setting is split as host:port. An empty host falls back to the loopback
                    // address and a missing or empty port to "80"; for example "dbhost:1433" gives
                    // host "dbhost" and port "1433".
                    string[] servers = systemConfig["RemoteDBIP"].ToString().Split(':');
                    string strIP = String.IsNullOrEmpty(servers[0]) ? "127.0.0.1" : servers[0];
                    string strPort = servers.Length < 2 || String.IsNullOrEmpty(servers[1]) ? "80" : servers[1];
                    bool remoteDbUnreachable = !CommonFunction.GetIPLinkState(strIP);

                    // The alarm group is written only when the computed flag differs from
                    // SystemState.RemoteDatabaseConnection, so repeated checks with the same
                    // outcome do not rewrite the PLC.
                    if (this.SystemState.RemoteDatabaseConnection != remoteDbUnreachable)
                    {
                        // Every item in the alarm group gets the same boolean, true when the
                        // remote host is unreachable.
                        ZJGroupAlarm.Items.ForEach(v => v.Value = remoteDbUnreachable);
                        // All items are written together in one asynchronous request with handle
                        // 0.
                        ZJGroupAlarm.AsyncWrite(ZJGroupAlarm.Items.ToArray(), 0);
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions, including one from a malformed setting, are logged and the next
                // check runs normally.
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.数据库运行日志);
            }
        }
        #endregion
        #region 通讯管理
        #region OPCUA
        /// <summary>
        /// 发送高混排料重量
        /// </summary>
        public void SendHMixerWeight()
        {
            try
            {
                // arrLog is a shared field replaced before each log call rather than a local list.
                arrLog = new ArrayList();
                arrLog.Add(string.Format("高混排料前工艺完成，准备送排料重量"));
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Mixer");

                decimal TotalActualPlanValue = 0;
                // The weight is the sum of ActualValue over both the main and small formula detail
                // lists, for example 120.5 + 3.25 = 123.75. If either list is null the total stays
                // 0, and 0 is still written.
                if (CurrentWorkOrder.FormulaDetailModels != null && CurrentWorkOrder.SmallFormulaDetailModels != null)
                    TotalActualPlanValue = CurrentWorkOrder.FormulaDetailModels.Sum(s => s.ActualValue) + CurrentWorkOrder.SmallFormulaDetailModels.Sum(s => s.ActualValue);

                arrLog = new ArrayList();
                arrLog.Add(string.Format("写高混排料重量-{0}，工单-{1}，批次-{2}", TotalActualPlanValue, CurrentWorkOrder.WorkOrderNo, CurrentWorkOrder.CurrentBatch));
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Mixer");

                // HmixerWeightWrite returns at once; the write itself completes later through the
                // callback or the countdown.
                HmixerWeightWrite(TotalActualPlanValue);//写入排料重量
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// 加载送高混排料重量数据
        /// </summary>
        void InitLoadSendHmixerWeight()
        {
            try
            {
                // The OPC UA group is built from the server's group named "DischargeWeight";
                // HmixerWeightWrite writes the first item of this group, so this method must run
                // before any weight is sent.
                OpcGroupHmixerWight = MachineOpcuaSession.CreateGroup(MachineOpcServer.Groups.Where(n => n.Name == "DischargeWeight").FirstOrDefault());

                // The completion handler is attached before any write is issued, so the first
                // write's result is not missed.
                OpcGroupHmixerWight.AsyncWriteComplete += OpcGroupHmixerWight_AsyncWriteComplete;

                // The countdown is created with 5, and its expiry handler retries the write; it is
                // started and stopped only by the write path and its completion.
                DountdownHmixerWight = new Dountdown(5);
                DountdownHmixerWight.TimeElapsedComplete += DountdownHmixerWight_TimeElapsedComplete;
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// 送高混排料重量写入
        /// </summary>
        /// <param name="weight"></param>
        public void HmixerWeightWrite(decimal weight)
        {
            try
            {
                // isWeightWrite is true when no write is pending. While a write is outstanding the
                // new weight is dropped and only logged, not queued; the pending write's own
                // completion or timeout decides what happens next.
                if (!isWeightWrite)//如果上一个值没写完成，则不写入
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("写入高混排料重量过程中........"));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Mixer");
                    return;
                }
                // The write runs on a separate task so the caller is not blocked by building and
                // sending the OPC UA request.
                Task HmixerWeightWriteTask = new Task(() =>
                {
                    try
                    {
                        //根据高混机PLC数据位类型确认几位写入数据
                        Opc.Ua.Reference.Client.Device.Item item = OpcGroupHmixerWight.Items.FirstOrDefault();
                        // Byte equal to 1 selects a 16-bit integer, anything else a 32-bit one.
                        // The weight is scaled by 10 to the power DecimalDigit and floored:
                        // 123.756 with DecimalDigit 2 becomes 12375.6, then 12375. A scaled value
                        // beyond the 16-bit range makes the decimal cast throw, which is logged
                        // below without starting the countdown.
                        if (item.Byte == 1)
                        {
                            item.Value = (Int16)Math.Floor(weight * (decimal)Math.Pow(10, item.DecimalDigit));
                        }
                        else
                        {
                            item.Value = (Int32)Math.Floor(weight * (decimal)Math.Pow(10, item.DecimalDigit));
                        }

                        //添加记录日志
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("开始写入高混排料重量数据-{0}", weight));
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Mixer");

                        // The flag is cleared before the countdown and the write, so a call
                        // arriving meanwhile is rejected at the check above.
                        isWeightWrite = false;
                        // The countdown starts before the write is sent, so a completion that
                        // arrives very quickly still finds a running countdown to stop. The weight
                        // rides along so a timeout can retry with the same value.
                        DountdownHmixerWight.Start(new object[] { weight });
                        // The weight is passed as the request handle; the completion handler
                        // parses it back from the handle's string form to know what to rewrite.
                        OpcGroupHmixerWight.AsyncWrite(OpcGroupHmixerWight.Items.ToArray(), weight);

                        //添加记录日志
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("写入高混排料重量数据结束"));
                        Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Mixer");
                    }
                    catch (Exception exc)
                    {
                        Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
                    }
                });
                HmixerWeightWriteTask.Start();
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        ///  送高混排料重量异步写入反馈
        /// </summary>
        /// <param name="ItemValues">写入数据</param>
        /// <param name="requestHandle"></param>
        void OpcGroupHmixerWight_AsyncWriteComplete(Opc.Ua.Reference.Client.Device.Item[] ItemValues, object requestHandle)
        {
            try
            {
                decimal weight = 0;
                // If the handle's text does not parse, weight stays 0 and a failed write would be
                // retried with 0.
                decimal.TryParse(requestHandle.ToString(), out weight);//获取请求写入数据值

                // The flag is set and the countdown stopped before any retry, so the retry is not
                // rejected as pending and the timeout does not fire a second, parallel retry.
                isWeightWrite = true;
                DountdownHmixerWight.Stop();//停止倒计时

                //成功时验证反馈是否正确
                if (ItemValues.Where(b => b.ResultID == false).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("高混排料重量写入成功"));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Mixer");
                }
                else//失败时重写
                {
                    //添加记录日志
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("PC 写入高混排料重量失败,重写"));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Mixer");

                    arrLog = new ArrayList();
                    foreach (Opc.Ua.Reference.Client.Device.Item item in ItemValues)
                    {
                        // Each item's node id and status code is logged so the failing node can be
                        // identified.
                        arrLog.Add(string.Format("{0},{1}", item.NodeId, item.StatusCode));
                    }
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.PCS运行日志, "Mixer");

                    // The retry goes through the normal write path, which starts a new countdown.
                    // There is no retry limit, so a persistent failure keeps rewriting.
                    HmixerWeightWrite(weight);
                }
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// 送高混排料重量倒计时完成处理函数-写入超时后重写
        /// </summary>
        /// <param name="ActionEventArgs">要写入的值本模块送排料重量</param>
        private void DountdownHmixerWight_TimeElapsedComplete(object[] ActionEventArgs)
        {
            try
            {
                decimal weight = 0;
                // ActionEventArgs[0] is the weight passed to the countdown's Start in
                // HmixerWeightWrite.
                decimal.TryParse(ActionEventArgs[0].ToString(), out weight);

                // The pending flag is released first, otherwise the retry below would be rejected
                // as a write already in progress.
                isWeightWrite = true;
                //添加记录日志
                arrLog = new ArrayList();
                arrLog.Add(string.Format("PC 写入高混排料重量超时,重写"));
                Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Mixer");

                // Retries here are likewise unbounded; each timeout starts another write and
                // countdown.
                HmixerWeightWrite(weight);//超时后再次异步写入
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        #endregion
        #region MQTT
        /// <summary>
        /// MQTT初始化 
        /// </summary>
        private void InitLoadSmallMQTT()
        {
            try
            {
                //小料完成握手工具类
                SmallDischargeComplete = new Handshake();
                // Both handshakes that raise completion events have their handlers attached before
                // any handshake signal is sent below. All three handshakes carry this machine's id
                // as their line number.
                SmallDischargeComplete.HandshakeComplete += SmallDischargeComplete_HandshakeComplete;
                SmallDischargeComplete.LineNo = MachineAttribute.MachineID;
                //小料叫料握手工具类
                SmallCallHandshake = new Handshake();
                SmallCallHandshake.HandshakeComplete += SmallCallHandshake_HandshakeComplete;
                SmallCallHandshake.LineNo = MachineAttribute.MachineID;
                //小料复位握手工具类
                SmallResetHandshake = new Handshake();
                SmallResetHandshake.LineNo = MachineAttribute.MachineID;

                #region ICMQTT
                // The client id is "MWS_Small_" followed by the machine id. The subscription topic
                // is SubTopic formatted with the machine id and "+", the MQTT single-level
                // wildcard, so one subscription covers every subtopic for this line.
                icmqttSmall = new ICClient(new ClientOptions()
                {
                    clientId = "MWS_Small_" + MachineAttribute.MachineID,
                    IP = SmallMQTTSetting.IP,
                    port = SmallMQTTSetting.port,
                    pwd = SmallMQTTSetting.pwd,
                    uid = SmallMQTTSetting.uid
                }, string.Format(SmallMQTTSetting.SubTopic, MachineAttribute.MachineID, "+"));

                //注册ICMQTT事件
                icmqttSmall.Disconnected += icmqttSmall_Disconnected;
                // The connection handlers only toggle flags; reconnection is handled by the
                // client.
                icmqttSmall.Connected += icmqttSmall_Connected;
                // All received messages arrive at one handler that dispatches on the topic.
                icmqttSmall.MessageReceived2 += icmqttSmall_MessageReceived2;
                #endregion
                //向PCS发送小料握手信号
                SendSmallCallHandshake();
                SendSmallDischargeHandshake();
                SendResetHandshake();
                //中间件在线检测
                MqttClientOnLine();
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// MQTT链接
        /// </summary>
        private void icmqttSmall_Connected()
        {
            // isMQTTLine and SystemState.MQTTConnect are kept equal; both are cleared on
            // disconnect.
            isMQTTLine = true;
            SystemState.MQTTConnect = true;
        }
        /// <summary>
        /// MQTT断开连接
        /// </summary>
        private void icmqttSmall_Disconnected()
        {
            isMQTTLine = false;
            SystemState.MQTTConnect = false;
        }
        /// <summary>
        /// MQTT消息处理函数
        /// </summary>
        /// <param name="Topic"></param>
        /// <param name="SubMsg"></param>
        private void icmqttSmall_MessageReceived2(string Topic, string SubMsg)
        {
            try
            {
                // The receive flag and timestamp are set before the topic is checked, so messages
                // for other lines or with unknown subtopics still count as traffic. The timestamp
                // has millisecond precision, e.g. 17 digits from year to milliseconds.
                isReciveData = true;
                lastReceivedTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                // The topic is expected to end in line/subtopic: for a topic ending "/3/System"
                // the subtopic is "System" and the line is 3. A non-numeric line segment throws
                // and the message is only logged.
                string[] strarr = Topic.Split('/');
                string subTopic = strarr[strarr.Length - 1];//截取机器下主题标签
                int iLineNo = System.Convert.ToInt32(strarr[strarr.Length - 2]);
                // Messages addressed to other machine ids are ignored.
                if (iLineNo == MachineAttribute.MachineID)//接收到的信息机器号是对应本机器信息
                {
                    // Subtopics not listed here fall through and are ignored.
                    switch (subTopic)
                    {
                        case "System":
                            icmqttSystem_MessageReceived(SubMsg);
                            break;
                        case "WOList":
                            icmqttWOList_MessageReceived(SubMsg);
                            break;
                        case "SmallCurWorkOrder":
                            icmqttCurWorkOrder_MessageReceived(SubMsg);
                            break;
                        case "SmallMiddleWorkOrder"://PCS发布的小料上来的工单信息
                            icmqttMiddleWorkOrder_MessageReceived(SubMsg);
                            break;
                        case "ScaleRealTime"://称料状态处理
                            icmqttScaleRealTime_MessageReceived(SubMsg);
                            break;
                        case "WorkOrderList":
                            icmqttWorkOrderList_MessageReceived(SubMsg);
                            break;
                        case "MiddleStorage":
                            icmqttMiddleStorage_MessageReceived(SubMsg);
                            break;
                        case "AlarmMsg":
                            // The alarm payload is stored as raw text without parsing.
                            this.SmallSystemState.ErrorMessage = SubMsg;
                            break;
                        case "SmallReady":
                            IcmqttReady_MessageReceived(SubMsg);
                            break;
                        case "SmallCALL":
                            IcmqttCALL_MessageReceived(SubMsg);
                            break;
                        case "SmallDischarge":
                            IcmqttDischargeComplete_MessageReceived(SubMsg);
                            break;
                        case "SmallReset":
                            IcmqttReset_MessageReceived(SubMsg);
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// 接收PCS 状态信息
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttSystem_MessageReceived(string SubMsg)
        {
            try
            {
                #region 反序列化对象
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                // If the payload does not deserialize to SystemParams, para is null and the
                // previous state is kept.
                object oSystemParams = serializer.Deserialize(new JsonTextReader(sr), typeof(SystemParams));
                SystemParams para = oSystemParams as SystemParams;
                #endregion
                if (para != null)//对象不为空
                {
                    // Only these six flags are copied; any other fields of the message are
                    // ignored.
                    this.SmallSystemState.Auto = para.Auto;
                    this.SmallSystemState.Manual = para.Manual;
                    this.SmallSystemState.Measurement = para.Measurement;
                    this.SmallSystemState.Pause = para.Pause;
                    this.SmallSystemState.PLCError = para.PLCError;
                    this.SmallSystemState.Ready = para.Ready;
                }
            }
            catch(Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// 接收工单列表信息
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttWOList_MessageReceived(string SubMsg)
        {
            try
            {
                // The batch to compare is the current batch of the host scale formula of the first
                // work order in listWorkOrders.
                ScaleFormulaModel DispatchScaleFormulaModel = listWorkOrders[0].ScaleFormulaModels.Where(st => st.ScaleType == ScaleTypeEnum.HostScale).FirstOrDefault();
                int SmallCurBatch = DispatchScaleFormulaModel.CurrentBatch;
                #region 反序列化对象
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                object owororders = serializer.Deserialize(new JsonTextReader(sr), typeof(MQTTClass.PList<MWorkOrder>));
                MQTTClass.PList<MWorkOrder> WorkOrders = owororders as MQTTClass.PList<MWorkOrder>;
                #endregion
                // Metering is cleared only when the received list contains an order with the same
                // number as the first local order, the host scale's current batch and this
                // machine's line; otherwise it is left unchanged.
                if (WorkOrders != null && listWorkOrders != null && listWorkOrders.Count > 0
                    && WorkOrders.Count(wo => wo.WorkOrderNo == listWorkOrders[0].WorkOrderNo 
                    && wo.Batch == SmallCurBatch && wo.LineNo == MachineAttribute.MachineID) > 0)
                {
                    //添加记录日志
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format(String.Format("小料工单已发送完成，工单{0},批次{1}", listWorkOrders[0].WorkOrderNo, SmallCurBatch)));
                    Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.小料MWS运行日志, "Small");
                    Metering = false;
                }
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }

        }
        /// <summary>
        /// 接收PCS当前工单信息
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttCurWorkOrder_MessageReceived(string SubMsg)
        {
            try
            {
                #region 反序列化对象
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                object oworder = serializer.Deserialize(new JsonTextReader(sr), typeof(MWorkOrder));
                MWorkOrder WorkOrder = oworder as MWorkOrder;
                #endregion
                // The update applies only to a message for the current work order on this line;
                // others are ignored.
                if (WorkOrder != null && WorkOrder.WorkOrderNo == CurrentWorkOrder.WorkOrderNo && WorkOrder.LineNo == MachineAttribute.MachineID)
                {
                    if (CurrentWorkOrder != null && CurrentWorkOrder.SmallFormulaDetailModels != null)
                    {
                        // Each small formula detail whose ScaleNo and MaterialNo match an entry in
                        // the message gets that entry's metering state and actual value; unmatched
                        // details keep their values. These ActualValue sums are what
                        // SendHMixerWeight later writes as the discharge weight.
                        foreach (MScale mscale in WorkOrder.ListScales)
                        {
                            foreach (MFormulaDetail fd in mscale.ListFormulaDetails)
                            {
                                foreach (FormulaDetailModel smallFormulaDetail in CurrentWorkOrder.SmallFormulaDetailModels)
                                {
                                    if (smallFormulaDetail.ScaleNo == mscale.ScaleNo && smallFormulaDetail.MaterialNo == fd.MaterialNo)
                                    {
                                        smallFormulaDetail.MeteringEnum = (MeteringEnum)fd.MeteringEnum;
                                        smallFormulaDetail.ActualValue = fd.ActualValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }

        }

        /// <summary>
        /// 接收PCS发布中间件当前工单工单信息
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttMiddleWorkOrder_MessageReceived(string SubMsg)
        {
            try
            {
                #region 反序列化对象
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                object oworder = serializer.Deserialize(new JsonTextReader(sr), typeof(MWorkOrder));
                MWorkOrder tWorkOrder = oworder as MWorkOrder;
                #endregion
                // A null message clears LineWoBatch but leaves the other SmallMiddleWorkOrder
                // fields as they were.
                if (tWorkOrder != null)
                {
                    SmallMiddleWorkOrder.LineNo = tWorkOrder.LineNo;
                    SmallMiddleWorkOrder.WorkOrderNo = tWorkOrder.WorkOrderNo;
                    SmallMiddleWorkOrder.Batch = tWorkOrder.Batch;
                    if (!string.IsNullOrWhiteSpace(SmallMiddleWorkOrder.WorkOrderNo))
                        SmallMiddleWorkOrder.LineWoBatch
                            = SmallMiddleWorkOrder.LineNo + "-" + SmallMiddleWorkOrder.WorkOrderNo + "-" + SmallMiddleWorkOrder.Batch;
                    else
                        SmallMiddleWorkOrder.LineWoBatch = "";
                }
                else
                {
                    SmallMiddleWorkOrder.LineWoBatch = "";
                }
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }

        }
        /// <summary>
        /// 称料状态处理
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttScaleRealTime_MessageReceived(string SubMsg)
        {
            try
            {
                #region 反序列化对象
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                object oRealTimeData = serializer.Deserialize(new JsonTextReader(sr), typeof(ScaleAttribute));
                ScaleAttribute oScale = (ScaleAttribute)oRealTimeData;
                #endregion

                // The received scale is matched to a local entry by ScaleType; with no match the
                // message is dropped.
                ScaleAttribute _oScale = SmallScaleAttributes.Where(w => w.ScaleType == oScale.ScaleType).FirstOrDefault();
                if (_oScale != null)
                {
                    //遍历反射判断主键索引属性名相同转移赋值
                    Type targetType = _oScale.GetType();
                    Type sourceType = oScale.GetType();
                    // Every property of the received object is copied onto the local entry with
                    // the same name, so the local object is updated in place and references to it
                    // stay valid.
                    foreach (PropertyInfo repMember in targetType.GetProperties())
                    {
                        foreach (PropertyInfo srcMember in sourceType.GetProperties())
                        {
                            if (repMember.Name == srcMember.Name)
                            {
                                repMember.SetValue(_oScale, srcMember.GetValue(oScale, null), null);
                            }
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// 工单队列信息
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttWorkOrderList_MessageReceived(string SubMsg)
        {
            try
            {
                #region 反序列化对象
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                object oSSW = serializer.Deserialize(new JsonTextReader(sr), typeof(MQTTClass.PList<MWorkOrder>));
                MQTTClass.PList<MWorkOrder> SSWorkOrders = (MQTTClass.PList<MWorkOrder>)oSSW;

                //重置工单队列显示
                RealSSWorkOrders.Dispose();
                // Only the first four orders have display slots; any further entries are ignored.
                for (int i = 0; i < SSWorkOrders.Count; i++)
                {
                    switch (i)
                    {
                        case 0:
                            RealSSWorkOrders.SSWorkOrder_01.WorkOrderNo = SSWorkOrders[i].WorkOrderNo;
                            RealSSWorkOrders.SSWorkOrder_01.Batch = SSWorkOrders[i].Batch;
                            RealSSWorkOrders.SSWorkOrder_01.LineNo = SSWorkOrders[i].LineNo.ToString();
                            // A discharge line number of 0 is shown as empty text.
                            RealSSWorkOrders.SSWorkOrder_01.DLineNo = SSWorkOrders[i].DischargeLineNo == 0 ? "" : SSWorkOrders[i].DischargeLineNo.ToString();
                            RealSSWorkOrders.SSWorkOrder_01.State = (int)SSWorkOrders[i].WoState;
                            break;

                        case 1:
                            RealSSWorkOrders.SSWorkOrder_02.WorkOrderNo = SSWorkOrders[i].WorkOrderNo;
                            RealSSWorkOrders.SSWorkOrder_02.Batch = SSWorkOrders[i].Batch;
                            RealSSWorkOrders.SSWorkOrder_02.LineNo = SSWorkOrders[i].LineNo.ToString();
                            RealSSWorkOrders.SSWorkOrder_02.DLineNo = SSWorkOrders[i].DischargeLineNo == 0 ? "" : SSWorkOrders[i].DischargeLineNo.ToString();
                            RealSSWorkOrders.SSWorkOrder_02.State = (int)SSWorkOrders[i].WoState;
                            break;
                        case 2:
                            RealSSWorkOrders.SSWorkOrder_03.WorkOrderNo = SSWorkOrders[i].WorkOrderNo;
                            RealSSWorkOrders.SSWorkOrder_03.Batch = SSWorkOrders[i].Batch;
                            RealSSWorkOrders.SSWorkOrder_03.LineNo = SSWorkOrders[i].LineNo.ToString();
                            RealSSWorkOrders.SSWorkOrder_03.DLineNo = SSWorkOrders[i].DischargeLineNo == 0 ? "" : SSWorkOrders[i].DischargeLineNo.ToString();
                            RealSSWorkOrders.SSWorkOrder_03.State = (int)SSWorkOrders[i].WoState;
                            break;
                        case 3:
                            RealSSWorkOrders.SSWorkOrder_04.WorkOrderNo = SSWorkOrders[i].WorkOrderNo;
                            RealSSWorkOrders.SSWorkOrder_04.Batch = SSWorkOrders[i].Batch;
                            RealSSWorkOrders.SSWorkOrder_04.LineNo = SSWorkOrders[i].LineNo.ToString();
                            RealSSWorkOrders.SSWorkOrder_04.DLineNo = SSWorkOrders[i].DischargeLineNo == 0 ? "" : SSWorkOrders[i].DischargeLineNo.ToString();
                            RealSSWorkOrders.SSWorkOrder_04.State = (int)SSWorkOrders[i].WoState;
                            break;
                    }
                }
                #endregion
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        /// <summary>
        /// 中间仓通知信息
        /// </summary>
        /// <param name="SubMsg"></param>
        private void icmqttMiddleStorage_MessageReceived(string SubMsg)
        {
            try
            {
                #region 反序列化对象
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(SubMsg);
                object oMiddleNotify = serializer.Deserialize(new JsonTextReader(sr), typeof(SmallMiddleNotify));
                // The notification is copied field by field onto SmallMiddleState by matching
                // property names, so the existing state object keeps its identity.
                SmallMiddleNotify MiddleNotify = (SmallMiddleNotify)oMiddleNotify;
                #endregion
                //遍历反射判断主键索引属性名相同转移赋值
                Type targetType = SmallMiddleState.GetType();
                Type sourceType = MiddleNotify.GetType();
                // Properties present on only one of the two types are left unchanged; a same-named
                // property with an incompatible type throws and is logged, ending the copy at that
                // point.
                foreach (PropertyInfo repMember in targetType.GetProperties())
                {
                    foreach (PropertyInfo srcMember in sourceType.GetProperties())
                    {
                        if (repMember.Name == srcMember.Name)
                        {
                            repMember.SetValue(SmallMiddleState, srcMember.GetValue(MiddleNotify, null), null);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.GetIns().WriteErrorLog(exc, Common.Log.LogType.PCS运行日志);
            }
        }
        #endregion
        #endregion
    }
}
