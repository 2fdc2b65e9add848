/*
 * Marks an object whose modified flag callers can both read and set.
 */
namespace IxneNor.CBus.Models;

public interface IModifiable
{
    bool IsModified { get; set; }
}
