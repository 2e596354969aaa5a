using TMPro;
using UI.Valuables;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // Scene "PalaceScene" as the host builds it: its manager, the cameras, the HUD and the main window.
    public static class PalaceScene
    {
        public static void Build()
        {
            Kit.Obj("PalaceSceneManager", null, typeof(PalaceSceneManager));
            Cameras();
            Valuables(Kit.Canvas("HUD"));
            var ui = Kit.Canvas("UI");
            MainWindow(ui);
            PalaceEconomy.Build(ui);
            CommonWindows.Build();
        }

        // The world camera (tag WorldCamera, looking at the scene from z = -10) and the UI camera (tag UICamera).
        public static void Cameras()
        {
            var world = Kit.Obj("WorldCamera", null, typeof(Camera));
            world.tag = "WorldCamera";
            world.transform.position = new Vector3(0f, 0f, -10f);
            Kit.Obj("UICamera", null, typeof(Camera)).tag = "UICamera";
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

        // The palace's main window: navigation to the other scenes, the shops, the storage, the editor and the market.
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
