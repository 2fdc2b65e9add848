/*
 * Edits a dimming curve held as an ordered list of data points and drawn in an OxyPlot chart. X is
 * fixed at 0 to 100, and Y is bounded by the load profile's minimum and maximum brightness. Mouse
 * down records the clicked point and may start a drag, mouse move shifts the dragged point while
 * keeping both coordinates non-decreasing along the list, and mouse up ends the drag. Add and
 * delete commands act on the last clicked position, and reset restores two end points. When the
 * profile's brightness range changes, every point's Y is linearly rescaled from the old range to
 * the new one and the chart is rebuilt, because axes are only recreated on a rebuild. The first
 * non-empty list assigned through the points property is kept as a snapshot that decides whether
 * the curve counts as modified.
 */
using DynamicData;
using DynamicData.Binding;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class CustomDimmingCurveViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Backing list the line series reads from. Its order is the curve order, and drag, add,
        /// delete, rescale and reset all change it in place; the setter can also swap in another
        /// instance.
        /// </summary>
        private ObservableCollection<DataPoint> dimmingcurvechartpoints = new ObservableCollection<DataPoint>();
        /// <summary>
        /// Data coordinates of the last mouse-down, or Undefined until a click. Add and delete both
        /// read it.
        /// </summary>
        private DataPoint currentpoint = DataPoint.Undefined;
        private PlotModel dimmingcurvemodel;
        private CustomLoadProfileViewModel loadProfileViewModel;
        /// <summary>
        /// Point being dragged. Undefined means no drag is in progress, and mouse move checks this
        /// before moving anything.
        /// </summary>
        private DataPoint selectedpoint = DataPoint.Undefined;
        private ISchedulerService schedulerService;
        private LineSeries lineseries;
        /// <summary>
        /// Screen position of the last mouse-down, used later by the delete check to find the
        /// clicked point again.
        /// </summary>
        private ScreenPoint currentposition;
        private LinearAxis xAxis;
        private LinearAxis yAxis;
        private bool isEnabled;
        private const int xAxisMinCoordinates = 0;
        private const int xAxisMaxCoordinates = 100;
        /// <summary>
        /// Hit tolerance for picking a point. It is in data units on each axis, not pixels, because
        /// it is compared with inverse-transformed coordinates.
        /// </summary>
        private const double bufferInXCoordinates = 30d;
        private const double bufferInYCoordinates = 30d;
        private const int AxisTitleDistanceOfGraph = 8;
        private const int MinPoints = 2;
        private const int FontSizeOfGraph = 9;
        /// <summary>
        /// Slot in the list that a drag writes to, or -1 when nothing is being dragged.
        /// </summary>
        private int selectedindex = -1;
        /// <summary>
        /// When false, the next brightness change only moves the baseline and does not rescale
        /// points; the handler then sets it back to true.
        /// </summary>
        private bool canrecalculategraphwithnewbrightnessrange = true;
        public int curveIndex = 0;
        /// <summary>
        /// Brightness range the current Y values were last scaled to. The rescale maps each point
        /// from this range to the new one.
        /// </summary>
        private double previousMinRange;
        private double previousMaxRange;
        /// <summary>
        /// Snapshot compared by GetIsModified, filled once by the DimmingCurveChartPoints setter.
        /// </summary>
        private List<DataPoint> initialDimmingCurveChartPoints = new List<DataPoint>();

        public CustomDimmingCurveViewModel(CustomLoadProfileViewModel lampProfileVm, ISchedulerService schedulersvc = null)
        {
            schedulerService = schedulersvc ?? Locator.Current.GetService<ISchedulerService>();
            LoadProfileViewModel = lampProfileVm;
            // The baseline is seeded before subscribing, so the first throttled emission carries
            // the same range and maps every point onto itself.
            previousMinRange = loadProfileViewModel.MinBrightness;
            previousMaxRange = loadProfileViewModel.MaxBrightness;

            // Both guards re-run only when CurrentPoint changes, that is on each mouse-down, not
            // when the list changes. The execute methods therefore check again before acting.
            IObservable<bool> CanAddCurvePoint =
                this.WhenValueChanged(x => x.CurrentPoint).Select(x => CanAddDimmingCurvePoint(out _, out _));

            IObservable<bool> CanDeleteCurvePoint =
                this.WhenValueChanged(x => x.CurrentPoint).Select(x => CanDeleteDimmingCurvePoint(out _));

            IObservable<bool> IsGraphEnabled = this.WhenAnyValue(x => x.IsEnabled);

            // Reset is available only while IsEnabled is true, and the CurveIndex subscription
            // below ties that to a non-zero index.
            ResetDimmingCurve = ReactiveCommand.Create(ResetDimmingCurveToDefaults, IsGraphEnabled);
            AddCurvePoint = ReactiveCommand.Create(ExecuteAddDimmingCurvePoint, CanAddCurvePoint);
            DeleteCurvePoint = ReactiveCommand.Create(ExecuteDeleteDimmingCurve, CanDeleteCurvePoint);

            // Builds the chart over the current collection so DimmingCurveModel is non-null before
            // the commands call InvalidatePlot on it.
            CreateDimmingCurveChart();

            //Recreate dimming curve graph with new brightness range
            LoadProfileViewModel.WhenAnyValue(x => x.MinBrightness, x => x.MaxBrightness)
                .Throttle(TimeSpan.FromSeconds(0.5), schedulerService.Dispatcher)
                .Subscribe(conduction =>
                {
                    // An empty curve has nothing to rescale, and in that case the baseline is not
                    // moved.
                    if (!DimmingCurveChartPoints.Any()) return;

                    //disable recalculate when load profile is reset to default
                    if (!CanReCalculateGraphWithNewBrightnessRange)
                    {
                        // Only one brightness change is skipped. The new range becomes the
                        // baseline, so the next change rescales from it.
                        CanReCalculateGraphWithNewBrightnessRange = true;
                        previousMinRange = lampProfileVm.MinBrightness;
                        previousMaxRange = lampProfileVm.MaxBrightness;
                    }
                    else
                    {
                        // While either bound is invalid the baseline stays at the last valid
                        // range, so once both are valid again the points are mapped from that
                        // range.
                        if (!lampProfileVm.MinBrightnessValidator.IsValid || !lampProfileVm.MaxBrightnessValidator.IsValid)
                        {
                            return;
                        }

                        int minConduction = Convert.ToInt32(previousMinRange.ToString());
                        int maxConduction = Convert.ToInt32(previousMaxRange.ToString());

                        // A zero upper bound (no range to map from) skips the rescale and leaves
                        // the baseline unchanged. A zero lower bound is mapped like any other.
                        if (maxConduction == 0)
                        {
                            return;
                        }

                        // Points are rescaled first, then the chart is rebuilt so the y axis takes
                        // the new range. The baseline is updated last so the next change maps from
                        // this range.
                        RegenerateGraphPoints(minConduction, maxConduction);
                        CreateDimmingCurveChart();
                        previousMinRange = lampProfileVm.MinBrightness;
                        previousMaxRange = lampProfileVm.MaxBrightness;
                    }
                });

            this.WhenAnyValue(x => x.CurveIndex)
                .Subscribe(index =>
                {
                    // Curve index 0 disables reset; any other index enables it.
                    IsEnabled = index != 0;
                });
        }

        public CustomLoadProfileViewModel LoadProfileViewModel
        {
            get => loadProfileViewModel;
            private set => this.RaiseAndSetIfChanged(ref loadProfileViewModel, value);
        }

        public int CurveIndex
        {
            get => curveIndex;
            set => this.RaiseAndSetIfChanged(ref curveIndex, value);
        }

        public PlotModel DimmingCurveModel
        {
            get => dimmingcurvemodel;
            set => this.RaiseAndSetIfChanged(ref dimmingcurvemodel, value);
        }

        public DataPoint CurrentPoint
        {
            get => currentpoint;
            set => this.RaiseAndSetIfChanged(ref currentpoint, value);
        }

        public ObservableCollection<DataPoint> DimmingCurveChartPoints
        {
            get => dimmingcurvechartpoints;

            set
            {
                // Only the first non-empty assignment is copied. Later assignments change the
                // chart but not the baseline for GetIsModified, and the copy is a separate list,
                // so edits to the assigned collection do not reach it.
                if (!initialDimmingCurveChartPoints.Any())
                {
                    foreach (DataPoint dataPoint in value.ToList())
                    {
                        initialDimmingCurveChartPoints.Add(dataPoint);
                    }
                }
                this.RaiseAndSetIfChanged(ref dimmingcurvechartpoints, value);
                // Rebuilt because the series is bound to the collection instance it was given at
                // build time.
                CreateDimmingCurveChart();
            }

        }

        public bool IsEnabled
        {
            get => isEnabled;
            set => this.RaiseAndSetIfChanged(ref isEnabled, value);
        }

        public bool CanReCalculateGraphWithNewBrightnessRange
        {
            get => canrecalculategraphwithnewbrightnessrange;
            set => this.RaiseAndSetIfChanged(ref canrecalculategraphwithnewbrightnessrange, value);
        }

        /// <summary>
        /// The curve counts as modified when the points differ from the snapshot in count or at any
        /// position. DataPoint compares by X and Y, so dragging a point away and back to the same
        /// whole-number spot reads as unmodified again.
        /// </summary>
        public override bool GetIsModified()
        {
            return !DimmingCurveChartPoints.ToList().Count().Equals(
                       initialDimmingCurveChartPoints.Count()) || !DimmingCurveChartPoints.ToList().SequenceEqual(initialDimmingCurveChartPoints);
        }

        public ReactiveCommand<Unit, Unit> AddCurvePoint { get; private set; }

        public ReactiveCommand<Unit, Unit> DeleteCurvePoint { get; private set; }

        public ReactiveCommand<Unit, Unit> ResetDimmingCurve { get; private set; }

        /// <summary>
        /// Each call creates fresh axes and a fresh series, which is how the axis ranges follow the
        /// current brightness limits. Handlers are detached from the old model before the swap so
        /// it no longer drives the drag state, and are then attached to the new one.
        /// </summary>
        private void CreateDimmingCurveChart()
        {
            InitializeAxis();
            InitializeLineSeries();
            var plotModel = new PlotModel { Title = "" };
            plotModel.Axes.Add(xAxis);
            plotModel.Axes.Add(yAxis);
            plotModel.Series.Add(lineseries);
            plotModel.InvalidatePlot(false);
            if (DimmingCurveModel != null)
            {
                DimmingCurveModel.MouseDown -= DimmingCurveModelMouseDown;
                DimmingCurveModel.MouseMove -= DimmingCurveModelMouseMove;
                DimmingCurveModel.MouseUp -= DimmingCurveModelMouseUp;
            }

            DimmingCurveModel = plotModel;
            DimmingCurveModel.MouseDown += DimmingCurveModelMouseDown;
            DimmingCurveModel.MouseMove += DimmingCurveModelMouseMove;
            DimmingCurveModel.MouseUp += DimmingCurveModelMouseUp;
        }

        /// <summary>
        /// Y limits are read from the profile when the axes are built, so a brightness change shows
        /// on the axis only after the next rebuild. Y labels are blanked, and X labels show only
        /// the ends.
        /// </summary>
        private void InitializeAxis()
        {
            xAxis = new LinearAxis
            {
                AxisTitleDistance = AxisTitleDistanceOfGraph,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                MajorGridlineStyle = LineStyle.Solid,
                Minimum = xAxisMinCoordinates,
                Maximum = xAxisMaxCoordinates,
                MinimumMinorStep = 1,
                MinorGridlineStyle = LineStyle.Solid,
                Position = AxisPosition.Bottom,
                Title = Language.PropertyEditor.CBusControlRange,
                LabelFormatter = new Func<double, string>(XAxisLabelFormater),
                FontSize = FontSizeOfGraph
            };

            yAxis = new LinearAxis()
            {
                AxisTitleDistance = AxisTitleDistanceOfGraph,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                MajorGridlineStyle = LineStyle.Solid,
                Minimum = LoadProfileViewModel.MinBrightness,
                Maximum = LoadProfileViewModel.MaxBrightness,
                MinorGridlineStyle = LineStyle.Solid,
                MinimumMinorStep = 1,
                Position = AxisPosition.Left,
                Title = Language.PropertyEditor.DimmerChannelOutput,
                LabelFormatter = new Func<double, string>(x => String.Empty),
                FontSize = FontSizeOfGraph
            };
        }

        private void InitializeLineSeries()
        {
            lineseries = new LineSeries
            {
                ItemsSource = DimmingCurveChartPoints,
                MarkerType = MarkerType.Circle,
                SelectionMode = SelectionMode.Single,
                LineJoin = LineJoin.Round,
                TrackerFormatString = "{0}\n{1}: {2:0}\n{3}: {4:0}"
            };
        }

        // Recalculate Y values of Graph points for the new brightness range
        private void RegenerateGraphPoints(int previousMinConduction, int previousMaxConduction)
        {
            for (int i = 0; i < DimmingCurveChartPoints.Count(); i++)
            {
                var curveChartPoint = DimmingCurveChartPoints.ElementAt(i);
                // Each Y becomes a percentage of the old range and is placed at that percentage of
                // the new range, while X is kept. Example: for an old range of 10 to 90 and a new
                // one of 20 to 60, Y 50 gives (50-10)*100/80 = 50, then 40*50/100+20 = 40.
                double conductionPoint = ((curveChartPoint.Y - previousMinConduction) * 100) / (previousMaxConduction - previousMinConduction);
                double newBrightnessValue = ((LoadProfileViewModel.MaxBrightness - LoadProfileViewModel.MinBrightness) * conductionPoint / 100) + LoadProfileViewModel.MinBrightness;
                DimmingCurveChartPoints.Replace(curveChartPoint, new DataPoint(curveChartPoint.X, newBrightnessValue));
            }
        }

        private string XAxisLabelFormater(double value)
        {
            // An absolute difference cannot be negative, so only exactly 0 gives 0%. Any tick at
            // or past 100 gives 100%, and every other tick is blank.
            if (Math.Abs(value - xAxisMinCoordinates) <= 0)
                return "0%";
            else if (value >= xAxisMaxCoordinates)
                return "100%";
            else
                return string.Empty;
        }

        /// <summary>
        /// Ends any drag, so the next move only updates the cursor.
        /// </summary>
        private void DimmingCurveModelMouseUp(object sender, OxyMouseEventArgs e)
        {
            selectedpoint = DataPoint.Undefined;
            selectedindex = -1;
        }

        private void DimmingCurveModelMouseMove(object sender, OxyMouseEventArgs e)
        {
            if (lineseries == null) return;
            // The cursor becomes a hand when the series point nearest the pointer lies within the
            // tolerance on both axes.
            TrackerHitResult trackerHitResult = lineseries.GetNearestPoint(e.Position, false);
            DataPoint dataPoint;
            if (trackerHitResult != null && trackerHitResult.Item is DataPoint)
            {
                dataPoint = ((DataPoint)trackerHitResult.Item);
                DataPoint mousePoint = lineseries.InverseTransform(e.Position);
                if (Math.Abs(dataPoint.X - mousePoint.X) < bufferInXCoordinates && Math.Abs(dataPoint.Y - mousePoint.Y) < bufferInYCoordinates)
                {
                    //Mouse pointer will turn into hand
                    Mouse.OverrideCursor = Cursors.Hand;
                }
                else
                {
                    //Mouse pointer will remains as arrow
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }

            if (selectedpoint.Equals(DataPoint.Undefined))
            {
                return;
            }

            // These are data coordinates. The int cast truncates, e.g. 45.8 becomes 45, so stored
            // points are whole numbers.
            double curveXCoordinate = lineseries.InverseTransform(e.Position).X;
            double curveYCoordinate = lineseries.InverseTransform(e.Position).Y;
            //Initial mouse position will always have decimal values for X and Y, so we are rounding off the deciaml values to get rounded position
            DataPoint curveChartPoint = new DataPoint((int)curveXCoordinate, (int)curveYCoordinate);
            if (DimmingCurveChartPoints.Count > 0)
            {
                // Moves outside X 1 to 100 or outside the brightness range are ignored, which
                // leaves the point at its last valid spot.
                if (curveXCoordinate < 1 || curveXCoordinate > xAxisMaxCoordinates || curveYCoordinate < LoadProfileViewModel.MinBrightness || curveYCoordinate > LoadProfileViewModel.MaxBrightness)
                {
                    return;
                }
                // The first point is never dragged.
                if (selectedindex == 0)
                    return;
                // The next point must stay at or above the new position on both axes, and the
                // previous point at or below it, so the curve stays non-decreasing in X and Y.
                // Example: between neighbours (20,30) and (60,70), a drag to (65,50) is refused.
                if ((selectedindex < DimmingCurveChartPoints.Count - 1) && ((DimmingCurveChartPoints[selectedindex + 1].X < curveChartPoint.X) || (DimmingCurveChartPoints[selectedindex + 1].Y < curveChartPoint.Y)))
                {
                    return;
                }
                if ((selectedindex > 0) && ((DimmingCurveChartPoints[selectedindex - 1].X > curveChartPoint.X) || (DimmingCurveChartPoints[selectedindex - 1].Y > curveChartPoint.Y)))
                {
                    return;
                }

                // The last point stays pinned at X 100, so dragging it changes only Y.
                if (selectedindex == DimmingCurveChartPoints.Count - 1)
                {
                    curveChartPoint = new DataPoint(100, curveChartPoint.Y);
                }
                // Writing back by index and updating selectedpoint lets the drag continue from the
                // new spot. InvalidatePlot(true) makes the series re-read its items.
                DimmingCurveChartPoints[selectedindex] = curveChartPoint;
                selectedpoint = curveChartPoint;
                this.DimmingCurveModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Position and CurrentPoint are stored before the hit test, because GetSelectedPoint
        /// measures against currentpoint. Setting CurrentPoint also triggers the add and delete
        /// guards, which read currentposition. Any button updates both, but only the left button
        /// can start a drag.
        /// </summary>
        private void DimmingCurveModelMouseDown(object sender, OxyMouseDownEventArgs e)
        {
            currentposition = e.Position;
            CurrentPoint = lineseries.InverseTransform(e.Position);
            if (e.ChangedButton == OxyMouseButton.Left)
            {
                var dataPoint = GetSelectedPoint(e.Position);

                if (!dataPoint.Equals(DataPoint.Undefined))
                {
                    selectedpoint = dataPoint;
                    // IndexOf returns the slot of the first equal point, which is where the drag
                    // will write.
                    selectedindex = DimmingCurveChartPoints.IndexOf(dataPoint);
                }
            }
        }

        /// <summary>
        /// Takes the series point nearest to the given screen position and accepts it only if it
        /// lies within the tolerance of currentpoint. Callers must therefore have set currentpoint
        /// for that same position; otherwise the result is Undefined.
        /// </summary>
        private DataPoint GetSelectedPoint(ScreenPoint position)
        {
            if (lineseries != null)
            {
                TrackerHitResult trackerHitResult = lineseries?.GetNearestPoint(position, false);
                if (trackerHitResult != null && trackerHitResult.Item is DataPoint)
                {
                    var dataPoint = ((DataPoint)trackerHitResult.Item);
                    if (Math.Abs(dataPoint.X - currentpoint.X) < bufferInXCoordinates && Math.Abs(dataPoint.Y - currentpoint.Y) < bufferInYCoordinates)
                    {
                        return dataPoint;
                    }
                }
            }
            return DataPoint.Undefined;
        }

        /// <summary>
        /// Finds an index that keeps both coordinates non-decreasing: 0 if the point is at or below
        /// the first point, Count if it is at or above the last, otherwise just before the first
        /// point strictly above it on both axes, provided the point before that slot is not above
        /// it on either axis. An empty list takes it at 0. Example: with (1,10),(50,40),(100,90),
        /// the point (30,20) goes at 1, while (30,50) is refused because (50,40) lies to its right.
        /// </summary>
        private bool ValidateDataPoint(DataPoint dp, out int validindex)
        {
            validindex = -1;
            if (DimmingCurveChartPoints.Count > 0)
            {
                if ((dp.X <= DimmingCurveChartPoints[0].X) && (dp.Y <= DimmingCurveChartPoints[0].Y))
                {
                    validindex = 0;
                    return true;
                }
                else if ((dp.X >= DimmingCurveChartPoints[DimmingCurveChartPoints.Count - 1].X) && (dp.Y >= DimmingCurveChartPoints[DimmingCurveChartPoints.Count - 1].Y))
                {
                    validindex = DimmingCurveChartPoints.Count;
                    return true;
                }
                else
                    for (var i = 0; i < DimmingCurveChartPoints.Count; i++)
                    {
                        if ((DimmingCurveChartPoints[i].X > dp.X) && (DimmingCurveChartPoints[i].Y > dp.Y))
                        {
                            if ((i > 0) && ((DimmingCurveChartPoints[i - 1].X > dp.X) || (DimmingCurveChartPoints[i - 1].Y > dp.Y)))
                            {
                                return false;
                            }
                            validindex = i > 0 ? i : 0;
                            return true;
                        }
                    }
            }
            else
            {
                validindex = 0;
                return true;
            }
            // Reached when no point is strictly above on both axes, e.g. (30,95) when the last
            // point is (100,90).
            return false;
        }

        private void ExecuteDeleteDimmingCurve()
        {
            if (CanDeleteDimmingCurvePoint(out DataPoint selecteddp))
            {
                DimmingCurveChartPoints.Remove(selecteddp);
                DimmingCurveModel.InvalidatePlot(true);
            }
        }

        private bool CanDeleteDimmingCurvePoint(out DataPoint selecteddp)
        {
            // The point is looked up again from the last mouse-down position.
            selecteddp = GetSelectedPoint(currentposition);
            if (selecteddp.Equals(DataPoint.Undefined))
                return false;

            // The first and last points can never be deleted, and at least MinPoints must remain
            // after a delete.
            DataPoint firstpoint = DimmingCurveChartPoints.First();
            if (selecteddp.Equals(firstpoint))
                return false;

            DataPoint lastpoint = DimmingCurveChartPoints.Last();
            if (selecteddp.Equals(lastpoint))
                return false;

            return DimmingCurveChartPoints.Count > MinPoints;
        }

        private void ExecuteAddDimmingCurvePoint()
        {
            if (CanAddDimmingCurvePoint(out DataPoint validpoint, out int validindex))
            {
                // Inserting at the index from ValidateDataPoint keeps list order matching X order.
                DimmingCurveChartPoints.Insert(validindex, validpoint);
                DimmingCurveModel.InvalidatePlot(true);
            }
        }

        private bool CanAddDimmingCurvePoint(out DataPoint validpoint, out int validindex)
        {
            validpoint = DataPoint.Undefined;
            validindex = -1;
            if (!currentpoint.Equals(DataPoint.Undefined))
            {
                //Initial mouse position will always have decimal values for X and Y, so we are rounding off the deciaml values to get rounded position
                validpoint = new DataPoint((int)currentpoint.X, (int)currentpoint.Y);
                // Adding stops once the curve has 9 points.
                if (DimmingCurveChartPoints.Count < 9 && ValidateDataPoint(validpoint, out validindex) && validindex >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void ResetDimmingCurveToDefaults()
        {
            // Clearing in place keeps the same collection instance, so the snapshot is unaffected
            // and GetIsModified still compares against it. The two end points take the current
            // range, and the rebuild makes the axes match.
            DimmingCurveChartPoints.Clear();
            DimmingCurveChartPoints.Add(new DataPoint(1, LoadProfileViewModel.MinBrightness));
            DimmingCurveChartPoints.Add(new DataPoint(100, LoadProfileViewModel.MaxBrightness));
            CreateDimmingCurveChart();
        }
    }
}
