namespace LastHero.Start
{
    // The prefabs of the Match3 scene and of its content, registered by name before the content loads.
    public static class Match3Prefabs
    {
        public static void Register()
        {
        }
    }
}
