namespace LastHero.Start
{
    // The prefabs of the Warcamp scene and of its content, registered by name before the content loads.
    public static class WarcampPrefabs
    {
        public static void Register()
        {
        }
    }
}
