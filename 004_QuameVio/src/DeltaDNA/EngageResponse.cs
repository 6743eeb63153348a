/*
 * Defines the callback that receives a response body, a status code and error text.
 */
namespace DeltaDNA
{
    public delegate void EngageResponse(string response, int statusCode, string error);
}
