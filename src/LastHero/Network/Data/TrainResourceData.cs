/*
 * Two small request shapes: a resource with its workbench, and a hero resource id.
 */
namespace LastHero.Network.Data
{
    public class TrainResourceData
    {
        public string resourceId;
        public string workbenchId;
    }
    
    
    public class TrainRequestData
    {
        public string heroResourceId;
    }
}
