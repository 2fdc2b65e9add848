/*
 * Carries the name, description, unit type and Oid of a DALI project parent.
 */
namespace IxneNor.CBus.Commission.ViewModels;

public record DaliProjectParentInfo(string Name, string Description, string UnitType, string Oid);
