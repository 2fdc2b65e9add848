/*
 * Gives each listed WPF, Actipro and BrandIdentity control, and each of the program's own windows
 * and controls, an Events() extension. It wraps the instance in a matching Rx events object so
 * code-behind can observe its events as observables. Each overload only constructs that wrapper
 * over the given item.
 */
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids;
using JaldeMex.BrandIdentity.Controls;
using IxneNor.CBus.Commission.Views;

namespace ReactiveMarbles.ObservableEvents
{
    /// <summary>
    /// Events() of the WPF, Actipro and BrandIdentity controls and of the views the code-behind
    /// observes (wrappers in System/Windows, ActiproSoftware, JaldeMex and Views).
    /// </summary>
    internal static partial class ObservableGeneratedExtensions
    {
        /// <summary>
        /// The overload is chosen by the compile-time type. A MenuSplitActionButton, for example,
        /// derives from MenuItem and has no overload of its own here, so it gets RxMenuItemEvents.
        /// A control held in a variable of a base type gets that base type's wrapper.
        /// </summary>
        public static RxButtonEvents Events(this Button item) => new(item);

        public static RxCheckBoxEvents Events(this CheckBox item) => new(item);

        public static RxComboBoxEvents Events(this ComboBox item) => new(item);

        public static RxDataGridEvents Events(this DataGrid item) => new(item);

        public static RxListBoxEvents Events(this ListBox item) => new(item);

        public static RxListViewEvents Events(this ListView item) => new(item);

        public static RxMenuItemEvents Events(this MenuItem item) => new(item);

        public static RxTextBoxEvents Events(this TextBox item) => new(item);

        public static RxPropertyGridEvents Events(this PropertyGrid item) => new(item);

        public static RxTreeListViewEvents Events(this TreeListView item) => new(item);

        public static RxStepperEvents Events(this Stepper item) => new(item);

        /// <summary>
        /// From here on, the overloads cover this program's own control and windows from the Views
        /// namespace.
        /// </summary>
        public static RxApplicationTileAddControlEvents Events(this ApplicationTileAddControl item) => new(item);

        public static RxControllerSyncConflictResolveWindowEvents Events(this ControllerSyncConflictResolveWindow item) => new(item);

        public static RxControllerSyncDuplicateItemsWindowEvents Events(this ControllerSyncDuplicateItemsWindow item) => new(item);

        public static RxControllerSyncStatusUpdateWindowEvents Events(this ControllerSyncStatusUpdateWindow item) => new(item);

        public static RxCustomLampProfileAndDimmingCurveWindowEvents Events(this CustomLampProfileAndDimmingCurveWindow item) => new(item);

        public static RxCustomLampProfileSelectionPopUpWindowEvents Events(this CustomLampProfileSelectionPopUpWindow item) => new(item);

        public static RxGenericModalWindowEvents Events(this GenericModalWindow item) => new(item);

        public static RxObjectListManagerWindowEvents Events(this ObjectListManagerWindow item) => new(item);

        public static RxProjectControlEvents Events(this ProjectControl item) => new(item);
    }
}
