/*
 * Holds a device schema's name and description as plain strings.
 */
namespace IxneNor.CBus.Models.Dali
{
    public class DaliCatalogDeviceSchemaResponse
    {
        public string Name { get; set; }
        public string Desc { get; set; }
    }
}
