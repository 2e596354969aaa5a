using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // Scene "WarcampScene" as the host builds it: its manager with the camp's heroes, the camera, the warcamp's HUD,
    // the shops of buildings and heroes, and the hero's card.
    public static class WarcampScene
    {
        public static void Build()
        {
            Kit.Obj("WarcampSceneManager", null, typeof(WarcampSceneManager))
                .GetComponent<WarcampSceneManager>().Set("_heroPrefab", Prefabs.Get<HeroBehaviour>("Warcamp.Hero"));
            PalaceScene.Cameras();
            PalaceScene.Valuables(Kit.Canvas("HUD"));
            Hud(Kit.Canvas("WarcampUI"));
            var ui = Kit.Canvas("Windows");
            BuildingShop(ui);
            UnitShop(ui);
            HeroInfoWindowBuilder.Build(ui);
            TutorialOverlay.Build(ui);
            CommonWindows.Build();
        }

        // The count of ready heroes, a slot per hero (shown once its building is bought), the shops of heroes and buildings,
        // and the ways to the palace and the map.
        public static WarcampUI Hud(Transform canvas)
        {
            var ui = canvas.gameObject.AddComponent<WarcampUI>();
            ui.Set("_unitCounter", Kit.Add<TextMeshProUGUI>(canvas, "UnitCounter"));
            Kit.MarkedButton("PalaceButton", canvas, ui.PalaceButtonClick);
            Kit.MarkedButton("MapButton", canvas, ui.MapButtonClick);
            Kit.MarkedButton("WarcampShopButton", canvas, ui.WarcampButtonClick);
            Kit.MarkedButton("HeroesShopButton", canvas, ui.HeroesButtonClick);
            foreach (var hero in Content.All<HeroItem>())
            {
                var slot = Kit.Add<HeroResourceSlot>(canvas, hero.name);
                slot.HeroResource = hero;
                slot.Icon = Kit.Add<Image>(slot.transform, "Icon");
                slot.HeroCount = Kit.Add<TextMeshProUGUI>(slot.transform, hero.name + "Count");
            }
            return ui;
        }

        static void BuildingShop(Transform ui)
        {
            var window = Kit.Window<WarcampShopWindow>("WarcampShopWindow", ui);
            window.WindowType = WindowType.WarcampShop;
            window.Set("_buildingsScroll", Scroll(window.transform, WarcampShopTab.Type.Buildings))
                .Set("_buildingPrefab", Prefabs.Get("Warcamp.Building"));
            Kit.MarkedButton("CloseButton", window.transform, window.Close);
        }

        static void UnitShop(Transform ui)
        {
            var window = Kit.Window<WarcampUnitShopWindow>("WarcampUnitShopWindow", ui);
            window.WindowType = WindowType.WarcampUnitShop;
            window.Set("_heroScroll", Scroll(window.transform, WarcampShopTab.Type.Units))
                .Set("_unitPrefab", Prefabs.Get("Warcamp.Unit"));
            Kit.MarkedButton("CloseButton", window.transform, window.Close);
        }

        // The shop's tab (its title) and the list its entries go into.
        static ScrollRect Scroll(Transform window, WarcampShopTab.Type type)
        {
            var tab = Kit.Add<WarcampShopTab>(window, type + "Tab");
            tab.TabType = type;
            tab.Set("_tabImage", Kit.Add<Image>(tab.transform, "TabImage"))
                .Set("_name", Kit.Add<TextMeshProUGUI>(tab.transform, "TabName"))
                .Set("_isActive", true);
            var scroll = Kit.Add<ScrollRect>(window, "ScrollRoot");
            scroll.content = (RectTransform)Kit.Obj("Content", scroll.transform).transform;
            return scroll;
        }
    }
}
