/*
 * Dimming-curve view model whose curve lists and custom-curve updates all go through a shared
 * ObservableLampProfileAndDimmingCurvesDataSource. CurveSelection drives SelectedDimmingCurve: a
 * subscription made in the constructor finds the curve whose Index equals the selection whenever
 * the selection changes.
 */
using DynamicData.Binding;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class ObservableDimmingCurves : BaseDimmingCurveVM
    {
        private ObservableLampProfileAndDimmingCurvesDataSource lampProfileAndDimmingCurveDataSource;

        private NameBasedDimmingCurve selectedDimmingCurve;

        private int curveSelection;

        public ObservableDimmingCurves(ObservableLampProfileAndDimmingCurvesDataSource dataSource)
        {
            lampProfileAndDimmingCurveDataSource = dataSource;

            // WhenAnyValue also emits the current value when subscribing, so the initial selection
            // of 0 is resolved during construction. DimmingCurveList therefore needs a curve with
            // Index 0 by then.
            this.WhenAnyValue(x => x.CurveSelection)
                 .Subscribe(UpdateSelectedDimmingCurve);
        }

        public override int CurveSelection 
        { 
            get=>curveSelection;
            set => this.RaiseAndSetIfChanged(ref curveSelection, value, nameof(CurveSelection));
        }
        /// <summary>
        /// Returns the data source's collection itself, so changes made through the data source are
        /// seen here without copying.
        /// </summary>
        public override IObservableCollection<CustomDimmingCurveDetails> CustomCurveDetails=> lampProfileAndDimmingCurveDataSource.CustomDimmingCurveDetailsCollection;

        public override NameBasedDimmingCurve SelectedDimmingCurve 
        { 
            get=>selectedDimmingCurve;
            set => this.RaiseAndSetIfChanged(ref selectedDimmingCurve, value, nameof(SelectedDimmingCurve));
        }
        public override ReadOnlyObservableCollection<NameBasedDimmingCurve> DimmingCurveList=>lampProfileAndDimmingCurveDataSource.DimmingCurveListCollection;

        public override void UpdateDataSource(int currentIndex,CustomDimmingCurveDetails customDimmingCurveDetails)
        {
            // Custom curve edits are passed to the data source together with the index they belong
            // to.
            lampProfileAndDimmingCurveDataSource.UpdateCustomDimmingCurveData(currentIndex, customDimmingCurveDetails);
        }

        private void UpdateSelectedDimmingCurve(int selection)
        {
            // Matches on each curve's Index value rather than its position in the list, so
            // selection 2 picks the curve whose Index is 2. First throws if no curve has that
            // Index.
            SelectedDimmingCurve = DimmingCurveList.First(x => x.Index.Equals(selection));
        }
    }
}
