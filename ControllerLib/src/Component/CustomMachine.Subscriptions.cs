/*
 * Receives value changes pushed by the PLC subscriptions and copies them into the machine's shared
 * state, and sets up those subscriptions from the configured server groups. Each Init method looks
 * up a named group on a server object. When the server, the group and its item list all exist, it
 * creates a subscription whose callback is the matching DataChange method; otherwise nothing is
 * created. The callbacks run once per delivered batch and skip items whose ResultID is false. They
 * route each item by ClientHandle, Type or ServerHandle into SystemState, the handshake objects,
 * the host scales' alarm lists or the alarm store. Every method catches its own exceptions and
 * writes them to the error log.
 */
using Common;
using ControllerDAL;
using ControllerLib.Business;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Handshake;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        #region 握手  

        /// <summary>
        /// Callback for the handshake subscription. ClientHandle chooses the target: 0 to 17 are
        /// machine status bits and lamps. Three-digit handles pick a handshake object by their
        /// hundreds digit and a field by their last digit: 1 Start, 2 Request, 3 Receive, 4
        /// Complete. For example, handle 302 sets Request on PCRequestHandshakeA_DischargeComplete.
        /// Handles not listed fall to default and are ignored.
        /// </summary>
        void DataChangeHandshakeSubscription(Item[] values, object requestHandle)
        {
            try
            {
                foreach (Item itemValue in values)
                {
                    // Items whose ResultID is false are passed over without touching any state.
                    if (itemValue.ResultID)
                    {
                        switch (itemValue.ClientHandle)
                        {
                            case 0:
                                // Every case casts Value straight to bool. A value of another type
                                // throws, and the outer catch then drops the rest of this batch;
                                // items already handled keep their new values.
                                SystemState.PLCError = (bool)itemValue.Value;
                                // The shared arrLog field is replaced with a fresh list for each
                                // logged change, so each SystemState log entry holds a single line
                                // such as the flag name followed by True or False.
                                arrLog = new ArrayList();
                                arrLog.Add("PLCError-  " + SystemState.PLCError.ToString());
                                // Entries go to the SystemState log through the Log singleton, one
                                // entry per change for handles 0 to 7.
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.SystemState, "SystemState");
                                break;
                            case 1:
                                // The Running bit is stored twice, in
                                // RunningHandshakeValue.SinglePoint and in SystemState.Running,
                                // before it is logged.
                                RunningHandshakeValue.SinglePoint = (bool)itemValue.Value;
                                SystemState.Running = (bool)itemValue.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Running-  " + SystemState.Running.ToString());
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.SystemState, "SystemState");
                                break;
                            case 2:
                                SystemState.Pause = (bool)itemValue.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Pause-  " + SystemState.Pause.ToString());
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.SystemState, "SystemState");
                                break;
                            case 3:
                                SystemState.Ready = (bool)itemValue.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Ready-  " + SystemState.Ready.ToString());
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.SystemState, "SystemState");
                                break;
                            case 4:
                                SystemState.Auto = (bool)itemValue.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Auto-  " + SystemState.Auto.ToString());
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.SystemState, "SystemState");
                                break;
                            case 5:
                                SystemState.Manual = (bool)itemValue.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Manual-  " + SystemState.Manual.ToString());
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.SystemState, "SystemState");
                                break;
                            case 6:
                                SystemState.Loacl = (bool)itemValue.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Loacl-  " + SystemState.Loacl.ToString());
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.SystemState, "SystemState");
                                break;
                            case 7:
                                SystemState.Remote = (bool)itemValue.Value;
                                arrLog = new ArrayList();
                                arrLog.Add("Remote-  " + SystemState.Remote.ToString());
                                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.SystemState, "SystemState");
                                break;
                            // Handles 8 to 17 update indicator, lamp and buzzer flags only; unlike
                            // the status bits above, these changes are not written to the log.
                            case 8:
                                SystemState.ACallLight = (bool)itemValue.Value;
                                break;
                            case 9:
                                SystemState.BCallLight = (bool)itemValue.Value;
                                break;
                            case 10:
                                SystemState.AMeteringlLight = (bool)itemValue.Value;
                                break;
                            case 11:
                                SystemState.BMeteringlLight = (bool)itemValue.Value;
                                break;
                            case 12:
                                SystemState.ADischargeLight = (bool)itemValue.Value;
                                break;
                            case 13:
                                SystemState.BDischargeLight = (bool)itemValue.Value;
                                break;
                            case 14:
                                SystemState.AReadyLight = (bool)itemValue.Value;
                                break;
                            case 15:
                                SystemState.BReadyLight = (bool)itemValue.Value;
                                break;
                            case 16:
                                SystemState.Light = (bool)itemValue.Value;
                                break;
                            case 17:
                                SystemState.Buzzer = (bool)itemValue.Value;
                                break;
                            // From here the handles follow the hundreds-digit scheme: 1xx and 2xx
                            // feed the PLC-side call handshakes for A and B, and 3xx to 7xx feed
                            // the PC-side request handshakes. Only the handshakeValue fields are
                            // set; this callback starts no handshake step itself.
                            case 101:
                                PLCRequestHandshakeA_Call.handshakeValue.Start = (bool)itemValue.Value;
                                break;
                            case 102:
                                PLCRequestHandshakeA_Call.handshakeValue.Request = (bool)itemValue.Value;
                                break;
                            case 103:
                                PLCRequestHandshakeA_Call.handshakeValue.Receive = (bool)itemValue.Value;
                                break;
                            case 104:
                                PLCRequestHandshakeA_Call.handshakeValue.Complete = (bool)itemValue.Value;
                                break;
                            case 201:
                                PLCRequestHandshakeB_Call.handshakeValue.Start = (bool)itemValue.Value;
                                break;
                            case 202:
                                PLCRequestHandshakeB_Call.handshakeValue.Request = (bool)itemValue.Value;
                                break;
                            case 203:
                                PLCRequestHandshakeB_Call.handshakeValue.Receive = (bool)itemValue.Value;
                                break;
                            case 204:
                                PLCRequestHandshakeB_Call.handshakeValue.Complete = (bool)itemValue.Value;
                                break;
                            case 301:
                                PCRequestHandshakeA_DischargeComplete.handshakeValue.Start = (bool)itemValue.Value;
                                break;
                            case 302:
                                PCRequestHandshakeA_DischargeComplete.handshakeValue.Request = (bool)itemValue.Value;
                                break;
                            case 303:
                                PCRequestHandshakeA_DischargeComplete.handshakeValue.Receive = (bool)itemValue.Value;
                                break;
                            case 304:
                                PCRequestHandshakeA_DischargeComplete.handshakeValue.Complete = (bool)itemValue.Value;
                                break;
                            case 401:
                                PCRequestHandshakeRestart.handshakeValue.Start = (bool)itemValue.Value;
                                break;
                            case 402:
                                PCRequestHandshakeRestart.handshakeValue.Request = (bool)itemValue.Value;
                                break;
                            case 403:
                                PCRequestHandshakeRestart.handshakeValue.Receive = (bool)itemValue.Value;
                                break;
                            case 404:
                                PCRequestHandshakeRestart.handshakeValue.Complete = (bool)itemValue.Value;
                                break;
                            case 501:
                                PCRequestHandshakeStop.handshakeValue.Start = (bool)itemValue.Value;
                                break;
                            case 502:
                                PCRequestHandshakeStop.handshakeValue.Request = (bool)itemValue.Value;
                                break;
                            case 503:
                                PCRequestHandshakeStop.handshakeValue.Receive = (bool)itemValue.Value;
                                break;
                            case 504:
                                PCRequestHandshakeStop.handshakeValue.Complete = (bool)itemValue.Value;
                                break;
                            case 601:
                                PCRequestHandshakeB_DischargeComplete.handshakeValue.Start = (bool)itemValue.Value;
                                break;
                            case 602:
                                PCRequestHandshakeB_DischargeComplete.handshakeValue.Request = (bool)itemValue.Value;
                                break;
                            case 603:
                                PCRequestHandshakeB_DischargeComplete.handshakeValue.Receive = (bool)itemValue.Value;
                                break;
                            case 604:
                                PCRequestHandshakeB_DischargeComplete.handshakeValue.Complete = (bool)itemValue.Value;
                                break;
                            case 701:
                                PCRequestHandshake_SmallDischarge.handshakeValue.Start = (bool)itemValue.Value;
                                break;
                            case 702:
                                PCRequestHandshake_SmallDischarge.handshakeValue.Request = (bool)itemValue.Value;
                                break;
                            case 703:
                                PCRequestHandshake_SmallDischarge.handshakeValue.Receive = (bool)itemValue.Value;
                                break;
                            case 704:
                                PCRequestHandshake_SmallDischarge.handshakeValue.Complete = (bool)itemValue.Value;
                                break;
                            default: break;
                        }


                    }

                }

            }
            catch (Exception ex)
            {
                // One error is logged per failed batch. Items processed before the failure keep
                // their new values, and later items in the batch are not applied.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }

        }

        #endregion

        #region PC报警

        /// <summary>
        /// Creates the PC alarm subscription on MachineZJServer from its first group named "Alarm"
        /// with Num 1. The same items are used twice. First, as a subscription that reports changes
        /// to DataChangePCAlarmSubscription. Second, as the group ZJGroupAlarm, created through
        /// MachineSystemSession, whose AsyncWriteComplete event is handled.
        /// </summary>
        void InitPCAlarmSubscription()
        {
            try
            {
                // A null server, a missing group or a null item list each leave the PC alarm
                // subscription and ZJGroupAlarm unset without logging anything.
                if (MachineZJServer != null)
                {
                    // FirstOrDefault returns null when no group matches both the name and the
                    // number, which the next check turns into a no-op.
                    var pclGroup = MachineZJServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (pclGroup != null)
                    {
                        if (pclGroup.Items != null)
                        {
                            PCAlarmScalesSubscription = new ZJSubscription(MachineSystemSession, pclGroup.Items, "PCAlarm", DataChangePCAlarmSubscription);
                            ZJGroupAlarm = MachineSystemSession.CreateGroup(pclGroup.Items, "PCAlarm");
                            // The handler is attached right after the group is created, so
                            // completions of writes issued on ZJGroupAlarm reach it.
                            ZJGroupAlarm.AsyncWriteComplete += ZJGroupAlarm_AsyncWriteComplete;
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
        /// Callback for the PC alarm items. Handle 1 also sets the remote database connection flag
        /// in SystemState. Apart from that, every good item is handled as an alarm, whatever its
        /// handle.
        /// </summary>
        void DataChangePCAlarmSubscription(Item[] values, object requestHandle)
        {
            try
            {
                foreach (Item item in values)
                {
                    if (item.ResultID)
                    {
                        switch (item.ClientHandle)
                        {
                            case 1:
                                SystemState.RemoteDatabaseConnection = (bool)item.Value;
                                break;
                        }

                        // The alarm record takes its group from the item name and its code from
                        // the item's LanguageCode, tagged with this machine's ID; no work order or
                        // batch is added on this path.
                        SysAlarmModel sysAlarmModel = new SysAlarmModel();
                        sysAlarmModel.AlarmGroup = item.Name;
                        sysAlarmModel.AlarmCode = item.LanguageCode;
                        sysAlarmModel.MachineID = MachineAttribute.MachineID;
                        // AlarmMsg is told about every change, raised or cleared, with the
                        // argument 1000, whereas the scale alarm callback passes 100.
                        AlarmMsg.AlarmChange(1000, item);
                        // Only a true value stores a record, so a cleared alarm updates AlarmMsg
                        // but adds nothing through AddMachineAlarm.
                        if ((bool)item.Value)
                        {
                            AddMachineAlarm(sysAlarmModel);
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
        /// Attached to ZJGroupAlarm's AsyncWriteComplete; the completed items are received here and
        /// nothing further is done with them.
        /// </summary>
        private void ZJGroupAlarm_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
        }
        #endregion

        #region 报警
        /// <summary>
        /// Builds the scale alarm subscriptions on MachineOpcServer from its first group named
        /// "Alarm" with Num 1. The items are split into chunks of at most 100, with one
        /// subscription per chunk, all reporting to DataChangeAlarmSubscription.
        /// </summary>
        void InitAlarmSubscription()
        {
            try
            {
                if (MachineOpcServer != null)
                {
                    var pclGroup = MachineOpcServer.Groups.Where(n => n.Name == "Alarm" && n.Num == 1).FirstOrDefault();
                    if (pclGroup != null)
                    {
                        if (pclGroup.Items != null)
                        {
                            List<List<Item>> itemChunks = new List<List<Item>>();
                            int TakeNum = 100;
                            // i advances by 100 per pass, so the loop runs once per started block
                            // of 100 items.
                            for (int i = 0; i < pclGroup.Items.Count; i = i + 100)
                            {
                                // Take grows by 100 while Skip follows i, so each pass yields the
                                // next block of up to 100 items. With 250 items, i runs 0, 100,
                                // 200, and the chunks are items 0–99, 100–199 and 200–249.
                                itemChunks.Add(pclGroup.Items.Take(TakeNum).Skip(i).ToList());
                                TakeNum = TakeNum + 100;
                            }

                            // The array has one slot per chunk; an empty item list gives zero
                            // chunks and an empty array.
                            OpcuaAlarmScalesSubscription = new IOpcuaSubscription[itemChunks.Count()];

                            for (int i = 0; i < OpcuaAlarmScalesSubscription.Length; i++)
                            {

                                // CommType 0 selects ZJSubscription and any other value selects
                                // OpcuaSubscription. Both take the same session, the tag "Alarm"
                                // and the same callback.
                                if (MachineOpcServer.CommType == 0)
                                { OpcuaAlarmScalesSubscription[i] = new ZJSubscription(MachineOpcuaSession, itemChunks[i], "Alarm", DataChangeAlarmSubscription); }
                                else
                                { OpcuaAlarmScalesSubscription[i] = new OpcuaSubscription(MachineOpcuaSession, itemChunks[i], "Alarm", DataChangeAlarmSubscription); }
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
        /// Callback for scale alarms. Type "1" to "4" selects HostScales[0] to HostScales[3], and
        /// only when that scale exists. A matching scale gets its alarm flag set and lends its work
        /// order and current batch to the alarm record. Items of any other Type, or for a missing
        /// scale, still reach AlarmMsg and the alarm store, just without scale data.
        /// </summary>
        void DataChangeAlarmSubscription(Item[] values, object requestHandle)
        {
            try
            {
                foreach (Item AlarmItem in values)
                {
                    if (AlarmItem.ResultID)
                    {
                        SysAlarmModel sysAlarmModel = new SysAlarmModel();
                        sysAlarmModel.AlarmGroup = AlarmItem.Name;
                        sysAlarmModel.AlarmCode = AlarmItem.LanguageCode;
                        sysAlarmModel.MachineID = MachineAttribute.MachineID;

                        if (AlarmItem.Type == "1")
                        {
                            // Type "1" needs at least one host scale; the later branches need two,
                            // three and four.
                            if (HostScales.Count() > 0)
                            {
                                // Run on the WPF dispatcher thread; the loop waits for it, so the
                                // order and batch are on the model before the alarm row is written.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        // ServerHandle is 1-based into AlarmStateValues: handle 1
                                        // sets element 0, and a handle larger than the list's
                                        // count is skipped rather than indexed. With 32 entries,
                                        // handle 32 sets element 31 and handle 33 is ignored.
                                        if (!(HostScales[0].AlarmStateValues.Count() < AlarmItem.ServerHandle))
                                        { HostScales[0].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value; }

                                        // Order number and batch are copied only when the scale
                                        // has a MeasuringSection; otherwise the record is stored
                                        // without them.
                                        if (HostScales[0].MeasuringSection != null)
                                        {
                                            sysAlarmModel.WorkOrderNo = HostScales[0].MeasuringSection.WorkOrderNo;
                                            sysAlarmModel.Batch = HostScales[0].MeasuringSection.CurrentBatch;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors inside the dispatcher delegate are logged here,
                                        // so the alarm itself is still shown and stored.
                                        Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                                    }

                                }));
                            }
                        }
                        else if (AlarmItem.Type == "2")
                        {
                            // Same steps as the Type "1" branch, applied to the second scale.
                            if (HostScales.Count() > 1)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (!(HostScales[1].AlarmStateValues.Count() < AlarmItem.ServerHandle))
                                        { HostScales[1].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value; }

                                        if (HostScales[1].MeasuringSection != null)
                                        {
                                            sysAlarmModel.WorkOrderNo = HostScales[1].MeasuringSection.WorkOrderNo;
                                            sysAlarmModel.Batch = HostScales[1].MeasuringSection.CurrentBatch;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                                    }

                                }));
                            }
                        }
                        else if (AlarmItem.Type == "3")
                        {
                            // Same steps again, applied to the third scale.
                            if (HostScales.Count() > 2)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (!(HostScales[2].AlarmStateValues.Count() < AlarmItem.ServerHandle))
                                        { HostScales[2].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value; }

                                        if (HostScales[2].MeasuringSection != null)
                                        {
                                            sysAlarmModel.WorkOrderNo = HostScales[2].MeasuringSection.WorkOrderNo;
                                            sysAlarmModel.Batch = HostScales[2].MeasuringSection.CurrentBatch;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                                    }

                                }));
                            }
                        }
                        else if (AlarmItem.Type == "4")
                        {
                            // Same steps again, applied to the fourth scale.
                            if (HostScales.Count() > 3)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        if (!(HostScales[3].AlarmStateValues.Count() < AlarmItem.ServerHandle))
                                        { HostScales[3].AlarmStateValues[AlarmItem.ServerHandle - 1].Value = (bool)AlarmItem.Value; }

                                        if (HostScales[3].MeasuringSection != null)
                                        {
                                            sysAlarmModel.WorkOrderNo = HostScales[3].MeasuringSection.WorkOrderNo;
                                            sysAlarmModel.Batch = HostScales[3].MeasuringSection.CurrentBatch;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                                    }

                                }));
                            }
                        }
                        // This runs after any dispatcher work has finished, so AlarmMsg hears of
                        // the change only once the scale's alarm flag is updated. Every good item
                        // is reported, raised or cleared, with the argument 100.
                        AlarmMsg.AlarmChange(100, AlarmItem);
                        // Only active alarms are stored. They carry the work order and batch
                        // picked up above when a scale supplied them.
                        if ((bool)AlarmItem.Value)
                        { AddMachineAlarm(sysAlarmModel); }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the dispatcher delegates, such as a non-boolean Value in the cast
                // above, end processing of the rest of this batch.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }
        #endregion

        #region 区域订阅
        /// <summary>
        /// Sets up the area subscription on AreaOpcServer from its first group named "RealTime".
        /// Unlike the alarm setup, there is no Num filter and no chunking, so all items go into one
        /// subscription on OpcuaAreaSession.
        /// </summary>
        void InitAreaSubscription()
        {

            try
            {
                if (AreaOpcServer != null)
                {

                    // Only the group name is matched here; if several groups share the name, the
                    // first one wins.
                    var realTimeGroup = AreaOpcServer.Groups.Where(n => n.Name == "RealTime").FirstOrDefault();
                    if (realTimeGroup != null)
                    {
                        if (realTimeGroup.Items != null)
                        {

                            // CommType picks the client type as in the alarm setup: 0 gives
                            // ZJSubscription and anything else gives OpcuaSubscription.
                            if (AreaOpcServer.CommType == 0)
                            { OpcuaHandshakeAreaSubscription = new ZJSubscription(OpcuaAreaSession, realTimeGroup.Items, "Area", DataChangeAreaSubscription); }
                            else
                            { OpcuaHandshakeAreaSubscription = new OpcuaSubscription(OpcuaAreaSession, realTimeGroup.Items, "Area", DataChangeAreaSubscription); }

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
        /// Callback for the area items. Only ClientHandle 0 is acted on, setting
        /// SystemState.AreaError; other items in the batch pass through without effect.
        /// </summary>
        void DataChangeAreaSubscription(Item[] values, object requestHandle)
        {
            try
            {
                foreach (Item v in values)
                {
                    if (v.ResultID)
                    {
                        switch (v.ClientHandle)
                        {
                            case 0:

                                SystemState.AreaError = (bool)v.Value;
                                break;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged like the other callbacks. A failed cast here leaves AreaError at its last
                // value.
                Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.Error);
            }

        }
        #endregion
        
    }
}
