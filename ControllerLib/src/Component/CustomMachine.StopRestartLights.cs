/*
 * Runs the station's stop and restart handshakes, the remote discharge-complete handshakes, and
 * keeps the indicator lights, auto/manual, ready and pause outputs written through OPC groups.
 * Work moves through completion callbacks: Restart sets SystemState.Loading, clears work orders,
 * disposes scales and writes the reset group; its write-complete handler then starts either the
 * stop handshake or the restart handshake, and each handshake's completion clears Loading again.
 * WriteLight is a blocking loop that every 1.5 seconds builds only the light items whose
 * SystemState flag differs from the wanted state and writes them. Every method catches and logs
 * its own exceptions, and all of them reuse the shared arrLog field for log text.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Collections.Concurrent;

using ControllerLib.Business.Scales;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Model;
using MQTTClass;

using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event.ReceiveEvent;
using Opc.Ua.Reference.Client.Handshake;

using ControllerLib.Business.Enum;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Log = Common.Log;
using LogType = Common.Log.LogType;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        /// <summary>
        /// 写入B_Call信号
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PLCRequestHandshakeB_Call_ReceiveOFFComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // The arguments are not read; this callback only writes a fixed line to the
                // station log under the B_Call key.
                arrLog = new ArrayList() { "PC B_Call信号开始写入 False 成功" };
                Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "B_Call");
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        /// <summary>
        /// B给A发送排料完成信息
        /// </summary>
        private void B_DischargeComplete()
        {
            try
            {
                // This starts the B-side handshake. When it completes,
                // PCRequestHandshakeB_DischargeComplete_DeviceActionComplete logs the result and
                // moves on to RemoteSectionDischargeComplete.
                arrLog = new ArrayList() { "开始执行远端排料完成交握" };
                Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "BCALL");
                PCRequestHandshakeB_DischargeComplete.DeviceAction(0);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        /// <summary>
        /// A给B发送排料完成交握完成
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PCRequestHandshakeB_DischargeComplete_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList() { "远端排料完成交握完成" };
                Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "BCALL");
                // The A-side completion also ends here, so either remote handshake ends in the
                // same all-sections discharge-complete step.
                RemoteSectionDischargeComplete();
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        /// <summary>
        /// B给A发送排料完成信息
        /// </summary>
        private void A_DischargeComplete()
        {
            try
            {
                arrLog = new ArrayList() { "开始执行远端排料完成交握" };
                Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "ACALL");
                // This mirrors B_DischargeComplete but uses the A handshake object and the ACALL
                // log key. Its completion method below likewise calls
                // RemoteSectionDischargeComplete.
                PCRequestHandshakeA_DischargeComplete.DeviceAction(0);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        /// <summary>
        /// A给B发送排料完成交握完成
        /// </summary>
        /// <param name="ActionEventArgs"></param>
        /// <param name="requestHandle"></param>
        private void PCRequestHandshakeA_DischargeComplete_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList() { "远端排料完成交握完成" };
                Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "ACALL");
                RemoteSectionDischargeComplete();
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        /// <summary>
        /// 发送远端配料完成
        /// </summary>
        private void RemoteSectionDischargeComplete()
        {
            try
            {
                // This takes the first work order marked InProduction. If none exists,
                // FirstOrDefault yields null, and that null is passed to
                // HostScaleALLSectionDischargeComplete unchanged.
                WorkOrderModel
                    workOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                HostScaleALLSectionDischargeComplete(workOrder);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }

        /// <summary>
        /// 写入交握信息
        /// </summary>
        private void SystemStop()
        {
            try
            {
                arrLog = new ArrayList() { "执行计量停止交握" };
                Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "Station");
                // This runs from OpcGroupReset_AsyncWriteComplete when Restart was called with
                // Stop true. Its completion, PCRequestHandshakeStop_DeviceActionComplete, clears
                // Loading.
                PCRequestHandshakeStop.DeviceAction(0);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        private void PCRequestHandshakeStop_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                arrLog = new ArrayList() { "计量停止交握完成" };
                Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "Station");
                // This ends the stop path of a Restart(true) call. Loading was set true in Restart
                // and stays true until this handshake or the restart handshake completes.
                SystemState.Loading = false;
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }

        /// <summary>
        /// 重启计量站
        /// </summary>
        /// <param name="Stop">是否数据库Stop=1</param>
        public virtual void Restart(bool Stop = false)
        {
            try
            {
                // Loading is raised before anything else and is cleared only by the stop or
                // restart handshake completion. If a step below throws, the catch only logs it,
                // and Loading stays true.
                SystemState.Loading = true;

                // With the list empty, the WriteLight loop takes its ClearLight branch on the next
                // cycle and switches the lit lamps off.
                listWorkOrders.Clear();
                CurrentWorkOrder.Dispose();

                // Each non-null scale is disposed, but the HostScales collection itself is kept.
                // The restart completion still reads HostScales[0] afterwards.
                if (HostScales != null)
                {
                    for (int i = 0; i < HostScales.Count(); i++)
                    {
                        if (HostScales[i] != null)
                        {
                            HostScales[i].Dispose();
                        }
                    }
                }

                // Every reset item is set to false and written in one call. The request handle
                // carries the choice: 1 for Stop, 0 otherwise. OpcGroupReset_AsyncWriteComplete
                // reads it to pick the next handshake.
                OpcGroupReset.Items.ForEach(v => v.Value = false);
                OpcGroupReset.AsyncWrite(OpcGroupReset.Items.ToArray(), Stop ? 1 : 0);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        private void OpcGroupReset_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The handle was boxed as an int in Restart, so this cast matches. Restart(true)
                // gives 1 and leads to SystemStop. Restart() gives 0 and leads to
                // OnUpdateWorkOrderState("", 1) followed by the restart handshake. ItemValues
                // results are not checked before choosing a path.
                int Stop = (int)requestHandle;
                if (Stop == 1)
                {
                    arrLog = new ArrayList() { "执行计量停止交握" };
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "Station");
                    SystemStop();
                }
                else
                {
                    arrLog = new ArrayList() { "执行计量复位交握" };
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "Station");
                    OnUpdateWorkOrderState("", 1);
                    PCRequestHandshakeRestart.DeviceAction(0);
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        private void PCRequestHandshakeRestart_DeviceActionComplete(object ActionEventArgs, object requestHandle)
        {
            try
            {
                // This ends the normal restart path and releases the Loading flag that Restart
                // set.
                SystemState.Loading = false;
                arrLog = new ArrayList() { "复位交握完成" };
                Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "Station");
                // Only the first host scale has its tank, material and conduit state cleared.
                // Count() needs HostScales to be non-null; otherwise the exception is caught and
                // logged, and the small-handshake reset below is skipped.
                if (HostScales.Count() > 0)
                {
                    HostScales[0].ScaleProperty.TankNo = "";
                    HostScales[0].ScaleProperty.MaterialNo = "";
                    HostScales[0].ScaleProperty.MaterialName = "";
                    HostScales[0].ConduitStateValue.Value = false;
                }

                // Both small-station handshake records go back to empty values (false, empty
                // strings, zeros) before SendSmallReset runs, so no work order, batch or line
                // number from before the restart remains in them.
                SmallCallHandshake.Receive = false;
                SmallCallHandshake.Complete = false;
                SmallCallHandshake.WorkOrderNo = "";
                SmallCallHandshake.Batch = 0;
                SmallCallHandshake.LineNo = 0;
                SmallCallHandshake.DischargeLineNo = 0;

                SmallDischargeComplete.Receive = false;
                SmallDischargeComplete.Complete = false;
                SmallDischargeComplete.WorkOrderNo = "";
                SmallDischargeComplete.Batch = 0;
                SmallDischargeComplete.LineNo = 0;
                SmallDischargeComplete.DischargeLineNo = 0;

                SendSmallReset();

            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }

        /// <summary>
        /// This method never returns. Thread.Sleep blocks the caller, so it has to run on its own
        /// thread. The inner catch keeps the loop alive after any failed cycle.
        /// </summary>
        private void WriteLight()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        List<Item> items = new List<Item>();
                        // Worked example: with work orders present and two configured lines,
                        // DoubleLight is used; with exactly one line, SingleLight is used. With
                        // work orders present but Lines null or empty, items stays empty and
                        // nothing is written. With no work orders, ClearLight runs whatever the
                        // line count.
                        if (listWorkOrders.Count > 0)
                        {
                            if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() > 1)
                            {
                                items = DoubleLight();
                            }
                            else if (MachineAttribute.Lines != null && MachineAttribute.Lines.Count() == 1)
                            {
                                items = SingleLight();
                            }
                        }
                        else
                        {
                            items = ClearLight();
                        }

                        // The builders add only items whose value must change, so in a steady
                        // state nothing is written to the PLC.
                        if (items.Count > 0)
                        {
                            OpcGroupLight.AsyncWrite(items.ToArray(), 0);
                        }

                        // The database connection check runs on the same 1.5-second cycle as the
                        // light refresh.
                        TestDBConn();
                    }
                    catch (System.Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
                    }
                    Thread.Sleep(1500);
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
            finally
            {

            }
        }
        private List<Item> DoubleLight()
        {
            // Drives handles 1 to 8 for two lines. Line A uses Lines[0] and line B uses Lines[1],
            // and both exist because this builder runs only when Lines has more than one entry.
            // Handles 9 and 10 mirror SystemState.PCError into the error light and buzzer.
            List<Item> items = new List<Item>();
            // The whole foreach is inside one try. If any case throws, for example on a Lines
            // index, the rest of the handles are skipped and the items gathered so far are still
            // returned. Each case writes !flag, which equals the wanted value whenever flag and
            // wanted value differ.
            try
            {
                foreach (var v in OpcGroupLight.Items)
                {
                    switch (v.ClientHandle)
                    {
                        case 3:
                            // The line A metering light may be on only while line A has an
                            // in-production work order. Example: AMeteringlLight false and
                            // MeteringJudge() true gives a write of true. With no such work order,
                            // a lit lamp is forced to false.
                            WorkOrderModel LWorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0] && wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                            if (LWorkOrder != null)
                            {
                                // MeteringJudge takes no line argument, so the A and B metering
                                // lights are judged against the same result. They differ only in
                                // whether their line has an in-production work order.
                                if (SystemState.AMeteringlLight != MeteringJudge())
                                {
                                    items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.AMeteringlLight });
                                }
                            }
                            else
                            {
                                if (SystemState.AMeteringlLight)
                                {
                                    items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                                }
                            }

                            break;
                        case 4:
                            WorkOrderModel RWorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1] && wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();
                            if (RWorkOrder != null)
                            {
                                if (SystemState.BMeteringlLight != MeteringJudge())
                                {
                                    items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.BMeteringlLight });
                                }
                            }
                            else
                            {
                                if (SystemState.BMeteringlLight)
                                {
                                    items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                                }
                            }
                            break;
                        case 5:
                            // The ready light follows ButtonDischargeJudge for line A, called with
                            // both flags false. A write happens only when the judged value differs
                            // from the current SystemState flag.
                            if (SystemState.AReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[0], false, false))
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.AReadyLight });
                            }

                            break;
                        case 6:
                            if (SystemState.BReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[1], false, false))
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.BReadyLight });
                            }

                            break;
                        case 7:
                            // The discharge light follows DischargingJudge for the line, toggling
                            // only when the current flag and the judged state disagree.
                            if (SystemState.ADischargeLight != DischargingJudge(MachineAttribute.Lines[0]))
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.ADischargeLight });
                            }

                            break;
                        case 8:
                            if (SystemState.BDischargeLight != DischargingJudge(MachineAttribute.Lines[1]))
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.BDischargeLight });
                            }

                            break;
                        case 1:
                            // Unlike the metering case, this looks at the first work order on the
                            // line in any production state and uses its Call flag. When Call is
                            // set, the lamp is switched on if it is off; otherwise it is switched
                            // off if it is lit.
                            WorkOrderModel WorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[0]).FirstOrDefault();
                            if (WorkOrder != null && WorkOrder.Call)
                            {
                                if (!SystemState.ACallLight)
                                {
                                    items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.ACallLight });
                                }
                            }
                            else
                            {
                                if (SystemState.ACallLight)
                                {
                                    items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                                }
                            }

                            break;
                        case 2:
                            // This reuses the WorkOrder variable declared in case 1; the C# switch
                            // shares one scope across its cases. The logic is the same, applied to
                            // Lines[1].
                            WorkOrder = listWorkOrders.Where(wps => wps.LineNo == MachineAttribute.Lines[1]).FirstOrDefault();
                            if (WorkOrder != null && WorkOrder.Call)
                            {
                                if (!SystemState.BCallLight)
                                {
                                    items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.BCallLight });
                                }
                            }
                            else
                            {
                                if (SystemState.BCallLight)
                                {
                                    items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                                }
                            }

                            break;
                        case 9:
                            // The error light and the buzzer (case 10) are written with PCError
                            // itself, so both follow the PC error state no matter which builder
                            // runs.
                            if (SystemState.PCError != SystemState.Light)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = SystemState.PCError });
                            }
                            break;
                        case 10:
                            if (SystemState.PCError != SystemState.Buzzer)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = SystemState.PCError });
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
            return items;
        }
        private List<Item> SingleLight()
        {
            // This is the one-line form. Line A is judged as in DoubleLight, except the metering
            // light needs no in-production work order. Both call lights and all line B lights are
            // only ever switched off here. Lines[0] exists because WriteLight calls this only when
            // Lines has exactly one entry.
            List<Item> items = new List<Item>();
            try
            {
                // As in DoubleLight, one try covers the whole loop, so an exception returns
                // whatever items were collected before it.
                foreach (var v in OpcGroupLight.Items)
                {
                    switch (v.ClientHandle)
                    {
                        case 3:
                            if (SystemState.AMeteringlLight != MeteringJudge())
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.AMeteringlLight });
                            }
                            break;
                        case 5:
                            if (SystemState.AReadyLight != ButtonDischargeJudge(MachineAttribute.Lines[0], false, false))
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.AReadyLight });
                            }
                            break;
                        case 7:
                            if (SystemState.ADischargeLight != DischargingJudge(MachineAttribute.Lines[0]))
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = !SystemState.ADischargeLight });
                            }
                            break;
                        case 1:
                            if (SystemState.ACallLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 2:
                            if (SystemState.BCallLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 4:
                            if (SystemState.BMeteringlLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 6:
                            if (SystemState.BReadyLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 8:
                            if (SystemState.BDischargeLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 9:
                            if (SystemState.PCError != SystemState.Light)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = SystemState.PCError });
                            }
                            break;
                        case 10:
                            if (SystemState.PCError != SystemState.Buzzer)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = SystemState.PCError });
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
            return items;
        }
        private List<Item> ClearLight()
        {
            // Used when there are no work orders. The eight line lamps, handles 1 to 8, are
            // switched off if lit. The error light and buzzer still follow PCError, so an error
            // stays visible with an empty work order list.
            List<Item> items = new List<Item>();
            try
            {
                foreach (var v in OpcGroupLight.Items)
                {
                    switch (v.ClientHandle)
                    {
                        case 1:
                            if (SystemState.ACallLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 2:
                            if (SystemState.BCallLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 3:
                            if (SystemState.AMeteringlLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 4:
                            if (SystemState.BMeteringlLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 5:
                            if (SystemState.AReadyLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 6:
                            if (SystemState.BReadyLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 7:
                            if (SystemState.ADischargeLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 8:
                            if (SystemState.BDischargeLight)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = false });
                            }
                            break;
                        case 9:
                            if (SystemState.PCError != SystemState.Light)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = SystemState.PCError });
                            }
                            break;
                        case 10:
                            if (SystemState.PCError != SystemState.Buzzer)
                            {
                                items.Add(new Item() { ClientHandle = v.ClientHandle, NodeId = v.NodeId, Value = SystemState.PCError });
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
            return items;
        }
        /// <summary>
        /// Write results are ignored. The next WriteLight cycle compares the SystemState flags
        /// again and re-sends anything that still differs.
        /// </summary>
        private void OpcGroupLight_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
        }

        public void AM()
        {
            try
            {
                // Auto is read once so that both items get complementary values from the same
                // snapshot. Example: Auto true writes handle 1 false and handle 2 true. Items with
                // other handles keep their current values but are still sent in the same write.
                bool Auto = SystemState.Auto;
                foreach (var v in OpcGroupAM.Items)
                {
                    if (v.ClientHandle == 1)
                    {
                        v.Value = !Auto;
                    }
                    else if (v.ClientHandle == 2)
                    {
                        v.Value = Auto;
                    }
                }

                // The request handle is 0, and OpcGroupAM_AsyncWriteComplete does nothing with the
                // result.
                OpcGroupAM.AsyncWrite(OpcGroupAM.Items.ToArray(), 0);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        private void OpcGroupAM_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {

            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        private void Ready(bool Value)
        {
            try
            {
                // Every ready item gets the same value. The value is also passed as the request
                // handle, so the completion handler can repeat the same write.
                OpcGroupReady.Items.ForEach(v => v.Value = Value);
                OpcGroupReady.AsyncWrite(OpcGroupReady.Items.ToArray(), Value);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        private void OpcGroupReady_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                bool Value = (bool)requestHandle;
                // ResultID is tested as a bool per item. If any item reports false, Ready is
                // called again with the original value. No retry limit appears here, so rewriting
                // goes on as long as some item keeps failing.
                if (ItemValues.Where(b => !b.ResultID).Count() == 0)
                {
                    arrLog = new ArrayList() { "Ready写入成功 " };
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "Station");
                }
                else
                {
                    arrLog = new ArrayList() { "PC 写入Ready失败,重写" };
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.STATIONLOG, "Station");
                    Ready(Value);
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }

        public void Pause(bool Value)
        {
            try
            {
                // Every pause item gets the same value and is written with handle 0.
                // OpcGroupPause_AsyncWriteComplete does not check the result.
                OpcGroupPause.Items.ForEach(v => v.Value = Value);
                OpcGroupPause.AsyncWrite(OpcGroupPause.Items.ToArray(), 0);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
        private void OpcGroupPause_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {

            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }

        /// <summary>
        /// 数据无改变也进入 开始进入
        /// </summary>
        private void InitHandshakeSubscription()
        {
            try
            {
                if (MachineOpcServer != null)
                {
                    // The handshake subscription uses the group named "RealTime" with Num 1. If
                    // the server or that group or its items are missing, no subscription is
                    // created and OpcuaHandshakeScalesSubscription keeps its earlier value.
                    Group SubscriptionGroup = MachineOpcServer.Groups.Where(n => n.Name == "RealTime" && n.Num == 1).FirstOrDefault();

                    if (SubscriptionGroup != null && SubscriptionGroup.Items != null)
                    {
                        #region 设备交握
                        // CommType 0 selects ZJSubscription, and any other value selects
                        // OpcuaSubscription. Both get the same session, items, the
                        // "MachineHandshake" name and the DataChangeHandshakeSubscription
                        // callback.
                        if (MachineOpcServer.CommType == 0)
                        {
                            OpcuaHandshakeScalesSubscription = new ZJSubscription(MachineOpcuaSession, SubscriptionGroup.Items, "MachineHandshake", DataChangeHandshakeSubscription);
                        }
                        else
                        {
                            OpcuaHandshakeScalesSubscription = new OpcuaSubscription(MachineOpcuaSession, SubscriptionGroup.Items, "MachineHandshake", DataChangeHandshakeSubscription);
                        }
                        #endregion

                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.SYSERROR);
            }
        }
    }
}
