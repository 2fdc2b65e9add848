/*
 * Converts key input scene settings between a flat integer memory image and an object model of
 * scenes and scene items. The image has three parts: a 216-slot bucket holding up to 8 scenes, an
 * eight-entry table of header offsets, and a scene count. Each scene in the bucket is a three-slot
 * header followed by three slots per item. InitialiseFromBucket unpacks the bit fields into
 * NccKeyInputScene and NccKeyInputSceneItem objects. SerialiseToBucket packs them back with the
 * same layout, laying the scenes end to end from slot 0.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public static class NccKeyInputSceneMemoryMapper
    {
        static public NccKeyInputSceneCollection InitialiseFromBucket(int sceneCount, int[] sceneOffsets, int[] sceneBucket)
        {
            // The limits match the fixed image: at most 8 scenes, one offset per possible scene,
            // and a bucket of 3*8 header slots plus 8*8*3 item slots, which is 216.
            if (sceneCount < 0 || sceneCount > 8)
            {
                Log.Error($"{nameof(InitialiseFromBucket)} Invalid Scene Count {sceneCount}");
                throw new ArgumentOutOfRangeException(nameof(sceneCount));
            }
            if (sceneOffsets == null || sceneOffsets.Length != 8)
            {
                Log.Error($"{nameof(InitialiseFromBucket)} Invalid Scene Offsets length {sceneOffsets}");
                throw new ArgumentOutOfRangeException(nameof(sceneOffsets));
            }
            if (sceneBucket == null || sceneBucket.Length != 216)
            {
                Log.Error($"{nameof(InitialiseFromBucket)} Invalid Scene Bucket size {sceneBucket}");
                throw new ArgumentOutOfRangeException(nameof(sceneBucket));
            }

            var result = new NccKeyInputSceneCollection();
            // Item budget shared by all scenes together, 8*8 = 64 items. Each scene's count is
            // subtracted from it, so later scenes can only claim what earlier ones left.
            var availableItems = 8 * 8;
            for (int sceneIndex = 0; sceneIndex < sceneCount; sceneIndex++)
            {
                var scene = new NccKeyInputScene();
                result.Scenes.Add(scene);
                // Only the first sceneCount offsets are read, and the entries after them are
                // ignored.
                var sceneHeaderStart = sceneOffsets![sceneIndex];
                Log.Trace($"{nameof(InitialiseFromBucket)} sceneHeaderStart: {sceneHeaderStart}");

                // Header slot 0 packs the editable flag in bit 7 and the item count in bits 0-6.
                // For example, 0x83 gives IsEditable true and 3 items.
                var sceneItemsCountOverlay = sceneBucket![sceneHeaderStart];
                scene.IsEditable = ((sceneItemsCountOverlay >> 7) & 0x1) == 1;
                var sceneItemsCount = sceneItemsCountOverlay & 0x7F;
                // A count larger than the remaining budget is cut down rather than rejected. For
                // example, 10 items requested with 6 left yields 6 items.
                if (sceneItemsCount > availableItems)
                {
                    Log.Warn($"{nameof(InitialiseFromBucket)} SceneItemsCount over-range {sceneItemsCount} truncating to available {availableItems}");
                    sceneItemsCount = availableItems;
                }
                scene.TriggerGroupAddress = sceneBucket[sceneHeaderStart + 1];
                scene.TriggerActionSelector = sceneBucket[sceneHeaderStart + 2];
                availableItems -= sceneItemsCount;

                for (int sceneItemIndex = 0; sceneItemIndex < sceneItemsCount; sceneItemIndex++)
                {
                    var sceneItem = new NccKeyInputSceneItem();
                    scene.SceneItems.Add(sceneItem);
                    // Items follow the three header slots, three slots each, so item 2 of a scene
                    // at offset 9 starts at 9+3+6 = 18.
                    var sceneItemStart = sceneHeaderStart + 3 + sceneItemIndex * 3;
                    Log.Trace($"{nameof(InitialiseFromBucket)} sceneItemStart: {sceneItemStart}");
                    // Item slot 0 holds ApplicationIndex-1 in bits 0-1, RampRate in bits 2-5 and
                    // IsEditable in bit 6. For example, 0x4D gives ApplicationIndex 2, RampRate 3
                    // and IsEditable true.
                    var sceneItemAppCrampEditableOverlay = sceneBucket[sceneItemStart];
                    sceneItem.ApplicationIndex = (sceneItemAppCrampEditableOverlay & 0x3) + 1;
                    sceneItem.RampRate = (sceneItemAppCrampEditableOverlay >> 2) & 0xf;
                    sceneItem.IsEditable = ((sceneItemAppCrampEditableOverlay >> 6) & 0x1) == 1;
                    sceneItem.GroupAddress = sceneBucket[sceneItemStart + 1];
                    // 255 is only logged, and the item is still kept with that address.
                    if (sceneItem.GroupAddress == 255)
                    {
                        Log.Warn($"{nameof(InitialiseFromBucket)} sceneItem.GroupAddress UNUSED sceneItemIndex: {sceneItemIndex}");
                    }
                    sceneItem.Level = sceneBucket[sceneItemStart + 2];
                }
            }
            return result;
        }

        /// <returns>Tuple 0 = sceneCount, Tuple 1 = sceneOffsets, Tuple 2 - scenesBucket</returns>
        static public (int, int[], int[]) SerialiseToBucket(NccKeyInputSceneCollection sceneCollection)
        {
            int sceneCount = sceneCollection.Scenes.Count;
            // Offset entries past the last scene stay 0.
            var sceneOffsets = new int[8];
            Array.Fill(sceneOffsets, 0);
            var sceneBucket = new int[3 * 8 + 8 * 8 * 3];
            // Slots that are never written keep 0xFF, the value InitialiseFromBucket reports as an
            // unused group address.
            Array.Fill(sceneBucket, 0xFF);
            int sceneIndex = 0;
            // Scenes are packed back to back from slot 0, so the offsets table is rebuilt rather
            // than taken from any earlier read.
            int sceneHeaderStart = 0;
            foreach (var scene in sceneCollection.Scenes)
            {
                sceneOffsets[sceneIndex] = sceneHeaderStart;
                Log.Trace($"{nameof(SerialiseToBucket)} sceneHeaderStart: {sceneHeaderStart}");

                // serialise scene header at index 0
                int sceneItemsCountOverlay = scene.SceneItems.Count & 0x7f | ((scene.IsEditable ? 1 : 0) << 7);
                // The count is masked to 7 bits, because & binds tighter than |, before bit 7
                // takes the editable flag. So 3 editable items give 0x83, the form
                // InitialiseFromBucket decodes.
                sceneBucket[sceneHeaderStart] = sceneItemsCountOverlay;
                // serialise scene header at index 1
                sceneBucket[sceneHeaderStart + 1] = scene.TriggerGroupAddress;
                // serialise scene header at index 2
                sceneBucket[sceneHeaderStart + 2] = scene.TriggerActionSelector;

                int sceneItemIndex = 0;
                foreach (var sceneItem in scene.SceneItems)
                {
                    var sceneItemStart = sceneHeaderStart + 3 + sceneItemIndex * 3;
                    Log.Trace($"{nameof(SerialiseToBucket)} sceneItemStart: {sceneItemStart}");
                    // serialise sceneItem header at index 0
                    int sceneItemAppCrampEditableOverlay = (sceneItem.ApplicationIndex - 1) & 0x3 | ((sceneItem.RampRate & 0xF) << 2) | ((sceneItem.IsEditable ? 1 : 0) << 6);
                    // This is the inverse of the read: ApplicationIndex 2, RampRate 3 and
                    // IsEditable give 1 | 12 | 64 = 0x4D. Values wider than their fields are
                    // masked off.
                    sceneBucket[sceneItemStart] = sceneItemAppCrampEditableOverlay;
                    // serialise sceneItem header at index 1
                    sceneBucket[sceneItemStart + 1] = sceneItem.GroupAddress;
                    // serialise sceneItem header at index 2
                    int level = sceneItem.Level;
                    sceneBucket[sceneItemStart + 2] = level;

                    sceneItemIndex++;
                }
                // The next header follows this scene's items, so a scene of 2 items at offset 0
                // puts the next one at 0+3+6 = 9.
                sceneHeaderStart = sceneHeaderStart + 3 + scene.SceneItems.Count * 3;
                sceneIndex++;
            }
            // The returned count is the collection size, which matches the number of offsets
            // filled.
            return (sceneCount, sceneOffsets, sceneBucket);
        }

        /// <summary>
        /// Logger shared by both mapping methods, named after this class by NLog.
        /// </summary>
        static public NLog.Logger Log { get; } = NLog.LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// Root of the decoded model, with scenes in the same order as the offsets table.
    /// </summary>
    public class NccKeyInputSceneCollection
    {
        public List<NccKeyInputScene> Scenes { get; set; } = new List<NccKeyInputScene>();
    }

    /// <summary>
    /// One decoded scene header. IsEditable comes from bit 7 of header slot 0, and the trigger
    /// values come from slots 1 and 2.
    /// </summary>
    public class NccKeyInputScene
    {
        public bool IsEditable { get; set; } = false;
        public int TriggerGroupAddress { get; set; }
        public int TriggerActionSelector { get; set; } = 0;
        public List<NccKeyInputSceneItem> SceneItems { get; set; } = new List<NccKeyInputSceneItem>();
    }

	/// <summary>
	/// One three-slot item. ApplicationIndex is stored as its value minus 1 in two bits, so only 1
	/// to 4 survive a round trip, and RampRate keeps 4 bits.
	/// </summary>
	public class NccKeyInputSceneItem
    {
        public int ApplicationIndex { get; set; }
        public int RampRate { get; set; } = 0;
        public bool IsEditable { get; set; } = false;
        public int GroupAddress { get; set; }
        public int Level { get; set; } = 0;
    }
}
