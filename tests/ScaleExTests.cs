using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Xunit;
using static Tests.TestWait;
using static Tests.TestHelpers;

namespace Tests
{
    /// <summary>
    /// ScaleEx (a host scale of the main line) against the in-memory PLC; the test plays the PLC
    /// and, in the event handlers, the part of CustomMachine that answers. Each test has its own server Num.
    /// Weighing records written here have work orders starting with "t9s_" and are removed afterwards.
    /// </summary>
    public class ScaleExTests : ScalePlcTests, IDisposable
    {
        static int lastNum = 290;

        public ScaleExTests() : base(Interlocked.Increment(ref lastNum)) { }

        /// <summary>The scale's server as ControllerHost's Servers.xml describes it (two sequences).</summary>
        static Server MakeServer(int num)
        {
            // The five handshake groups take the handle blocks 201, 301, 501, 601 and 701, each
            // with Start, Request, Receive and Complete at consecutive handles.
            var groups = new List<Group> { Hs("FormulaHandshake", 201), Hs("DataUpload", 301), Hs("DischargeHandshake", 501), Hs("CheckHandshake", 601), Hs("MiddleDischargeHandshake", 701) };
            var realTime = new List<Item> { It(1, "Weight", 0, 2, 2), It(11, "DischargeValve") };
            realTime.AddRange(Enumerable.Range(1, 12).Select(i => It(100 + i, "Conduit", i)));
            // The handshake bits are also listed in RealTime, the group the scale subscribes to,
            // next to the live weight, the valve and Conduit1 to Conduit12.
            realTime.AddRange(groups.SelectMany(g => g.Items));
            groups.Add(new Group { Name = "RealTime", Num = 1, Items = realTime });
            // Sequence s takes the handles 1000 + 10s + index, so SetValue2 is handle 1021;
            // Channel is one byte with no decimals, every other value two bytes with DecimalDigit
            // 2, and ServerHandle carries the sequence.
            groups.Add(new Group { Name = "Formula", Num = 1, Items = Enumerable.Range(1, 2).SelectMany(s => FormulaNames.Select((n, i) => It(1000 + 10 * s + i, n, s, n == "Channel" ? 1 : 2, n == "Channel" ? 0 : 2))).ToList() });
            // Per-sequence results: Weight has DecimalDigit 2, so a PLC Weight1 of 1234 reads as
            // 12.34, while HighSpeed and LowSpeed are one byte with no decimals, so 11 stays 11.
            groups.Add(new Group
            {
                Name = "ConduitWeighing", Num = 1,
                Items = Enumerable.Range(1, 2).SelectMany(s => new[] { It(2000 + 10 * s, "Weight", s, 2, 2), It(2001 + 10 * s, "HighSpeed", s, 1), It(2002 + 10 * s, "LowSpeed", s, 1) }).ToList()
            });
            groups.Add(new Group { Name = "MeasurementFlag", Num = 1, Items = new List<Item> { It(1, "MeasurementFlag", 0, 1) } });
            groups.Add(new Group { Name = "DischargeFlag", Num = 1, Items = new List<Item> { It(1, "DischargeFlag", 0, 1), It(2, "Line", 0, 1) } });
            return new Server { Num = num, CommType = 1, Name = "HostScale", Groups = groups };
        }

        /// <summary>
        /// Every scale this class creates shares this order; the data-upload test adds details to
        /// it and checks which of them the scale filled.
        /// </summary>
        readonly WorkOrderModel currentWorkOrder = new WorkOrderModel { FormulaDetailModels = new AsyncObservableCollection<FormulaDetailModel>() };

        ScaleEx NewScale(bool middleScale = false)
        {
            Server server = MakeServer(num);
            var cfg = ConfigurationManager.AppSettings;
            var systemConfig = new Dictionary<string, string> { { "connstring", cfg["connstring"] }, { "DBIP", cfg["DBIP"] } };
            var scale = new ScaleEx(currentWorkOrder, systemConfig, new ScaleAttribute { ScaleType = ScaleTypeEnum.HostScale, IsMiddleScale = middleScale }, new OpcuaConfig(server), server);
            // Waiting for this handler to be assigned keeps the test from writing PLC values
            // before the scale's session is set up.
            Assert.True(Wait(() => scale.PCRequestHandshakeMiddleDischargeRun != null), "session set up");
            Thread.Sleep(200); // the RealTime subscription's first round
            return scale;
        }

