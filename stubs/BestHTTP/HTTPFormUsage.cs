// Replacement for BestHTTP.Forms: how fields are sent (url-encoded, the only way the game asks for).
namespace BestHTTP.Forms
{
    public enum HTTPFormUsage
    {
        UrlEncoded
    }
}
