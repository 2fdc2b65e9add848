/*
 * Holds size limits, value ranges, default bytes and scene-widget bit masks as independent
 * literals, none computed from another, so values that must agree (scene counts, level ranges,
 * mask widths) agree only because the same number is typed in each place. The six ToDisplay
 * extension methods each run one switch over an enum: most members return a PropertyEditor entry,
 * three of the maps also let some members return their own identifier, and any value with no label
 * throws ArgumentOutOfRangeException. The methods share no state, so they can be called in any
 * order. NccKeyInputWidgetStorageUsedHelper uses MAX_SCENE_COUNT and MAX_SCENE_ITEMS_COUNT as the
 * denominators of its usage text and percentages.
 */
using IxneNor.CBus.Language;
using System;
using System.Diagnostics.CodeAnalysis;

namespace IxneNor.CBus.Core
{
    /// <summary>
    /// Limits, defaults and bit layouts for key input unit widgets, scenes and sequences, plus
    /// extension methods that turn the related enums into display text. Every value here is a
    /// compile-time const, so other assemblies copy it in at build time and must be rebuilt when it
    /// changes.
    /// </summary>
    public static class NccKeyInputWidgetConstants
    {
        //widget
        public const int MAX_WIDGETS_COUNT = 16;
        /// <summary>
        /// Eight keys, the same number as MAX_SCENES_COUNT and MAX_SCENE_COUNT, but typed
        /// separately, so changing any one of the three leaves the others as they are.
        /// </summary>
        public const int MAX_EICD_KEY_COUNT = 8;
        /// <summary>
        /// Four profiles, equal to MAX_APPLICATIONS_COUNT and MAX_SEQUENCE_COUNT only because the
        /// same literal is typed in each place. Nothing here ties them together.
        /// </summary>
        public const int MAX_PROFILES_COUNT = 4;
        /// <summary>
        /// Same value as MAX_SCENE_COUNT and one more than SCENE_WIDGET_MAX_SCENE_NUMBER. These are
        /// separate literals, so changing one leaves the others as they are.
        /// </summary>
        public const int MAX_SCENES_COUNT = 8;
        /// <summary>
        /// Matches MAX_APPLICATION_INDEX, because application indexes run from 1 to 4 rather than 0
        /// to 3.
        /// </summary>
        public const int MAX_APPLICATIONS_COUNT = 4;
        /// <summary>
        /// 255 is the largest unsigned 8-bit value. The same number is used for
        /// DEFAULT_SCENE_BUCKET_BYTE, DEFAULT_SEQUENCE_BUCKET_BYTE, UNUSED_GROUP_ADDRESS and
        /// MAX_LEVEL.
        /// </summary>
        public const int DEFAULT_WIDGET_INDICATOR = 255;
        /// <summary>
        /// Zero has no bits set, so any bit of this default tested with &amp; gives 0 until that
        /// bit is set with |.
        /// </summary>
        public const int DEFAULT_WIDGET_ASSIGNMENT_BITMASK = 0;
        /// <summary>
        /// The default on and off colours are different values, 1 and 0, so default indicators
        /// start with distinct on and off settings. What colour each number selects is not defined
        /// in this class.
        /// </summary>
        public const int DEFAULT_WIDGET_INDICATOR_ON_COLOUR = 1;
        public const int DEFAULT_WIDGET_INDICATOR_OFF_COLOUR = 0;
        /// <summary>
        /// A restore level of 0 equals MIN_LEVEL, the bottom of the 0–255 level range.
        /// </summary>
        public const int DEFAULT_WIDGET_RESTORE_LEVEL = 0;
        /// <summary>
        /// A fixed 14-byte size. No method in this class derives it or checks data against it, so
        /// whatever reads or writes that structure has to be changed along with it.
        /// </summary>
        public const int WIDGET_SPECIFIC_PROPERTY_STRUCT_SIZE = 14;

        //scene
        public const int MAX_SCENE_COUNT = 8;
        /// <summary>
        /// This is the denominator of GetItemUsedText and ConvertToItemUsedPercentage, so 16 items
        /// give 25 and 64 items give 100. It equals MAX_SEQUENCE_ITEMS_COUNT, but those helpers
        /// measure only against this one.
        /// </summary>
        public const int MAX_SCENE_ITEMS_COUNT = 64;
        /// <summary>
        /// Three bytes per scene item, against five per sequence item in
        /// SEQUENCE_ITEM_DATA_BUCKET_SIZE.
        /// </summary>
        public const int SCENE_ITEM_DATA_BUCKET_SIZE = 3;
        /// <summary>
        /// This is a literal, not derived from the item constants. MAX_SCENE_ITEMS_COUNT ×
        /// SCENE_ITEM_DATA_BUCKET_SIZE is 64 × 3 = 192, so resizing items or item data leaves this
        /// at 216.
        /// </summary>
        public const int SCENE_BUCKET_SIZE = 216;
        /// <summary>
        /// Zero, the same default as DEFAULT_SEQUENCE_OFFSET, and a separate literal.
        /// </summary>
        public const int DEFAULT_SCENE_OFFSET = 0;
        /// <summary>
        /// 255 is 0xFF, every bit of a byte set. DEFAULT_SEQUENCE_BUCKET_BYTE has the same value
        /// through its own literal.
        /// </summary>
        public const int DEFAULT_SCENE_BUCKET_BYTE = 255;

