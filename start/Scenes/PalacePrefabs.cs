using System;
using System.Collections.Generic;
using Characters;
using Room;
using Spine.Unity;
using TMPro;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The prefabs of the Palace scene and of its content, registered by name before the content loads.
    public static class PalacePrefabs
    {
        // The pools of the scene's Pooler, each with its prefab "Pool.<type>".
        public static readonly PoolType[] Pools =
        {
            PoolType.RoomDecoration, PoolType.RoomCollectables, PoolType.UniqueRoomLockInfo, PoolType.GridTile,
            PoolType.PalacePart, PoolType.PalaceDecoration, PoolType.PalaceDecal, PoolType.CurrencyPopup,
            PoolType.GoldResourceBag, PoolType.ResourceStorageSlot
        };

        public static void Register()
        {
            Prefabs.Register("Room.Simple", () => Room("Room.Simple", typeof(RoomBehaviour)));
            Prefabs.Register("Room.Throne", () => UniqueRoom("Room.Throne", typeof(RoomBehaviour)));
            Prefabs.Register("Room.Storage", () => UniqueRoom("Room.Storage", typeof(RoomBehaviour)));
            Prefabs.Register("Room.Workers", () => UniqueRoom("Room.Workers", typeof(WorkersRoomBehaviour)));
            Prefabs.Register("Door.Wooden", () => Door(Kit.Prefab("Door.Wooden", typeof(DoorBehaviour))));
            foreach (var name in new[] { "Workbench.Mill", "Workbench.Farm", "Workbench.Carpentry" })
            {
                Prefabs.Register(name, () => Workbench(name));
            }
            Prefabs.Register("RoomButton", RoomButton);
            Prefabs.Register("Character.Visitor", () => Character("Character.Visitor"));
            Prefabs.Register("Character.Ilya", () =>
            {
                var ilya = Character("Character.Ilya");
                ilya.AddComponent<TutorialCharacterMarker>().Marker = "Ilya";
                // Not a buyer: no request balloon.
                ilya.GetComponent<VisitorBehaviour>().Set("_requestBalloon", null);
                return ilya;
            });
            Prefabs.Register("StorageItemButton", StorageItemButton);
            Prefabs.Register("WorkbenchShopSlot", WorkbenchShopSlot);

            Prefabs.Register("Pool.RoomDecoration", () => Kit.Prefab("RoomDecoration", typeof(RoomDecoration)).GetComponent<RoomDecoration>().Fill().gameObject);
            Prefabs.Register("Pool.RoomCollectables", () => Kit.Prefab("RoomCollectables", typeof(RoomCollectablesInfo)).GetComponent<RoomCollectablesInfo>().Fill().gameObject);
            Prefabs.Register("Pool.UniqueRoomLockInfo", () =>
            {
                var info = Kit.Prefab("UniqueRoomLockInfo", typeof(UniqueRoomLockInfo));
                info.GetComponent<UniqueRoomLockInfo>().Set("_text", Kit.Add<TextMeshPro>(info.transform, "LockInfo"));
                return info;
            });
            foreach (var type in new[] { PoolType.GridTile, PoolType.PalacePart, PoolType.PalaceDecoration, PoolType.PalaceDecal })
            {
                Prefabs.Register("Pool." + type, () => Kit.Prefab(type.ToString(), typeof(SpriteRenderer)));
            }
            Prefabs.Register("Pool.CurrencyPopup", () => Kit.Prefab("CurrencyPopup", typeof(CurrencyPopup)));
            Prefabs.Register("Pool.GoldResourceBag", () => Kit.Prefab("GoldResourceBag", typeof(BoxCollider2D), typeof(CurrencyResourceBag))
                .GetComponent<CurrencyResourceBag>().Fill().gameObject);
            Prefabs.Register("Pool.ResourceStorageSlot", () => Kit.Prefab("ResourceStorageSlot", typeof(RectTransform), typeof(ResourceStorageSlot))
                .GetComponent<ResourceStorageSlot>().Fill().gameObject);
        }

        // A room: its frames and wallpaper; the floor is its bottom edge, the cell's centre its centre.
        static GameObject Room(string name, Type behaviour)
        {
            var room = Kit.Prefab(name, behaviour);
            ((RoomBehaviour)room.GetComponent(behaviour)).Fill();
            return room;
        }

        // A unique room: its door at the left, and what shows it locked or open.
        static GameObject UniqueRoom(string name, Type behaviour)
        {
            var room = Room(name, behaviour);
            var unique = room.AddComponent<UniqueRoomBehaviour>();
            unique.Set("_disabledRoomObjects", new List<GameObject> { Kit.Obj("Locked", room.transform) });
            unique.Set("_enabledRoomObjects", new List<GameObject> { Kit.Obj("Open", room.transform) });
            var door = Door(Kit.Obj("Door", room.transform, typeof(DoorBehaviour)));
            door.transform.localPosition = new Vector3(-1.5f, -1.5f);
            return room;
        }

        // A door: where a character waits before it, turns in it and disappears behind it (offsets along x).
        static GameObject Door(GameObject go)
        {
            var door = go.GetComponent<DoorBehaviour>().Fill();
            door.AreaWait = 0.6f;
            door.AreaWaitWidth = 0.3f;
            door.PointSwitcOuter = 0.3f;
            door.PointSwitchInner = 0f;
            door.PointHide = -0.2f;
            return go;
        }

        // A workbench: its sprite, its skeleton with idle and working animations, where its worker and buyers stand.
        static GameObject Workbench(string name)
        {
            var workbench = Kit.Prefab(name, typeof(WorkbenchBehaviour)).GetComponent<WorkbenchBehaviour>().Fill();
            workbench.AnimationIdleName = "idle";
            workbench.Animations = new[] { new WorkbenchAnimationStruct { WorkbenchAnim = "work", WorkerAnim = "work", Repeatable = true } };
            workbench.ParticleEmitters = new EmitterEntry[0];
            workbench.PointSwitch = -0.6f;
            workbench.PointWork = -0.3f;
            workbench.PointBuyers = 1.2f;
            return workbench.gameObject;
        }

        // A palace editor's button on a cell: an icon for each use, and the price of a room to buy.
        static GameObject RoomButton()
        {
            var go = Kit.Prefab("RoomButton", typeof(RoomButton));
            go.GetComponent<RoomButton>().Set("_priceText", Kit.Add<TextMeshPro>(go.transform, "Price")).Fill();
            return go;
        }

        // A palace character: its skeleton with walk, run, idle and emotion animations, its outfit, its balloons.
        static GameObject Character(string name)
        {
            var go = Kit.Prefab(name, typeof(AudioSource), typeof(BoxCollider2D), typeof(VisitorBehaviour));
            Kit.Obj("Skeleton", go.transform, typeof(SkeletonAnimation));
            var visitor = go.GetComponent<VisitorBehaviour>().Fill();
            visitor.AnimationWalk = "walk";
            visitor.AnimationRun = "run";
            visitor.AnimationsIdle = new[] { "idle" };
            visitor.AnimationsEmotion = new[] { "emotion" };
            go.GetComponent<CharacterOutfitApplier>().Fill();
            return go;
        }

        // An item of the decoration shop: icon, name, level lock, storage sticker, and its buy button.
        static GameObject StorageItemButton()
        {
            var go = Kit.Prefab("StorageItemButton", typeof(RectTransform), typeof(StorageItemButton));
            var item = go.GetComponent<StorageItemButton>();
            item.Set("_description", Kit.Add<TextMeshProUGUI>(go.transform, "ItemName"));
            var locked = Kit.Add<Image>(go.transform, "LevelLock");
            item.Set("_levelLockImage", locked).Set("_levelLockText", Kit.Add<TextMeshProUGUI>(locked.transform, "LevelLockText"));
            item.Fill();
            Kit.TextButton("ItemBuyButton", go.transform);
            return go;
        }

        // A workbench of the workbench shop: icon, name, description, level lock, its resources, and its buy button.
        static GameObject WorkbenchShopSlot()
        {
            var go = Kit.Prefab("WorkbenchShopSlot", typeof(RectTransform), typeof(WorkbenchShopSlot));
            var slot = go.GetComponent<WorkbenchShopSlot>();
            slot.Set("_name", Kit.Add<TextMeshProUGUI>(go.transform, "WorkbenchName"));
            slot.Set("_buyButton", Kit.TextButton("WorkbenchBuyButton", go.transform));
            var locked = Kit.Obj("Locked", go.transform);
            slot.Set("_lockObject", locked).Set("_lockText", Kit.Add<TextMeshProUGUI>(locked.transform, "LockText"));
            var resources = Kit.Obj("Resources", go.transform).transform;
            for (var i = 0; i < 3; i++)
            {
                Kit.Add<Image>(resources, "Resource" + i);
            }
            slot.Set("_workbenchResourcesRoot", resources);
            slot.Fill();
            return go;
        }
    }
}
