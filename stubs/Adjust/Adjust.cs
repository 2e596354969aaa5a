// Stand-in for the Adjust SDK: the game imports com.adjust.sdk but calls nothing in it.
namespace com.adjust.sdk
{
    internal static class Imported
    {
    }
}
