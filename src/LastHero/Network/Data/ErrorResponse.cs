/*
 * Error code and description; AuthMessage extends it so replies carry these.
 */
namespace LastHero.Network.Data
{
    public class ErrorResponse
    {
        public int errorCode;
        public string description;
    }
}
