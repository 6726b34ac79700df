using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Xunit;
using static Tests.TestWait;
using static Tests.TestHelpers;

namespace Tests
{
    /// <summary>
    /// MixerEx (the mixer driver of ProcessMachine; MixerEx2 is its base) against the in-memory PLC; the test
    /// plays the PLC and, in the handlers, ProcessMachine. Each test has its own server Num. Work orders "t9m_…".
    /// </summary>
    public class MixerExTests : IDisposable
    {
        static int lastNum = 390;
        /// <summary>
        /// Interlocked gives each instance a distinct number above 390, even when instances are
        /// built on several threads.
        /// </summary>
        readonly int num = Interlocked.Increment(ref lastNum);
        /// <summary>
        /// The order matters: indexes 0, 1 and 2 pair with OnHostCALL, OnReceiveData and
        /// OnRubberCALL in the request test.
        /// </summary>
        static readonly string[] Handshakes = { "HostCallHandshake", "DataUpload", "RubberCallHandshake" };

        /// <summary>
        /// Node ids take the form ns=2;s=Mixer.&lt;name&gt;; bytes and digits default to 0.
        /// </summary>
        static Item It(int handle, string name, int bytes = 0, int digits = 0) =>
            new Item { ClientHandle = handle, NodeId = "ns=2;s=Mixer." + name, Name = name, Byte = bytes, DecimalDigit = digits };

        /// <summary>The mixer's server as ControllerHost's Servers.xml describes it.</summary>
        static Server MakeServer(int num)
        {
            // Each handshake group gets Start, Request, Receive and Complete items with handle 201
            // + 100*i + j; for example, DataUpload.Receive is 201 + 100 + 2 = 303.
            var groups = Handshakes.Select((h, i) => new Group { Name = h, Items = new[] { "Start", "Request", "Receive", "Complete" }.Select((b, j) => It(201 + 100 * i + j, h + "." + b)).ToList() }).ToList();
            var realTime = new List<Item> { It(1, "Running"), It(10, "MixerControlMode"), It(20, "ActualTemperature", 1, 1), It(21, "WordCode") };
            // The handshake items are also listed under RealTime.
            realTime.AddRange(groups.SelectMany(g => g.Items));
            groups.Add(new Group { Name = "RealTime", Items = realTime });
            groups.Add(new Group { Name = "Alarm", Num = 1, Items = new List<Item> { It(1, "Alarm.Door") } });
            groups.Add(new Group { Name = "WorkOrder", Items = new List<Item> { It(1, "WorkOrderNo"), It(2, "FormulaNo"), It(3, "Batch", 1), It(4, "CurrentBatch", 1) } });
            groups.Add(new Group { Name = "NextFlag", Items = new List<Item> { It(1, "NextFlag", 1) } });
            return new Server { Num = num, CommType = 0, Name = "Mixer", Groups = groups };
        }

        MixerEx NewMixer()
        {
            var cfg = ConfigurationManager.AppSettings;
            var systemConfig = new Dictionary<string, string> { { "connstring", cfg["connstring"] }, { "DBIP", cfg["DBIP"] }, { "Language", "en" } };
            var words = new Dictionary<string, Hashtable> { { "MX01", new Hashtable { { "en", "Mixing" } } } };
            Server server = MakeServer(num);
            var mixer = new MixerEx(systemConfig, new ZJConfig(server), server, words);
            // NextFlag becoming short 0 shows the session is up and the mixer has reset it. Values
            // are compared boxed, so an int 0 would never match.
            Assert.True(Wait(() => Equals((short)0, Plc("NextFlag"))), "session set up, PLC reset");
            return mixer;
        }

        object Plc(string name) => PlcStandIn.GetValue(num, "ns=2;s=Mixer." + name);
        void Plc(string name, object value) => PlcStandIn.SetValue(num, "ns=2;s=Mixer." + name, value);

