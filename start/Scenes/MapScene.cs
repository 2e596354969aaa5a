using System.Linq;
using TMPro;
using Tutorial;
using UI.Map;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace LastHero.Start
{
    // Scene "MapScene" as the host builds it: its manager, the camera, the locations with their missions and clouds,
    // and the map's windows.
    public static class MapScene
    {
        public static void Build()
        {
            Kit.Obj("MapSceneManager", null, typeof(MapSceneManager));
            Kit.Obj("TouchManager", null, typeof(TouchManager));
            PalaceScene.Cameras();
            Locations();
            var ui = Kit.Canvas("UI");
            MainWindow(ui);
            MapWindows.Build(ui);
            TutorialOverlay.Build(ui);
            CommonWindows.Build();
        }

        // The map scrolls through the locations side by side, one screen each, in the order of their index.
        static void Locations()
        {
            var map = Kit.Obj("MapController", null, typeof(MapController)).GetComponent<MapController>();
            map.QuestInProgressPrefab = Prefabs.Get("Map.BattleTimer");
            var width = 2f * 5f * Screen.width / Screen.height;
            foreach (var item in Content.All<LocationItem>().OrderBy(l => l.LocationIndex))
            {
                var location = Kit.Obj(item.name, map.transform, typeof(MapLocationController)).GetComponent<MapLocationController>();
                var x = (width + 1.6f) * item.LocationIndex;
                location.transform.localPosition = new Vector3(x, 0f);
                location.Set("_resource", item);
                var mask = Kit.Add<SpriteMask>(location.transform, "Mask");
                // The renderer's bounds: the location's screen.
                mask.bounds = new Bounds(new Vector3(x, 0f), new Vector3(width, 10f, 1f));
                location.Set("_maskObject", mask);
                var contents = Kit.Add<SortingGroup>(location.transform, "Contents");
                location.Set("_contents", contents);
                Missions(contents.transform, item);
                Kit.Add<MapCloudRegion>(contents.transform, "Cloud." + item.name).Set("_unlockByLocationOpen", item);
                foreach (var stone in Content.All<MissionStoneItem>().Where(s => s.Location == item))
                {
                    Kit.Add<MapCloudRegion>(contents.transform, "Cloud." + stone.name).Set("_unlockByQuestComplete", stone.Mission);
                }
            }
        }

        // A node for each mission group of the location: tapped to open the mission, it shows the enemy,
        // then the battle, then the chest won.
        static void Missions(Transform location, LocationItem item)
        {
            var groups = Content.All<MissionGroupItem>().Where(g => g.Location == item).ToList();
            for (var i = 0; i < groups.Count; i++)
            {
                var node = Kit.Obj(groups[i].name, location, typeof(BoxCollider2D), typeof(MapMission), typeof(TutorialMissionMarker));
                node.transform.localPosition = new Vector3(-1.5f + 1.5f * i, -1f + i);
                node.GetComponent<MapMission>().Set("_groupResource", groups[i]);
                node.GetComponent<TutorialMissionMarker>().Marker = groups[i].name;
                Kit.Obj(groups[i].name + ".Enemy", node.transform, typeof(SortingGroup), typeof(MapMissionEnemyVisualisation));
            }
        }

        // The location's name, the scroll arrow, the pages of the locations, and the ways back to the palace and on to the warcamp.
        static void MainWindow(Transform parent)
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
            var pages = Kit.Obj("Paginator", root).transform;
            foreach (var item in Content.All<LocationItem>().OrderBy(l => l.LocationIndex))
            {
                var slot = Kit.Add<MapPaginatorSlot>(pages, "Page." + item.name);
                slot.Set("_location", item).Set("_lockedColor", new Color(0.5f, 0.5f, 0.5f, 1f))
                    .Set("_icon", Kit.Add<Image>(slot.transform, "Page." + item.name + ".Icon"))
                    .Set("_lock", Kit.Add<Image>(slot.transform, "Page." + item.name + ".Lock"));
            }
        }
    }
}