        //sequence
        public const int MAX_SEQUENCE_COUNT = 4;
        /// <summary>
        /// Sixty-four items, matching MAX_SCENE_ITEMS_COUNT. The storage-used helpers read only the
        /// scene limit, so changing this one leaves their texts and percentages unchanged.
        /// </summary>
        public const int MAX_SEQUENCE_ITEMS_COUNT = 64;
        /// <summary>
        /// Two bytes more per item than SCENE_ITEM_DATA_BUCKET_SIZE, so a sequence item takes 5
        /// bytes where a scene item takes 3.
        /// </summary>
        public const int SEQUENCE_ITEM_DATA_BUCKET_SIZE = 5;
        /// <summary>
        /// Up to 8 strings of at most MAX_SEQUENCE_STRING_LENGTH (15) each, which is 120 in total.
        /// </summary>
        public const int MAX_SEQUENCE_STRING_COUNT = 8;
        /// <summary>
        /// No method here checks a string against this limit, so enforcing it falls to the code
        /// that uses the constant.
        /// </summary>
        public const int MAX_SEQUENCE_STRING_LENGTH = 15;
        /// <summary>
        /// Because it is a const string, it can appear in switch labels and attribute arguments,
        /// where string.Empty, a static readonly field, cannot.
        /// </summary>
        public const string DEFAULT_SEQUENCE_STRING = "";
        /// <summary>
        /// This is also a literal. MAX_SEQUENCE_ITEMS_COUNT × SEQUENCE_ITEM_DATA_BUCKET_SIZE is 64
        /// × 5 = 320, which is twelve short of 332, and the two do not track each other.
        /// </summary>
        public const int SEQUENCE_BUCKET_SIZE = 332;
        /// <summary>
        /// Zero, the same as DEFAULT_SCENE_OFFSET, through its own literal.
        /// </summary>
        public const int DEFAULT_SEQUENCE_OFFSET = 0;
        /// <summary>
        /// This is the same 255 fill value as DEFAULT_SCENE_BUCKET_BYTE. If both buckets need one
        /// default, change the two together.
        /// </summary>
        public const int DEFAULT_SEQUENCE_BUCKET_BYTE = 255;

