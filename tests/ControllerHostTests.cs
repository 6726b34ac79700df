using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CommonControl;
using ControllerHost;
using ControllerLib.Business.Component;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Xunit;
using static Tests.TestWait;

namespace Tests
{
    /// <summary>
    /// ControllerHost's typed commands (Program.Command, which its console loop runs on the Application's dispatcher).
    /// The machines need WPF, which Mono lacks, so the running machine here is ProcessMachine's mixer, made as
    /// ProcessMachine makes it from the shipped Servers.xml (server 10), with the in-memory PLC.
    /// </summary>
    public class ControllerHostTests
    {
        [Fact]
        public void TypedCommands_SetTheButtonState_CallTheMachine_AndRefuseWrongInput()
        {
            Server server;
            using (var reader = new StreamReader("Servers.xml"))
                server = ((List<Server>)new XmlSerializer(typeof(List<Server>)).Deserialize(reader)).Single(s => s.Num == 10);
            var cfg = ConfigurationManager.AppSettings;
            Program.Machine = new MixerEx(new Dictionary<string, string> { { "connstring", cfg["connstring"] }, { "DBIP", cfg["DBIP"] } },
                new ZJConfig(server), server, new Dictionary<string, Hashtable>());

            Program.Command("SystemButtonRun Start");
            Assert.Equal(SRunEnum.Start, MachineAttribute.SystemButtonRun);
            // the mixer writes once its session is up
            Assert.True(Wait(() => Program.Command("NextFlagWrite 2") == null && Equals(2, PlcStandIn.GetValue(10, "ns=2;s=NextFlag.Flag"))));

            Assert.Throws<MissingMemberException>(() => Program.Command("NextFlag 2"));
            Assert.ThrowsAny<Exception>(() => Program.Command("NextFlagWrite high"));
            Assert.ThrowsAny<Exception>(() => Program.Command("SystemButtonRun Fast"));
            Assert.Equal(SRunEnum.Start, MachineAttribute.SystemButtonRun);
        }
    }
}
