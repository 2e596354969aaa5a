/*
 * Identifies a single warcamp part by its partId string.
 */
namespace Network.Data.Warcamp
{

    public class WarcampPartData
    {
        public string partId;
    }

}
