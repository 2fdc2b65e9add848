/*
 * Edits one lighting-label step of a key input sequence. The step holds an application index and
 * group address, a variant and a language. The constructor builds an application-group picker for
 * the application and group, fills fixed variant and language option lists, and then copies the
 * saved step values in. Views bind to the picker's provider and to the Variant and Language
 * properties. Serialise reads the picker and the fields back into a new step object, taking the
 * label index from the base class, which receives the shared label cache, the saved label index
 * and the update callback.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using DynamicData;
using Splat;
using IxneNor.CBus.Models;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using System.Reactive.Disposables;
using static IxneNor.CBus.Language.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Classes;
using System.Reactive.Linq;
using System.Reactive;
using NLog;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using System.Reactive.Subjects;
using FluentValidation.Validators;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class NccKeyInputSequenceItemLightingLabelVM : NccKeyInputSequenceItemEditableLabelVM
    {
        public override NccKeyInputSequenceItemType Type => NccKeyInputSequenceItemType.LightingLabel;

        /// <summary>
        /// These are instance field initializers, so both services are resolved from the Splat
        /// locator before the constructor body runs, and the body passes them to the
        /// application-group picker it creates.
        /// </summary>
        protected readonly INetworkService networkService = Locator.Current.GetService<INetworkService>();
        protected readonly IDialogService dialogService = Locator.Current.GetService<IDialogService>();

        /// <summary>
        /// Holds this step's application index and selected group address; Serialise reads both
        /// values from here rather than from fields of this class.
        /// </summary>
        private readonly CbusObservableApplicationGroup _lightingAppGroup;
        /// <summary>
        /// Pairs the picker with the parent device so a view can bind to it through
        /// LightingAppIndexGroupModelProvider.
        /// </summary>
        private readonly IPropertyModelProvider<BaseAppGroupVM, ValidatableDevice> _lightingAppIndexGroupModelProvider;
        private readonly ValidatableDevice _parentDevice;

        private readonly IObservable<Network> _networkObservable;
        private readonly IObservable<IChangeSet<CbusObservableApplication>> _applicationsChangeSet;

        /// <summary>
        /// Zero-based variant index; the option list below maps each stored value to the number
        /// that is shown.
        /// </summary>
        private int _variant = 0;

        private readonly List<KeyValueSelectionPair> _variantOptions = new List<KeyValueSelectionPair>();
        private int _language = 0;

        private readonly List<KeyValueSelectionPair> _languageOptions = new List<KeyValueSelectionPair>();

        public bool IsReadOnly { get; set; } = false;

        public NccKeyInputSequenceItemLightingLabelVM(
            NccKeyInputSequenceItemLightingLabel sequenceItem,
            ValidatableDevice parentDevice,
            IObservable<Network> networkObservable,
            IObservable<IChangeSet<CbusObservableApplication>> applicationsChangeSet,
            SourceCache<KeyValueSelectionPair, int> sequenceStringSourceCache,
            Action<KeyValueSelectionPair> updateAction
        ) : base(sequenceStringSourceCache, sequenceItem.LabelIndex, updateAction)
        {
            _parentDevice = parentDevice;

            _networkObservable = networkObservable;
            _applicationsChangeSet = applicationsChangeSet;

            // Turns off the add and edit buttons on the picker built just below.
            CbusObservableApplicationGroup.ApplicationGroupConfig appConfig = new()
            {
                AddButtonIsVisible = false,
                EditButtonIsVisible = false
            };

            _lightingAppGroup = new CbusObservableApplicationGroup(_networkObservable, _applicationsChangeSet, schedulerService, networkService, dialogService, appConfig);

            _lightingAppIndexGroupModelProvider = new StaticPropertyModelProvider<BaseAppGroupVM, ValidatableDevice>(
                 _lightingAppGroup, _parentDevice
            );

            // Stored values run 0 to 3 while the displayed text runs 1 to 4, so a saved Variant of
            // 2 appears as "3".
            _variantOptions.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = "1" });
            _variantOptions.Add(new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = "2" });
            _variantOptions.Add(new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = "3" });
            _variantOptions.Add(new KeyValueSelectionPair() { SelectedValue = 3, DisplayValue = "4" });

            // Only one language option, value 0, with its text taken from the statically imported
            // PropertyEditor members; a loaded Language with any other value is still kept in
            // _language and written back by Serialise.
            _languageOptions.Add(new KeyValueSelectionPair() { SelectedValue = 0, DisplayValue = English });

            // Saved state is applied only after the picker and option lists exist, with the
            // application index set before the group address; Variant and Language are written to
            // their backing fields, bypassing the setters, so they raise no change notifications
            // here.
            _lightingAppGroup.ApplicationIndex = sequenceItem.ApplicationIndex;
            _lightingAppGroup.SelectedGroupAddress = sequenceItem.GroupAddress;
            _variant = sequenceItem.Variant;
            _language = sequenceItem.Language;
        }

        /// <summary>
        /// Builds a fresh step from current state on every call: application index and group
        /// address from the picker, variant and language from the fields, label index from the base
        /// class's SelectedLabelIndex.
        /// </summary>
        public override NccKeyInputSequenceItemLightingLabel Serialise()
        {
            return new NccKeyInputSequenceItemLightingLabel()
            {
                ApplicationIndex = _lightingAppGroup.ApplicationIndex,
                GroupAddress = _lightingAppGroup.SelectedGroupAddress,
                Variant = _variant,
                Language = _language,
                LabelIndex = SelectedLabelIndex
            };
        }

        #region Bindable Properties

        public IPropertyModelProvider<BaseAppGroupVM, ValidatableDevice> LightingAppIndexGroupModelProvider => _lightingAppIndexGroupModelProvider;

        public int Variant
        {
            get => _variant;
            set => this.RaiseAndSetIfChanged(ref _variant, value);
        }

        public List<KeyValueSelectionPair> VariantOptions => _variantOptions;

        public int Language
        {
            get => _language;
            set
            {
                if (value == _language) return;
                this.RaiseAndSetIfChanged(ref _language, value);
            }
        }

        public List<KeyValueSelectionPair> LanguageOptions => _languageOptions;

        #endregion Bindable Properties
    }
}
