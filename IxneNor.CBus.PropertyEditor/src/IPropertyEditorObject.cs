/*
 * Defines an object that a property editor grid displays. It is loaded from four attribute
 * dictionaries and written back through matching out parameters, either in full or only the
 * changed entries. The Initial dictionaries keep the values the reset and update methods work
 * from. The per-name Get methods let the grid ask about each property's enablement, visibility,
 * read-only state and standard values.
 */
using System.Collections.Generic;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using FluentValidation.Results;

namespace IxneNor.CBus.PropertyEditor
{
    /// <summary>
    /// Picks the attribute bucket an entry belongs to. The values 0 and 1 are set explicitly, so
    /// reordering the members does not change their numbers.
    /// </summary>
    public enum AttribueDetail
    {
        BaseDbAttribute = 0,
        DbOutputChannel = 1
    }

    public interface IPropertyEditorObject
    {
        string DisplayName { get; set; }

        string ImageSource { get; set; }

        /// <summary>
        /// The outer key picks the AttribueDetail bucket, and the inner dictionary maps attribute
        /// name to string value.
        /// </summary>
        IDictionary<AttribueDetail, IDictionary<string, string>> InitialDbAttributes { get; }

        IDictionary<string, string> InitialPpAttributes { get; }

        /// <summary>
        /// The outer key is an integer index, and each index has its own name-to-value dictionary.
        /// </summary>
        IDictionary<int, IDictionary<string, string>> InitialDaliAttributes { get; }

        bool IsInitialising { get; set; }

        bool IsCancel { get; set; }

        bool IsModified { get; set; }

        int NetworkAddress { get; set; }

        int? DeviceAddress { get; set; }

        PropertyEditorObjectType ObjectType { get; }

        string OID { get; set; }

        bool HasTabs { get; set; }

        /// <summary>
        /// This property has a setter, so the whole header collection can be replaced, not only
        /// edited.
        /// </summary>
        IObservableCollection<IPropertyEditorTabHeader> TabHeaders { get; set; }

        /// <summary>
        /// Tabs are cached by an integer key as a read-only DynamicData view; callers observe it
        /// but cannot add to it through this interface.
        /// </summary>
        IObservableCache<IPropertyEditorTab, int> Tabs { get; }

        string CurrentProjectName { get; set; }

        bool GetIsExpandedDefaultForCategory(string category);

        IEnumerable<string> GetSortedCategoryList();

        bool GetPropertyEnabled(string propertyname);

        bool GetPropertyHasStandardValues(string propertyname);

        bool GetPropertyReadOnly(string propertyname);

        bool GetPropertyVisibility(string propertyname);

        IEnumerable<object> GetStandardValuesForProperty(string propertyname);

        IEnumerable<CategoryEditor> GetCategoryEditors();

        /// <summary>
        /// A call that leaves out the last two arguments passes isInitializing as true and isCancel
        /// as false.
        /// </summary>
        void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false);

        void ResetToInitialAttributes();

        /// <summary>
        /// Each out dictionary must be assigned before the method returns. The modified-only
        /// variant below has the same shape, so callers can switch between full and changed-only
        /// output without other changes.
        /// </summary>
        void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes);

        void SerialiseModifiedAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes);

        void UpdateInitialAttributes();

        string GetPPArrayValue(string propertyname);

        /// <summary>
        /// Returns a FluentValidation ValidationResult, so errors come back as a list of failures
        /// rather than an exception.
        /// </summary>
        ValidationResult Validate();

        bool DefaultIsExpanded { get; }
    }
}
