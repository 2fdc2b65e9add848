/*
 * Shows one dimmer's channel dimming-mode conflict between the project and the network as a table
 * and records the user's choice. The constructor checks that the project modes, network modes and
 * channel info line up by channel index. It then joins them into one row per channel. If they
 * don't line up, it throws before any text or commands are set. The display strings come from the
 * language resources, and the Yes and Cancel commands only set DialogResult to true or false for
 * whatever hosts the dialog.
 */
using System;
using System.Linq;
using System.Reactive;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Core;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Services;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class DimmingModeConflictViewModel : BaseViewModel
    {
        private string title;
        private int unitaddress;
        private string dimmername;
        private string conflictdesc;
        private string letotedesc;
        private string tetoledesc;

        private string channelcolumnheader;
        private string projcolumnheader;
        private string netcolumnheader;
        private string statuscolumnheader;

        /// <summary>
        /// Stays null until Yes or Cancel runs, so a null result means neither command has run yet.
        /// </summary>
        private bool? dialogresult;
        
        /// <summary>
        /// Filled once in the constructor, in the order of SoftwareDimmingModes, because Join keeps
        /// the order of its outer sequence.
        /// </summary>
        public ObservableCollectionExtended<DimmingModeConflictRowModel> DimmingModesConflictCollection = new ObservableCollectionExtended<DimmingModeConflictRowModel>();

        public DimmingModeConflictViewModel(DimmingModeConflictModel conflict)
        {
            Log.Trace("Entered constructor DimmingModeConflictViewModel");

            // All three lists must have the same length; otherwise the table would show rows for
            // some channels and leave out others.
            bool countMatch = conflict.SoftwareDimmingModes.Count == conflict.NetworkDimmingModes.Count && conflict.DimmerChannelInfo.Count == conflict.SoftwareDimmingModes.Count;
            // Only checks that every project channel index appears in the other two lists;
            // together with equal counts and distinct project indexes, this means all three lists
            // cover exactly the same channels.
            bool softwareSameAsNetwork = conflict.SoftwareDimmingModes.All(proj => conflict.NetworkDimmingModes.Any(net => net.ChannelIndex == proj.ChannelIndex))
                                         && conflict.SoftwareDimmingModes.All(proj => conflict.DimmerChannelInfo.Any(chan => chan.ChannelIndex == proj.ChannelIndex));
            if (countMatch && softwareSameAsNetwork)
            {
                // Pairs each project entry with the network entry and channel entry of the same
                // index. For example, project {0,1}, network {1,0} and channels {0,1} give rows
                // for channel 0 then channel 1, each with its project mode and network mode. A
                // repeated index would yield one row per matching pair.
                var orderedconflictcollection = conflict.SoftwareDimmingModes.Join(conflict.NetworkDimmingModes, proj => proj.ChannelIndex, net => net.ChannelIndex, (proj, net) => (proj, net)).Join(conflict.DimmerChannelInfo, tuple => tuple.proj.ChannelIndex, chan => chan.ChannelIndex, (tuple, chan) => (tuple.proj, tuple.net, chan)).ToList();
                foreach (var rowmodel in orderedconflictcollection)
                {
                    DimmingModesConflictCollection.Add(new DimmingModeConflictRowModel(rowmodel.chan.ChannelIndex, rowmodel.chan.ChannelDisplayName, rowmodel.proj.ChannelMode, rowmodel.net.ChannelMode));
                }
            }
            else
            {
                // The message carries the results of the two checks above as booleans.
                throw new ArgumentException($"Has Count Mismatch: {countMatch}, or has different items: {softwareSameAsNetwork}");
            }
            
            Title = Language.Networks.Conflict_DimmingModeTitle;
            ConflictDescriptionText = Language.Networks.Conflict_DimmingModeDescription;
            LEtoTEDescriptionText = Language.Networks.Conflict_LEtoTE_Description;
            TEtoLEDescriptionText = Language.Networks.Conflict_TEtoLE_Description;

            ChannelColumnHeader = Language.PropertyEditor.Channel;
            ChannelDimmingModeSoftwareColumnHeader = Language.Networks.Header_ChannelDimmingModeSoftwareColumn;
            ChannelDimmingModeNetworkColumnHeader = Language.Networks.Header_ChannelDimmingModeNetworkColumn;
            StatusColumnHeader = Language.Common.Status;

            UnitAddress = conflict.UnitAddress;
            DimmerName = conflict.DimmerName;
            
            // Neither command has a can-execute condition, so both are enabled whenever the dialog
            // is shown.
            this.Yes = ReactiveCommand.Create(this.ExecuteYes);
            this.Cancel = ReactiveCommand.Create(this.ExecuteCancel);
            
            Log.Trace("Exited constructor DimmingModeConflictViewModel");
        }

        public string Title { get => title; set => this.RaiseAndSetIfChanged(ref title, value); }
        public int UnitAddress { get => unitaddress; set => this.RaiseAndSetIfChanged(ref unitaddress, value); }
        public string DimmerName { get => dimmername; set => this.RaiseAndSetIfChanged(ref dimmername, value); }
        
        public string ConflictDescriptionText { get => conflictdesc; set => this.RaiseAndSetIfChanged(ref conflictdesc, value); }
        public string LEtoTEDescriptionText { get => letotedesc; set => this.RaiseAndSetIfChanged(ref letotedesc, value); }
        public string TEtoLEDescriptionText { get => tetoledesc; set => this.RaiseAndSetIfChanged(ref tetoledesc, value); }
        
        public string ChannelColumnHeader { get => channelcolumnheader; set => this.RaiseAndSetIfChanged(ref channelcolumnheader, value); }
        public string ChannelDimmingModeSoftwareColumnHeader { get => projcolumnheader; set => this.RaiseAndSetIfChanged(ref projcolumnheader, value); }
        public string ChannelDimmingModeNetworkColumnHeader { get => netcolumnheader; set => this.RaiseAndSetIfChanged(ref netcolumnheader, value); }
        public string StatusColumnHeader { get => statuscolumnheader; set => this.RaiseAndSetIfChanged(ref statuscolumnheader, value); }
        
        public bool? DialogResult { get => this.dialogresult; set => this.RaiseAndSetIfChanged(ref this.dialogresult, value); }

        public ReactiveCommand<Unit, Unit> Yes { get; private set; }
        public ReactiveCommand<Unit, Unit> Cancel { get; private set; }
        
        private void ExecuteYes()
        {
            try
            {
                Log.Trace("Entered ExecuteYes");
                DialogResult = true;
            }
            finally { Log.Trace("Exited ExecuteYes"); }
        }

        private void ExecuteCancel()
        {
            try
            {
                Log.Trace("Entered ExecuteCancel");
                DialogResult = false;
            }
            finally { Log.Trace("Exited ExecuteCancel"); }
        }
    }
}
