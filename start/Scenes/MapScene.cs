using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace LastHero.Start
{
    // Scene "MapScene" as the host builds it: its manager, the camera, the locations and the map's main window.
    public static class MapScene
    {
        public static void Build()
        {
            Kit.Obj("MapSceneManager", null, typeof(MapSceneManager));
            PalaceScene.Cameras();
            Locations();
            MainWindow(Kit.Canvas("UI"));
            CommonWindows.Build();
        }

        // The map scrolls through the locations side by side, one screen each, in the order of their index.
        public static MapController Locations()
        {
            var map = Kit.Obj("MapController", null, typeof(MapController)).GetComponent<MapController>();
            var width = 2f * 5f * Screen.width / Screen.height;
            foreach (var item in Content.All<LocationItem>().OrderBy(l => l.LocationIndex))
            {
                var location = Kit.Obj(item.name, map.transform, typeof(MapLocationController)).GetComponent<MapLocationController>();
                location.Set("_resource", item);
                var mask = Kit.Add<SpriteMask>(location.transform, "Mask");
                // The renderer's bounds: the location's screen, where MapLocationController places it.
                mask.bounds = new Bounds(new Vector3((width + 1.6f) * item.LocationIndex, 0f), new Vector3(width, 10f, 1f));
                location.Set("_maskObject", mask);
                location.Set("_contents", Kit.Add<SortingGroup>(location.transform, "Contents"));
            }
            return map;
        }

        // The location's name, the scroll arrow, and the ways back to the palace and on to the warcamp.
        public static MainMapWindow MainWindow(Transform parent)
        {
            var window = Kit.Window<MainMapWindow>("MainMapWindow", parent);
            window.IsActiveAfterStart = true;
            window.WindowType = WindowType.MapMainWindow;
            var root = window.transform;
            window.Set("_locationName", Kit.Add<TextMeshProUGUI>(root, "LocationName"));
            window.Set("_arrowRT", Kit.Obj("ScrollArrow", root).transform);
            Kit.MarkedButton("PalaceButton", root, window.PalaceButtonClick);
            Kit.MarkedButton("WarcampButton", root, window.WarcampButtonClick);
            Kit.MarkedButton("SettingsButton", root, window.SettingsButtonClick);
            return window;
        }
    }
}
