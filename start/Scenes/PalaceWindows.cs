/*
 * Builds the palace's editing, shop, level-up and storage windows under the UI canvas. Each helper
 * creates a window with Kit.Window, sets its WindowType and its flags for closing and for the
 * world camera, and builds its child objects. It then hands those children to the window, either
 * through public fields or by private field name with Set, and most helpers call Fill last. The
 * two shops read item and slot prefabs that PalacePrefabs.Register put under "StorageItemButton"
 * and "WorkbenchShopSlot", so they need that registration to have run first.
 */
using TMPro;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The palace's windows for building and furnishing: the palace editor, the room editor, the shops, the level-up,
    // the forced room and the resource storage.
    public static class PalaceWindows
    {
        public static void Build(Transform ui)
        {
            // Each call creates its window under the same ui parent, in this order.
            PalaceEditor(ui);
            RoomAdd(ui);
            RoomEditor(ui);
            Shop(ui);
            WorkbenchShop(ui);
            Levelup(ui);
            Storage(ui);
        }

        // Stays active when closed (slid away): it watches for the long press that starts moving a room.
        static void PalaceEditor(Transform ui)
        {
            var window = Kit.Window<PalaceEditorWindow>("PalaceEditorWindow", ui);
            window.WindowType = WindowType.PalaceEditorWindow;
            window.IsActiveAfterClose = true;
            // The done button sits inside AcceptPanel, and the window is given the panel object
            // rather than the button. The button is reached only through its OnFinishClick
            // listener.
            var panel = Kit.Obj("AcceptPanel", window.transform);
            Kit.Button("PalaceEditorDoneButton", panel.transform, window.OnFinishClick);
            window.Set("_acceptButtonPanel", panel);
            // The PressProgress is filled before it is passed in.
            window.Set("_longPressProgress", Kit.Add<PressProgress>(window.transform, "LongPressProgress").Fill());
        }

        static void RoomAdd(Transform ui)
        {
            var window = Kit.Window<RoomAddWindow>("RoomAddWindow", ui);
            window.WindowType = WindowType.RoomAddWindow;
            window.IsBlockingWorkdCamera = true;
            // The window has two groups, RoomSpecific and WorkbenchSpecific, each with its own
            // place button. The window receives both group objects as well as the buttons.
            var room = Kit.Obj("RoomSpecific", window.transform).transform;
            window.Set("_roomSpecific", room.gameObject);
            window.Set("_roomName", Kit.Add<TextMeshProUGUI>(room, "RoomName"));
            window.Set("_roomDescription", Kit.Add<TextMeshProUGUI>(room, "RoomDescription"));
            window.Set("_placeRoombutton", Kit.TextButton("PlaceRoomButton", room));
            var workbench = Kit.Obj("WorkbenchSpecific", window.transform).transform;
            window.Set("_workbenchSpecific", workbench.gameObject);
            window.Set("_placeWBButton", Kit.TextButton("PlaceWorkbenchRoomButton", workbench));
            // Fill runs after every Set above.
            window.Fill();
        }

        // Stays active when closed: it watches for the long press on an item that starts editing a room.
        static void RoomEditor(Transform ui)
        {
            var window = Kit.Window<RoomEditorWindow>("RoomEditorWindow", ui);
            window.WindowType = WindowType.RoomEditorWindow;
            window.IsActiveAfterClose = true;
            var root = window.transform;
            // The item buttons, palette and press progress are built as children of the window and
            // assigned to public fields, not through Set.
            window.ItemButtons = ItemButtons(root);
            window.Palette = Palette(root);
            window.Press = Kit.Add<PressProgress>(root, "ItemPressProgress").Fill();
            Kit.MarkedButton("RoomEditorAcceptLayoutButton", root, window.FinishEditPressed);
            Kit.Button("RoomEditorShopButton", root, window.ShopButtonPressed);
            Kit.Button("RoomEditorWorkbenchShopButton", root, window.WorkbenchesShopButtonPressed);
        }

        // Accept, cancel and store the dragged item, over it with a pointer and arrows around it.
        static RoomEditorItemButtons ItemButtons(Transform parent)
        {
            var buttons = Kit.Add<RoomEditorItemButtons>(parent, "ItemButtons");
            var panel = Kit.Obj("ItemButtonsPanel", buttons.transform).transform;
            buttons.AcceptButton = Kit.Add<Button>(panel, "RoomEditorAcceptItemButton");
            // The marker's text is the same string as the button's object name,
            // "RoomEditorAcceptItemButton".
            buttons.AcceptButton.gameObject.AddComponent<TutorialButtonMarker>().Marker = "RoomEditorAcceptItemButton";
            buttons.CancelButton = Kit.Add<Button>(panel, "RoomEditorCancelItemButton");
            buttons.StorageButton = Kit.Add<Button>(panel, "RoomEditorStorageItemButton");
            // _itemButtons gets the panel that holds the three buttons; the arrows below are
            // parented to the component's own object, not to that panel.
            buttons.Set("_itemButtons", panel);
            // There are four arrows, named Arrow0 to Arrow3, and they are passed to the component
            // as one array.
            var arrows = new RectTransform[4];
            for (var i = 0; i < arrows.Length; i++)
            {
                arrows[i] = (RectTransform)Kit.Obj("Arrow" + i, buttons.transform).transform;
            }
            buttons.Set("_arrows", arrows);
            return buttons.Fill();
        }

        // The tape of the room's colours, one selector per colour of the content.
        static ColorPalette Palette(Transform parent)
        {
            var palette = Kit.Obj("ColorPalette", parent, typeof(ColorPalette)).GetComponent<ColorPalette>();
            palette.BasicButton = Kit.Add<Button>(palette.transform, "PaletteButton");
            // One ColorSelector is made for each ColorItem, named after the item and holding it.
            // If there are no ColorItems, the palette holds only its basic button.
            foreach (var color in Content.All<ColorItem>())
            {
                Kit.Add<ColorSelector>(palette.transform, color.name).Item = color;
            }
            return palette.Fill();
        }

        // Stays active when closed: it finds its category tabs when it wakes.
        static void Shop(Transform ui)
        {
            var window = Kit.Window<ShopWindow>("ShopWindow", ui);
            window.WindowType = WindowType.StorageWindow;
            window.IsActiveAfterClose = true;
            window.IsBlockingWorkdCamera = true;
            var root = window.transform;
            window.Scroll = Kit.Add<ScrollRect>(root, "ShopScroll");
            // The items root lies under the scroll and carries a tutorial marker named after it.
            // The same transform then serves as both ItemsContents and ItemsParent.
            window.ItemsContents = (RectTransform)Kit.Obj("ShopItemsRoot", window.Scroll.transform, typeof(TutorialRectTransformMarker)).transform;
            window.ItemsContents.GetComponent<TutorialRectTransformMarker>().Marker = "ShopItemsRoot";
            window.ItemsParent = window.ItemsContents;
            // This is the typed prefab built by PalacePrefabs.StorageItemButton.
            window.ItemPrefab = Prefabs.Get<StorageItemButton>("StorageItemButton");
            window.StorageCountText = Kit.Add<Text>(root, "ShopStorageCount");
            // Two tabs, Furniture and Pantry, are built, and their object names come from the enum
            // value, for example "FurnitureTab" and "FurnitureTabText". Each tab is filled before
            // the window is.
            foreach (var category in new[] { StorageCategoryType.Furniture, StorageCategoryType.Pantry })
            {
                var tab = Kit.Add<ShopCategoryTab>(root, category + "Tab");
                tab.Type = category;
                tab.CategoryText = Kit.Add<Text>(tab.transform, category + "TabText");
                tab.Fill();
            }
            Kit.Button("ShopCloseButton", root, window.Close);
            window.Fill();
        }

        static void WorkbenchShop(Transform ui)
        {
            var window = Kit.Window<WorkbenchShopWindow>("WorkbenchShopWindow", ui);
            window.WindowType = WindowType.WorkbenchShopWindow;
            window.IsBlockingWorkdCamera = true;
            window.Scroll = Kit.Add<ScrollRect>(window.transform, "WorkbenchShopScroll");
            // The slots root is a child of the scroll and carries the marker
            // "WorkbenchesShopSlotsRoot", which is also its object name.
            window.SlotsRoot = Kit.Obj("WorkbenchesShopSlotsRoot", window.Scroll.transform, typeof(TutorialRectTransformMarker)).transform;
            window.SlotsRoot.GetComponent<TutorialRectTransformMarker>().Marker = "WorkbenchesShopSlotsRoot";
            // This is the prefab built by PalacePrefabs.WorkbenchShopSlot.
            window.SlotPrefab = Prefabs.Get<WorkbenchShopSlot>("WorkbenchShopSlot");
            Kit.Button("WorkbenchShopCloseButton", window.transform, window.Close);
            window.Fill();
        }

        static void Levelup(Transform ui)
        {
            var window = Kit.Window<LevelupWindow>("LevelupWindow", ui);
            window.WindowType = WindowType.LevelupWindow;
            window.IsBlockingWorkdCamera = true;
            var root = window.transform;
            window.Set("_levelText", Kit.Add<TextMeshProUGUI>(root, "NewLevel"));
            // The decorations slot and the army slot each get a count text as a child, while the
            // workbench slot gets only its object. The reward crystals text sits directly on the
            // window.
            var decorations = Kit.Obj("DecorationsSlot", root);
            window.Set("_decorationsSlot", decorations);
            window.Set("_decorationsCount", Kit.Add<TextMeshProUGUI>(decorations.transform, "NewDecorations"));
            var army = Kit.Obj("ArmySlot", root);
            window.Set("_armySlot", army);
            window.Set("_armyCount", Kit.Add<TextMeshProUGUI>(army.transform, "NewHeroes"));
            window.Set("_workbenchSlot", Kit.Obj("WorkbenchSlot", root));
            window.Set("_crystalCount", Kit.Add<TextMeshProUGUI>(root, "RewardCrystals"));
            Kit.MarkedButton("LevelupButton", root, window.OnLevelupButtonClick);
        }

        static void Storage(Transform ui)
        {
            var window = Kit.Window<ResourcesStorageWindow>("ResourcesStorageWindow", ui);
            window.WindowType = WindowType.StorageWindow;
            window.IsBlockingWorkdCamera = true;
            window.Scroll = Kit.Add<ScrollRect>(window.transform, "StorageScroll");
            // Storage slots go under StorageSlots, a child of the scroll, and the expand button is
            // given to the window through Set.
            window.SlotsRoot = Kit.Obj("StorageSlots", window.Scroll.transform).transform;
            window.Set("_expandStorageButton", Kit.TextButton("ExpandStorageButton", window.transform));
            Kit.Button("StorageCloseButton", window.transform, window.Close);
        }
    }
}
