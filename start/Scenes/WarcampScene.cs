using TMPro;
using UnityEngine;

namespace LastHero.Start
{
    // Scene "WarcampScene" as the host builds it: its manager, the camera and the warcamp's HUD.
    public static class WarcampScene
    {
        public static void Build()
        {
            Kit.Obj("WarcampSceneManager", null, typeof(WarcampSceneManager));
            PalaceScene.Cameras();
            Hud(Kit.Canvas("WarcampUI"));
            CommonWindows.Build();
        }

        // The count of ready heroes, the shops of heroes and buildings, and the ways to the palace and the map.
        public static WarcampUI Hud(Transform canvas)
        {
            var ui = canvas.gameObject.AddComponent<WarcampUI>();
            ui.Set("_unitCounter", Kit.Add<TextMeshProUGUI>(canvas, "UnitCounter"));
            Kit.MarkedButton("PalaceButton", canvas, ui.PalaceButtonClick);
            Kit.MarkedButton("MapButton", canvas, ui.MapButtonClick);
            Kit.MarkedButton("WarcampShopButton", canvas, ui.WarcampButtonClick);
            Kit.MarkedButton("HeroesShopButton", canvas, ui.HeroesButtonClick);
            return ui;
        }
    }
}
