/*
 * Immutable positional record carrying network and profile group addresses, three profile-enable
 * flags and a restore value, compared by value.
 */
namespace IxneNor.CBus.PropertyEditor.Model;

public record NccKeyInputEditProfilesDialogArgs(int NetworkAddress, int ProfileGroupAddress,
    bool Profile2Enabled, bool Profile3Enabled, bool Profile4Enabled, int RestoreProfileValue);
