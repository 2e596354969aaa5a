// Stand-in for UnityEngine.Canvas: there is no canvas update, so forcing one does nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }
}