        /// <summary>Section 2 of batch 3 of order t9s_WO1: sequences 1 and 2, as CustomMachine hands it to the scale.</summary>
        static SectionFormulaModel Section() => new SectionFormulaModel
        {
            WorkOrderNo = "t9s_WO1", CurrentBatch = 3, Batch = 5, Section = 2,
            FormulaDetailModels = new List<FormulaDetailModel> {
                new FormulaDetailModel { Sequence = 2, ChannelNo = 4, MaterialNo = "t9s_M2", BarrelNo = 7, SetValue = 1.5m, Speed = 1.2m, Drop = 0.1m, StopValue = 1.4m, OverproofDown = 0.03m, OverproofUp = 0.04m, Inch = 0.01m },
                new FormulaDetailModel { Sequence = 1, ChannelNo = 3, MaterialNo = "t9s_M1", BarrelNo = 6, SetValue = 12.345m, Speed = 10.5m, Drop = 0.25m, StopValue = 12m, OverproofDown = 0.05m, OverproofUp = 0.06m, Inch = 0.02m } }
        };

        /// <summary>
        /// The backslash escapes the underscore, which LIKE would otherwise take as a one-character
        /// wildcard, so only work orders that begin with the literal t9s_ are deleted.
        /// </summary>
        public void Dispose() => Sql("DELETE FROM \"WeighingRecord\" WHERE \"WorkOrderNo\" LIKE 't9s\\_%'");

        [Fact]
        public void MeasurementStart_WritesTheFlag_ThenTheFormulaHandshakeWritesTheMeasuringSection()
        {
            ScaleEx scale = NewScale();
            // Plays the controlling machine: when the scale raises OnSendFormula, the handler
            // hands it the section and writes it at once, inside the open handshake.
            scale.OnSendFormula += p => { scale.MeasuringSection = Section(); scale.FormulaWrite(); };
            // The flag must arrive as an Int16 of 1, because Equals on a boxed short fails against
            // any other numeric type.
            scale.MeasurementStart(1);
            Assert.True(Wait(() => Equals((short)1, Plc("MeasurementFlag"))), "flag written");

            PlcBits("FormulaHandshake", true, "Start", "Request");
            // SetValue1 reaching 1234 shows that the write landed: 12.345 times 100 is 1234.5,
            // floored to 1234 and stored as an int.
            Assert.True(Wait(() => Equals(1234, Plc("SetValue1"))), "formula written");
            Assert.Equal(true, Plc("FormulaHandshake.Receive"));
            // scaled by DecimalDigit 2 and floored, by ServerHandle = Sequence; Channel (Byte 1) as Int16
            var expected = new Dictionary<int, int[]> { { 1, new[] { 3, 1234, 1050, 25, 1200, 5, 6, 2 } }, { 2, new[] { 4, 150, 120, 10, 140, 3, 4, 1 } } };
            // Section() lists sequence 2 first, so matching by the name suffix checks that values
            // are placed by Sequence and not by list position; Channel is compared as a short and
            // the rest as ints.
            foreach (var seq in expected)
                for (int i = 0; i < FormulaNames.Length; i++)
                    Assert.Equal(i == 0 ? (object)(short)seq.Value[i] : seq.Value[i], Plc(FormulaNames[i] + seq.Key));

            // Only after the PLC drops Start and Request does the scale clear Receive and
            // Complete.
            PlcBits("FormulaHandshake", false, "Start", "Request");
            Assert.True(Wait(() => Equals(false, Plc("FormulaHandshake.Receive")) && Equals(false, Plc("FormulaHandshake.Complete"))), "handshake closed");
        }

