using ControllerLib.Business.Enum;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Xunit;
using static Tests.TestWait;

namespace Tests
{
    /// <summary>
    /// RubberScale (the rubber scale ProcessMachine discharges when the mixer calls for rubber) against the
    /// in-memory PLC. The machine classes cannot be built under Mono; the scale can.
    /// </summary>
    public class RubberScaleTests
    {
        [Fact]
        public void DischargeStart_WritesThePlcsDischargeFlag()
        {
            // the rubber scale's server as ControllerHost's Servers.xml describes it (there Num 0)
            var server = new Server { Num = 380, CommType = 1, Name = "胶片秤" };
            server.Groups.Add(new Group { Name = "DischargeFlag" });
            server.Groups[0].Items.Add(new Item { ClientHandle = 1, NodeId = "ns=2;s=DischargeFlag.Flag", Name = "Flag" });
            var scale = new RubberScale(new RubberScaleAttribute { ScaleType = ScaleTypeEnum.RubberScale }, new OpcuaConfig(server), server);

            // the session connects in the background; until then a discharge is only logged
            Assert.True(Wait(() => { scale.DischargeStart(); return Equals(true, PlcStandIn.GetValue(380, "ns=2;s=DischargeFlag.Flag")); }));
        }
    }
}
