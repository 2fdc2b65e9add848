/*
 * Offers a scene level for a DALI device as a combo box of C-Bus levels: Off, Minimum, 1–99 % and
 * Maximum. It derives a DALI level from the selected C-Bus level and the device's minimum and
 * maximum level streams. Writing DaliLevel converts back through the latest minimum and maximum
 * and goes through SelectedValue, which normalises the level. The tooltip is built per view
 * activation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.PropertyEditor.Model.Dali;

public class DaliSceneMembershipLevel : BaseMemberComboVM, IIndexedDisplayNameSupported
{
    protected readonly ISchedulerService schedulerService;

    private readonly IObservable<int> _minObservable;
    private readonly IObservable<int> _maxObservable;
    private readonly ReadOnlyObservableCollection<ComboBoxOption> _selectedLevelCollection;
    private bool _isMember = false;
    private int _sceneCbusLevel = 0;
    private readonly ObservableAsPropertyHelper<int> _daliLevel;

    private ObservableAsPropertyHelper<string> _toolTip;

    public DaliSceneMembershipLevel(IObservable<int> minObservable, IObservable<int> maxObservable)
    {
        Log.Trace("Entered DaliSceneMembershipLevel");
        // Resolved from the Splat locator rather than injected, and assumed present.
        schedulerService = Locator.Current.GetService<ISchedulerService>()!;

        _minObservable = minObservable;
        _maxObservable = maxObservable;

        // Off maps to 0, Minimum to 1, each percentage through PercentToCbusLevel, and Maximum to
        // 0xff, giving 102 options in all.
        var items = new List<ComboBoxOption>
        {
            new(Language.PropertyEditor.Off, 0),
            new(Language.PropertyEditor.Minimum, 1)
        };

        for (var i = 1; i < 100; i++)
        {
            items.Add(new ComboBoxOption($"{i} %", DaliLevelHelper.PercentToCbusLevel(i)));
        }

        items.Add(new ComboBoxOption(Language.PropertyEditor.Maximum, 0xff));

        _selectedLevelCollection = new ReadOnlyObservableCollection<ComboBoxOption>(
            new ObservableCollection<ComboBoxOption>(items));

        // Emits only after both the minimum and maximum streams have produced a value; until then
        // DaliLevel reads 0.
        _daliLevel = this.WhenAnyValue(x => x.SelectedValue)
            .CombineLatest(_minObservable, _maxObservable,
                (cbusLevel, minLevel, maxLevel) => DaliLevelHelper.CbusLevelToDaliLevel(minLevel, maxLevel, cbusLevel))
            .ToProperty(this, x => x.DaliLevel, scheduler: schedulerService.Dispatcher).DisposeWith(_modelDisposable);

        Log.Trace("Exited DaliSceneMembershipLevel");
    }

    protected override void ViewActivated(CompositeDisposable viewDisposable)
    {
        Log.Trace("Entered ViewActivated");
        base.ViewActivated(viewDisposable);
        // Pads the level with spaces, so a DALI level of 128 shows as " 128 ".
        _toolTip = this.WhenAnyValue(x => x.DaliLevel).Select(x => $" {x} ")
            .ToProperty(this, x => x.ToolTip, scheduler: schedulerService.Dispatcher).DisposeWith(viewDisposable);
        Log.Trace("Exited ViewActivated");
    }

    public override bool IsChecked { get => _isMember; set => this.RaiseAndSetIfChanged(ref _isMember, value); }

    public override int SelectedValue
    {
        get => _sceneCbusLevel;
        set
        {
            // The level is normalised before storing, so change notification and the derived
            // DaliLevel see the normalised value, not the raw input.
            value = DaliLevelHelper.CbusLevelToNormalisedCbusLevel(value, true);
            this.RaiseAndSetIfChanged(ref _sceneCbusLevel, value);
        }
    }

    public override string ToolTip => _toolTip?.Value;

    public override ReadOnlyObservableCollection<ComboBoxOption> ItemsSource => _selectedLevelCollection;

    public int DaliLevel
    {
        get => _daliLevel.Value;
        set
        {
            // Take(1) converts once with the latest minimum and maximum, then completes. If either
            // stream has not emitted yet, the write waits until both have. The getter updates only
            // after the dispatcher runs, so reading right after setting can return the old level.
            _minObservable.CombineLatest(_maxObservable,
                (minLevel, maxLevel) => DaliLevelHelper.DaliLevelToCbusLevel(minLevel, maxLevel, value))
                .Take(1).Subscribe(x => SelectedValue = x);
        }
    }
}
