/// <summary>
/// Серверная версия для обоев
/// </summary>
[System.Serializable]
public class WallpapersResources : PricableResource {

    /// <summary>
    /// Серверная версия для обоев
    /// </summary>
    /// <param name="decor"></param>
    public WallpapersResources(WallpaperItem decor) : base(decor) {
    }
}
