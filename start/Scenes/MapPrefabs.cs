namespace LastHero.Start
{
    // The prefabs of the Map scene and of its content, registered by name before the content loads.
    public static class MapPrefabs
    {
        public static void Register()
        {
        }
    }
}
