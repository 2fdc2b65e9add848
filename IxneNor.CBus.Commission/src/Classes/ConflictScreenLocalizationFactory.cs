/*
 * Builds the texts for the conflict screen from the Networks and Common resources. Group nodes get
 * the group-name conflict texts with a Create button, and every other node type gets the generic
 * paste-conflict texts with a Paste button. Each call returns a new model.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Classes;

/// <summary>
/// Factory <see cref="ConflictScreenLocalizationModel"/> for <see cref="CommissionPasteNodeType"/>.
/// </summary>
public static class ConflictScreenLocalizationFactory
{
    public static ConflictScreenLocalizationModel GetLocalizationTexts(CommissionPasteNodeType nodetype)
    {
        return nodetype switch
               {
                   CommissionPasteNodeType.Group => GetGroupRenameText(),
                   _ => GetGenericLocalizationTexts()
               };
    }

    /// <summary>
    /// Shares its title with the generic texts; only the header, description and button text
    /// differ.
    /// </summary>
    private static ConflictScreenLocalizationModel GetGroupRenameText()
    {
        return new ConflictScreenLocalizationModel()
               {
                   title = Networks.Conflict_Title,
                   header = Networks.Conflict_GroupName_Header,
                   description = Networks.Conflict_GroupName_Description,
                   confirmationbuttontext = Common.Create
               };
    }
    
    private static ConflictScreenLocalizationModel GetGenericLocalizationTexts()
    {
        return new ConflictScreenLocalizationModel()
               {
                   title = Networks.Conflict_Title,
                   header = Networks.Header_PasteConflict,
                   description = Networks.Conflict_Description,
                   confirmationbuttontext = Common.Paste
               };
    }
}
