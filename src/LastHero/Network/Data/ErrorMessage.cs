/*
 * Error code and description pair returned by the server.
 */
namespace LastHero.Network.Data
{
    public class ErrorMessage
    {
        public int errorCode;
        public string description;
    }
}
