using System.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The prefabs of the Warcamp scene and of its content, registered by name before the content loads.
    public static class WarcampPrefabs
    {
        const int ResourceSlots = 2;

        public static void Register()
        {
            Prefabs.Register("Warcamp.Building", Building);
            Prefabs.Register("Warcamp.Unit", Unit);
            Prefabs.Register("Warcamp.Hero", Hero);
        }

        // A building of the shop: its name, description and icons, the resources it takes and the buy button with its price.
        static GameObject Building()
        {
            var go = Kit.Prefab("Warcamp.Building", typeof(RectTransform), typeof(WarcampShopBuilding));
            var root = go.transform;
            go.GetComponent<WarcampShopBuilding>()
                .Set("_buildingName", Kit.Add<TextMeshProUGUI>(root, "BuildingName"))
                .Set("_buildingDesc", Kit.Add<TextMeshProUGUI>(root, "BuildingDesc"))
                .Set("_partIcon", Kit.Add<Image>(root, "PartIcon"))
                .Set("_heroIcon", Kit.Add<Image>(root, "HeroIcon"))
                .Set("_requiredText", Kit.Add<TextMeshProUGUI>(root, "RequiredText"))
                .Set("_requiredResources", RequiredResources(root))
                .Set("_buyButton", Button("BuyButton", root));
            return go;
        }

        // A hero of the training shop: its figure, name, icon, count, the resources training takes and the train button.
        static GameObject Unit()
        {
            var go = Kit.Prefab("Warcamp.Unit", typeof(RectTransform), typeof(WarcampShopUnit));
            var root = go.transform;
            var skeleton = Kit.Add<SkeletonGraphic>(root, "Skeleton");
            skeleton.gameObject.AddComponent<CharacterOutfitApplier>();
            go.GetComponent<WarcampShopUnit>()
                .Set("_skeleton", skeleton)
                .Set("_heroName", Kit.Add<TextMeshProUGUI>(root, "HeroName"))
                .Set("_heroCount", Kit.Add<TextMeshProUGUI>(root, "HeroCount"))
                .Set("_heroIcon", Kit.Add<Image>(root, "HeroIcon"))
                .Set("_requiredResources", RequiredResources(root))
                .Set("_trainButton", Button("TrainButton", root));
            return go;
        }

        // A hero standing in the camp: its skeleton (idle at first), its shadow, and the animations of every hero.
        static GameObject Hero()
        {
            var go = Kit.Prefab("Warcamp.Hero", typeof(HeroBehaviour));
            var skeleton = Kit.Add<SkeletonAnimation>(go.transform, "Skeleton").Set("_animationName", "idle");
            skeleton.loop = true;
            var animations = Content.All<HeroItem>().Select(hero => new HeroBehaviour.HeroAnimationInfo
            {
                Hero = hero,
                AnimationWalk = "walk",
                AnimationRun = "run",
                AnimationsIdle = new[] { "idle" },
                AnimationsEmotion = new[] { "emotion" }
            });
            go.GetComponent<HeroBehaviour>()
                .Set("_animations", animations.ToList())
                .Set("_shadow", Kit.Add<SpriteRenderer>(go.transform, "Shadow"));
            return go;
        }

        static WarcampShopRes[] RequiredResources(Transform parent)
        {
            return Enumerable.Range(0, ResourceSlots).Select(i =>
            {
                var slot = Kit.Add<WarcampShopRes>(parent, "Resource" + i);
                return slot.Set("_resourceImage", Kit.Add<Image>(slot.transform, "ResourceIcon"))
                    .Set("_counter", Kit.Add<TextMeshProUGUI>(slot.transform, "ResourceCounter"));
            }).ToArray();
        }

        static BasicButtonBehaviour Button(string name, Transform parent)
        {
            var button = Kit.Add<BasicButtonBehaviour>(parent, name);
            return button.Set("_buttonTextTMP", Kit.Add<TextMeshProUGUI>(button.transform, name + "Text"));
        }
    }
}
