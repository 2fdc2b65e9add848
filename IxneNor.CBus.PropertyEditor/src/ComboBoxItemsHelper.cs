/*
 * Builds lists of KeyValueSelectionPair entries for combo boxes, each pairing a stored value with
 * the text shown. Percentage lists convert every percent through
 * DaliLevelHelper.PercentToCbusLevel and can add fixed off, minimum and maximum entries. Level
 * lists keep the numbers unchanged. The default helpers pass ranges from EnumerableUtilities.Range
 * into these two builders.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.Generic;
using CBL = IxneNor.CBus.Language;

namespace IxneNor.CBus.PropertyEditor
{
    public static class ComboBoxItemsHelper
    {
        /// <summary>
        /// Entries keep a fixed order: off (0), then minimum (1), then one entry per percent in the
        /// sequence's order, then maximum (255). The list is not de-duplicated, so a percent that
        /// appears twice gives two entries.
        /// </summary>
        public static List<KeyValueSelectionPair> MakePercentageOptions(IEnumerable<int> percentEnumerable, bool includeOff = true, bool includeMin = true, bool includeMax = true)
        {
            List<KeyValueSelectionPair> comboBoxOptions = new();

            // Options: [0%, 0}, [1%, 1}]
            if (includeOff)
            {
                comboBoxOptions.Add(
                    new KeyValueSelectionPair()
                    {
                        SelectedValue = 0,
                        DisplayValue = CBL.PropertyEditor.UseOffLevel,
                    });
            }
            if (includeMin)
            {
                comboBoxOptions.Add(
                    new KeyValueSelectionPair()
                    {
                        SelectedValue = 1,
                        DisplayValue = CBL.PropertyEditor.UseMinimumLevel,
                    });
            }

            foreach (int percent in percentEnumerable)
            {
                comboBoxOptions.Add(
                    new KeyValueSelectionPair()
                        {
                            // For percentages, we need to convert them to internal equivalent
                            SelectedValue = DaliLevelHelper.PercentToCbusLevel(percent),
                            DisplayValue = $"{percent} %",
                        });
            }
            if (includeMax)
            {
                comboBoxOptions.Add(
                    new KeyValueSelectionPair()
                    {
                        SelectedValue = 255,
                        DisplayValue = CBL.PropertyEditor.UseMaximumLevel,
                    });
            }
            return comboBoxOptions;
        }

        /// <summary>
        /// Uses percents from Range(1, 100, 1), puts the off and minimum entries first, and adds no
        /// maximum entry.
        /// </summary>
        public static List<KeyValueSelectionPair> MakeDefaultPercentageOptions() =>
            MakePercentageOptions(EnumerableUtilities.Range(1, 100, 1), true, true, false);

        /// <summary>
        /// Starts the range at 0 instead of 1 and adds none of the off, minimum or maximum entries,
        /// so every entry is a converted percent.
        /// </summary>
        public static List<KeyValueSelectionPair> MakeAlternateDefaultPercentageOptions() =>
            MakePercentageOptions(EnumerableUtilities.Range(0, 100, 1), false, false, false);

        /// <summary>
        /// Unlike the percentage builder, each value is stored as given and shown as the bare
        /// number, with no percent sign and no extra entries.
        /// </summary>
        public static List<KeyValueSelectionPair> MakeLevelOptions(IEnumerable<int> percentEnumerable)
        {
            List<KeyValueSelectionPair> comboBoxOptions = new();
            foreach (int percent in percentEnumerable)
            {
                comboBoxOptions.Add(
                    new KeyValueSelectionPair()
                    {
                        SelectedValue = percent,
                        DisplayValue = $"{percent}",
                    });
            }
            return comboBoxOptions;
        }

        public static List<KeyValueSelectionPair> MakeInclusiveLevelOptions(int min, int max, int step = 1) =>
            MakeLevelOptions(EnumerableUtilities.Range(min, max, step));
    }
}
