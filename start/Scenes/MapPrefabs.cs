using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The prefabs of the Map scene and of its content, registered by name before the content loads.
    public static class MapPrefabs
    {
        // The chest of the chest-opening window: it pops up, opens, and gives a prize half-way through each open or tap.
        const string ChestShow = "chest_show", ChestIdle = "chest_idle", ChestOpen = "chest_open", ChestTap = "chest_tap";

        public static void Register()
        {
            SkeletonDataAsset.AddAnimation(ChestShow, 0.5f);
            SkeletonDataAsset.AddAnimation(ChestIdle, 1f);
            SkeletonDataAsset.AddAnimation(ChestOpen, 0.6f, "Prize!");
            SkeletonDataAsset.AddAnimation(ChestTap, 0.4f, "Prize!");
            foreach (var chest in new[] { "Chest.Wooden", "Chest.Silver", "Chest.Golden" })
            {
                Prefabs.Register(chest, () => MapChest(chest));
                Prefabs.Register(chest + ".UI", () => UIChest(chest + ".UI"));
            }
            foreach (var enemy in new[] { "Enemy.Wolf", "Enemy.Bandit", "Enemy.Rock", "Enemy.Troll" })
            {
                Prefabs.Register(enemy, () => Kit.Prefab(enemy, typeof(SpriteRenderer)));
                Prefabs.Register(enemy + ".UI", () => Kit.Prefab(enemy + ".UI", typeof(RectTransform), typeof(Image)));
            }
            Prefabs.Register("Map.BattleTimer", BattleTimer);
        }

        // The chest that stands on a mission's node once its battle is won.
        static GameObject MapChest(string name)
        {
            var chest = Kit.Prefab(name, typeof(MapChest));
            Kit.Obj("Skeleton", chest.transform, typeof(SkeletonAnimation));
            return chest;
        }

        static GameObject UIChest(string name)
        {
            var chest = Kit.Prefab(name, typeof(RectTransform), typeof(UIChest)).GetComponent<UIChest>();
            chest.Set("_chestSkeleton", Kit.Add<SkeletonGraphic>(chest.transform, "ChestSkeleton"));
            chest.Set("_chestShine", Kit.Add<Image>(chest.transform, "ChestShine"));
            chest.Set("_showAnimationName", ChestShow).Set("_idleAnimationName", ChestIdle)
                .Set("_openAnimationName", ChestOpen).Set("_tapAnimationName", ChestTap);
            return chest.gameObject;
        }

        // The battle going on at a mission's node: its countdown and the speed-ups for crystals and for a video.
        static GameObject BattleTimer()
        {
            var timer = Kit.Prefab("Map.BattleTimer", typeof(MapMissionBattleTimer));
            Kit.Add<TextMeshPro>(timer.transform, "BattleTime");
            Kit.Obj("Skeleton", timer.transform, typeof(SkeletonAnimation));
            var battle = timer.GetComponent<MapMissionBattleTimer>();
            battle.Set("_crystalButton", WorldButton("SpeedupButton", timer.transform));
            battle.Set("_videoButton", WorldButton("VideoSpeedupButton", timer.transform));
            return timer;
        }

        static WorldButtonBehaviour WorldButton(string name, Transform parent)
        {
            var button = Kit.Add<WorldButtonBehaviour>(parent, name);
            button.Set("_buttonTextTMP", Kit.Add<TextMeshPro>(button.transform, name + "Text"));
            return button;
        }
    }
}
