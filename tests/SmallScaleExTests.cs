using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ControllerLib.Business.Enum;
using ControllerLib.Business.Scales;
using MQTTClass;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Xunit;
using static Tests.TestWait;

namespace Tests
{
    /// <summary>
    /// SmallScaleEx (one small-material scale) against the in-memory PLC; the test plays the PLC.
    /// Every test has its own server Num, since the stand-in's table and the scale's subscription live on.
    /// </summary>
    public class SmallScaleExTests : ScalePlcTests
    {
        /// <summary>
        /// Starting at 190 keeps these server numbers (191, 192 and so on) apart from the
        /// host-scale tests' numbers.
        /// </summary>
        static int lastNum = 190;

        public SmallScaleExTests() : base(Interlocked.Increment(ref lastNum)) { }

        /// <summary>The scale's server as ControllerHost's Servers.xml describes it (three sequences).</summary>
        static Server MakeServer(int num)
        {
            string[] hs = { "FormulaHandshake", "DataUpload", "StartHandshake", "DischargeHandshake" };
            // The four handshake groups take the handles 201, 301, 401 and 501, in the order
            // listed.
            var groups = hs.Select((h, i) => Hs(h, 201 + 100 * i)).ToList();
            var realTime = new List<Item> { It(1, "Weight", 0, 2, 2), It(11, "DischargeValve") };
            realTime.AddRange(Enumerable.Range(1, 6).Select(i => It(100 + i, "Conduit", i)));
            realTime.AddRange(groups.SelectMany(g => g.Items));
            groups.Add(new Group { Name = "RealTime", Num = 1, Items = realTime });
            var formula = Enumerable.Range(1, 3).SelectMany(s => FormulaNames.Select((n, i) => It(1000 + 10 * s + i, n, s, n == "Channel" ? 1 : 2, n == "Channel" ? 0 : 2))).ToList();
            // The two Check items differ by Type, UP or Down, which selects the overproof sum
            // written to Check1 and Check2.
            formula.Add(It(1100, "Check", 1, 2, 2, "UP"));
            formula.Add(It(1101, "Check", 2, 2, 2, "Down"));
            groups.Add(new Group { Name = "Formula", Num = 1, Items = formula });
            // Here HighSpeed has DecimalDigit 1, unlike the host scale, so the PLC's value counts
            // tenths of a second.
            groups.Add(new Group
            {
                Name = "ConduitWeighing", Num = 1,
                Items = Enumerable.Range(1, 3).SelectMany(s => new[] { It(2000 + 10 * s, "Weight", s, 2, 2), It(2001 + 10 * s, "HighSpeed", s, 1, 1), It(2002 + 10 * s, "LowSpeed", s, 1) }).ToList()
            });
            return new Server { Num = num, CommType = 0, Name = "Small_01", Groups = groups };
        }

        SmallScaleEx NewScale(bool middleScale = false)
        {
            Server server = MakeServer(num);
            var scale = new SmallScaleEx(new Dictionary<string, string>(), new ScaleAttribute { ScaleType = ScaleTypeEnum.Small_01, IsMiddleScale = middleScale },
                new OpcuaConfig(server), server);
            Assert.True(Wait(() => scale.PCRequestHandshakeDischargeRun != null), "session set up");
            // The order is assigned only after the session is ready; sequence 2 is listed before
            // 1, and ConduitNoSort is what arrives as Channel.
            scale.CurrentWorkOrder = new MWorkOrder
            {
                WorkOrderNo = "WO1", Batch = 1,
                ListScales = new List<MScale> { new MScale { ScaleNo = 5, ListFormulaDetails = new List<MFormulaDetail> {
                    new MFormulaDetail { Sequence = 2, ConduitNoSort = 4, SetValue = 1.5m, Speed = 1.2m, Drop = 0.1m, StopValue = 1.4m, OverproofDown = 0.03m, OverproofUp = 0.04m, Inch = 0.01m },
                    new MFormulaDetail { Sequence = 1, ConduitNoSort = 3, SetValue = 12.345m, Speed = 10.5m, Drop = 0.25m, StopValue = 12m, OverproofDown = 0.05m, OverproofUp = 0.06m, Inch = 0.02m } } } }
            };
            return scale;
        }

        /// <summary>
        /// Single fails the test if the sequence is missing or duplicated.
        /// </summary>
        MFormulaDetail Detail(SmallScaleEx scale, int seq) => scale.CurrentWorkOrder.ListScales[0].ListFormulaDetails.Single(d => d.Sequence == seq);

