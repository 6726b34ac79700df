/*
 * Drives the PLC discharge flag for the rubber scale over an OPC session. The constructor picks a
 * session type from OpcServer.CommType and starts it. The DischargeFlag group is created only when
 * ConnectComplete fires, so DischargeStart needs that callback to have run first. DischargeStart
 * fills every item of the group and writes them asynchronously. ScaleProperty.Discharge stays true
 * until the write-complete callback sees every item succeed, and the same items are written again
 * whenever any item fails.
 */
using Common;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Linq;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 胶片秤：与PLC以OPC组交握（服务器 Num = 秤号 0，即 ScaleTypeEnum.RubberScale）；
    /// 组 DischargeFlag：写入排料旗标，PLC 据此把胶片排入密炼机。
    /// </summary>
    public class RubberScale
    {
        /// <summary>
        /// Rebuilt on each WriteLog call and holds only the one message passed in.
        /// </summary>
        private ArrayList arrLog;
        private IOpcuaSession OpcuaSession = null;
        /// <summary>
        /// Stays null until OpcuaSession_ConnectComplete runs; DischargeStart and the
        /// write-complete retry both read its Items.
        /// </summary>
        private IOpcuaGroup OpcuaGroupDischargeFlag = null;

        #region 胶秤属性
        /// <summary>
        /// 胶秤参数（RemoteCall = 密炼机叫胶料尚未排料）
        /// </summary>
        public RubberScaleAttribute ScaleProperty { get; set; }
        private IOpcuaConfig OPCConfig { get; set; }
        private Server OpcServer { get; set; }
        #endregion

        public RubberScale(RubberScaleAttribute ScaleProperty, IOpcuaConfig OPCConfig, Server OpcServer)
        {
            try
            {
                this.ScaleProperty = ScaleProperty;
                this.OpcServer = OpcServer;
                this.OPCConfig = OPCConfig;
                // CommType 0 selects ZJSession; any other value uses OpcuaSession tagged with the
                // scale type name.
                if (this.OpcServer.CommType == 0)
                {
                    OpcuaSession = new ZJSession(this.OPCConfig, this.OpcServer);
                }
                else
                {
                    OpcuaSession = new OpcuaSession(this.OPCConfig, this.OpcServer, this.ScaleProperty.ScaleType.ToString());
                }
                // The handler is attached before Create is called, so it is in place whenever the
                // session reports completion.
                OpcuaSession.ConnectComplete += OpcuaSession_ConnectComplete;
                OpcuaSession.Create();
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the constructor never throws; if session creation
                // failed, OpcuaSession stays null.
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void OpcuaSession_ConnectComplete(bool Status)
        {
            try
            {
                // Takes the first server group whose Name is exactly DischargeFlag, or null when
                // there is none.
                OpcuaGroupDischargeFlag = OpcuaSession.CreateGroup(this.OpcServer.Groups.Where(n => n.Name == "DischargeFlag").FirstOrDefault());
                OpcuaGroupDischargeFlag.AsyncWriteComplete += OpcuaGroupDischargeFlag_AsyncWriteComplete;
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        #region 排料旗标
        /// <summary>
        /// 写入排料旗标（各点位 1/true），写入中 ScaleProperty.Discharge 为 true
        /// </summary>
        public void DischargeStart()
        {
            try
            {
                WriteLog("PC 写入胶片秤排料旗标");
                foreach (Item item in OpcuaGroupDischargeFlag.Items)
                {
                    // The value's type follows item.Byte: 1 gives an Int16 of 1, 2 gives an Int32
                    // of 1, and any other value gives boolean true.
                    item.Value = item.Byte == 1 ? (object)(Int16)1 : item.Byte == 2 ? (object)1 : true;
                    item.WritePriority = 1;
                }
                // Set before AsyncWrite, so the flag already reads true even if the completion
                // callback arrives at once; only a fully successful write clears it.
                this.ScaleProperty.Discharge = true;
                OpcuaGroupDischargeFlag.AsyncWrite(OpcuaGroupDischargeFlag.Items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void OpcuaGroupDischargeFlag_AsyncWriteComplete(Item[] ItemValues, Object requestHandle)
        {
            try
            {
                // Success needs ResultID true on every returned item; by the rules of All, an
                // empty array also counts as success.
                if (ItemValues.All(b => b.ResultID))
                {
                    WriteLog("胶片秤排料旗标写入成功");
                    this.ScaleProperty.Discharge = false;
                }
                else
                {
                    WriteLog("胶片秤排料旗标写入失败，重新写入");
                    // Writes the same item values that DischargeStart set, and Discharge stays
                    // true until a write fully succeeds.
                    OpcuaGroupDischargeFlag.AsyncWrite(OpcuaGroupDischargeFlag.Items.ToArray(), 0);
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
        #endregion

        private void WriteLog(string Message)
        {
            arrLog = new ArrayList();
            arrLog.Add(Message);
            // Each message goes to the Communication log category under the scale type name.
            Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Communication, this.ScaleProperty.ScaleType.ToString());
        }
    }
}
