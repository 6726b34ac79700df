/*
 * Runs the MQTT exchange between this machine and a small-ingredient scale system.
 * SendSmallMeteringWorkOrder builds a work order from the first work order's small formulas and
 * starts a task that republishes it. SmallCallRun raises a call that another polling task
 * publishes. Replies from the peer are deserialized with Newtonsoft.Json and copied into shared
 * handshake fields, which the polling tasks read to clear Start and Request. The sender tasks poll
 * every 1 to 1.5 seconds and publish only while the small system reports Auto.
 * SmallCallHandshake_HandshakeComplete stops the work-order task and moves the order on to Weigh.
 */
namespace ControllerLib.Business.Component
{
    using ControllerLib.Business.Convert;
    using ControllerLib.Business.Enum;
    using ControllerLib.Business.Model;
    using Opc.Ua.Reference.Client.Device;
    using System;
    using System.Collections;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;

    public partial class CustomMachine
    {
        #region MQTT Methods
        /// <summary>
        /// icmqttReady_MessageReceived
        /// </summary>
        /// <param name="SubMsg">message</param>
        private void IcmqttReady_MessageReceived(string SubMsg)
        {
            // Handles the scale's ready message. It deserializes the message as an MWorkOrder and
            // acts only if the line, work order number and batch all match the current call. In
            // that case it copies the handshake bits and the measured per-material results into
            // SmallWorkOrder and into the displayed detail rows. An empty message deserializes to
            // null, and reading its fields then throws into the catch below.
            try
            {
                this.arrLog = new ArrayList();
                this.arrLog.Add("收到小料秤备妥信号");
                Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");

                // The batch compared here is the HostScale formula's CurrentBatch on the first
                // work order, the same source that SmallCallRun and SendSmallMeteringWorkOrder2
                // use.
                ScaleFormulaModel sf = this.listWorkOrders[0].ScaleFormulaModels.Where(st => (st.ScaleType == ScaleTypeEnum.HostScale)).FirstOrDefault();
                int currentBatch = sf.CurrentBatch;
                Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                System.IO.StringReader sr = new System.IO.StringReader(SubMsg);
                object oWorkOrder = serializer.Deserialize(new Newtonsoft.Json.JsonTextReader(sr), typeof(MQTTClass.MWorkOrder));
                MQTTClass.MWorkOrder wOrder = oWorkOrder as MQTTClass.MWorkOrder;
                if (wOrder.LineNo == MachineAttribute.MachineID && wOrder.WorkOrderNo == this.listWorkOrders[0].WorkOrderNo && wOrder.Batch == currentBatch)
                {
                    // A matching message clears the PC error flag that a mismatched one sets, so
                    // the flag reflects the most recent ready message.
                    SystemState.PCError = false;
                    // Receive and Complete come from the nested H_Operation here, not from the
                    // CALL topic. Either source can meet the call loop's condition for clearing
                    // Start and Request.
                    this.SmallCallHandshake.Receive = wOrder.H_Operation.Receive;
                    this.SmallCallHandshake.Complete = wOrder.H_Operation.Complete;


                    this.arrLog = new System.Collections.ArrayList();
                    this.arrLog.Add("小料秤和叫料的产线工单批次一致，小料已备妥");
                    Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");

                    this.arrLog = new System.Collections.ArrayList();
                    this.arrLog.Add(string.Format("Ready-小料叫料完成信号， Receive-{0}，Complete-{1} ", this.SmallCallHandshake.Receive, this.SmallCallHandshake.Complete));
                    Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");

                    // Scales are matched by ScaleNo, which SendSmallMeteringWorkOrder2 sets to the
                    // integer value of each small formula's ScaleType. Incoming scales with no
                    // counterpart in SmallWorkOrder are skipped.
                    foreach (MQTTClass.MScale ms in wOrder.ListScales) 
                    {
                        foreach (MQTTClass.MScale mss in this.SmallWorkOrder.ListScales)
                        {
                            if(ms.ScaleNo == mss.ScaleNo)
                            {
                                foreach (MQTTClass.MFormulaDetail m in ms.ListFormulaDetails)
                                {
                                    foreach (MQTTClass.MFormulaDetail mm in mss.ListFormulaDetails)
                                    {
                                        // Materials are matched by MaterialNo within the same
                                        // scale. If a number occurs twice, every pairing is copied
                                        // and the last incoming entry wins. The work-order task
                                        // re-serializes SmallWorkOrder on each pass, so these
                                        // values go out in later publishes.
                                        if (m.MaterialNo == mm.MaterialNo)
                                        {
                                            mm.ActualValue = m.ActualValue;
                                            mm.StartTime = m.StartTime;
                                            mm.HighSpeedTime = m.HighSpeedTime;
                                            mm.LowSpeedTime = m.LowSpeedTime;

                                            this.arrLog = new System.Collections.ArrayList();
                                            this.arrLog.Add(string.Format("小料秤-{0}， 原料-{1}，计量重量-{2} ",
                                                ms.ScaleNo, m.MaterialNo, mm.ActualValue));
                                            Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");
                                        }
                                    }
                                }
                            }
                        }

                        //update widget 
                        if (CurrentWorkOrder != null && CurrentWorkOrder.SmallFormulaDetailModels != null)
                        {
                            // Only ActualValue is mirrored into the displayed rows, keyed by both
                            // ScaleNo and MaterialNo. The timing fields stay in SmallWorkOrder
                            // only.
                            foreach (MQTTClass.MFormulaDetail mfd in ms.ListFormulaDetails)
                            {
                                foreach (ControllerLib.Business.Model.FormulaDetailModel fdm in CurrentWorkOrder.SmallFormulaDetailModels)
                                {
                                    if (fdm.ScaleNo == ms.ScaleNo && fdm.MaterialNo == mfd.MaterialNo)
                                    {
                                        fdm.ActualValue = mfd.ActualValue;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // On a mismatch the log records both the incoming and the local line, order
                    // and batch, then raises PCError. No handshake bits or weights from the
                    // message are applied.
                    arrLog = new System.Collections.ArrayList();
                    arrLog.Add("小料秤和主磅产线工单批次不一致");
                    arrLog.Add(String.Format("小料秤产线-{0} 工单-{1} 批次-{2}; ", wOrder.LineNo, wOrder.WorkOrderNo, wOrder.Batch) + String.Format("叫料产线-{0} 工单-{1} 批次-{2}", MachineAttribute.MachineID, this.listWorkOrders[0].WorkOrderNo, currentBatch));
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FLT, "Small");
                    SystemState.PCError = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at FAT and not rethrown, so no exception leaves this handler.
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// IcmqttCALL_MessageReceived
        /// </summary>
        /// <param name="SubMsg">message</param>
        private void IcmqttCALL_MessageReceived(string SubMsg)
        {
            // Applies the peer's CALL reply only when its LineNo equals the one stored in
            // SmallCallHandshake, which SmallCallRun sets to MachineID.
            try
            {
                Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                System.IO.StringReader sr = new System.IO.StringReader(SubMsg);
                object oHandshake = serializer.Deserialize(new Newtonsoft.Json.JsonTextReader(sr), typeof(MQTTClass.Handshake));
                MQTTClass.Handshake handshake = oHandshake as MQTTClass.Handshake;
                // Start and Request are never taken from the message. They stay under local
                // control and are cleared by SendSmallCallHandshake's loop once Receive and
                // Complete are both true.
                if (handshake.LineNo == this.SmallCallHandshake.LineNo)
                {
                    this.SmallCallHandshake.Receive = handshake.Receive;
                    this.SmallCallHandshake.Complete = handshake.Complete;
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// IcmqttDischargeComplete_MessageReceived
        /// </summary>
        /// <param name="SubMsg">message</param>
        private void IcmqttDischargeComplete_MessageReceived(string SubMsg)
        {
            try
            {
                Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                System.IO.StringReader sr = new System.IO.StringReader(SubMsg);
                object oHandshake = serializer.Deserialize(new Newtonsoft.Json.JsonTextReader(sr), typeof(MQTTClass.Handshake));
                MQTTClass.Handshake handshake = oHandshake as MQTTClass.Handshake;
                // A nonzero LineNo equal to MachineID is required, so a message left at the
                // default LineNo of 0 is ignored.
                if (handshake.LineNo != 0 && handshake.LineNo == MachineAttribute.MachineID)
                {
                    this.SmallDischargeComplete.Receive = handshake.Receive;
                    this.SmallDischargeComplete.Complete = handshake.Complete;
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// IcmqttReset_MessageReceived
        /// </summary>
        /// <param name="SubMsg">message</param>
        private void IcmqttReset_MessageReceived(string SubMsg)
        {
            try
            {
                Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                System.IO.StringReader sr = new System.IO.StringReader(SubMsg);
                object oHandshake = serializer.Deserialize(new Newtonsoft.Json.JsonTextReader(sr), typeof(MQTTClass.Handshake));
                MQTTClass.Handshake handshake = oHandshake as MQTTClass.Handshake;
                // Reset replies are matched against SmallResetHandshake.LineNo, and only Receive
                // and Complete are copied. SendResetHandshake's loop reacts to them on its next
                // pass.
                if (handshake.LineNo == this.SmallResetHandshake.LineNo)
                {
                    this.SmallResetHandshake.Receive = handshake.Receive;
                    this.SmallResetHandshake.Complete = handshake.Complete;
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// sendSmall work order
        /// </summary>
        private void SendSmallMeteringWorkOrder()
        {
            try
            {
                // Picks the first work order in production, not necessarily listWorkOrders[0]. It
                // proceeds only if that order has a scale formula whose ScaleType compares above
                // RubberScale in the enum's ordering.
                WorkOrderModel woModel = this.listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                if (woModel != null && woModel.ScaleFormulaModels != null && woModel.ScaleFormulaModels.Count(ft => ft.ScaleType > ScaleTypeEnum.RubberScale) > 0)
                {
                    // The displayed detail list is cleared and rebuilt from every small formula,
                    // so rows from a previous order never mix with new ones. A small formula with
                    // a null detail list adds no rows.
                    this.CurrentWorkOrder.SmallFormulaDetailModels.Clear();
                    foreach (ScaleFormulaModel sModel in woModel.SmallFormulaModels)
                    {
                        if (sModel.SmallFormulaDetailModels != null)
                        {
                            foreach (var fd in sModel.SmallFormulaDetailModels)
                            {
                                // ScaleNo is the ScaleType's integer value, which is the same key
                                // the ready handler uses to update ActualValue in these rows.
                                this.CurrentWorkOrder.SmallFormulaDetailModels.Add(new FormulaDetailModel
                                {
                                    Sequence = fd.Sequence,
                                    WorkOrderNo = woModel.WorkOrderNo,
                                    CurrentBatch = woModel.CurrentBatch,
                                    ScaleNo = (int)sModel.ScaleType,
                                    Section = fd.Section,
                                    MaterialNo = fd.MaterialNo,
                                    MaterialName = fd.MaterialName,
                                    SetValue = fd.SetValue
                                });
                            }
                        }
                    }

                    // The sender reads the HostScale formula's batch and iterates the small
                    // formulas, so both must exist before it starts.
                    if (woModel.ScaleFormulaModels.Where(s => s.ScaleType == ScaleTypeEnum.HostScale).Count() > 0)
                    {
                        if (woModel != null && woModel.SmallFormulaModels != null && woModel.SmallFormulaModels.Count > 0)
                        {
                            // Metering must be true before the sender's task starts. Its loop
                            // tests Metering on entry and would otherwise end at once without
                            // publishing.
                            this.Metering = true;
                            this.SendSmallMeteringWorkOrder2();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// 执行小料秤工单
        /// </summary>
        private void SendSmallMeteringWorkOrder2()
        {
            // Builds SmallWorkOrder from listWorkOrders[0] and starts a task that republishes it
            // as JSON on the "WO" topic every 1.5 seconds. The order header carries the HostScale
            // batch, while each detail's Batch and CurrentBatch come from its own small formula.
            try
            {
                ScaleFormulaModel sf = this.listWorkOrders[0].ScaleFormulaModels.Where(st => (st.ScaleType == ScaleTypeEnum.HostScale)).FirstOrDefault();
                int currentBatch = sf.CurrentBatch;
                // SmallWorkOrder is replaced, not updated, so measured values copied in by an
                // earlier ready message are dropped. Later ready messages fill the new instance.
                this.SmallWorkOrder = new MQTTClass.MWorkOrder();

                this.SmallWorkOrder.LineNo = MachineAttribute.MachineID;
                this.SmallWorkOrder.WorkOrderNo = this.listWorkOrders[0].WorkOrderNo;
                this.SmallWorkOrder.Batch = currentBatch;
                // The MQTT order's WoState stays Confirmation. The loop below changes the
                // WorkOrderModel's state instead.
                this.SmallWorkOrder.WoState = MQTTClass.WorkOrderStateEnum.Confirmation;
                this.SmallWorkOrder.ListScales = new System.Collections.Generic.List<MQTTClass.MScale>();
                foreach (var s in this.listWorkOrders[0].SmallFormulaModels)
                {
                    MQTTClass.MScale item = new MQTTClass.MScale();
                    // ScaleNo is the ScaleType cast to int, the number that the ready handler and
                    // the displayed rows key on.
                    item.ScaleNo = (int)s.ScaleType;
                    item.ScaleState = MQTTClass.ScaleStateEnum.Idle;
                    item.ListFormulaDetails = new System.Collections.Generic.List<MQTTClass.MFormulaDetail>();
                    foreach (var fd in s.SmallFormulaDetailModels)
                    {
                        MQTTClass.MFormulaDetail fdetails = new MQTTClass.MFormulaDetail();
                        fdetails.MaterialNo = fd.MaterialNo;
                        fdetails.MaterialName = fd.MaterialName;
                        fdetails.MaterialType = fd.MaterialType;
                        fdetails.SetValue = fd.SetValue;
                        fdetails.AreaNo = fd.AreaNo;
                        fdetails.BarrelNo = fd.BarrelNo;
                        fdetails.Batch = s.CurrentBatch;
                        fdetails.ConduitNo = fd.ConduitNo;
                        // ConduitNoSort takes the channel number, and FormulaType takes the
                        // detail's ScaleNo as text.
                        fdetails.ConduitNoSort = fd.ChannelNo;
                        fdetails.CurrentBatch = s.CurrentBatch;
                        fdetails.Drop = fd.Drop;
                        fdetails.FormulaType = fd.ScaleNo.ToString();
                        fdetails.LineNo = fd.LineNo;
                        fdetails.OverproofDown = fd.OverproofDown;
                        fdetails.OverproofUp = fd.OverproofUp;
                        fdetails.Section = fd.Section;
                        fdetails.Speed = fd.Speed;
                        fdetails.StopValue = fd.StopValue;
                        fdetails.Inch = fd.Inch;
                        fdetails.WorkOrderNo = fd.WorkOrderNo;
                        fdetails.Sequence = fd.Sequence;
                        fdetails.BucketNo = fd.BucketNo;
                        fdetails.BucketGroupNo = fd.BucketGroupNo;

                        // These timings are sent empty. The ready handler later copies the scale's
                        // measured values into these same objects.
                        fdetails.StartTime = "";
                        fdetails.HighSpeedTime = 0;
                        fdetails.LowSpeedTime = 0;

                        item.ListFormulaDetails.Add(fdetails);

                        this.arrLog = new ArrayList();
                        // Format slots are filled out of order: Sequence goes to slot 10 and Inch
                        // to slot 11. Slot 8 takes the work order number from CurrentWorkOrder.
                        this.arrLog.Add(string.Format("磅秤:{0},下料顺序号：{10},管道号:{1},设置值:{2}，一段变速:{3},落差:{4}，停止重量:{5},允差下限:{6},允差上限:{7},寸动:{11},工单编号:{8},批次:{9} send", item.ScaleNo, fdetails.ConduitNo, fdetails.SetValue, fdetails.Speed, fdetails.Drop, fdetails.StopValue, fdetails.OverproofDown, fdetails.OverproofUp, this.CurrentWorkOrder.WorkOrderNo, currentBatch, fdetails.Sequence, fdetails.Inch));
                        Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small-Formula");
                    }
                    SmallWorkOrder.ListScales.Add(item);
                }

                // Materials are joined with "|" within a scale and scales with "_". Example: one
                // scale holding A at 1.5 and B at 2 and another holding C at 3 give
                // "A-1.5|B-2_C-3". SmallCallRun builds FormulaCode the same way.
                SmallWorkOrder.FormualDetails = String.Join("_", this.listWorkOrders[0].SmallFormulaModels.Select(s => String.Join("|", s.SmallFormulaDetailModels.Select(fd => fd.MaterialNo + "-" + fd.SetValue).ToArray())).ToArray());

                Task t = new Task(() =>
                {
                    try
                    {
                        // Outside Auto the loop only sleeps and keeps polling. It ends when
                        // Metering turns false, when the inner check breaks, or when an exception
                        // reaches the catch.
                        while (Metering)
                        {
                            if (this.SmallSystemState.GetSmallSystem() == MQTTClass.SRunEnum.Auto)
                            {
                                // Auto is read a second time, so besides an empty work order list
                                // or missing small formulas, a state change between the two reads
                                // also breaks the loop and ends the task.
                                if (this.listWorkOrders != null && this.listWorkOrders.Count > 0 && this.listWorkOrders[0].SmallFormulaModels != null && this.listWorkOrders[0].SmallFormulaModels.Count > 0 && this.SmallSystemState.GetSmallSystem() == MQTTClass.SRunEnum.Auto)
                                {
                                    // Marking OrderDown on each publish is what lets
                                    // SmallCallHandshake_HandshakeComplete advance the order to
                                    // Weigh. If this loop never publishes, that step logs failure.
                                    this.listWorkOrders[0].WoState = MQTTClass.WorkOrderStateEnum.OrderDown;
                                    // Serializing on every pass sends the current SmallWorkOrder,
                                    // including any ActualValue and timings the ready handler has
                                    // copied in since the last pass.
                                    string sendWO = Newtonsoft.Json.JsonConvert.SerializeObject(this.SmallWorkOrder);
                                    // The topic is SmallMQTTSetting.PubTopic formatted with the
                                    // machine ID and a suffix. The other senders use "CALL",
                                    // "Discharge" and "RESET" the same way.
                                    this.icmqttSmall.Publish(string.Format(SmallMQTTSetting.PubTopic, MachineAttribute.MachineID, "WO"), sendWO);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            System.Threading.Thread.Sleep(1500);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
                    }
                });
                // The task is started and not awaited, so this method returns at once. Calling it
                // again while Metering is true starts another loop that publishes the same field.
                t.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// send Small call handshake
        /// </summary>
        private void SendSmallCallHandshake()
        {
            // Starts an endless background loop that publishes SmallCallHandshake on the "CALL"
            // topic every 1.5 seconds while the small system is in Auto. Each call to this method
            // starts one more loop.
            try
            {
                Task t = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            if (this.SmallSystemState.GetSmallSystem() == MQTTClass.SRunEnum.Auto)
                            {
                                MQTTClass.Handshake handshake = new MQTTClass.Handshake();
                                // Once the peer reports both Receive and Complete, the request is
                                // dropped and the formula code and work order number are cleared.
                                // Receive and Complete are not reset here, so while they stay
                                // true, a Start and Request raised by SmallCallRun are cleared
                                // again on the next pass.
                                if (this.SmallCallHandshake.Receive && this.SmallCallHandshake.Complete)
                                {
                                    this.SmallCallHandshake.Start = false;
                                    this.SmallCallHandshake.Request = false;
                                    this.SmallCallHandshake.FormulaCode = "";

                                    this.SmallCallHandshake.WorkOrderNo = "";
                                }
                                // Formula code and work order number are sent only while a call is
                                // active. Otherwise the new Handshake keeps its defaults, and the
                                // message carries just the line number, Start and Request.
                                if (this.SmallCallHandshake.Start && this.SmallCallHandshake.Request)
                                {
                                    handshake.FormulaCode = this.SmallCallHandshake.FormulaCode;
                                    handshake.LineNo = this.SmallCallHandshake.LineNo;
                                    handshake.WorkOrderNo = this.SmallCallHandshake.WorkOrderNo;
                                }
                                handshake.LineNo = this.SmallCallHandshake.LineNo;
                                handshake.Start = this.SmallCallHandshake.Start;
                                handshake.Request = this.SmallCallHandshake.Request;
                                string sendHS = Newtonsoft.Json.JsonConvert.SerializeObject(handshake);
                                this.icmqttSmall.Publish(string.Format(SmallMQTTSetting.PubTopic, MachineAttribute.MachineID, "CALL"), sendHS);
                            }
                            System.Threading.Thread.Sleep(1500);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
                    }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// send Small discharge handshake
        /// </summary>
        private void SendSmallDischargeHandshake()
        {
            try
            {
                // Same polling pattern as the call sender, but publishing SmallDischargeComplete
                // on the "Discharge" topic. Start and Request are cleared once
                // IcmqttDischargeComplete_MessageReceived has stored Receive and Complete from the
                // peer.
                Task t = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            if (this.SmallSystemState.GetSmallSystem() == MQTTClass.SRunEnum.Auto)
                            {
                                MQTTClass.Handshake handshake = new MQTTClass.Handshake();
                                if (this.SmallDischargeComplete.Receive && this.SmallDischargeComplete.Complete)
                                {
                                    this.SmallDischargeComplete.Start = false;
                                    this.SmallDischargeComplete.Request = false;
                                }
                                // Work order number and batch are included only while Start and
                                // Request are both set. Otherwise they keep the new Handshake's
                                // defaults.
                                if (this.SmallDischargeComplete.Start && this.SmallDischargeComplete.Request)
                                {
                                    handshake.WorkOrderNo = this.SmallDischargeComplete.WorkOrderNo;
                                    handshake.Batch = this.SmallDischargeComplete.Batch;
                                }
                                handshake.LineNo = this.SmallDischargeComplete.LineNo;
                                handshake.Start = this.SmallDischargeComplete.Start;
                                handshake.Request = this.SmallDischargeComplete.Request;
                                string sendHS = Newtonsoft.Json.JsonConvert.SerializeObject(handshake);
                                this.icmqttSmall.Publish(string.Format(SmallMQTTSetting.PubTopic, MachineAttribute.MachineID, "Discharge"), sendHS);
                            }
                            System.Threading.Thread.Sleep(1500);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
                    }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// SendSmallReset
        /// </summary>
        public void SendSmallReset()
        {
            try
            {
                // Publishes the plain text "Reset" once on the "RESET" topic from a new task and
                // returns without waiting. A failure inside the task goes to the FAT error log,
                // not to the caller.
                Task t = new Task(() =>
                {
                    try
                    {
                        // This text payload shares its topic with the JSON handshakes that
                        // SendResetHandshake publishes.
                        this.icmqttSmall.Publish(string.Format(SmallMQTTSetting.PubTopic, MachineAttribute.MachineID, "RESET"), "Reset");
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
                    }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// SendSmallResetHandshake
        /// </summary>
        private void SendResetHandshake()
        {
            try
            {
                // Polls every second, faster than the other senders' 1.5 seconds, and sends only
                // the line number, Start and Request from SmallResetHandshake. Start and Request
                // are cleared once the peer's stored Receive and Complete are both true.
                Task t = new Task(() =>
                {
                    try
                    {
                        while (true)
                        {
                            if (this.SmallSystemState.GetSmallSystem() == MQTTClass.SRunEnum.Auto)
                            {
                                MQTTClass.Handshake handshake = new MQTTClass.Handshake();
                                if (this.SmallResetHandshake.Receive && this.SmallResetHandshake.Complete)
                                {
                                    this.SmallResetHandshake.Start = false;
                                    this.SmallResetHandshake.Request = false;
                                }
                                handshake.LineNo = this.SmallResetHandshake.LineNo;
                                handshake.Start = this.SmallResetHandshake.Start;
                                handshake.Request = this.SmallResetHandshake.Request;
                                string sendHS = Newtonsoft.Json.JsonConvert.SerializeObject(handshake);
                                this.icmqttSmall.Publish(string.Format(SmallMQTTSetting.PubTopic, MachineAttribute.MachineID, "RESET"), sendHS);
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
                    }
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }
        #endregion

        #region Business Methods
        /// <summary>
        /// 小料秤叫料请求
        /// </summary>
        private void SmallCallRun()
        {
            try
            {
                // Raises the small-scale call after main-material metering. It fills
                // SmallCallHandshake with the formula code, machine ID, work order number and
                // HostScale batch, then sets Start and Request for SendSmallCallHandshake's loop
                // to publish.
                this.arrLog = new System.Collections.ArrayList();
                this.arrLog.Add("主料计量结束，小料开始叫料 ");
                Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");

                ScaleFormulaModel sf = this.listWorkOrders[0].ScaleFormulaModels.Where(st => (st.ScaleType == ScaleTypeEnum.HostScale)).FirstOrDefault();
                int currentBatch = sf.CurrentBatch;

                // The call is raised only when the first work order has at least one small
                // formula. Otherwise only a failure entry is logged and the handshake is left
                // untouched.
                if (this.listWorkOrders != null && this.listWorkOrders.Count > 0 && this.listWorkOrders[0].SmallFormulaModels != null && this.listWorkOrders[0].SmallFormulaModels.Count > 0)
                {

                    this.arrLog = new System.Collections.ArrayList();
                    this.arrLog.Add(string.Format("叫料工单{0}，批次{1}", listWorkOrders[0].WorkOrderNo, currentBatch));
                    Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");


                    // Uses the same "_" and "|" layout as FormualDetails, for example
                    // "A-1.5|B-2_C-3" for two scales.
                    this.SmallCallHandshake.FormulaCode = String.Join("_", this.listWorkOrders[0].SmallFormulaModels.Select(s => String.Join("|", s.SmallFormulaDetailModels.Select(fd => fd.MaterialNo + "-" + fd.SetValue).ToArray())).ToArray());
                    this.SmallCallHandshake.LineNo = MachineAttribute.MachineID;
                    this.SmallCallHandshake.WorkOrderNo = this.listWorkOrders[0].WorkOrderNo;
                    this.SmallCallHandshake.Batch = currentBatch;
                    // Setting Start and Request is what makes the call loop include FormulaCode
                    // and WorkOrderNo in its next message.
                    this.SmallCallHandshake.Start = true;
                    this.SmallCallHandshake.Request = true;

                    this.arrLog = new System.Collections.ArrayList();
                    this.arrLog.Add(string.Format("小料叫料开始信号， Start-{0}，Request-{1}，Receive-{2}，Complete-{3} ", SmallCallHandshake.Start, SmallCallHandshake.Request, SmallCallHandshake.Receive, SmallCallHandshake.Complete));
                    Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");
                }
                else
                {
                    this.arrLog = new System.Collections.ArrayList();
                    this.arrLog.Add("叫料失败");
                    Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// 小料秤叫料交握完成
        /// </summary>
        private void SmallCallHandshake_HandshakeComplete()
        {
            try
            {
                // Runs when the call handshake completes. It stops the work-order sender, and if
                // the first work order has small formulas and was already marked OrderDown by that
                // sender, it moves the order to Weigh and writes the small-scale formula.
                this.arrLog = new System.Collections.ArrayList();
                this.arrLog.Add(string.Format("小料叫料交握完成，产线工单批次一致判断"));
                Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");

                ScaleFormulaModel sf = this.listWorkOrders[0].ScaleFormulaModels.Where(st => (st.ScaleType == ScaleTypeEnum.HostScale)).FirstOrDefault();
                int currentBatch = sf.CurrentBatch;

                this.arrLog = new System.Collections.ArrayList();
                this.arrLog.Add(string.Format("写小料秤复称配方"));
                Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");

                // Metering is cleared before the check, so the work-order loop stops at its next
                // pass even when the start below fails.
                this.Metering = false;
                if (this.listWorkOrders != null && this.listWorkOrders.Count > 0 && this.listWorkOrders[0].SmallFormulaModels != null && this.listWorkOrders[0].SmallFormulaModels.Count > 0 && this.listWorkOrders[0].WoState == MQTTClass.WorkOrderStateEnum.OrderDown)
                {
                    this.arrLog = new System.Collections.ArrayList();
                    this.arrLog.Add(string.Format("开始启动吸小料,工单{0}，批次{1}", this.listWorkOrders[0].WorkOrderNo, currentBatch));
                    Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");

                    // Weigh is set before the formula write. A repeated call therefore finds the
                    // state no longer OrderDown and logs failure instead of writing again.
                    this.listWorkOrders[0].WoState = MQTTClass.WorkOrderStateEnum.Weigh;

                    this.WriteSamllScaleFormula();
                }
                else
                {
                    this.arrLog = new System.Collections.ArrayList();
                    this.arrLog.Add("开始启动吸小料失败");
                    Common.Log.GetIns().WriteReadmeLog(this.arrLog, Common.Log.LogType.FLT, "Small");
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }

        /// <summary>
        /// Init Load Small Scale Formula
        /// </summary>
        private void InitLoadSamllScaleFormula()
        {
            try
            {
                // Creates the OPC UA group from the server group named "SmallScaleFormula" and
                // attaches its async-write callback. It also creates a Dountdown with 5 wired to
                // its elapsed handler. Both fields are unset until this method runs.
                this.OpcuaGroupSmallFormula = this.MachineOpcuaSession.CreateGroup(this.MachineOpcServer.Groups.Where(n => n.Name == "SmallScaleFormula").FirstOrDefault());
                this.OpcuaGroupSmallFormula.AsyncWriteComplete += OpcuaGroupSmallFormula_AsyncWriteComplete;

                this.DountdownSmallFormula = new Opc.Ua.Reference.Client.Dountdown(5);
                this.DountdownSmallFormula.TimeElapsedComplete += DountdownSmallFormula_TimeElapsedComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.FAT);
            }
        }
        #endregion
    }
}