        //field value
        public const int MIN_TIMER_VALUE = 0; //s
        /// <summary>
        /// One below 65535, the largest unsigned 16-bit value, so the whole 0–65534 timer range
        /// fits in 16 bits.
        /// </summary>
        public const int MAX_TIMER_VALUE = 65534; //s
        /// <summary>
        /// The expiry range reaches one step below MIN_LEVEL. Above that, its 0–255 span matches
        /// the normal level range.
        /// </summary>
        public const int MIN_EXPIRY_LEVEL = -1;
        /// <summary>
        /// Together with MIN_EXPIRY_LEVEL, the range -1 to 255 holds 257 values, one more than a
        /// byte can hold, so an expiry level needs a signed type wider than 8 bits, such as this
        /// int.
        /// </summary>
        public const int MAX_EXPIRY_LEVEL = 255;
        /// <summary>
        /// The bottom of the level range. DEFAULT_WIDGET_RESTORE_LEVEL and MIN_GROUP_ADDRESS are
        /// also 0, but each is a separate literal.
        /// </summary>
        public const int MIN_LEVEL = 0;
        /// <summary>
        /// 0 to 255 gives 256 values, exactly one unsigned byte, so a level held in a byte cannot
        /// leave this range.
        /// </summary>
        public const int MAX_LEVEL = 255;
        /// <summary>
        /// The default scene item level equals MAX_LEVEL, the top of the range, through a separate
        /// literal.
        /// </summary>
        public const int DEFAULT_SCENE_ITEM_LEVEL = 255;
        public const int DEFAULT_SCENE_LABEL_ACTION_SELECTOR = 0;
        public const int MIN_GROUP_ADDRESS = 0;
        /// <summary>
        /// No maximum group address is declared here. 255 sits at the top of the byte range, so a
        /// check from MIN_GROUP_ADDRESS to 255 accepts this marker, and it has to be tested for
        /// separately.
        /// </summary>
        public const int UNUSED_GROUP_ADDRESS = 255;
        /// <summary>
        /// Indexes are one-based. The four applications of MAX_APPLICATIONS_COUNT are numbered 1 to
        /// 4, so 0 is out of range.
        /// </summary>
        public const int MIN_APPLICATION_INDEX = 1;
        /// <summary>
        /// 1 to 4 inclusive is MAX_APPLICATION_INDEX − MIN_APPLICATION_INDEX + 1 = 4 values, which
        /// equals MAX_APPLICATIONS_COUNT. A zero-based array of four needs index − 1, so index 4
        /// maps to slot 3.
        /// </summary>
        public const int MAX_APPLICATION_INDEX = 4;
        public const int MIN_RAMP_RATE = 0;
        /// <summary>
        /// Ramp rates 0–15 need four bits, which is exactly the width of
        /// SCENE_WIDGET_RAMP_RATE_BITMASK.
        /// </summary>
        public const int MAX_RAMP_RATE = 15;
        /// <summary>
        /// The default rate is the minimum, 0. Shifted into the scene-widget ramp field, it leaves
        /// bits 3–6 clear.
        /// </summary>
        public const int DEFAULT_RAMP_RATE = 0; //snap
        /// <summary>
        /// Expiry ramp rates span the same 0–15 as MIN_RAMP_RATE and MAX_RAMP_RATE through their
        /// own literals, so one 4-bit field holds either kind.
        /// </summary>
        public const int MIN_EXPIRY_RAMP_RATE = 0;
        public const int MAX_EXPIRY_RAMP_RATE = 15;
        /// <summary>
        /// The three scene-widget masks split one byte with no overlap: bits 0–2 hold the scene
        /// number, bits 3–6 the ramp rate and bit 7 scene repair. Example: 0b10101011 gives scene
        /// 3, ramp rate 5 and repair on.
        /// </summary>
        public const int SCENE_WIDGET_SCENE_NUMBER_BITMASK = 0b00000111;
        /// <summary>
        /// After masking, shift right by 3 to get 0–15. The masked value alone is a multiple of 8
        /// up to 120.
        /// </summary>
        public const int SCENE_WIDGET_RAMP_RATE_BITMASK = 0b01111000;
        /// <summary>
        /// Bit 7, value 128. Test it with (value &amp; mask) != 0. Packing scene 2, ramp rate 9 and
        /// repair gives 2 | (9 &lt;&lt; 3) | 128 = 2 + 72 + 128 = 202, which is 0b11001010.
        /// </summary>
        public const int SCENE_WIDGET_ENABLE_SCENE_REPAIR_BITMASK = 0b10000000;
        /// <summary>
        /// Scene numbers above 7 do not fit in the field: 8 is 0b1000, which, left unmasked, lands
        /// in bit 3, the lowest ramp-rate bit.
        /// </summary>
        public const int SCENE_WIDGET_MIN_SCENE_NUMBER = 0;
        /// <summary>
        /// Equal to SCENE_WIDGET_SCENE_NUMBER_BITMASK, so scene numbers 0–7 are exactly what three
        /// bits hold, matching the eight scenes of MAX_SCENE_COUNT.
        /// </summary>
        public const int SCENE_WIDGET_MAX_SCENE_NUMBER = 0b00000111;
        /// <summary>
        /// The same 0–15 as MIN_RAMP_RATE and MAX_RAMP_RATE. The upper bound matters when packing,
        /// because an unmasked rate of 16 shifted left by 3 is 128, which sets the scene repair bit
        /// and leaves the ramp bits at zero.
        /// </summary>
        public const int SCENE_WIDGET_MIN_RAMP_RATE = 0;
        public const int SCENE_WIDGET_MAX_RAMP_RATE = 15;

        public const string CUSTOM_KEY_FUNCTION = "CustomKeyFunction";
        /// <summary>
        /// Four custom functions, matching Custom0 to Custom3 in
        /// NccKeyInputWidgetCustomFunctionType.
        /// </summary>
        public const int MAX_CUSTOM_KEY_FUNCTION = 4;

