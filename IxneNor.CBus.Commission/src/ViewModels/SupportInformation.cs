using System.ComponentModel;

namespace IxneNor.CBus.Commission.ViewModels;

/// <summary>
/// The groups of the support information list.
/// </summary>
public enum SupportCategory
{
    [Description("Application")]
    Application,
    [Description("Assemblies")]
    Assemblies,
    [Description("C-Gate")]
    CGate,
    [Description("C-Gate API Versions")]
    CGateApiVersions
}

/// <summary>
/// One row of the support information list: a named value within a category.
/// </summary>
public class SupportInformation
{
    public SupportInformation(SupportCategory category, string name, string value)
    {
        Category = category;
        Name = name;
        Value = value;
    }

    public SupportCategory Category { get; }

    public string Name { get; }

    public string Value { get; }

    public override string ToString() => $"{Name}: {Value}";
}
