/*
 * Fills a private list of dimmer remote channels when the view loads, taking them from the
 * "RemoteChannels" child property of a CategoryEditorModel data context.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for RemoteOnOffCategoryEditorCustomControl.xaml
    /// </summary>
    public partial class RemoteOnOffCategoryEditorCustomControl : BaseReactiveView<UserControl>
    {

        /// <summary>
        /// The list is rebuilt from scratch on each Loaded call.
        /// </summary>
        private List<DimmerChannelRemote> RemoteOnOffItems = new List<DimmerChannelRemote>();

        public RemoteOnOffCategoryEditorCustomControl()
        {
            InitializeComponent();
        }

        public void RemoteCategoryEditorControl_Loaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Loaded");

            // Get the data context.
            var categoryEditorModel = this.DataContext as CategoryEditorModel;


            // The list is cleared before the context check, so repeated Loaded events never
            // duplicate entries, and a data context of another type leaves the list empty.
            RemoteOnOffItems.Clear();


            if (categoryEditorModel != null)
            {
                // The cast to IEnumerable<DimmerChannelRemote> is unchecked, so a Value of any
                // other type throws InvalidCastException here.
                var remoteOnOffModelList = (IEnumerable<DimmerChannelRemote>)((IPropertyModel)categoryEditorModel.Children["RemoteChannels"]).Value;

                foreach (var RemoteChannel in remoteOnOffModelList)
                {
                    RemoteOnOffItems.Add(RemoteChannel);
                }
            }
        }


    }
}
