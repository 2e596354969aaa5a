// Replacement for CodeStage Anti-Cheat Toolkit: the game imports CodeStage.AntiCheat.ObscuredTypes but uses no type from it.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    internal static class Imported
    {
    }
}
