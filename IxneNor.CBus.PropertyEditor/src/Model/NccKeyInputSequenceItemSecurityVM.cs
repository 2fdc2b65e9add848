/*
 * Edits the security step of a key input sequence, which holds one arm-mode number. The
 * constructor takes the saved arm mode, builds the fixed list of five selectable modes, and falls
 * back to mode 1 when the saved value matches none of them. The ArmMode property lets a view
 * change the value, and Serialise writes it into a new step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using DynamicData;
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
    public class NccKeyInputSequenceItemSecurityVM : BaseNccKeyInputSequenceItemVM
    {
        public override NccKeyInputSequenceItemType Type => NccKeyInputSequenceItemType.Security;

        /// <summary>
        /// Defaults to 1, the first option's value; the constructor overwrites it with the saved
        /// value before checking it.
        /// </summary>
        private int _armMode = 1;
        private readonly List<KeyValueSelectionPair> _armModeOptions;

        public NccKeyInputSequenceItemSecurityVM(NccKeyInputSequenceItemSecurity sequenceItem)
        {
            _armMode = sequenceItem.ArmMode;

            // Values 1 to 4 are consecutive and the last entry jumps to 255; display text comes
            // from the statically imported PropertyEditor members.
            _armModeOptions = new List<KeyValueSelectionPair>()
            {
                new KeyValueSelectionPair() { SelectedValue = 1, DisplayValue = KeyInputUnit_SecurityArmMode_AwayMode },
                new KeyValueSelectionPair() { SelectedValue = 2, DisplayValue = KeyInputUnit_SecurityArmMode_NightHomeMode },
                new KeyValueSelectionPair() { SelectedValue = 3, DisplayValue = KeyInputUnit_SecurityArmMode_DayMode },
                new KeyValueSelectionPair() { SelectedValue = 4, DisplayValue = KeyInputUnit_SecurityArmMode_VacationMode },
                new KeyValueSelectionPair() { SelectedValue = 255, DisplayValue = KeyInputUnit_SecurityArmMode_HighestPossible },
            };

            // A saved arm mode of 0 or 5 matches no option and is reset to 1, while 255 is kept as
            // it is.
            var hasValue = _armModeOptions.Any(x => x.SelectedValue == _armMode);

            if (!hasValue)
            {
                _armMode = 1;
            }
        }

        public override NccKeyInputSequenceItemSecurity Serialise()
        {
            return new NccKeyInputSequenceItemSecurity()
            {
                ArmMode = _armMode,
            };
        }

        #region Bindable Properties

        public int ArmMode
        {
            get => _armMode;
            set => this.RaiseAndSetIfChanged(ref _armMode, value);
        }

        public List<KeyValueSelectionPair> ArmModeOptions => _armModeOptions;

        #endregion Bindable Properties
    }
}
