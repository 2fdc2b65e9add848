/*
 * Holds one scene's row in a scene list: index, name, editability, group address, selected action
 * and its scene items, with change notifications on every property but Index. The constructor also
 * derives two summary strings from the items, or "Empty" when there are none.
 */
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Linq;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public class SceneLabelRowModel : ValidatableModel
    {
        private string name;
        private bool isEditable;
        private int groupAddress;
        private int actionSelected;
        private string appUsed = "Default";
        private string groupUsed = "Default";
        private ObservableCollectionExtended<SceneItemRowModel> sceneItems = new();

        public SceneLabelRowModel(int index, string name, bool iseditable, int groupaddress, int actionselected, ObservableCollectionExtended<SceneItemRowModel> sceneitems) 
        {
            Index = index;
            this.name = name;
            isEditable = iseditable;
            groupAddress = groupaddress;
            actionSelected = actionselected;
            sceneItems = sceneitems;
            // Applications are counted after Distinct: items with AppIndex 56, 56 and 202 give "2
            // Applications". A null sceneitems throws here from the LINQ call.
            var apps = sceneitems.Select(x => x.AppIndex).Distinct();
            appUsed = apps.Any() ? $"{apps.Count()} Applications" : "Empty";
            // Groups are not de-duplicated, so this counts items: the same three items give "3
            // Groups" even if two share a group address.
            var groups = sceneitems.Select(x => x.GroupAddress);
            groupUsed = groups.Any() ? $"{groups.Count()} Groups" : "Empty";
        }

        /// <summary>
        /// A plain auto-property, so changing Index raises no PropertyChanged event.
        /// </summary>
        public int Index { get; set; }

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public bool IsEditable
        {
            get => isEditable;
            set => this.RaiseAndSetIfChanged(ref isEditable, value);
        }

        public int GroupAddress
        {
            get => groupAddress;
            set => this.RaiseAndSetIfChanged(ref groupAddress, value);
        }

        public int ActionSelected
        {
            get => actionSelected;
            set => this.RaiseAndSetIfChanged(ref actionSelected, value);
        }

        public string AppUsed
        {
            get => appUsed;
            set => this.RaiseAndSetIfChanged(ref appUsed, value);
        }

        public string GroupUsed
        {
            get => groupUsed;
            set => this.RaiseAndSetIfChanged(ref groupUsed, value);
        }

        /// <summary>
        /// The summaries are computed only in the constructor; assigning a new collection here
        /// leaves AppUsed and GroupUsed unchanged.
        /// </summary>
        public ObservableCollectionExtended<SceneItemRowModel> SceneItems
        {
            get => sceneItems;
            set => this.RaiseAndSetIfChanged(ref sceneItems, value);
        }
    }
}