        public void Dispose()
        {
            Sql("DELETE FROM \"WorkOrder\" WHERE \"WorkOrderNo\" LIKE 't9m\\_%'");
            Sql("DELETE FROM \"FormulaDetail\" WHERE \"FormulaNo\" LIKE 't9m\\_%'");
        }

        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        public void PlcRequest_RaisesItsOwnEvent_ThenClosesTheHandshake(int index)
        {
            MixerEx mixer = NewMixer();
            var raised = new List<string>();
            mixer.OnHostCALL += p => raised.Add(Handshakes[0]);
            mixer.OnReceiveData += p => raised.Add(Handshakes[1]);
            mixer.OnRubberCALL += p => raised.Add(Handshakes[2]);
            string hs = Handshakes[index];
            // Start and then Request, set as the PLC would set them, open the handshake.
            Plc(hs + ".Start", true);
            Plc(hs + ".Request", true);
            Assert.True(Wait(() => raised.Count > 0), "event raised");
            // Only the event for the requested handshake fires.
            Assert.Equal(new[] { hs }, raised);
            // The mixer acknowledges by setting Receive.
            Assert.Equal(true, Plc(hs + ".Receive"));
            Plc(hs + ".Request", false);
            // Once Request drops, the mixer clears both Receive and Complete.
            Assert.True(Wait(() => Equals(false, Plc(hs + ".Receive")) && Equals(false, Plc(hs + ".Complete"))), "handshake closed");
        }

        [Fact]
        public void RealTime_FillsTheMixerModels_AndAlarmsAreRaised()
        {
            MixerEx mixer = NewMixer();
            Item alarm = null;
            mixer.OnAlarm += a => alarm = a;
            Plc("Running", true);
            Plc("MixerControlMode", true);
            // 1234 with one decimal digit reads as 123.4.
            Plc("ActualTemperature", (short)1234);
            // The word code is looked up in the words table for language en, giving Mixing.
            Plc("WordCode", "MX01");
            Plc("Alarm.Door", true);
            Assert.True(Wait(() => mixer.MixerValveState.MixerControlMode && mixer.CurrentWorkOrder.ProcessMassage != "" && alarm != null), "values arrived");
            Assert.True(mixer.MixerProperty.Running);
            Assert.Equal(123.4m, mixer.CurrentWorkOrder.ActualTemperature);
            Assert.Equal("Mixing", mixer.CurrentWorkOrder.ProcessMassage);
            Assert.Equal(true, alarm.Value);
        }

        [Fact]
        public void BatchCycle_StartsWithTheOrdersTargetBatch_NextBatchAndFlag_ThenResets()
        {
            // The order is for machine 1 with a target of 3 batches; its formula has a single row.
            Sql("INSERT INTO \"WorkOrder\" (\"WorkOrderNo\", \"ProductNo\", \"FormulaName\", \"TargetBatchNum\", \"MachineID\") VALUES ('t9m_1', 't9m_F', 'F1', 3, 1)");
            Sql("INSERT INTO \"FormulaDetail\" (\"FormulaNo\", \"ScaleNo\", \"MaterialNo\") VALUES ('t9m_F', 1, 'M1')");
            MixerEx mixer = NewMixer();
            mixer.MixerProperty.Loading = true;
            mixer.MixerStart("t9m_1", 1);
            Assert.True(Wait(() => Equals("t9m_1", Plc("WorkOrderNo"))), "order written");
            // Batch carries the target 3 and CurrentBatch starts at 1, both written as shorts.
            Assert.Equal(new object[] { "t9m_F", (short)3, (short)1 }, new[] { Plc("FormulaNo"), Plc("Batch"), Plc("CurrentBatch") });

            // as ProcessMachine does on OnReceiveData with batches left
            mixer.CurrentWorkOrder.CurrentBatch++;
            // The batch is raised locally first, so the refresh sends 2 to the PLC; after the flag
            // write, NextFlag reads 1.
            mixer.RefreshCurrentBatchProcess();
            mixer.NextFlagWrite((int)MESPEAK_TYPE.CANCEL_PEAK);
            Assert.True(Wait(() => Equals((short)1, Plc("NextFlag")) && Equals((short)2, Plc("CurrentBatch"))), "next batch");

            // MixerReset: Dispose and Restart clear the order here and on the PLC
            mixer.Dispose();
            // After Dispose and Restart, the PLC order number is empty, NextFlag is 0 and Loading,
            // set true before the start, is false again.
            mixer.Restart();
            Assert.True(Wait(() => Equals("", Plc("WorkOrderNo")) && Equals((short)0, Plc("NextFlag"))), "PLC reset");
            Assert.False(mixer.MixerProperty.Loading);
        }
    }
}