        [Fact]
        public void FormulaDownload_WritesTheOrdersMaterials_ThenClosesTheHandshake()
        {
            SmallScaleEx scale = NewScale();
            // Plays the controlling machine by writing the formula as soon as the scale asks for
            // it.
            scale.OnSendFormula += p => scale.FormulaWrite();
            PlcBits("FormulaHandshake", true, "Start", "Request");
            Assert.True(Wait(() => Plc("Check2") != null), "formula written");
            Assert.Equal(true, Plc("FormulaHandshake.Receive"));

            // scaled by DecimalDigit 2 and floored; Channel (Byte 1) as Int16; sequence 3 is not in the order: zeros
            var expected = new Dictionary<int, int[]> { { 1, new[] { 3, 1234, 1050, 25, 1200, 5, 6, 2 } }, { 2, new[] { 4, 150, 120, 10, 140, 3, 4, 1 } }, { 3, new int[8] } };
            // For example, sequence 1's SetValue 12.345 times 100 is 1234.5, floored to 1234;
            // every value of sequence 3 must be zero.
            foreach (var seq in expected)
                for (int i = 0; i < FormulaNames.Length; i++)
                    Assert.Equal(i == 0 ? (object)(short)seq.Value[i] : seq.Value[i], Plc(FormulaNames[i] + seq.Key));
            // Worked sums: 0.06 + 0.04 = 0.10, times 100 gives 10, and 0.05 + 0.03 = 0.08 gives 8.
            Assert.Equal(10, Plc("Check1"));   // Type UP: the sum of OverproofUp
            Assert.Equal(8, Plc("Check2"));    // Type Down: the sum of OverproofDown

            // the PLC drops Request: the PC clears Receive and Complete
            PlcBits("FormulaHandshake", false, "Start", "Request");
            Assert.True(Wait(() => Equals(false, Plc("FormulaHandshake.Receive")) && Equals(false, Plc("FormulaHandshake.Complete"))), "handshake closed");
        }

        /// <summary>The PLC's weights and times of the whole order, Request of the data upload on.</summary>
        void PlcWeights(int unset = 0)
        {
            // The weights are 1234, 2234 and 3234 (12.34, 22.34, 32.34); only sequences 1 and 2
            // belong to the order.
            for (int s = 1; s <= 3; s++)
            {
                // Skipping a weight leaves that item without any value, since each test's fresh
                // server Num starts empty.
                if (s != unset) Plc("Weight" + s, 1000 * s + 234);
                Plc("HighSpeed" + s, (short)(105 + 10 * s));   // DecimalDigit 1: 11.5 and 12.5 s, cut to 11 and 12
                Plc("LowSpeed" + s, (short)s);
            }
            // Start and Request come last, so every value is in place before the scale reads.
            PlcBits("DataUpload", true, "Start", "Request");
        }

        [Fact]
        public void DataUpload_TurnsThePlcsWeightsIntoActualValues_AndCompletesTheScale()
        {
            SmallScaleEx scale = NewScale();
            int received = 0;
            scale.OnReceiveData += p => received++;
            PlcWeights();
            Assert.True(Wait(() => received == 1), "data received");
            // A complete upload moves the order's scale to ScaleStateEnum.Complete.
            Assert.Equal(ScaleStateEnum.Complete, scale.CurrentWorkOrder.ListScales[0].ScaleState);
            Assert.Equal(new[] { 12.34m, 22.34m }, new[] { Detail(scale, 1).ActualValue, Detail(scale, 2).ActualValue });
            Assert.Equal(new[] { 11, 1, 12, 2 }, new[] { Detail(scale, 1).HighSpeedTime, Detail(scale, 1).LowSpeedTime, Detail(scale, 2).HighSpeedTime, Detail(scale, 2).LowSpeedTime });

            PlcBits("DataUpload", false, "Start", "Request");
            Assert.True(Wait(() => Equals(false, Plc("DataUpload.Receive"))), "handshake closed");
        }

        [Fact]
        public void DataUpload_ReadsAgain_UntilEveryItemIsRead()
        {
            SmallScaleEx scale = NewScale();
            int received = 0;
            scale.OnReceiveData += p => received++;
            // a PLC item that gives no value yet: no result, the scale keeps reading
            PlcWeights(2);
            // With Weight2 missing, the 300 ms wait must run out without an OnReceiveData.
            Assert.False(Wait(() => received > 0, 300));
            // No partial result is kept: the scale state stays Default while the read is repeated.
            Assert.Equal(ScaleStateEnum.Default, scale.CurrentWorkOrder.ListScales[0].ScaleState);
            // Once 2500 appears, the repeated read succeeds, giving 25.00 for sequence 2.
            Plc("Weight2", 2500);
            Assert.True(Wait(() => received == 1), "data received");
            Assert.Equal(25m, Detail(scale, 2).ActualValue);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Discharge_CompletesThroughItsHandshake_ReportedOnlyWithoutAMiddleScale(bool middleScale)
        {
            SmallScaleEx scale = NewScale(middleScale);
            int completed = 0;
            scale.OnDischargeComplete += p => completed++;
            scale.DischargeRun();
            // DischargeRun sets Discharge before the handshake starts, so it is checked without
            // waiting.
            Assert.True(scale.ScaleProperty.Discharge);
            Assert.True(Wait(() => Equals(true, Plc("DischargeHandshake.Start")) && Equals(true, Plc("DischargeHandshake.Request"))), "PC request");
            PlcBits("DischargeHandshake", true, "Receive", "Complete");
            // the PC drops its bits after the completion has been handled
            Assert.True(Wait(() => Equals(false, Plc("DischargeHandshake.Start")) && Equals(false, Plc("DischargeHandshake.Request"))), "PC request off");
            Assert.False(scale.ScaleProperty.Discharge);
            // The completed handshake is reported only when the scale is not a middle scale.
            Assert.Equal(middleScale ? 0 : 1, completed);
        }
    }
}
