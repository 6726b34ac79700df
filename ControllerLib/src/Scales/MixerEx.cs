/*
 * Adds one more PLC request, the rubber scale call, to the mill's handshakes and raises it as
 * OnRubberCALL with this machine's MixerProperty.
 */
using System.Collections;
using System.Collections.Generic;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 密炼机：开炼机 MixerEx2 的交握之外，另有叫胶料秤（RealTime 401-404 RubberCallHandshake）
    /// </summary>
    public class MixerEx : MixerEx2
    {
        /// <summary>
        /// 密炼机叫胶料秤
        /// </summary>
        public event ScaleActionEventArgs OnRubberCALL;

        public MixerEx(Dictionary<string, string> systemConfig, IOpcuaConfig OPCConfig, Server OpcServer, Dictionary<string, Hashtable> LanguageDic)
            : base(systemConfig, OPCConfig, OpcServer, LanguageDic)
        {
        }

        protected override void InitHandshake()
        {
            // Base handshakes 2 and 3 are registered first; key 4 routes RealTime ClientHandles
            // 401 to 404 to this one.
            base.InitHandshake();
            AddHandshake(4, "RubberCallHandshake", () => OnRubberCALL?.Invoke(this.MixerProperty));
        }
    }
}
