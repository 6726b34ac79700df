/*
 * Unit tests for in-memory classes of the MQTT library: the four-flag Handshake, the event-raising
 * PList, the run-state priority of SystemParams, and Dispose on work orders and slot sets. No
 * database or PLC is involved. Each test drives setters or list calls and checks the events or
 * values right after.
 */
using System.Collections.Generic;
using MQTTClass;
using Xunit;

namespace Tests
{
    public class MQTTClassTests
    {
        [Fact]
        public void HandshakeCompletesOnceWhenAllFourFlagsAreTrue()
        {
            var handshake = new Handshake();
            int completed = 0;
            handshake.HandshakeComplete += () => completed++;
            handshake.Start = true;
            handshake.Request = true;
            handshake.Receive = true;
            // Three true flags are not enough to complete the handshake.
            Assert.Equal(0, completed);
            handshake.Complete = true;
            // The fourth flag completes it, and the event fires before the setter returns.
            Assert.Equal(1, completed);
            handshake.Start = true;
            handshake.Complete = true;
            // Setting flags that are already true again does not fire a second time.
            Assert.Equal(1, completed);
            handshake.Receive = false;
            Assert.Equal(1, completed);
            handshake.Receive = true;
            // Dropping one flag and raising it again completes a new cycle, so completion fires on
            // each change to all four true, not on each set.
            Assert.Equal(2, completed);
        }

        [Fact]
        public void PListRaisesInsertDeleteDeleteAllAndClearWithItemAndIndex()
        {
            var list = new PList<MWorkOrder>();
            var events = new List<string>();
            list.OnInsert += (s, e) => events.Add("insert " + e.Item.WorkOrderNo + " " + e.Index);
            list.OnDelete += (s, e) => events.Add("delete " + e.Item.WorkOrderNo + " " + e.Index);
            list.OnDeleteALL += (s, e) => events.Add("all");
            list.OnClear += (s, e) => events.Add("clear");
            var first = new MWorkOrder { WorkOrderNo = "A" };
            var second = new MWorkOrder { WorkOrderNo = "B" };
            list.Add(first);
            list.Add(second);
            // Remove raises delete with the index the item had, which is 0 here.
            list.Remove(first);
            // RemoveAll raises only OnDeleteALL, with no per-item delete, and returns the number
            // removed.
            int removed = list.RemoveAll(w => w.WorkOrderNo == "B");
            // The list is empty again, so A goes back in at index 0.
            list.Add(first);
            list.Clear();
            Assert.Equal(new[] { "insert A 0", "insert B 1", "delete A 0", "all", "insert A 0", "clear" }, events);
            Assert.Equal(1, removed);
            Assert.Empty(list);
        }

        [Fact]
        public void GetSmallSystemFollowsFlagPriority()
        {
            // A fresh SystemParams starts with PLCError and Auto true, since Error and later Auto
            // are reported until those flags are cleared.
            var system = new SystemParams();
            system.Pause = true;
            system.Measurement = true;
            system.Ready = true;
            // The priority is Error, Pause, Running (from Measurement), Ready, Auto, then Manual;
            // each step clears the winning flag to expose the next.
            Assert.Equal(SRunEnum.Error, system.GetSmallSystem());
            system.PLCError = false;
            Assert.Equal(SRunEnum.Pause, system.GetSmallSystem());
            system.Pause = false;
            Assert.Equal(SRunEnum.Running, system.GetSmallSystem());
            system.Measurement = false;
            Assert.Equal(SRunEnum.Ready, system.GetSmallSystem());
            system.Ready = false;
            Assert.Equal(SRunEnum.Auto, system.GetSmallSystem());
            system.Auto = false;
            Assert.Equal(SRunEnum.Manual, system.GetSmallSystem());
        }

        [Fact]
        public void DisposeResetsWorkOrderAndSlotsForReuse()
        {
            var order = new MWorkOrder { WorkOrderNo = "W1", LineNo = 2, Batch = 3, WoState = WorkOrderStateEnum.MeteringComplete,
                ListScales = new List<MScale> { new MScale { ScaleNo = 1 } } };
            // Dispose returns the order to AwaitProducted, empties its scales and zeroes Batch, so
            // the instance can take another order.
            order.Dispose();
            Assert.Equal(WorkOrderStateEnum.AwaitProducted, order.WoState);
            Assert.Empty(order.ListScales);
            Assert.Equal(0, order.Batch);

            var orders = new SSWorkOrders();
            var slots = new[] { orders.SSWorkOrder_01, orders.SSWorkOrder_02, orders.SSWorkOrder_03, orders.SSWorkOrder_04 };
            foreach (var slot in slots)
            {
                slot.WorkOrderNo = "W1";
                slot.Batch = 5;
                slot.State = 2;
            }
            // Each of the four slots gets an empty order number, zero batch and zero state, while
            // Sort is set to its 1-based position.
            orders.Dispose();
            for (int i = 0; i < slots.Length; i++)
            {
                Assert.Equal("", slots[i].WorkOrderNo);
                Assert.Equal(0, slots[i].Batch);
                Assert.Equal(0, slots[i].State);
                Assert.Equal(i + 1, slots[i].Sort);
            }
        }
    }
}
