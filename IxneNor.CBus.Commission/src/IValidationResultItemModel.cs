namespace IxneNor.CBus.Commission
{
    /// <summary>
    /// A row whose validation errors ValidationResultItemGroup counts.
    /// </summary>
    public interface IValidationResultItemModel
    {
        bool HasValidationError { get; }
    }
}
