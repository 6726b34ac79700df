/*
 * Extends CustomMachine with a film scale that discharges when the mixer asks for rubber. The
 * constructor looks up the scale's OPC server and leaves RubberScale null if there is none. Both
 * virtual methods do nothing in that case. OnMixerCallRubber sets the remote-call flag and goes
 * straight into ProcessRubberDischarge, which clears it and starts the discharge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Scales;
using Common;
using Opc.Ua.Reference.Client.Device;
using LogType = Common.Log.LogType;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 胶料机台：主线 CustomMachine 加胶片秤（服务器 Num 0 = ScaleTypeEnum.RubberScale，与本机 CommType 相同；没有则 RubberScale 为 null）。
    /// 密炼机叫胶料时记下远程召唤，胶片秤排料。
    /// </summary>
    public class RubberMachine : CustomMachine
    {
        #region 构造函数
        public RubberMachine(Dictionary<string, string> systemConfig, List<Server> OpcServers,
            Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, Hashtable> LanguageDic)
            : base(systemConfig, OpcServers, AlarmLanguage, LanguageDic)
        {
            try
            {
                // Both CommType and Num must match. FirstOrDefault takes the first match or null,
                // and no match leaves RubberScale unset.
                Server RubberOpcServer = OpcServers.Where(nn => nn.CommType == MachineAttribute.CommType && nn.Num == (int)ScaleTypeEnum.RubberScale).FirstOrDefault();
                if (RubberOpcServer != null)
                {
                    // OpcuaConfig comes from the base class, which the base constructor has
                    // already set up.
                    RubberScale = new RubberScale(new RubberScaleAttribute { ScaleType = ScaleTypeEnum.RubberScale }, OpcuaConfig, RubberOpcServer);
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged and the machine is still built, with whatever base
                // state exists.
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }
        #endregion 构造函数

        #region 虚方法  密炼机叫胶料、胶片秤排料
        /// <summary>
        /// 密炼机叫胶料：记下远程召唤，执行胶片秤排料
        /// </summary>
        protected virtual void OnMixerCallRubber()
        {
            // Failures are logged as Error_Out and not rethrown.
            try
            {
                if (RubberScale != null)
                {
                    // A fresh list each time, so the shared arrLog field carries only this line
                    // into Process_Process.log.
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机叫胶料信号");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.Process, "Process");
                    // ProcessRubberDischarge clears this flag again before this method returns. An
                    // override of ProcessRubberDischarge sees it as true on entry.
                    RubberScale.ScaleProperty.RemoteCall = true;
                    ProcessRubberDischarge();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }

        /// <summary>
        /// 胶片秤排料：清除远程召唤，写排料旗标
        /// </summary>
        protected virtual void ProcessRubberDischarge()
        {
            try
            {
                if (RubberScale != null)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("胶片秤执行排料");
                    Log.GetIns().WriteReadmeLog(arrLog, LogType.Process, "Process");
                    // The flag is cleared before DischargeStart. If DischargeStart throws, the
                    // call is logged and not retried.
                    RubberScale.ScaleProperty.RemoteCall = false;
                    RubberScale.DischargeStart();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, LogType.Error_Out);
            }
        }
        #endregion 虚方法  密炼机叫胶料、胶片秤排料
    }
}
