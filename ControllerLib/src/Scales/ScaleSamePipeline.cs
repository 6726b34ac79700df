/*
 * Wraps a scale so that its discharge-flag group can live on a separate area PLC. When an area
 * server is passed, the constructor opens a second session to it and, once that session connects,
 * sets up the area server's "DischargeFlag" group whose Num equals the scale type. The override
 * then suppresses the base setup on the scale's own session. Without an area server, the override
 * passes straight through to the base and the scale behaves like a plain ScaleEx.
 */
using Common;
using ControllerLib.Business.Model;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 大小料共用进料斗的投料秤：共用管路由区域PLC（服务器 Num 11）管理，
    /// 排料旗标写到区域PLC的 "DischargeFlag" 组（组 Num = 秤号）；无区域服务器时写本秤PLC。
    /// </summary>
    public class ScaleSamePipeline : ScaleEx
    {
        /// <summary>
        /// Stays null when no area server is given, or when construction threw before the session
        /// was created.
        /// </summary>
        private IOpcuaSession OpcuaAreaSession = null;
        private Server AreaOpcServer { get; set; }

        public ScaleSamePipeline(WorkOrderModel CurrentWorkOrder, Dictionary<string, string> systemConfig, ScaleAttribute ScaleProperty,
                                 IOpcuaConfig OPCConfig, Server OpcServer, IOpcuaConfig AreaConfig, Server AreaOpcServer)
            : base(CurrentWorkOrder, systemConfig, ScaleProperty, OPCConfig, OpcServer)
        {
            try
            {
                // Assigned before anything else so the override can tell which path applies. It
                // falls back to the base only while this is null.
                this.AreaOpcServer = AreaOpcServer;
                if (AreaOpcServer != null)
                {
                    if (AreaOpcServer.CommType == 0)
                        OpcuaAreaSession = new ZJSession(AreaConfig, AreaOpcServer);
                    else
                        OpcuaAreaSession = new OpcuaSession(AreaConfig, AreaOpcServer, ScaleProperty.ScaleType.ToString() + "Area");
                    // Calls the base method directly, because the override would skip it whenever
                    // an area server exists. FirstOrDefault yields null if no group matches both
                    // the name and this scale's number. Subscribed before Create so the handler is
                    // in place when the connection completes.
                    OpcuaAreaSession.ConnectComplete += (Status) => base.InitLoadDischargeFlag(OpcuaAreaSession,
                        this.AreaOpcServer.Groups.Where(n => n.Name == "DischargeFlag" && n.Num == (int)this.ScaleProperty.ScaleType).FirstOrDefault());
                    OpcuaAreaSession.Create();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the object is still built and may have no working
                // area session.
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        /// <summary>
        /// 本秤连接时：有区域服务器则由区域会话建组
        /// </summary>
        protected override void InitLoadDischargeFlag(IOpcuaSession Session, Group DischargeFlag)
        {
            if (this.AreaOpcServer == null)
                base.InitLoadDischargeFlag(Session, DischargeFlag);
        }
    }
}
