/*
 * Groups named stored parameters shared by catalog devices and channels; each is its own wrapper,
 * so an absent parameter is null, distinct from a present one whose Value is null.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DaliCatalogInstanceParams
    {
        public DaliCatalogInstanceParamValue PARAM_COMMON_DESCRIPTION { get; set; }
        public DaliCatalogInstanceParamValue PARAM_COMMON_NAME { get; set; }
        public DaliCatalogInstanceParamValue PARAM_COMMON_LOCATION { get; set; }
        public DaliCatalogInstanceParamValue PARAM_NAC_GROUP_ADDRESS { get; set; }
        public DaliCatalogInstanceParamValue PARAM_NAC_LIGHT_SOURCE_LIFE { get; set; }
        public DaliCatalogInstanceParamValue PARAM_NAC_MODE { get; set; }
    }
}