        /// <summary>
        /// Maps each widget type to its PropertyEditor display text. Any value without a case,
        /// including an int cast to the enum that names no member, throws
        /// ArgumentOutOfRangeException, so a new enum member needs a case here before it can be
        /// shown. Unused, the fallback of NccKeyInputWidgetTypeHelper.TryParseFromInt, has a case,
        /// so a failed parse still displays.
        /// </summary>
        public static string ToDisplayNccKeyInputWidgetType(this NccKeyInputWidgetType widgetType)
        {
            // As an extension on an enum, the value is never null, so a nullable enum has to be
            // unwrapped first. C# rejects two case labels with the same constant, so every member
            // named in this switch must have its own numeric value.
            switch (widgetType)
            {
                // Eleven members map to resources. Most read the PropertyEditor entry named
                // KeyInputUnit_WidgetType_ plus the member name, so a new member with a resource
                // follows that pattern. The text is read on each call, and nothing is cached here.
                case NccKeyInputWidgetType.Unused:
                    return PropertyEditor.KeyInputUnit_WidgetType_Unused;
                case NccKeyInputWidgetType.Lighting:
                    return PropertyEditor.KeyInputUnit_WidgetType_Lighting;
                case NccKeyInputWidgetType.Timer:
                    return PropertyEditor.KeyInputUnit_WidgetType_Timer;
                // ShutterRelay has a resource, while Shutter, further down, shows its identifier.
                // They are separate members with separate paths to their text.
                case NccKeyInputWidgetType.ShutterRelay:
                    return PropertyEditor.KeyInputUnit_WidgetType_ShutterRelay;
                case NccKeyInputWidgetType.Enable:
                    return PropertyEditor.KeyInputUnit_WidgetType_Enable;
                case NccKeyInputWidgetType.FanCycle:
                    return PropertyEditor.KeyInputUnit_WidgetType_FanCycle;
                case NccKeyInputWidgetType.Scene:
                    return PropertyEditor.KeyInputUnit_WidgetType_Scene;
                case NccKeyInputWidgetType.Sequence:
                    return PropertyEditor.KeyInputUnit_WidgetType_Sequence;
                case NccKeyInputWidgetType.Audio:
                    return PropertyEditor.KeyInputUnit_WidgetType_Audio;
                case NccKeyInputWidgetType.MultiToggle:
                    // MultiToggle and Linked read general PropertyEditor entries rather than
                    // KeyInputUnit_WidgetType_ ones, so editing those shared entries also changes
                    // this text.
                    return PropertyEditor.MultiToggle;
                case NccKeyInputWidgetType.Linked:
                    return PropertyEditor.Linked;
                // Stacked labels with no statements between them share the one return below. These
                // 17 members each show their own identifier, so HVAC displays "HVAC" and
                // NccLocalNamedVar displays "NccLocalNamedVar".
                case NccKeyInputWidgetType.App:
                case NccKeyInputWidgetType.HVAC:
                case NccKeyInputWidgetType.RGB:
                case NccKeyInputWidgetType.Shutter:
                case NccKeyInputWidgetType.Ramping:
                case NccKeyInputWidgetType.MultipleFunctions:
                case NccKeyInputWidgetType.Complementary:
                case NccKeyInputWidgetType.AnalogButton:
                case NccKeyInputWidgetType.PresetLevel:
                case NccKeyInputWidgetType.KeysOnly:
                case NccKeyInputWidgetType.Empty:
                case NccKeyInputWidgetType.Unknown:
                case NccKeyInputWidgetType.NccLocalNamedVar:
                case NccKeyInputWidgetType.NotSupported:
                case NccKeyInputWidgetType.Dimmer:
                case NccKeyInputWidgetType.OnOff:
                case NccKeyInputWidgetType.Colour:
                    // Members the other parts use that have no text resource: they show their name.
                    return widgetType.ToString();
                // Only values matching none of the 28 labels above reach this point. For a
                // non-flags enum, the interpolated value prints as a number when it names no
                // member.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(NccKeyInputWidgetType)}: {widgetType}");
            }
        }
        /// <summary>
        /// Display text for each custom key function. Values without a case throw
        /// ArgumentOutOfRangeException, so adding an enum member without adding it here fails at
        /// runtime when that member is shown. Unused, the failed-parse fallback of the matching
        /// helper, is covered.
        /// </summary>
        public static string ToDisplayNccKeyInputWidgetFunctionType(this NccKeyInputWidgetCustomFunctionType functionType)
        {
            // The same duplicate-value rule applies here, so every member labelled must have a
            // distinct number. 64 members map to PropertyEditor entries named
            // KeyInputUnit_CustomFunction_ plus the member name, and 90 more fall back to their
            // identifiers.
            switch (functionType)
            {
                case NccKeyInputWidgetCustomFunctionType.Unused:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Unused;
                case NccKeyInputWidgetCustomFunctionType.Custom0:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Custom0;
                case NccKeyInputWidgetCustomFunctionType.Custom1:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Custom1;
                case NccKeyInputWidgetCustomFunctionType.Custom2:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Custom2;
                case NccKeyInputWidgetCustomFunctionType.Custom3:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Custom3;
                // Each case only picks text. Nothing in this method decides how a function
                // behaves, so adding or renaming a display entry changes what is shown and nothing
                // else.
                case NccKeyInputWidgetCustomFunctionType.Toggle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Toggle;
                case NccKeyInputWidgetCustomFunctionType.On:
                    return PropertyEditor.KeyInputUnit_CustomFunction_On;
                case NccKeyInputWidgetCustomFunctionType.Off:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Off;
                case NccKeyInputWidgetCustomFunctionType.Preset:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Preset;
                case NccKeyInputWidgetCustomFunctionType.ToggleDimmer:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ToggleDimmer;
                case NccKeyInputWidgetCustomFunctionType.MemoryToggleDimmer:
                    return PropertyEditor.KeyInputUnit_CustomFunction_MemoryToggleDimmer;
                case NccKeyInputWidgetCustomFunctionType.ToggleDimmerDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ToggleDimmerDown;
                case NccKeyInputWidgetCustomFunctionType.ToggleDimmerUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ToggleDimmerUp;
                case NccKeyInputWidgetCustomFunctionType.MemoryToggleDimmerDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_MemoryToggleDimmerDown;
                case NccKeyInputWidgetCustomFunctionType.MemoryToggleDimmerUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_MemoryToggleDimmerUp;
                case NccKeyInputWidgetCustomFunctionType.DimmerDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_DimmerDown;
                case NccKeyInputWidgetCustomFunctionType.DimmerUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_DimmerUp;
                case NccKeyInputWidgetCustomFunctionType.Down:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Down;
                case NccKeyInputWidgetCustomFunctionType.Up:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Up;
                case NccKeyInputWidgetCustomFunctionType.SoftDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SoftDown;
                case NccKeyInputWidgetCustomFunctionType.SoftUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SoftUp;
                case NccKeyInputWidgetCustomFunctionType.NudgeDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_NudgeDown;
                case NccKeyInputWidgetCustomFunctionType.NudgeUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_NudgeUp;
                case NccKeyInputWidgetCustomFunctionType.BellPress:
                    return PropertyEditor.KeyInputUnit_CustomFunction_BellPress;
                case NccKeyInputWidgetCustomFunctionType.SceneToggle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SceneToggle;
                case NccKeyInputWidgetCustomFunctionType.SceneSet:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SceneSet;
                case NccKeyInputWidgetCustomFunctionType.SceneOff:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SceneOff;
                case NccKeyInputWidgetCustomFunctionType.SceneOffDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SceneOffDown;
                case NccKeyInputWidgetCustomFunctionType.SceneOnUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SceneOnUp;
                case NccKeyInputWidgetCustomFunctionType.RetriggerTimer:
                    return PropertyEditor.KeyInputUnit_CustomFunction_RetriggerTimer;
                case NccKeyInputWidgetCustomFunctionType.ToggleTimer:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ToggleTimer;
                case NccKeyInputWidgetCustomFunctionType.DelayTimer:
                    return PropertyEditor.KeyInputUnit_CustomFunction_DelayTimer;
                case NccKeyInputWidgetCustomFunctionType.PulseTimer:
                    return PropertyEditor.KeyInputUnit_CustomFunction_PulseTimer;
                // ShutterToggle through ShutterStop have resources. MoveStop, MoveUpDown and
                // StopMoveUpDown, in the name-only group below, do not.
                case NccKeyInputWidgetCustomFunctionType.ShutterToggle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ShutterToggle;
                case NccKeyInputWidgetCustomFunctionType.ShutterOpenStop:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ShutterOpenStop;
                case NccKeyInputWidgetCustomFunctionType.ShutterCloseStop:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ShutterCloseStop;
                case NccKeyInputWidgetCustomFunctionType.ShutterOpen:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ShutterOpen;
                case NccKeyInputWidgetCustomFunctionType.ShutterClose:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ShutterClose;
                case NccKeyInputWidgetCustomFunctionType.ShutterStop:
                    return PropertyEditor.KeyInputUnit_CustomFunction_ShutterStop;
                case NccKeyInputWidgetCustomFunctionType.SequenceToggle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SequenceToggle;
                case NccKeyInputWidgetCustomFunctionType.SequenceStart:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SequenceStart;
                case NccKeyInputWidgetCustomFunctionType.SequenceOff:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SequenceOff;
                case NccKeyInputWidgetCustomFunctionType.SequenceReverseToggle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SequenceReverseToggle;
                case NccKeyInputWidgetCustomFunctionType.SequenceReverseOff:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SequenceReverseOff;
                case NccKeyInputWidgetCustomFunctionType.SequenceStop:
                    return PropertyEditor.KeyInputUnit_CustomFunction_SequenceStop;
                // VolumeUp and VolumeDown here have resources. VolUp, VolDown and VolMute, in the
                // name-only group, are different members and display as their identifiers.
                case NccKeyInputWidgetCustomFunctionType.VolumeUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_VolumeUp;
                case NccKeyInputWidgetCustomFunctionType.VolumeDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_VolumeDown;
                case NccKeyInputWidgetCustomFunctionType.VolumeCycle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_VolumeCycle;
                case NccKeyInputWidgetCustomFunctionType.TrebleUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_TrebleUp;
                case NccKeyInputWidgetCustomFunctionType.TrebleDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_TrebleDown;
                case NccKeyInputWidgetCustomFunctionType.TrebleCycle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_TrebleCycle;
                case NccKeyInputWidgetCustomFunctionType.BassUp:
                    return PropertyEditor.KeyInputUnit_CustomFunction_BassUp;
                case NccKeyInputWidgetCustomFunctionType.BassDown:
                    return PropertyEditor.KeyInputUnit_CustomFunction_BassDown;
                case NccKeyInputWidgetCustomFunctionType.BassCycle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_BassCycle;
                case NccKeyInputWidgetCustomFunctionType.BalanceLeft:
                    return PropertyEditor.KeyInputUnit_CustomFunction_BalanceLeft;
                case NccKeyInputWidgetCustomFunctionType.BalanceRight:
                    return PropertyEditor.KeyInputUnit_CustomFunction_BalanceRight;
                case NccKeyInputWidgetCustomFunctionType.BalanceCycle:
                    return PropertyEditor.KeyInputUnit_CustomFunction_BalanceCycle;
                case NccKeyInputWidgetCustomFunctionType.NextSource:
                    return PropertyEditor.KeyInputUnit_CustomFunction_NextSource;
                case NccKeyInputWidgetCustomFunctionType.PreviousSource:
                    return PropertyEditor.KeyInputUnit_CustomFunction_PreviousSource;
                case NccKeyInputWidgetCustomFunctionType.PresetSource:
                    return PropertyEditor.KeyInputUnit_CustomFunction_PresetSource;
                case NccKeyInputWidgetCustomFunctionType.Dynamic1:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Dynamic1;
                case NccKeyInputWidgetCustomFunctionType.Dynamic2:
                    return PropertyEditor.KeyInputUnit_CustomFunction_Dynamic2;
                // The resource names repeat the member spelling, including the lower-case "on".
                // Renaming either side breaks the reference at compile time.
                case NccKeyInputWidgetCustomFunctionType.PresetonShortPress:
                    return PropertyEditor.KeyInputUnit_CustomFunction_PresetonShortPress;
                case NccKeyInputWidgetCustomFunctionType.PresetonLongPress:
                    return PropertyEditor.KeyInputUnit_CustomFunction_PresetonLongPress;
                // The 90 name-only labels run in ordinal alphabetical order, upper-case before
                // lower-case, so "MODE_NOT_USED" comes before "MoveStop". Label order does not
                // affect which case matches. Names show exactly as declared, so KEY_FUNC_WARN_ON
                // displays with its underscores.
                case NccKeyInputWidgetCustomFunctionType.CloseSetValuePreset1:
                case NccKeyInputWidgetCustomFunctionType.CloseSetValuePreset2:
                case NccKeyInputWidgetCustomFunctionType.DaliUnit_DimFromCurrent:
                case NccKeyInputWidgetCustomFunctionType.DaliUnit_FadeToNextScene:
                case NccKeyInputWidgetCustomFunctionType.DaliUnit_SceneScan:
                case NccKeyInputWidgetCustomFunctionType.DecreaseCoolingOperatingMode:
                case NccKeyInputWidgetCustomFunctionType.DecreaseCoolingVacationMode:
                case NccKeyInputWidgetCustomFunctionType.DecreaseHeatingOperatingMode:
                case NccKeyInputWidgetCustomFunctionType.DecreaseHeatingVacationMode:
                case NccKeyInputWidgetCustomFunctionType.DisengagePreset1:
                case NccKeyInputWidgetCustomFunctionType.DisengagePreset2:
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionDisable:
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionDisableLongPress:
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionEnable:
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionEnableLongPress:
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionExecPreset:
                case NccKeyInputWidgetCustomFunctionType.EnableFunctionSetLevel:
                case NccKeyInputWidgetCustomFunctionType.EngagePreset1:
                case NccKeyInputWidgetCustomFunctionType.EngagePreset2:
                case NccKeyInputWidgetCustomFunctionType.FadeStopAndLevelSend:
                case NccKeyInputWidgetCustomFunctionType.IncreaseCoolingOperatingMode:
                case NccKeyInputWidgetCustomFunctionType.IncreaseCoolingVacationMode:
                case NccKeyInputWidgetCustomFunctionType.IncreaseHeatingOperatingMode:
                case NccKeyInputWidgetCustomFunctionType.IncreaseHeatingVacationMode:
                // Invalid, None, NotAssigned and UnusedNoFunction all display their identifiers.
                // Only Unused, near the top, gets resource text.
                case NccKeyInputWidgetCustomFunctionType.Invalid:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_OFF_ON_PTP:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_ON_LONG_OFF_SHORT_PTP:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_CUSTOM_PTP:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_FORCED_ON:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ON:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ON_OFF_RTP:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PANIC_ON:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PRESET:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_PRESET_LEVEL:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RAMPING_OFF:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RAMPING_ON:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_RETURN_TO_PREVIOUS_LEVEL:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_SHORT_ON_LONG_OFF_RTP:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_STEP_ON:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_STRUCT_ADDRESS:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_DOWN:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_OFF_ON_RAMP:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_ON_RAMP_OFF_RTL:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_USER_LEVEL_UP:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_WARN_ON:
                case NccKeyInputWidgetCustomFunctionType.KEY_FUNC_ZERO_CROSS_SWITCH_ON:
                case NccKeyInputWidgetCustomFunctionType.LIGHTING_SEQUENCE:
                case NccKeyInputWidgetCustomFunctionType.MODE_NOT_USED:
                case NccKeyInputWidgetCustomFunctionType.MoveStop:
                case NccKeyInputWidgetCustomFunctionType.MoveUpDown:
                case NccKeyInputWidgetCustomFunctionType.MuteIndicator:
                case NccKeyInputWidgetCustomFunctionType.MuteToggle:
                case NccKeyInputWidgetCustomFunctionType.None:
                case NccKeyInputWidgetCustomFunctionType.NotAssigned:
                case NccKeyInputWidgetCustomFunctionType.NotSupported:
                case NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset1:
                case NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset2:
                case NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset3:
                case NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset4:
                case NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValueSpecificLevel:
                case NccKeyInputWidgetCustomFunctionType.OnOffAndLevelSend:
                case NccKeyInputWidgetCustomFunctionType.OnStateLevelAdjustRelative:
                case NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset1:
                case NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset2:
                case NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset3:
                case NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset4:
                case NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValueSpecificLevel:
                case NccKeyInputWidgetCustomFunctionType.OpenSetValuePreset1:
                case NccKeyInputWidgetCustomFunctionType.OpenSetValuePreset2:
                case NccKeyInputWidgetCustomFunctionType.RampOnOff:
                case NccKeyInputWidgetCustomFunctionType.RestoreLevel:
                case NccKeyInputWidgetCustomFunctionType.SendLevel:
                case NccKeyInputWidgetCustomFunctionType.SetDownSetPoint:
                case NccKeyInputWidgetCustomFunctionType.SetUpSetPoint:
                case NccKeyInputWidgetCustomFunctionType.SourceIndicator:
                case NccKeyInputWidgetCustomFunctionType.SourceRecall:
                case NccKeyInputWidgetCustomFunctionType.SourceToggle:
                case NccKeyInputWidgetCustomFunctionType.StandbyIndicator:
                case NccKeyInputWidgetCustomFunctionType.StandbyRecall:
                case NccKeyInputWidgetCustomFunctionType.StandbyToggle:
                case NccKeyInputWidgetCustomFunctionType.StopMoveUpDown:
                case NccKeyInputWidgetCustomFunctionType.TurnOff:
                case NccKeyInputWidgetCustomFunctionType.TurnOn:
                case NccKeyInputWidgetCustomFunctionType.TurnOnOff:
                case NccKeyInputWidgetCustomFunctionType.UnusedNoFunction:
                case NccKeyInputWidgetCustomFunctionType.VolDown:
                case NccKeyInputWidgetCustomFunctionType.VolMute:
                case NccKeyInputWidgetCustomFunctionType.VolRecall:
                case NccKeyInputWidgetCustomFunctionType.VolUp:
                    // Members the other parts use that have no text resource: they show their name.
                    return functionType.ToString();
                // Reached by any value outside the 154 labels above. The value formats in the
                // message the same way as in the widget map.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(NccKeyInputWidgetCustomFunctionType)}: {functionType}");
            }
        }
        /// <summary>
        /// Display text for each micro-function type. As with the other maps, any value not listed
        /// throws ArgumentOutOfRangeException rather than returning a placeholder.
        /// </summary>
        public static string ToDisplayNccKeyInputWidgetMicroFunctionType(this NccKeyInputWidgetMicroFunctionType widgetType)
        {
            // There is no name-only group here. All 32 cases return a
            // KeyInputUnit_MicrofunctionType_ resource, so a member without its own case throws
            // rather than showing its name.
            switch (widgetType)
            {
                case NccKeyInputWidgetMicroFunctionType.Idle:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Idle;
                case NccKeyInputWidgetMicroFunctionType.Store1:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Store1;
                case NccKeyInputWidgetMicroFunctionType.Dncycle:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Dncycle;
                case NccKeyInputWidgetMicroFunctionType.MemTog2:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_MemTog2;
                case NccKeyInputWidgetMicroFunctionType.DnKey:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_DnKey;
                case NccKeyInputWidgetMicroFunctionType.UpKey:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_UpKey;
                case NccKeyInputWidgetMicroFunctionType.Recall2:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Recall2;
                case NccKeyInputWidgetMicroFunctionType.Retrig:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Retrig;
                case NccKeyInputWidgetMicroFunctionType.Start:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Start;
                case NccKeyInputWidgetMicroFunctionType.RampOff:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_RampOff;
                case NccKeyInputWidgetMicroFunctionType.RampRecall1:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_RampRecall1;
                case NccKeyInputWidgetMicroFunctionType.Toggle:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Toggle;
                case NccKeyInputWidgetMicroFunctionType.Recall1:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Recall1;
                case NccKeyInputWidgetMicroFunctionType.OnKey:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_OnKey;
                case NccKeyInputWidgetMicroFunctionType.EndRamp:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_EndRamp;
                case NccKeyInputWidgetMicroFunctionType.OffKey:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_OffKey;
                case NccKeyInputWidgetMicroFunctionType.Disabled:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Disabled;
                // For the Microfunction_ members, the resource key repeats that prefix after
                // KeyInputUnit_MicrofunctionType_, as in
                // KeyInputUnit_MicrofunctionType_Microfunction_Off.
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Enable_Disable_Output:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Enable_Disable_Output;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Off:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Off;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_On:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_On;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Ramp_Down_Restore:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Ramp_Down_Restore;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Ramp_Down_Stop:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Ramp_Down_Stop;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Ramp_Up_Restore:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Ramp_Up_Restore;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Ramp_Up_Stop:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Ramp_Up_Stop;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Restore:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Restore;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Select_Preset_1:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Select_Preset_1;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Select_Preset_2:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Select_Preset_2;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Select_Preset_3:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Select_Preset_3;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Select_Preset_4:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Select_Preset_4;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Toggle_On_Off:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Toggle_On_Off;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Toggle_Preset_1_2:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Toggle_Preset_1_2;
                case NccKeyInputWidgetMicroFunctionType.Microfunction_Toggle_Preset_3_4:
                    return PropertyEditor.KeyInputUnit_MicrofunctionType_Microfunction_Toggle_Preset_3_4;
                // Any value other than the 32 listed ends here, including enum members that have
                // no case.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(NccKeyInputWidgetMicroFunctionType)}: {widgetType}");
            }
        }

