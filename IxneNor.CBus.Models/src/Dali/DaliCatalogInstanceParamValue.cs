/*
 * Wraps a single parameter value, kept as a string whatever it represents.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DaliCatalogInstanceParamValue
    {
        public string Value { get; set; }
    }
}
