using System.Collections.Generic;
using TMPro;
using UI.Valuables;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // Scene "PalaceScene" as the host builds it: its manager, the cameras, the palace, the HUD and the windows.
    public static class PalaceScene
    {
        public static void Build()
        {
            Kit.Obj("PalaceSceneManager", null, typeof(PalaceSceneManager));
            World(Cameras());
            Valuables(Kit.Canvas("HUD"));
            var ui = Kit.Canvas("UI");
            MainWindow(ui);
            PalaceWindows.Build(ui);
            PalaceEconomy.Build(ui);
            PalaceWorkshop.Build(ui);
            TutorialOverlay.Build(ui);
            CommonWindows.Build();
        }

        // The world camera (tag WorldCamera, looking at the scene from z = -10) and the UI camera (tag UICamera).
        public static Camera Cameras()
        {
            var world = Kit.Obj("WorldCamera", null, typeof(Camera));
            world.tag = "WorldCamera";
            world.transform.position = new Vector3(0f, 0f, -10f);
            Kit.Obj("UICamera", null, typeof(Camera)).tag = "UICamera";
            return world.GetComponent<Camera>();
        }

        // The palace at the origin, built from the server's rooms by the palace editor, and what looks at it, walks
        // in it and edits it. The camera starts zoomed out over the ground floor and keeps its view inside the palace's
        // cell limits with a margin; its zoom anchors are the half-heights of the view (orthographic sizes) that show
        // a room, a bit more, two rooms and six rooms across the 9:16 screen.
        static void World(Camera camera)
        {
            var settings = Content.Get<PalaceSettingsItem>("PalaceSettings");
            camera.orthographicSize = 12f;
            camera.transform.position = new Vector3(0f, 8f, -10f);
            var view = camera.gameObject.AddComponent<WorldCamera>();
            view.Settings = settings;
            view.LeftBottomMaxScreenPoint = new Vector2(-16f, -4f);
            view.RightTopMaxScreenPoint = new Vector2(16f, 30f);
            view.ZoomAnchors = new[]
            {
                Anchor(AnchorType.Room, 4f), Anchor(AnchorType.BiggerThanOneRoom, 5.5f),
                Anchor(AnchorType.TwoRooms, 8f), Anchor(AnchorType.SixRooms, 12f)
            };
            Kit.Obj("TouchManager", null, typeof(TouchManager));
            Kit.Obj("CameraNavigationManager", null, typeof(CameraNavigationManager));

            var pooler = Kit.Obj("Pooler", null, typeof(Pooler)).GetComponent<Pooler>();
            foreach (var type in PalacePrefabs.Pools)
            {
                pooler.Pools.Add(new Pooler.PoolEntry { Type = type, Prefab = Prefabs.Get("Pool." + type) });
            }

            var palace = Kit.Obj("Palace", null, typeof(PalaceBehaviour)).GetComponent<PalaceBehaviour>().Fill();
            palace.Set("_visitorPrefabs", new[] { Prefabs.Get("Character.Visitor") });
            palace.Set("_specialCharacters", new List<GameObject> { Prefabs.Get("Character.Ilya") });
            Kit.Obj("PalaceEditor", null, typeof(PalaceEditorNetwork)).GetComponent<PalaceEditorNetwork>()
                .Set("_palaceSettings", settings).Set("_roomButtonPrefab", Prefabs.Get("RoomButton"));
            Kit.Obj("PathFinder", null, typeof(PathFinder)).GetComponent<PathFinder>().Settings = settings;
            var editor = Kit.Obj("RoomEditor", null, typeof(RoomEditor)).GetComponent<RoomEditor>().Fill();
            editor.GridTileOk = new Color(0.3f, 0.9f, 0.3f, 0.5f);
            editor.GridTileBusy = new Color(0.9f, 0.3f, 0.3f, 0.5f);
            Kit.Obj("PalaceLevelupManager", null, typeof(PalaceLevelupManager));
            Kit.Obj("VisitorsHelper", null, typeof(VisitorsHelper));
        }

        static AnchorEntry Anchor(AnchorType type, float size)
        {
            return new AnchorEntry { AnchorType = type, AnchorOrtoSize = size };
        }

        // Gold, crystals and level; the bars of exp and mood; the panels that slide out at the left on a change.
        public static ValuablesPanel Valuables(Transform parent)
        {
            var panel = Kit.Obj("ValuablesPanel", parent, typeof(Animator), typeof(ValuablesPanel)).GetComponent<ValuablesPanel>();
            var root = panel.transform;
            panel.Set("_goldText", Kit.Add<TextMeshProUGUI>(root, "Gold"));
            panel.Set("_crystalText", Kit.Add<TextMeshProUGUI>(root, "Crystals"));
            panel.Set("_levelText", Kit.Add<TextMeshProUGUI>(root, "Level"));
            panel.Set("_levelProgress", Kit.Add<Image>(root, "ExpProgress"));
            panel.Set("_moodProgress", Kit.Add<Image>(root, "MoodProgress"));
            Prefabs.Register("ValuableParticle", () => Kit.Prefab("ValuableParticle", typeof(RectTransform), typeof(ValuableParticle))
                .GetComponent<ValuableParticle>().Fill().gameObject);
            panel.Set("_particlePrefab", Prefabs.Get("ValuableParticle"));

            var workers = Kit.Obj("WorkersPanel", root).transform;
            panel.Set("_leftWorkersPanel", workers);
            panel.Set("_leftWorkersText", Kit.Add<TextMeshProUGUI>(workers, "FreeWorkers"));
            var storage = Kit.Obj("StoragePanel", root).transform;
            panel.Set("_leftStoragePanel", storage);
            panel.Set("_leftStorageText", Kit.Add<TextMeshProUGUI>(storage, "StorageUsed"));
            panel.Set("_leftStorageProgress", Kit.Add<Image>(storage, "StorageProgress"));
            var gold = Kit.Obj("GoldPanel", root).transform;
            panel.Set("_leftGoldPanel", gold);
            panel.Set("_leftGoldText", Kit.Add<TextMeshProUGUI>(gold, "GoldChange"));
            var crystals = Kit.Obj("CrystalsPanel", root).transform;
            panel.Set("_leftCryPanel", crystals);
            panel.Set("_leftCryText", Kit.Add<TextMeshProUGUI>(crystals, "CrystalsChange"));
            var mood = Kit.Obj("MoodPanel", root).transform;
            panel.Set("_leftMoodPanel", mood);
            panel.Set("_leftMoodProgress", Kit.Add<Image>(mood, "MoodChange"));

            return panel;
        }

        // The palace's main window: navigation to the other scenes, the shops, the storage (and its fill bar), the editor
        // and the market.
        public static MainPalaceWindow MainWindow(Transform parent)
        {
            var window = Kit.Window<MainPalaceWindow>("MainPalaceWindow", parent);
            window.IsActiveAfterStart = true;
            var root = window.transform;
            Kit.MarkedButton("MapButton", root, window.ToMapClick);
            Kit.MarkedButton("WarcampButton", root, window.ToWarcampClick);
            Kit.MarkedButton("DecorationShopButton", root, window.ShopClick);
            Kit.MarkedButton("WorkbenchShopButton", root, window.WorkbenchShopClick);
            Kit.MarkedButton("StorageButton", root, window.StorageClick);
            Kit.MarkedButton("PalaceEditorButton", root, window.PalaceEditorClick);
            Kit.MarkedButton("SettingsButton", root, window.SettingsButtonPressed);
            window.Set("_marketButton", Kit.Add<BasicButtonBehaviour>(root, "MarketButton"));
            var bar = Kit.Add<ResourceStorageBar>(root, "ResourceStorageBar");
            bar.CanOpenWindow = true;
            bar.Progress = Kit.Add<Image>(bar.transform, "StorageBarProgress");
            bar.CountText = Kit.Add<Text>(bar.transform, "StorageBarCount");
            NavigationTape(root);
            return window;
        }

        // The tape of buttons that unrolls from the corner; it holds the way to match-3.
        static NavigationButtonsTape NavigationTape(Transform parent)
        {
            var tape = Kit.Obj("NavigationTape", parent, typeof(Animator), typeof(NavigationButtonsTape)).GetComponent<NavigationButtonsTape>();
            tape.BasicButton = Kit.Add<Button>(tape.transform, "NavigationTapeButton");
            Kit.Button("Match3Button", tape.transform, tape.ToMatch3Click);
            return tape;
        }
    }
}