        /// <summary>
        /// Display text for sequence item types, with the same throwing rule. Delay is also what
        /// NccKeyInputSequenceItemTypeHelper.TryParseFromInt returns on failure, so an unparsed
        /// value shows as Delay instead of throwing.
        /// </summary>
        public static string ToDisplayNccKeyInputSequenceItemType(this NccKeyInputSequenceItemType itemType)
        {
            // All 11 cases read KeyInputUnit_SequenceItemType_ resources named after the member,
            // and there is no name-only fallback.
            switch (itemType)
            {
                case NccKeyInputSequenceItemType.Delay:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_Delay;
                case NccKeyInputSequenceItemType.Lighting:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_Lighting;
                case NccKeyInputSequenceItemType.Trigger:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_Trigger;
                case NccKeyInputSequenceItemType.Enable:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_Enable;
                case NccKeyInputSequenceItemType.Security:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_Security;
                case NccKeyInputSequenceItemType.Audio:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_Audio;
                case NccKeyInputSequenceItemType.LightingLabel:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_LightingLabel;
                case NccKeyInputSequenceItemType.SceneTriggerLabel:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_SceneTriggerLabel;
                case NccKeyInputSequenceItemType.MediaTransport:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_MediaTransport;
                case NccKeyInputSequenceItemType.ShortInformationMessage:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_ShortInformationMessage;
                case NccKeyInputSequenceItemType.ClimateControl:
                    return PropertyEditor.KeyInputUnit_SequenceItemType_ClimateControl;
                // Only values outside the 11 labels above reach this throw.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(NccKeyInputSequenceItemType)}: {itemType}");
            }
        }

