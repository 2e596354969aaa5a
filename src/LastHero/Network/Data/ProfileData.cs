/*
 * Plain record of a profile's id, name and isUpdated flag.
 */
namespace LastHero.Network.Data
{
    public class ProfileData
    {
        public string id;
        public string name;
        public bool isUpdated;
    }
}
