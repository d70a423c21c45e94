/*
 * These tests read the generated Player model from byte payloads and apply patch commands to it.
 * Bytes runs a write action on a BinaryWriter, which writes little-endian, and returns the bytes.
 * WriteCounter writes the counter layout used by both the counters list and the patches. The tests
 * check the fields after each read, check that Map-derived values follow patches, and check that
 * bad commands throw.
 */
using System;
using System.IO;
using System.Linq;
using GeneratedModel;
using ModelTools;
using Xunit;
using ZergRush;

namespace Tests.Model
{
    /// <summary>
    /// The generated model read from payloads laid out as the server sends them (little-endian),
    /// the way PlayerController reads the Counters and DailyTasks messages.
    /// </summary>
    public class ModelTests
    {
        static byte[] Bytes(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            // Disposing the writer flushes it. MemoryStream.ToArray still works after the stream
            // is closed.
            using (var w = new BinaryWriter(ms)) write(w);
            return ms.ToArray();
        }

        static void WriteCounter(BinaryWriter w, CounterType type, uint aux, int value)
        {
            // Each counter takes 9 bytes (1 + 4 + 4), so the payload below is 2 + 2 × 9 = 20
            // bytes.
            w.Write((byte)type); w.Write(aux); w.Write(value);
        }

        [Fact]
        public void CountersAndDailyTasksReadFromTheirPayloads()
        {
            var player = new Player();
            // Counters_ValuesBa2Fe: u16 count, then (u8 type, u32 aux, i32 value) each.
            var counters = Bytes(w =>
            {
                w.Write((ushort)2);
                WriteCounter(w, CounterType.Battle, 0, 7);
                WriteCounter(w, CounterType.GainCurrency, 2, -3);
            });
            player.counters.ReadFromStream(counters.ToArray().ToReader());

            Assert.Equal(2, player.counters.Count);
            Assert.Equal(CounterType.GainCurrency, player.counters[1].id.type);
            Assert.Equal(2u, player.counters[1].id.auxNumber);
            Assert.Equal(-3, player.counters[1].value.value);

            // DailyTasks_CurrentTasksBa2Fe: u32 timeToUpdate, u8 canSwap, u16 count, then the tasks.
            var tasks = Bytes(w =>
            {
                // Header: u32 timeToUpdate, u8 canSwap, u16 count, which is 7 bytes. The task
                // itself is idx, group, type, counter (u8 + u32), start, target and state, which
                // is 17 bytes. The u16 reward count and two 10-byte rewards follow, for 46 bytes
                // in total.
                w.Write(3600u); w.Write((byte)1); w.Write((ushort)1);
                w.Write((byte)4); w.Write((byte)2); w.Write((byte)DailyTaskType.Win);
                w.Write((byte)CounterType.Battle); w.Write(0u);
                w.Write(5); w.Write(10); w.Write((byte)DailyTaskState.Ready);
                w.Write((ushort)2);
                w.Write((byte)RewardType.Coins); w.Write((byte)CardRarity.Common); w.Write(0u); w.Write(0u);
                w.Write((byte)RewardType.Card); w.Write((byte)CardRarity.Epic); w.Write(31u); w.Write(2u);
            });
            // One reader is used for all three reads, in payload order. If a read were swapped,
            // every value after it would shift.
            var reader = tasks.ToReader();
            player.timeToUpdateTasks.ReadFromStream(reader);
            player.canSwapTask.ReadFromStream(reader);
            var list = reader.ReadList<DailyTask>();

            // The position equals the length only if every byte was read, so each field's width
            // matches the layout.
            Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
            Assert.Equal(3600u, player.timeToUpdateTasks.value);
            Assert.True(player.canSwapTask.value);
            var task = Assert.Single(list);
            Assert.Equal((4, 2, DailyTaskType.Win), (task.taskIdx, task.taskGroup, task.type));
            Assert.Equal((CounterType.Battle, 0u), (task.counterId.type, task.counterId.auxNumber));
            Assert.Equal((5, 10), (task.startValue, task.targetValue));
            Assert.Equal(DailyTaskState.Ready, task.state.value);
            Assert.Equal(2, task.rewards.Count);
            var card = task.rewards[1];
            Assert.Equal((RewardType.Card, CardRarity.Epic, 31u, 2u), (card.type, card.rarity, card.auxId, card.count));
        }

        [Fact]
        public void PatchesChangeTheCollectionAndItsMapFollows()
        {
            var player = new Player();
            player.counters.ReadFromStream(Bytes(w =>
            {
                w.Write((ushort)2);
                WriteCounter(w, CounterType.Battle, 0, 1);
                WriteCounter(w, CounterType.TasksDone, 0, 2);
            }).ToReader());
            // Both maps are derived from the model, so the asserts below check that they update
            // after patches without being rebuilt.
            var values = player.counters.Map(c => c.id.type);
            var second = player.counters[1].value.Map(v => v * 10);

            // Player field 0 (counters), item 1, Counter field 0 (value), then the new i32.
            player.RunPatch(Bytes(w => { w.Write((short)0); w.Write((short)1); w.Write((short)0); w.Write(42); }).ToReader());
            // The value went from 2 to 42, and the ×10 map followed it from 20 to 420.
            Assert.Equal(42, player.counters[1].value.value);
            Assert.Equal(420, second.value);

            // -2 adds an item read from the stream, -3 removes by index, -5 clears.
            player.RunPatch(Bytes(w => { w.Write((short)0); w.Write((short)-2); WriteCounter(w, CounterType.GainCard, 9, 5); }).ToReader());
            // Removing index 0 (Battle) leaves TasksDone, followed by the GainCard counter added
            // by -2.
            player.RunPatch(Bytes(w => { w.Write((short)0); w.Write((short)-3); w.Write((short)0); }).ToReader());
            Assert.Equal(new[] {CounterType.TasksDone, CounterType.GainCard}, values.current);
            Assert.Equal(9u, player.counters[1].id.auxNumber);

            player.RunPatch(Bytes(w => { w.Write((short)0); w.Write((short)-5); }).ToReader());
            Assert.Equal(0, player.counters.Count);
            Assert.Empty(values.current);
        }

        [Fact]
        public void BadPatchCommandsThrow()
        {
            var player = new Player();
            // -1 as a Player-level command gives ArgumentException.
            Assert.Throws<ArgumentException>(() => player.RunPatch(Bytes(w => w.Write((short)-1)).ToReader()));
            // A command of -4 on field 3 must throw exactly Exception, because Assert.Throws
            // matches the exact type and not a subclass.
            Assert.Throws<Exception>(() => player.RunPatch(Bytes(w => { w.Write((short)3); w.Write((short)-4); }).ToReader()));
        }
    }
}