        /// <summary>
        /// Display text for the three linked event types. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ToDisplayNccKeyInputLinkedEventType(this NccKeyInputLinkedEventType eventType)
        {
            // These three cases read PropertyEditor entries named exactly like the members,
            // without the KeyInputUnit_ prefix that most entries in the first four maps carry.
            switch (eventType)
            {
                case NccKeyInputLinkedEventType.ControlWidgetTurnsOn:
                    return PropertyEditor.ControlWidgetTurnsOn;
                case NccKeyInputLinkedEventType.ControlWidgetTurnsOff:
                    return PropertyEditor.ControlWidgetTurnsOff;
                case NccKeyInputLinkedEventType.ControlWidgetTimerExpiry:
                    return PropertyEditor.ControlWidgetTimerExpiry;
                // Any value other than these three, including an int cast to the enum, throws
                // here.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(NccKeyInputLinkedEventType)}: {eventType}");
            }
        }

        /// <summary>
        /// Display text for the eight linked action types. Any value outside them throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ToDisplayNccKeyInputLinkedActionType(this NccKeyInputLinkedActionType actionType)
        {
            // Two groups follow. Eight members read PropertyEditor entries named like the member,
            // with no prefix, and eight more, from DimmerOff to TriggerToggle, display their
            // identifiers.
            switch (actionType)
            {
                case NccKeyInputLinkedActionType.TurnOn:
                    return PropertyEditor.TurnOn;
                case NccKeyInputLinkedActionType.TurnOff:
                    return PropertyEditor.TurnOff;
                case NccKeyInputLinkedActionType.Preset:
                    return PropertyEditor.Preset;
                case NccKeyInputLinkedActionType.TurnOnAndStartTimer:
                    return PropertyEditor.TurnOnAndStartTimer;
                case NccKeyInputLinkedActionType.TurnOffAndStartTimer:
                    return PropertyEditor.TurnOffAndStartTimer;
                case NccKeyInputLinkedActionType.StartTimer:
                    return PropertyEditor.StartTimer;
                case NccKeyInputLinkedActionType.TriggerEvent:
                    return PropertyEditor.TriggerEvent;
                case NccKeyInputLinkedActionType.EnableEvent:
                    return PropertyEditor.EnableEvent;
                // TriggerAction and TriggerToggle show their identifiers, while TriggerEvent above
                // gets resource text. Which one a member gets depends only on the group its label
                // sits in.
                case NccKeyInputLinkedActionType.DimmerOff:
                case NccKeyInputLinkedActionType.DimmerSetLevel:
                case NccKeyInputLinkedActionType.DimmerToggle:
                case NccKeyInputLinkedActionType.TimerOff:
                case NccKeyInputLinkedActionType.TimerSetLevel:
                case NccKeyInputLinkedActionType.TimerStart:
                case NccKeyInputLinkedActionType.TriggerAction:
                case NccKeyInputLinkedActionType.TriggerToggle:
                    // Members the other parts use that have no text resource: they show their name.
                    return actionType.ToString();
                // Any value outside the 16 labels throws. For a non-flags enum, the message prints
                // a number when the value names no member.
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(NccKeyInputLinkedActionType)}: {actionType}");
            }
        }

    }
}
