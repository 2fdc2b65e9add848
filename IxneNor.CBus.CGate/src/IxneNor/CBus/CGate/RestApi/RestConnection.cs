/*
 * Declares an internal class whose parameterless constructor does nothing.
 */
namespace IxneNor.CBus.CGate.RestApi;

internal class RestConnection
{
    public RestConnection()
    {
    }
}
