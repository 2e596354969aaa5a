namespace LastHero.Start
{
    // The prefabs of the Palace scene and of its content, registered by name before the content loads.
    public static class PalacePrefabs
    {
        public static void Register()
        {
        }
    }
}
