/*
 * Model classes are read from a binary stream field by field, and the order of reads in each
 * ReadFromStream must match the order in which the data was written. Classes deriving from
 * DynamicModel also list their patchable members in children, and a patch addresses a member by
 * its position in that array. Plain data classes such as Reward and CounterDescriptor only
 * implement IDeserializable and are replaced whole rather than patched.
 */
using Mathfp;
using ModelTools;
using System.IO;

namespace GeneratedModel
{
    public sealed class CounterDescriptor : IDeserializable {
        public CounterType type;
        public uint auxNumber;

        public CounterDescriptor() {
        }
        public CounterDescriptor(BinaryReader stream){
            ReadFromStream(stream);
        }
        public void ReadFromStream(BinaryReader stream) {
            type = stream.ReadEnum<CounterType>();
            auxNumber = stream.ReadUInt32();
        }
    }

    /// <summary>
    /// The id is read from the stream but is not among the children, so a patch can only reach
    /// value, at field id 0.
    /// </summary>
    public sealed class Counter : DynamicModel {
        public CounterDescriptor id = new CounterDescriptor();
        public readonly Int32Cell value = new Int32Cell();
        public Counter() {
        }
        public Counter(BinaryReader stream){
            ReadFromStream(stream);
        }
        public override void ReadFromStream(BinaryReader stream) {
            {id.ReadFromStream(stream);};
            {value.ReadFromStream(stream);};
        }
        /// <summary>
        /// The array is built once on first access; because the cells are readonly fields, the
        /// cached references stay valid for the object's lifetime.
        /// </summary>
        private IDynamicModel[] children_;
        public override IDynamicModel[] children {
            get { return children_ ?? (children_ = new IDynamicModel[] {value}); }
        }
    }

    public sealed class DailyTask : DynamicModel {
        public byte taskIdx;
        public byte taskGroup;
        public DailyTaskType type;
        public int startValue;
        public int targetValue;
        public CounterDescriptor counterId = new CounterDescriptor();
        public readonly EnumCell<DailyTaskState> state = new EnumCell<DailyTaskState>();
        public readonly DynamicCollection<Reward> rewards = new DynamicCollection<Reward>();
        public DailyTask() {
        }
        public DailyTask(BinaryReader stream){
            ReadFromStream(stream);
        }
        /// <summary>
        /// The reading order differs from the declaration order: counterId comes right after type,
        /// before startValue and targetValue.
        /// </summary>
        public override void ReadFromStream(BinaryReader stream) {
            taskIdx = stream.ReadByte();
            taskGroup = stream.ReadByte();
            type = stream.ReadEnum<DailyTaskType>();
            {counterId.ReadFromStream(stream);};
            startValue = stream.ReadInt32();
            targetValue = stream.ReadInt32();
            {state.ReadFromStream(stream);};
            {rewards.ReadFromStream(stream);};
        }
        private IDynamicModel[] children_;
        /// <summary>
        /// Only state (field id 0) and rewards (field id 1) can be patched; the index, group, type
        /// and value fields change only when the whole task is read again.
        /// </summary>
        public override IDynamicModel[] children {
            get { return children_ ?? (children_ = new IDynamicModel[] {state, rewards}); }
        }
    }

    public sealed class Player : DynamicModel {
        public readonly DynamicCollection<Counter> counters = new DynamicCollection<Counter>();
        public readonly UInt32Cell timeToUpdateTasks = new UInt32Cell();
        public readonly BoolCell canSwapTask = new BoolCell();
        public readonly DynamicCollection<DailyTask> dailyTasks = new DynamicCollection<DailyTask>();
        public Player() {
        }
        public Player(BinaryReader stream){
            ReadFromStream(stream);
        }
        public override void ReadFromStream(BinaryReader stream) {
            {counters.ReadFromStream(stream);};
            {timeToUpdateTasks.ReadFromStream(stream);};
            {canSwapTask.ReadFromStream(stream);};
            {dailyTasks.ReadFromStream(stream);};
        }
        private IDynamicModel[] children_;
        /// <summary>
        /// Field ids follow this order, so a patch starting with id 3 goes to dailyTasks, which
        /// then reads its own collection command.
        /// </summary>
        public override IDynamicModel[] children {
            get { return children_ ?? (children_ = new IDynamicModel[] {counters, timeToUpdateTasks, canSwapTask, dailyTasks}); }
        }
    }

    public sealed class Reward : IDeserializable {
        public RewardType type;
        public CardRarity rarity;
        public uint auxId;
        public uint count;

        public Reward() {
        }
        public Reward(BinaryReader stream){
            ReadFromStream(stream);
        }
        public void ReadFromStream(BinaryReader stream) {
            type = stream.ReadEnum<RewardType>();
            rarity = stream.ReadEnum<CardRarity>();
            auxId = stream.ReadUInt32();
            count = stream.ReadUInt32();
        }
    }
}