        [Fact]
        public void DataUpload_GivesTheWeightsToTheSectionAndTheBatchView_AndSavesWeighingRecords()
        {
            ScaleEx scale = NewScale();
            scale.MeasuringSection = Section();
            // Two details share section 2 and sequence 1 but carry scale numbers 1 and 2, so the
            // weight must go only to the detail of this scale.
            currentWorkOrder.FormulaDetailModels.Add(new FormulaDetailModel { ScaleNo = 1, Section = 2, Sequence = 1 });
            currentWorkOrder.FormulaDetailModels.Add(new FormulaDetailModel { ScaleNo = 2, Section = 2, Sequence = 1 });
            int received = 0, stockChanged = 0;
            scale.OnReceiveData += p => received++;
            scale.OnBucketStockChangeComplete += p => stockChanged++;
            // Conduit1 turning on marks sequence 1 as running; the scale finds that sequence in
            // MeasuringSection and shows its material.
            Plc("Conduit1", true);   // sequence 1 starts: the scale shows its material
            Assert.True(Wait(() => scale.ScaleProperty.MaterialNo == "t9s_M1"), "material shown");
            // Sequence s gets the weight 1000s + 234, so 1234 and 2234 read as 12.34 and 22.34,
            // with high/low speed times 11/1 and 12/2.
            for (int s = 1; s <= 2; s++) { Plc("Weight" + s, 1000 * s + 234); Plc("HighSpeed" + s, (short)(10 + s)); Plc("LowSpeed" + s, (short)s); }
            PlcBits("DataUpload", true, "Start", "Request");

            Assert.True(Wait(() => received == 1), "data received");
            var d1 = scale.MeasuringSection.FormulaDetailModels.Single(d => d.Sequence == 1);
            Assert.Equal(new[] { 12.34m, 22.34m }, scale.MeasuringSection.FormulaDetailModels.OrderBy(d => d.Sequence).Select(d => d.ActualValue));
            Assert.Equal(new[] { 11, 1 }, new[] { d1.HighSpeedTime, d1.LowSpeedTime });
            // The details keep insertion order, so 12.34 belongs to scale 1's detail and the 0 to
            // scale 2's, which is left untouched.
            Assert.Equal(new[] { 12.34m, 0m }, currentWorkOrder.FormulaDetailModels.Select(d => d.ActualValue));   // only this scale's detail

            // OnBucketStockChangeComplete is raised once the records are saved, so the query below
            // runs only after they exist.
            Assert.True(Wait(() => stockChanged == 1), "records saved");
            // First row traced: material t9s_M1, batch 3 from CurrentBatch, step 2 from Section,
            // bucket 6 from BarrelNo, channel 3, scale 1, high-speed time 11 and weight 12.34,
            // with rows ordered by MaterialNo.
            Assert.Equal("t9s_M1|3|2|6|3|1|11|12.34;t9s_M2|3|2|7|4|1|12|22.34", Sql(@"SELECT string_agg(concat_ws('|', ""MaterialNo"", ""Batch"", ""StepNo"", ""BucketNo"", ""ChannelNo"", ""ScaleNo"", ""HighSpeedTime"", ""WeighingValue""), ';' ORDER BY ""MaterialNo"")
                FROM ""WeighingRecord"" WHERE ""WorkOrderNo"" = 't9s_WO1'"));

            PlcBits("DataUpload", false, "Start", "Request");
            Assert.True(Wait(() => Equals(false, Plc("DataUpload.Receive"))), "handshake closed");
        }

        /// <summary>
        /// The discharge flag (with the line) comes first; CustomMachine answers it with the scale's discharge,
        /// or with a middle scale the middle bucket's, each a PC-request handshake.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DischargeStart_WritesFlagAndLine_ThenTheDischargeHandshakeCompletes(bool middleScale)
        {
            ScaleEx scale = NewScale(middleScale);
            int completed = 0, middleCompleted = 0;
            // Plays the controlling machine: it answers the written discharge flag with the
            // matching PC-request handshake, the middle bucket's for a middle scale and the
            // scale's own otherwise.
            scale.OnDischargeFlagComplete += p => { if (p.IsMiddleScale) scale.MiddleDischargeRun(); else scale.DischargeRun(); };
            scale.OnDischargeComplete += p => completed++;
            scale.OnMiddleDischargeComplete += p => middleCompleted++;
            // The argument 2 is the line, which goes out with the flag; both are written as Int16.
            scale.DischargeStart(2);
            string hs = middleScale ? "MiddleDischargeHandshake" : "DischargeHandshake";
            Assert.True(Wait(() => Equals(true, Plc(hs + ".Start")) && Equals(true, Plc(hs + ".Request"))), "PC request");
            Assert.Equal(new object[] { (short)1, (short)2 }, new[] { Plc("DischargeFlag"), Plc("Line") });
            // The scale raises its Discharge or MiddleDischarge property while the handshake is
            // open.
            Assert.True(Wait(() => middleScale ? scale.ScaleProperty.MiddleDischarge : scale.ScaleProperty.Discharge), "discharging");

            // The PLC acknowledges with Receive and Complete, and the scale then drops Request and
            // both discharge properties.
            PlcBits(hs, true, "Receive", "Complete");
            Assert.True(Wait(() => Equals(false, Plc(hs + ".Request"))), "PC request off");
            Assert.False(scale.ScaleProperty.Discharge || scale.ScaleProperty.MiddleDischarge);
            // Exactly one completion event is raised, the one that matches the handshake used.
            Assert.Equal(middleScale ? new[] { 0, 1 } : new[] { 1, 0 }, new[] { completed, middleCompleted });
        }

        [Fact]
        public void SamePipelineScale_WritesItsDischargeFlagToTheAreaPlc()
        {
            Server server = MakeServer(num), area = MakeServer(num + 500);
            // The area's DischargeFlag group is renumbered to the host-scale type's value; the
            // assertions below expect the flag written to that server.
            area.Groups.Single(g => g.Name == "DischargeFlag").Num = (int)ScaleTypeEnum.HostScale;
            var scale = new ScaleSamePipeline(currentWorkOrder, new Dictionary<string, string>(), new ScaleAttribute { ScaleType = ScaleTypeEnum.HostScale },
                new OpcuaConfig(server), server, new OpcuaConfig(area), area);
            int flagged = 0;
            scale.OnDischargeFlagComplete += p => flagged++;
            Assert.True(Wait(() => scale.PCRequestHandshakeMiddleDischargeRun != null), "session set up");
            Thread.Sleep(300); // the area session too
            scale.DischargeStart(1);
            Assert.True(Wait(() => flagged == 1), "flag written");
            Assert.Equal(new object[] { (short)1, (short)1, null }, new[] { PlcStandIn.GetValue(num + 500, "ns=2;s=Scale.DischargeFlag"), PlcStandIn.GetValue(num + 500, "ns=2;s=Scale.Line"), Plc("Line") });
        }

        [Fact]
        public void MiddleScale_DischargesIntoTheBucket_ThenReportsTheCheckWeighOfThePlc()
        {
            ScaleEx scale = NewScale(true);
            int completed = 0, checkedWeigh = 0;
            scale.OnDischargeComplete += p => completed++;
            scale.OnCheckComplete += p => checkedWeigh++;
            // A middle scale's own discharge into the bucket still goes through the ordinary
            // DischargeHandshake group.
            scale.DischargeRun();
            Assert.True(Wait(() => Equals(true, Plc("DischargeHandshake.Request"))), "PC request");
            PlcBits("DischargeHandshake", true, "Receive", "Complete");
            Assert.True(Wait(() => Equals(false, Plc("DischargeHandshake.Request"))), "PC request off");

            // After the discharge, the PLC itself opens the check-weigh handshake, and the scale
            // reports it through OnCheckComplete.
            PlcBits("CheckHandshake", true, "Start", "Request");
            Assert.True(Wait(() => checkedWeigh == 1), "check-weigh reported");
            // For a middle scale, the finished discharge raises no OnDischargeComplete.
            Assert.Equal(0, completed);
            PlcBits("CheckHandshake", false, "Start", "Request");
            Assert.True(Wait(() => Equals(false, Plc("CheckHandshake.Receive"))), "handshake closed");
        }
    }
}
