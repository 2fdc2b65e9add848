/*
 * Plain holder for a lamp profile's index, optional name and inbuilt flag.
 */
namespace IxneNor.CBus.PropertyEditor.Model;

public class NameBasedLampProfile
{
    public int Index { get; set; }
    public string? Name { get; set; }
    public bool IsInbuilt { get; set; }
}
