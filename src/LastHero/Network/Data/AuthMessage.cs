/*
 * Auth reply with token, account and profile ids, plus inherited error fields.
 */
namespace LastHero.Network.Data
{
    public class AuthMessage : ErrorResponse
    {
        public string token;
        public string accountId;
        public string profileId;
    }
}
