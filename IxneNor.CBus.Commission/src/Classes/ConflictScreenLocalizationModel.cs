namespace IxneNor.CBus.Commission.Classes;

/// <summary>
/// The wording of the paste-conflict screen, built by ConflictScreenLocalizationFactory for the
/// kind of node pasted.
/// </summary>
public class ConflictScreenLocalizationModel
{
    public string title { get; set; }
    public string header { get; set; }
    public string description { get; set; }
    public string confirmationbuttontext { get; set; }
}
