/*
 * Loads a unit from a fixed attribute set and finds the Properties grid row for one of its
 * properties by walking the model tree the editor's data factory builds. It then writes through
 * that row's Value. One test follows an accepted name into the unit and into its serialised
 * modified attributes. The other checks that a rejected note leaves the unit unchanged and
 * unmodified.
 */
using System.Reflection;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Controls;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The Properties window edits a unit through one property model per row: the model writes the
/// value into the device object, and the device's validator rejects what the unit cannot hold.
/// </summary>
public class PropertyEditorTests
{
    private static CBusDevice LoadedUnit()
    {
        var device = new CBusDevice();
        var unit = new Dictionary<string, string>
        {
            ["OID"] = "7",
            ["Address"] = "12",
            ["UnitName"] = "RELAY1",
            ["TagName"] = "RELAY1",
            ["Description"] = "Kitchen",
            ["CatalogNumber"] = "L5508RVF",
            ["SerialNumber"] = "1234.56",
        };
        // Only the base database attributes are filled; the other three attribute sets are passed
        // empty.
        device.InitialiseFromAttributes(
            new Dictionary<AttribueDetail, IDictionary<string, string>> { [AttribueDetail.BaseDbAttribute] = unit },
            new Dictionary<string, string>(),
            new Dictionary<string, string>(),
            new Dictionary<int, IDictionary<string, string>>());
        return device;
    }

    /// <summary>
    /// The grid's row for a property, built by the data factory the Properties window uses.
    /// </summary>
    private static IPropertyModel Row(object target, string property)
    {
        var root = new PropertyEditorDataFactory().GetDataModels(new DataFactoryRequest(new[] { target }));
        // Yields each child followed by its own descendants, recursively; the root itself is never
        // included.
        IEnumerable<IDataModel> All(IDataModel model) => model.Children.SelectMany(child => All(child).Prepend(child));
        // Single throws when no row, or more than one row, carries that name.
        return All(root).OfType<IPropertyModel>().Single(row => row.Name == property);
    }

    [Fact]
    public void ValueSetThroughThePropertyModelReachesTheUnitAndMarksItModified()
    {
        var device = LoadedUnit();
        Assert.False(device.IsModified);

        Row(device, nameof(CBusDevice.PartName)).Value = "dimmer2";

        // The lower-case input is stored upper-cased.
        Assert.Equal("DIMMER2", device.PartName);
        Assert.True(device.IsModified);
        device.SerialiseModifiedAttributes(out var db, out _, out _, out _);
        Assert.Equal("DIMMER2", db[AttribueDetail.BaseDbAttribute]["UnitName"]);
    }

    [Fact]
    public void InvalidValueIsRejectedByTheUnitsValidationAndNotStored()
    {
        var device = LoadedUnit();
        var notes = Row(device, nameof(CBusDevice.Notes));

        var thrown = Assert.ThrowsAny<Exception>(() => notes.Value = "<script>");
        // A setter reached through reflection can surface wrapped in TargetInvocationException, so
        // the inner exception is checked when there is one.
        var error = thrown is TargetInvocationException wrapped ? wrapped.InnerException : thrown;

        Assert.IsType<ArgumentException>(error);
        Assert.Equal(IxneNor.CBus.Language.PropertyEditor.ErrorInvalidTxtFormat, error.Message);
        // The rejected write leaves the loaded value in place.
        Assert.Equal("Kitchen", device.Notes);
        Assert.False(device.IsModified);
    }
}
