/*
 * Converts between a flat integer bucket holding up to 4 sequences and an object model of
 * sequences and typed items. Each sequence is a 3-entry header (item count in bits 0-6 and
 * editable flag in bit 7, then trigger group address, then trigger action selector), followed by
 * 5-entry items whose first entry names the item type. InitialiseFromBucket finds each header
 * through the offsets array and hands each item's 5-entry span to
 * InitialiseSequenceItemFromBucket. SerialiseToBucket packs sequences back to back from index 0
 * over a 0xFF-filled bucket and writes each item through SerialiseSequenceItemToBucket. Both
 * directions must keep the same bit layout, or a round trip changes the data.
 */
using IxneNor.CBus.Core;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Holds no state apart from the logger, so its methods can be called in any order and from any
    /// thread the logger allows.
    /// </summary>
    public static class NccKeyInputSequenceMemoryMapper
    {
        /// <summary>
        /// The count must be 0 to 4, the offsets array exactly 4 long and the bucket 4 * 3 + 4 * 8
        /// * 5 = 172 entries: four 3-entry headers plus room for 32 five-entry items.
        /// </summary>
        static public NccKeyInputSequenceCollection InitialiseFromBucket(int sequenceCount, int[] sequenceOffsets, int[] sequenceBucket)
        {
            if (sequenceCount < 0 || sequenceCount > 4)
            {
                Log.Error($"{nameof(InitialiseFromBucket)} Invalid Sequence Count {sequenceCount}");
                throw new ArgumentOutOfRangeException(nameof(sequenceCount));
            }
            if (sequenceOffsets == null || sequenceOffsets.Length != 4)
            {
                Log.Error($"{nameof(InitialiseFromBucket)} Invalid Sequence Offsets length {sequenceOffsets}");
                throw new ArgumentOutOfRangeException(nameof(sequenceOffsets));
            }
            if (sequenceBucket == null || sequenceBucket.Length != 4 * 3 + 4 * 8 * 5)
            {
                Log.Error($"{nameof(InitialiseFromBucket)} Invalid Sequence Bucket size {sequenceBucket}");
                throw new ArgumentOutOfRangeException(nameof(sequenceBucket));
            }

            var result = new NccKeyInputSequenceCollection();
            // All sequences share a budget of 32 items, and each count is clipped to what is left.
            // If sequence 0 claims 30, a later sequence claiming 5 is cut to 2, and any sequence
            // after that gets 0 items.
            var availableItems = 4 * 8;
            for (int sequenceIndex = 0; sequenceIndex < sequenceCount; sequenceIndex++)
            {
                var sequence = new NccKeyInputSequence();
                result.Sequences.Add(sequence);
                // Only the first sequenceCount offsets are read. An offset that puts the header,
                // or a span of 5 entries, past index 171 makes the indexing or the Span
                // constructor throw.
                var sequenceHeaderStart = sequenceOffsets![sequenceIndex];
                Log.Trace($"{nameof(InitialiseFromBucket)} sequenceHeaderStart: {sequenceHeaderStart}");

                // The count field has 7 bits, so it can claim up to 127 items before the budget
                // clips it.
                var sequenceItemsCountOverlay = sequenceBucket![sequenceHeaderStart];
                sequence.IsEditable = ((sequenceItemsCountOverlay >> 7) & 0x1) == 1;
                var sequenceItemsCount = sequenceItemsCountOverlay & 0x7F;
                if (sequenceItemsCount > availableItems)
                {
                    Log.Warn($"{nameof(InitialiseFromBucket)} SequenceItemsCount over-range {sequenceItemsCount} truncating to available {availableItems}");
                    sequenceItemsCount = availableItems;
                }
                sequence.TriggerGroupAddress = sequenceBucket[sequenceHeaderStart + 1];
                sequence.TriggerActionSelector = sequenceBucket[sequenceHeaderStart + 2];
                // The clipped count is subtracted, so the budget can never go below zero.
                availableItems -= sequenceItemsCount;

                for (int sequenceItemIndex = 0; sequenceItemIndex < sequenceItemsCount; sequenceItemIndex++)
                {
                    // Each item takes 5 entries. With header offset 20, item 1 starts at 20 + 3 +
                    // 5 = 28.
                    var sequenceItemStart = sequenceHeaderStart + 3 + sequenceItemIndex * 5;
                    Log.Trace($"{nameof(InitialiseFromBucket)} sequenceItemStart: {sequenceItemStart}");

                    // The slice shares storage with the bucket, so the item parser sees exactly
                    // its 5 entries.
                    var itemBucket = new Span<int>(sequenceBucket, sequenceItemStart, 5);
                    // Each item is parsed on its own, so a bad type in one item throws for the
                    // whole call and no partial collection is returned.
                    BaseNccKeyInputSequenceItem sequenceItem = InitialiseSequenceItemFromBucket(itemBucket);
                    sequence.SequenceItems.Add(sequenceItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Byte 0 holds the item type in bits 0-6 and the editable flag in bit 7. Bytes 1-4 are
        /// laid out per type, and bytes a type does not use are ignored.
        /// </summary>
        static public BaseNccKeyInputSequenceItem InitialiseSequenceItemFromBucket(Span<int> bucket)
        {
            // The slice must be exactly 5 entries, so both mappers and any other caller agree on
            // the item width.
            if (bucket == null || bucket.Length != 5)
            {
                Log.Error($"{nameof(InitialiseSequenceItemFromBucket)} Invalid Sequence Item Count {bucket.Length}");
                throw new ArgumentOutOfRangeException(nameof(bucket));
            }

            var sequenceItemTypeOverlay = bucket[0];
            // Bits 0-6 select the type, and bit 7 is read separately below as the editable flag.
            var sequenceItemTypeInt = sequenceItemTypeOverlay & 0x7f;
            NccKeyInputSequenceItemType sequenceItemType = default;
            // On a failed parse only an error is logged. Parsing carries on with the enum's
            // default value, so the switch decides whether this throws.
            if (!NccKeyInputSequenceItemTypeHelper.TryParseFromInt(sequenceItemTypeInt, out sequenceItemType))
            {
                Log.Error($"{nameof(InitialiseSequenceItemFromBucket)} Invalid Sequence Item Type {sequenceItemTypeInt}");
            }
            Log.Trace($"{nameof(InitialiseSequenceItemFromBucket)} sequenceItemType: {sequenceItemType}");
            // Each field is masked when it is read, so values above 255 in the bucket shrink to
            // their low byte. For a Lighting item, byte 1 of 0x1B gives ApplicationIndex (3 + 1) =
            // 4 and RampRate (0x1B >> 2) & 0xF = 6. LightingLabel packs application in bits 0-1,
            // variant in bits 2-3 and label index in bits 4-7. Any type value outside the seven
            // arms throws NotSupportedException.
            BaseNccKeyInputSequenceItem result = sequenceItemType switch
            {
                NccKeyInputSequenceItemType.Delay => new NccKeyInputSequenceItemDelay { Delay = bucket[1] & 0xFF },
                NccKeyInputSequenceItemType.Lighting => new NccKeyInputSequenceItemLighting { ApplicationIndex = (bucket[1] & 0x3) + 1, RampRate = (bucket[1] >> 2) & 0xF, GroupAddress = bucket[2] & 0xFF, Level = bucket[3] & 0xFF },
                NccKeyInputSequenceItemType.Trigger => new NccKeyInputSequenceItemTrigger { GroupAddress = bucket[1] & 0xFF, Level = bucket[2] & 0xFF },
                NccKeyInputSequenceItemType.Enable => new NccKeyInputSequenceItemEnable { GroupAddress = bucket[1] & 0xFF, Level = bucket[2] & 0xFF },
                NccKeyInputSequenceItemType.Security => new NccKeyInputSequenceItemSecurity { ArmMode = bucket[1] & 0xFF },
                NccKeyInputSequenceItemType.LightingLabel => new NccKeyInputSequenceItemLightingLabel { ApplicationIndex = (bucket[1] & 0x3) + 1, Variant = ((bucket[1] >> 2) & 0x3), LabelIndex = (bucket[1] >> 4) & 0xF, GroupAddress = bucket[2] & 0xFF, Language = bucket[3] & 0xFF },
                NccKeyInputSequenceItemType.SceneTriggerLabel => new NccKeyInputSequenceItemSceneTriggerLabel { Variant = bucket[1] & 0x3, LabelIndex = (bucket[1] >> 2) & 0xF, GroupAddress = bucket[2] & 0xFF, Level = bucket[3] & 0xFF, Language = bucket[4] & 0xFF },
                _ => throw new NotSupportedException()
            };
            // The editable flag is applied after construction so that it works the same for every
            // item type.
            result.IsEditable = ((sequenceItemTypeOverlay >> 7) & 0x1) == 1;
            return result;
        }

        /// <returns>Tuple 0 = sequenceCount, Tuple 1 = sequenceOffsets, Tuple 2 - sequencesBucket</returns>
        static public (int, int[], int[]) SerialiseToBucket(NccKeyInputSequenceCollection sequenceCollection)
        {
            // The count is taken from the list without a limit check. A fifth sequence writes
            // sequenceOffsets[4] and throws IndexOutOfRangeException, and more than 32 items in
            // total makes a Span run past the 172-entry bucket and throw.
            int sequenceCount = sequenceCollection.Sequences.Count;
            var sequenceOffsets = new int[4];
            // Offsets of sequences that are not present stay 0.
            Array.Fill(sequenceOffsets, 0);
            var sequenceBucket = new int[4 * 3 + 4 * 8 * 5];
            // Unwritten entries, including item bytes a type does not use, stay 0xFF.
            Array.Fill(sequenceBucket, 0xFF);
            int sequenceIndex = 0;
            int sequenceHeaderStart = 0;
            foreach (var sequence in sequenceCollection.Sequences)
            {
                // The first sequence always starts at 0, and each later offset is the sum of
                // earlier header and item sizes.
                sequenceOffsets[sequenceIndex] = sequenceHeaderStart;
                Log.Trace($"{nameof(SerialiseToBucket)} sequenceHeaderStart: {sequenceHeaderStart}");

                // serialise sequence header at index 0
                int sequenceItemsCountOverlay = sequence.SequenceItems.Count & 0x7f | ((sequence.IsEditable ? 1 : 0) << 7);
                sequenceBucket[sequenceHeaderStart] = sequenceItemsCountOverlay;
                // serialise sequence header at index 1
                sequenceBucket[sequenceHeaderStart + 1] = sequence.TriggerGroupAddress;
                // serialise sequence header at index 2
                sequenceBucket[sequenceHeaderStart + 2] = sequence.TriggerActionSelector;

                int sequenceItemIndex = 0;
                foreach (var sequenceItem in sequence.SequenceItems)
                {
                    // Items are 5 entries apart, so with a header at 0, item 2 starts at 0 + 3 +
                    // 10 = 13.
                    var sequenceItemStart = sequenceHeaderStart + 3 + sequenceItemIndex * 5;
                    Log.Trace($"{nameof(SerialiseToBucket)} sequenceItemStart: {sequenceItemStart}");
                    // The span writes straight into sequenceBucket, so nothing needs to be copied
                    // back.
                    var itemBucket = new Span<int>(sequenceBucket, sequenceItemStart, 5);
                    SerialiseSequenceItemToBucket(sequenceItem, itemBucket);

                    sequenceItemIndex++;
                }
                // The next header follows the last item directly, so offsets depend on every
                // earlier sequence's item count.
                sequenceHeaderStart = sequenceHeaderStart + 3 + sequence.SequenceItems.Count * 5;
                sequenceIndex++;
            }
            return (sequenceCount, sequenceOffsets, sequenceBucket);
        }

        /// <summary>
        /// Writes one item into a 5-entry slice. Only the bytes its type uses are written; the rest
        /// keep what the slice already held, which is 0xFF when called from SerialiseToBucket.
        /// </summary>
        public static void SerialiseSequenceItemToBucket(BaseNccKeyInputSequenceItem sequenceItem, Span<int> bucket)
        {
            // A null item is refused before any write, so the bucket is left as it was.
            if (sequenceItem == null)
            {
                Log.Error($"{nameof(SerialiseSequenceItemToBucket)} Null Sequence Item");
                throw new ArgumentNullException(nameof(sequenceItem));
            }
            
            if (bucket == null || bucket.Length != 5)
            {
                Log.Error($"{nameof(SerialiseSequenceItemToBucket)} Invalid Sequence Item Count {bucket.Length}");
                throw new ArgumentOutOfRangeException(nameof(bucket));
            }

            // The type value is masked to 7 bits so it cannot disturb the editable flag in bit 7.
            bucket[0] = ((int)sequenceItem.ItemType & 0x7f) | ((sequenceItem.IsEditable ? 1 : 0) << 7);
            Log.Trace($"{nameof(SerialiseSequenceItemToBucket)} sequenceItemType: {sequenceItem.ItemType}");

            // The switch matches on the runtime type, and each arm writes only the bytes its
            // reader arm reads.
            switch (sequenceItem) {
                // Fields are masked to 8 bits, so a Level of 300 would be stored as 44.
                case NccKeyInputSequenceItemDelay sequenceItemDelay: bucket[1] = sequenceItemDelay.Delay & 0xFF; break;
                // ApplicationIndex is stored minus one in 2 bits and RampRate in the next 4, so
                // application 4 with ramp 6 gives 3 | 24 = 27, which reads back as 4 and 6. An
                // application of 5 wraps to stored 0 and reads back as 1.
                case NccKeyInputSequenceItemLighting sequenceItemLighting: bucket[1] = (sequenceItemLighting.ApplicationIndex - 1) & 0x3 | ((sequenceItemLighting.RampRate & 0xF) << 2); bucket[2] = sequenceItemLighting.GroupAddress & 0xFF; bucket[3] = sequenceItemLighting.Level & 0xFF; break;
                case NccKeyInputSequenceItemTrigger sequenceItemTrigger: bucket[1] = sequenceItemTrigger.GroupAddress & 0xFF; bucket[2] = sequenceItemTrigger.Level & 0xFF; break;
                case NccKeyInputSequenceItemEnable sequenceItemEnable: bucket[1] = sequenceItemEnable.GroupAddress & 0xFF; bucket[2] = sequenceItemEnable.Level & 0xFF; break;
                case NccKeyInputSequenceItemSecurity sequenceItemSecurity: bucket[1] = sequenceItemSecurity.ArmMode & 0xFF; break;
                // Application 2, variant 1 and label index 5 pack to 1 | 4 | 80 = 85.
                case NccKeyInputSequenceItemLightingLabel sequenceItemLightingLabel: bucket[1] = (sequenceItemLightingLabel.ApplicationIndex - 1) & 0x3 | ((sequenceItemLightingLabel.Variant & 0x3) << 2) | ((sequenceItemLightingLabel.LabelIndex & 0xF) << 4); bucket[2] = sequenceItemLightingLabel.GroupAddress & 0xFF; bucket[3] = sequenceItemLightingLabel.Language & 0xFF; break;
                // The only type that uses all four data bytes: variant in bits 0-1 and label index
                // in bits 2-5 of byte 1, then group address, level and language.
                case NccKeyInputSequenceItemSceneTriggerLabel sequenceItemSceneTriggerLabel: bucket[1] = (sequenceItemSceneTriggerLabel.Variant & 0x3) | ((sequenceItemSceneTriggerLabel.LabelIndex & 0xF) << 2); bucket[2] = sequenceItemSceneTriggerLabel.GroupAddress & 0xFF; bucket[3] = sequenceItemSceneTriggerLabel.Level & 0xFF; bucket[4] = sequenceItemSceneTriggerLabel.Language & 0xFF; break;
                default: throw new NotSupportedException();
            }
        }

        static public NLog.Logger Log { get; } = NLog.LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// List order sets both the stored order and the order of the offsets.
    /// </summary>
    public class NccKeyInputSequenceCollection
    {
        public List<NccKeyInputSequence> Sequences { get; set; } = [];
    }

    public class NccKeyInputSequence
    {
        public bool IsEditable { get; set; } = false;
        public int TriggerGroupAddress { get; set; }
        public int TriggerActionSelector { get; set; } = 0;
        /// <summary>
        /// One sequence may mix item types, and the list order is the order the items are written.
        /// </summary>
        public List<BaseNccKeyInputSequenceItem> SequenceItems { get; set; } = [];
    }
    
    /// <summary>
    /// ItemType is fixed by each subclass and is written to byte 0 of the item, so it sets how
    /// bytes 1-4 are read back.
    /// </summary>
    public abstract class BaseNccKeyInputSequenceItem
    {
        /// <summary>
        /// Each subclass returns a constant, and this value is what the reader uses to pick the
        /// subclass when parsing.
        /// </summary>
        public abstract NccKeyInputSequenceItemType ItemType { get; }
        public bool IsEditable { get; set; } = false;
    }

    public class NccKeyInputSequenceItemDelay : BaseNccKeyInputSequenceItem
    {
        public override NccKeyInputSequenceItemType ItemType { get => NccKeyInputSequenceItemType.Delay; }
        /// <summary>
        /// Stored in a single byte, so only 0-255 survives a round trip.
        /// </summary>
        public int Delay { get; set; } = 0;
    }

    public class NccKeyInputSequenceItemLighting : BaseNccKeyInputSequenceItem
    {
        public override NccKeyInputSequenceItemType ItemType { get => NccKeyInputSequenceItemType.Lighting; }
        /// <summary>
        /// 1-based, 1 to 4, because only 2 bits are stored and the stored value is one less.
        /// </summary>
        public int ApplicationIndex { get; set; }
        /// <summary>
        /// Stored in 4 bits, so only 0-15 survives a round trip.
        /// </summary>
        public int RampRate { get; set; } = 0;
        public int GroupAddress { get; set; }
        public int Level { get; set; } = 0;
    }

    public class NccKeyInputSequenceItemTrigger : BaseNccKeyInputSequenceItem
    {
        public override NccKeyInputSequenceItemType ItemType { get => NccKeyInputSequenceItemType.Trigger; }
        public int GroupAddress { get; set; }
        public int Level { get; set; } = 0;
    }

    public class NccKeyInputSequenceItemEnable : BaseNccKeyInputSequenceItem
    {
        public override NccKeyInputSequenceItemType ItemType { get => NccKeyInputSequenceItemType.Enable; }
        public int GroupAddress { get; set; }
        public int Level { get; set; } = 0;
    }

    public class NccKeyInputSequenceItemSecurity : BaseNccKeyInputSequenceItem
    {
        public override NccKeyInputSequenceItemType ItemType { get => NccKeyInputSequenceItemType.Security; }
        /// <summary>
        /// Stored in a single byte of the item.
        /// </summary>
        public int ArmMode { get; set; } = 0;
    }

    public class NccKeyInputSequenceItemLightingLabel : BaseNccKeyInputSequenceItem
    {
        public override NccKeyInputSequenceItemType ItemType { get => NccKeyInputSequenceItemType.LightingLabel; }
        public int ApplicationIndex { get; set; }
        /// <summary>
        /// Stored in 2 bits, so only 0-3 survives a round trip.
        /// </summary>
        public int Variant { get; set; } = 0;
        /// <summary>
        /// Stored in 4 bits, bits 4-7 of byte 1, so only 0-15 survives a round trip.
        /// </summary>
        public int LabelIndex { get; set; } = 0;
        public int GroupAddress { get; set; }
        public int Language { get; set; } = 0;
    }

    public class NccKeyInputSequenceItemSceneTriggerLabel : BaseNccKeyInputSequenceItem
    {
        public override NccKeyInputSequenceItemType ItemType { get => NccKeyInputSequenceItemType.SceneTriggerLabel; }
        public int Variant { get; set; } = 0;
        /// <summary>
        /// Stored in 4 bits, bits 2-5 of byte 1, so only 0-15 survives a round trip.
        /// </summary>
        public int LabelIndex { get; set; }
        public int GroupAddress { get; set; }
        public int Level { get; set; } = 0;
        /// <summary>
        /// Written to byte 4, the last entry of the item's 5-entry slice.
        /// </summary>
        public int Language { get; set; } = 0;
    }
}
