using TMPro;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The palace's windows of crafting and trade: the workbench (its production queue and recipes), a recipe's card,
    // hiring a worker, and selling to a visitor (with the camera that films the visitor's avatar).
    public static class PalaceWorkshop
    {
        // The queue's slots (as many as the server gives a workbench) and the recipes (the most a workbench makes).
        const int Slots = 3;

        public static void Build(Transform ui)
        {
            Workbench(ui);
            MapWindows.RecipeInfo(ui);
            BuyWorker(ui);
            Kit.Obj("AvatarCamera", null, typeof(Camera)).tag = "AvatarCamera";
            Visitor(ui);
        }

        // Opens on entering a room with a workbench. ProductionSlot<n> selects a slot of the queue (then DeleteButton<n>
        // removes it), SpeedupButton<n> finishes it for crystals; Recipe<n> crafts the workbench's n-th resource,
        // RecipeInfo<n> opens its card.
        static void Workbench(Transform ui)
        {
            var window = Kit.Window<WorkbenchWindow>("WorkbenchWindow", ui);
            window.WindowType = WindowType.WorkbenchWindow;
            var root = window.transform;
            window.Title = Kit.Add<TextMeshProUGUI>(root, "WorkbenchTitle");
            window.SlotsRoot = Kit.Obj("ProductionSlots", root);
            for (var i = 1; i <= Slots; i++)
            {
                ProductionSlot(window.SlotsRoot.transform, i);
            }
            // A recipe's resource is the workbench's production at the recipe's sibling index.
            var recipes = Kit.Obj("Recipes", root).transform;
            for (var i = 1; i <= Slots; i++)
            {
                Recipe(recipes, i);
            }
        }

        static void ProductionSlot(Transform parent, int n)
        {
            var slot = Kit.Obj("ProductionSlot" + n, parent, typeof(Button), typeof(WorkbenchProductionSlot)).GetComponent<WorkbenchProductionSlot>();
            slot.GetComponent<Button>().onClick.AddListener(slot.Select);
            slot.TimerObject = Kit.Obj("Timer" + n, slot.transform);
            slot.Set("_timerText", Kit.Add<TextMeshProUGUI>(slot.TimerObject.transform, "ProductionTimer" + n));
            slot.SpeedupButton = Kit.TextButton("SpeedupButton" + n, slot.transform);
            slot.SpeedupButton.gameObject.AddComponent<TutorialButtonMarker>().Marker = "donatebutton" + n;
            slot.DeleteButton = Kit.Button("DeleteButton" + n, slot.transform, slot.DeleteButtonClick);
            slot.Fill();
        }

        static void Recipe(Transform parent, int n)
        {
            var go = Kit.Obj("Recipe" + n, parent, typeof(BasicButtonBehaviour), typeof(WorkbenchRecipeSlot));
            go.AddComponent<TutorialButtonMarker>().Marker = "recipeslot" + n;
            var recipe = go.GetComponent<WorkbenchRecipeSlot>();
            recipe.RecipeNormal = Kit.Obj("Recipe" + n + ".Normal", go.transform);
            recipe.ResourceIcon = Kit.Add<Image>(recipe.RecipeNormal.transform, "Recipe" + n + ".Icon");
            Kit.Button("RecipeInfo" + n, recipe.RecipeNormal.transform, recipe.OnInfoButtonClick);
            recipe.RecipeLocked = Kit.Obj("Recipe" + n + ".Locked", go.transform);
            recipe.Fill();
        }

        // Opened by a recipe when no worker is free: the count of workers after hiring and BuyWorkerButton with the price.
        static void BuyWorker(Transform ui)
        {
            var window = Kit.Window<BuyWorkerWindow>("BuyWorkerWindow", ui);
            window.Set("_nextWorkerCountText", Kit.Add<TextMeshProUGUI>(window.transform, "NextWorkerCount"));
            window.Set("_buyButton", Kit.TextButton("BuyWorkerButton", window.transform));
            Kit.Button("BuyWorkerCloseButton", window.transform, window.Close);
        }

        // Opened by a tap on a visitor who wants a resource: its price, SellButton and RefuseButton.
        static void Visitor(Transform ui)
        {
            var window = Kit.Window<VisitorWindow>("VisitorWindow", ui);
            window.WindowType = WindowType.VisitorWindow;
            var root = window.transform;
            window.Set("_currencyEmitter", Kit.Obj("CurrencyEmitter", root).transform);
            var tape = Kit.Add<VisitorWindowSellTape>(root, "SellTape");
            tape.CloudIcon = Kit.Add<Image>(tape.transform, "WantedResource");
            tape.SellPrice = Kit.Add<TextMeshProUGUI>(tape.transform, "SellPrice");
            tape.SellButton = Kit.Add<BasicButtonBehaviour>(tape.transform, "SellButton");
            tape.SellButton.onClick.AddListener(tape.OnSellButton);
            tape.CancelSellButton = Kit.Add<BasicButtonBehaviour>(tape.transform, "RefuseButton");
            tape.CancelSellButton.onClick.AddListener(tape.OnCancelSellButton);
            window.SellTape = tape;
        }
    }
}
