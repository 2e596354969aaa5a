using TMPro;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The map's windows: the mission with its requirements, the chests', the heroes' and the resources' cards.
    public static class MapWindows
    {
        // The most requirements an enemy has (heroes and resources together).
        const int RequirementSlots = 4;

        public static void Build(Transform ui)
        {
            Mission(ui);
            ChestWindows.Build(ui);
            HeroInfoWindowBuilder.Build(ui);
            RecipeInfo(ui);
            PalaceEconomy.Settings(ui);
        }

        // The enemy, the chest to win, and the heroes and resources the battle takes; the start button.
        static void Mission(Transform ui)
        {
            var window = Kit.Window<MissionWindow>("MissionWindow", ui);
            window.WindowType = WindowType.MissionWindow;
            var root = window.transform;
            window.Set("_enemyUIPlace", Kit.Button("EnemyPlace", root, window.PlayEnemySound).transform);
            window.Set("_chestIcon", Kit.Add<Image>(Kit.Button("ChestButton", root, window.ChestClick).transform, "ChestIcon"));
            window.Set("_enemyName", Kit.Add<TextMeshProUGUI>(root, "EnemyName"));
            window.Set("_enemyDesc", Kit.Add<TextMeshProUGUI>(root, "EnemyDescription"));
            window.RequiredHeroesRoot = Kit.Obj("Requirements", root);
            for (var i = 1; i <= RequirementSlots; i++)
            {
                var slot = Kit.Add<MissionWindowRequirement>(window.RequiredHeroesRoot.transform, "Requirement" + i);
                slot.Set("_slotImage", Kit.Add<Image>(slot.transform, "Requirement" + i + ".Slot"))
                    .Set("_icon", Kit.Add<Image>(slot.transform, "Requirement" + i + ".Icon"))
                    .Set("_count", Kit.Add<TextMeshProUGUI>(slot.transform, "Requirement" + i + ".Count"));
            }
            window.CollectButton = Kit.Add<BasicButtonBehaviour>(root, "StartQuest");
            window.CollectButton.gameObject.AddComponent<TutorialButtonMarker>().Marker = "StartQuest";
            Kit.MarkedButton("CloseQuest", root, window.Close);
            window.Fill();
        }

        // A resource's card: its name, price, crafting time and what it is made of (RecipeSlot1..3, each opening its own card).
        public static RecipeInfoWindow RecipeInfo(Transform ui)
        {
            var window = Kit.Window<RecipeInfoWindow>("RecipeInfoWindow", ui);
            var root = window.transform;
            window.ResourceIcon = Kit.Add<Image>(root, "ResourceIcon");
            window.Set("_resourceName", Kit.Add<TextMeshProUGUI>(root, "ResourceName"));
            window.Set("_price", Kit.Add<TextMeshProUGUI>(root, "ResourcePrice"));
            window.Set("_craftTimer", Kit.Add<TextMeshProUGUI>(root, "CraftTime"));
            for (var i = 1; i <= 3; i++)
            {
                var slot = Kit.Add<RecipeInfoSlot>(root, "RecipeSlot" + i);
                slot.SlotBG = Kit.Add<Image>(slot.transform, "RecipeSlot" + i + ".Background");
                slot.Icon = Kit.Add<Image>(slot.transform, "RecipeSlot" + i + ".Icon");
                slot.CountText = Kit.Add<Text>(slot.transform, "RecipeSlot" + i + ".Count");
                slot.Fill();
            }
            Kit.Button("RecipeInfoCloseButton", root, window.Close);
            return window;
        }
    }
}
