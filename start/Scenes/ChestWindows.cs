using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The chest windows of the palace's market and of the map's missions: opening a chest (tap ChestTapButton for each
    // reward, once more to close) and a chest's content (ChestInfoWindow, closed by ChestInfoCloseButton).
    public static class ChestWindows
    {
        public static void Build(Transform ui)
        {
            Open(ui);
            Info(ui);
        }

        static void Open(Transform ui)
        {
            var window = Kit.Window<ChestOpenWindow>("ChestOpenWindow", ui);
            window.WindowType = WindowType.ChestOpenWindow;
            var root = window.transform;
            window.Set("_chestNameText", Kit.Add<TextMeshProUGUI>(root, "ChestName").transform);
            window.Set("_chestPlace", Kit.Obj("ChestPlace", root).transform);
            Kit.Button("ChestTapButton", root, window.OnChestTap);

            // Each reward flies out of the chest along the path, showing its name and a counter up to its amount.
            var item = Kit.Obj("Item", root).transform;
            window.Set("_itemRect", item);
            window.Set("_itemBgShine", Kit.Add<Image>(item, "ItemBackShine"));
            window.Set("_itemFgShine", Kit.Add<Image>(item, "ItemFrontShine"));
            window.Set("_itemIcon", Kit.Add<Image>(item, "ItemIcon"));
            window.Set("_itemNameText", Kit.Add<TextMeshProUGUI>(item, "ItemName"));
            window.Set("_itemCount", Kit.Add<TextMeshProUGUI>(item, "ItemCount"));
            window.Set("_itemPath", new[] { Point("PathStart", root, 0f), Point("PathTop", root, 250f), Point("PathEnd", root, 150f) });
            window.Set("_rewardStyles", new[]
            {
                Style(RewardType.Gold, "chestopenwindow.gold"),
                Style(RewardType.Crystal, "chestopenwindow.crystals"),
                Style(RewardType.Resource, null)
            });

            var sticker = Kit.Obj("Sticker", root);
            window.Set("_stickerObject", sticker);
            window.Set("_stickerText", Kit.Add<TextMeshProUGUI>(sticker.transform, "RewardsLeft"));

            // A mission's chest may be followed by a bonus chest for watching a video.
            var bonus = Kit.Add<ChestBonusVideoButton>(root, "ChestBonusVideo");
            var active = Kit.Obj("BonusActive", bonus.transform);
            bonus.Set("_activeCanvas", active);
            bonus.Set("_takenCanvas", Kit.Obj("BonusTaken", bonus.transform));
            bonus.Set("_chestIcon", Kit.Add<Image>(active.transform, "BonusChestIcon"));
            Kit.Add<BasicButtonBehaviour>(active.transform, "BonusVideoButton");
        }

        static Transform Point(string name, Transform parent, float y)
        {
            var point = Kit.Obj(name, parent).transform;
            point.localPosition = new Vector3(0f, y, 0f);
            return point;
        }

        static RewardStyleEntry Style(RewardType type, string translationKey)
        {
            return new RewardStyleEntry
            {
                Type = type,
                GlowColor = Color.white,
                TextColor = Color.white,
                ItemTranslationKey = translationKey,
                Icon = translationKey == null ? null : (Sprite)Kit.Placeholder(typeof(Sprite), "Icon." + type)
            };
        }

        // The chest's picture, its name, the gold and crystals it may hold, and the resources it may hold (unknown ones greyed).
        static void Info(Transform ui)
        {
            var window = Kit.Window<ChestInfoWindow>("ChestInfoWindow", ui);
            var root = window.transform;
            window.ChestBG = Kit.Add<Image>(root, "ChestBackground");
            window.ChestIcon = Kit.Add<Image>(root, "ChestIcon");
            window.ChestName = Kit.Add<TextMeshProUGUI>(root, "ChestInfoName");
            window.GoldText = Kit.Add<Text>(root, "GoldRange");
            window.CryText = Kit.Add<Text>(root, "CrystalsRange");
            window.Slots = new Image[3];
            window.SlotsIcons = new Image[3];
            for (var i = 0; i < 3; i++)
            {
                window.Slots[i] = Kit.Add<Image>(root, "RewardSlot" + (i + 1));
                window.SlotsIcons[i] = Kit.Add<Image>(window.Slots[i].transform, "RewardIcon" + (i + 1));
            }
            window.ColorUnnecessary = new Color(0.5f, 0.5f, 0.5f, 1f);
            window.Set("_unknownRes", Kit.Placeholder(typeof(Sprite), "Icon.Unknown"));
            Kit.Button("ChestInfoCloseButton", root, window.Close);
        }
    }
}
