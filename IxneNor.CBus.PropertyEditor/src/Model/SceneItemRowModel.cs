/*
 * Holds one row of a scene: the application and group it targets, whether the scene may be edited,
 * and the reactive IsChecked, Level and RampRate values a view can bind to. The constructor stores
 * the identity values in fields exposed only through getters and fills two pick lists, levels 0 to
 * 100 percent and sixteen ramp-rate codes, whose SelectedValue keys are the numbers Level and
 * RampRate hold. RampRateInSeconds turns the current ramp code into seconds with the same code
 * table that labels the RampRates list.
 */
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class SceneItemRowModel : ReactiveObject
    {
        private int appIndex;
        private int groupAddress;
        private string appName;
        private string groupName;
        private bool sceneEditable;

        /// <summary>
        /// Values go straight into the fields instead of through the setters, so construction
        /// raises no PropertyChanged events; ischecked defaults to false.
        /// </summary>
        public SceneItemRowModel(string appname, string groupname, int appindex, int groupaddress, int level, int ramprate, bool sceneeditable, bool ischecked = false) 
        {
            appName = appname;
            appIndex = appindex;
            groupAddress = groupaddress;
            groupName = groupname;
            rampRate = ramprate;
            sceneEditable = sceneeditable;
            this.level = level;
            isChecked = ischecked;
            InitialiseLevelPercentage();
            InitialiseRampRates();
        }

        public int AppIndex => appIndex;

        public string AppName => appName;

        public int GroupAddress => groupAddress;

        public string GroupName => groupName;

        public bool SceneEditable => sceneEditable;

        /// <summary>
        /// Each row builds its own copy of the pick lists, and the getter always returns that same
        /// instance, so bindings keep one collection.
        /// </summary>
        private readonly ObservableCollectionExtended<KeyValueSelectionPair> levelPercentage = new();
        public ObservableCollectionExtended<KeyValueSelectionPair> LevelPercentage => levelPercentage;

        private readonly ObservableCollectionExtended<KeyValueSelectionPair> rampRates = new();
        public ObservableCollectionExtended<KeyValueSelectionPair> RampRates => rampRates;

        bool isChecked = false;
        public bool IsChecked
        {
            get => isChecked;
            set => this.RaiseAndSetIfChanged(ref isChecked, value);
        }

        private int level;
        public int Level
        {
            get => level;
            set => this.RaiseAndSetIfChanged(ref level, value);
        }

        private int rampRate;
        public int RampRate
        {
            get => rampRate;
            set => this.RaiseAndSetIfChanged(ref rampRate, value);
        }


        /// <summary>
        /// Clearing first means a repeated call rebuilds the list instead of appending a second set
        /// of entries.
        /// </summary>
        private void InitialiseLevelPercentage() 
        {
            LevelPercentage.Clear();
            // The inclusive bound gives 101 entries; for i = 37 the entry is SelectedValue 37
            // shown as "37%".
            for (var i = 0; i <= 100; i++) {
                LevelPercentage.Add(new KeyValueSelectionPair() 
                {
                    SelectedValue = i,
                    DisplayValue = $"{i}%"
                });
            }
        }

        /// <summary>
        /// Computed from RampRate on every read, so it raises no change notification of its own.
        /// </summary>
        public int RampRateInSeconds
        {
            get
            {
                // Codes 0–15 map to seconds: RampRate 9 gives 120, matching the "2 minutes" label,
                // and 15 gives 1020, which is 17 minutes. Any other code, negative or above 15,
                // falls to 0, the same as Instant.
                return RampRate switch
                {
                    0 => 0,
                    1 => 4,
                    2 => 8,
                    3 => 12,
                    4 => 20,
                    5 => 30,
                    6 => 40,
                    7 => 60,
                    8 => 90,
                    9 => 120,
                    10 => 180,
                    11 => 300,
                    12 => 420,
                    13 => 600,
                    14 => 900,
                    15 => 1020,
                    _ => 0
                };
            }
        }

        /// <summary>
        /// The SelectedValue codes here are the same 0–15 keys RampRateInSeconds switches on, so
        /// each label agrees with its seconds value; entries are added in ascending code order.
        /// </summary>
        private void InitialiseRampRates() 
        {
            RampRates.Clear();
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = "Instant" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = "4 seconds" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = "8 seconds" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 3, DisplayValue = "12 seconds" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 4, DisplayValue = "20 seconds" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 5, DisplayValue = "30 seconds" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 6, DisplayValue = "40 seconds" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 7, DisplayValue = "60 seconds" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 8, DisplayValue = "90 seconds" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 9, DisplayValue = "2 minutes" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 10, DisplayValue = "3 minutes" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 11, DisplayValue = "5 minutes" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 12, DisplayValue = "7 minutes" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 13, DisplayValue = "10 minutes" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 14, DisplayValue = "15 minutes" });
            RampRates.Add(new KeyValueSelectionPair() { SelectedValue = 15, DisplayValue = "17 minutes" });
        }
    }
}
