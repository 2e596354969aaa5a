/*
 * Builds the palace's earning and spending UI under one parent: the quest badge, the quest window,
 * the market, the settings window, and then the chest windows. Each builder creates its objects
 * with Kit and passes the children to the component's fields by name through Set. The market fills
 * one scroll content with two chests, the rewarded video slot and one crystal pack for each
 * MyIAPProduct value. Settings is public so the map scene can build the same window. It holds a
 * production layout and a developer layout, switched by two buttons.
 */
using System;
using IAP;
using TMPro;
using UI.Windows.Market;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The palace's windows that earn and spend: the quest badge and window, the market (chests, the rewarded video,
    // the store's crystal packs), the settings with their debug buttons, and the chest windows.
    public static class PalaceEconomy
    {
        public static void Build(Transform ui)
        {
            QuestIndicator(ui);
            Quest(ui);
            Market(ui);
            Settings(ui);
            ChestWindows.Build(ui);
        }

        // The HUD's quest badge: it pops up while there is a quest, its bar fills with the progress, QuestButton opens the quest.
        static void QuestIndicator(Transform ui)
        {
            // The badge sits directly under the UI parent, not inside a window.
            var indicator = Kit.Add<QuestProgressIndicator>(ui, "QuestProgressIndicator");
            var graphics = Kit.Obj("QuestGraphics", indicator.transform);
            indicator.Set("_graphics", graphics);
            indicator.Set("_progress", Kit.Add<Image>(graphics.transform, "QuestProgress"));
            // The button is created under the graphics but is not stored in any indicator field.
            Kit.Add<Button>(graphics.transform, "QuestButton");
        }

        // The quest, its counter and its reward; QuestCollectButton takes the reward once the quest is done.
        static void Quest(Transform ui)
        {
            var window = Kit.Window<QuestWindow>("QuestWindow", ui);
            var root = window.transform;
            window.Set("_questName", Kit.Add<TextMeshProUGUI>(root, "QuestName"));
            window.Set("_questDesc", Kit.Add<TextMeshProUGUI>(root, "QuestDescription"));
            window.Set("_questCounter", Kit.Add<TextMeshProUGUI>(root, "QuestCounter"));
            // The collect button comes from Kit.TextButton, unlike the close button, which is
            // wired directly to Close.
            window.Set("_button", Kit.TextButton("QuestCollectButton", root));
            // Gold and crystals each get a group object and a text inside it, and the window holds
            // both.
            var gold = Kit.Obj("QuestGold", root);
            window.Set("_goldObj", gold);
            window.Set("_goldText", Kit.Add<TextMeshProUGUI>(gold.transform, "QuestGoldReward"));
            var crystals = Kit.Obj("QuestCrystals", root);
            window.Set("_cryObj", crystals);
            window.Set("_cryText", Kit.Add<TextMeshProUGUI>(crystals.transform, "QuestCrystalsReward"));
            Kit.Button("QuestCloseButton", root, window.Close);
        }

        // Opened by the main window's MarketButton: the chests of the palace's level (ChestInfo<n>, BuyChest<n>),
        // the rewarded video (VideoButton) and the store's crystal packs (Buy<product>).
        static void Market(Transform ui)
        {
            var window = Kit.Window<MarketWindow>("MarketWindow", ui);
            window.WindowType = WindowType.Market;
            // Set returns the window, so the second field is set on the same object.
            window.Set("_isLowpassAudio", true).Set("_playOpenSounds", true);
            var scroll = Kit.Add<ScrollRect>(window.transform, "MarketScroll");
            window.Set("_scroll", scroll);
            // ScrollRect.content needs a RectTransform; if the created object's transform is not
            // one, the cast throws InvalidCastException.
            var content = (RectTransform)Kit.Obj("MarketContent", scroll.transform).transform;
            scroll.content = content;
            // Ids 1 and 2 give MarketChest1, ChestIcon1, ChestInfo1 and BuyChest1, then the same
            // names ending in 2.
            for (var id = 1; id <= 2; id++)
            {
                var chest = Kit.Add<MarketChest>(content, "MarketChest" + id);
                chest.Id = id;
                chest.Set("_chestIcon", Kit.Add<Image>(chest.transform, "ChestIcon" + id));
                chest.Set("_infoButton", Kit.Add<Button>(chest.transform, "ChestInfo" + id));
                chest.Set("_buyButton", Kit.TextButton("BuyChest" + id, chest.transform));
            }

            var video = Kit.Add<RewardedVideoSlot>(content, "VideoSlot");
            video.Set("_videoButton", Kit.Add<BasicButtonBehaviour>(video.transform, "VideoButton"));
            video.Set("_videoCryAmount", Kit.Add<TextMeshProUGUI>(video.transform, "VideoCrystals"));

            // One pack per enum value, named from the value's text: a value P gives BuyP, PPrice,
            // PTitle, PDescription and PCrystals.
            foreach (MyIAPProduct product in Enum.GetValues(typeof(MyIAPProduct)))
            {
                // Button and MyIAPButton sit on the same object, which is a direct child of the
                // scroll content.
                var pack = Kit.Obj("Buy" + product, content, typeof(Button), typeof(MyIAPButton)).GetComponent<MyIAPButton>();
                pack.Set("_product", product);
                pack.Set("_priceText", Kit.Add<TextMeshProUGUI>(pack.transform, product + "Price"));
                pack.Set("_titleText", Kit.Add<TextMeshProUGUI>(pack.transform, product + "Title"));
                pack.Set("_descText", Kit.Add<TextMeshProUGUI>(pack.transform, product + "Description"));
                pack.Set("_countText1", Kit.Add<TextMeshProUGUI>(pack.transform, product + "Crystals"));
            }
            Kit.Button("MarketCloseButton", window.transform, window.Close);
        }

        // Opened by the main window's SettingsButton. On a developer node DeveloperLayoutButton shows the debug buttons.
        public static void Settings(Transform ui)
        {
            var window = Kit.Window<SettingsWindow>("SettingsWindow", ui);
            window.WindowType = WindowType.SettingsWindow;
            window.Set("_isLowpassAudio", true).Set("_playOpenSounds", true);
            var root = window.transform;
            Kit.Obj("SettingsTitle", root, typeof(TextMeshProUGUI), typeof(TranslatorHelper))
                .GetComponent<TranslatorHelper>().LocalizationKey = "settings.title";
            window.Set("_logoImage", Kit.Add<Image>(root, "Logo"));
            // Both logo sprites are placeholders, and the window holds them alongside the image
            // that shows one of them.
            window.Set("_logoRU", Kit.Placeholder(typeof(Sprite), "Logo.RU"));
            window.Set("_logoEN", Kit.Placeholder(typeof(Sprite), "Logo.EN"));
            window.Set("_versionText", Kit.Add<TextMeshProUGUI>(root, "Version"));
            window.Set("_accountText", Kit.Add<TextMeshProUGUI>(root, "Account"));
            Kit.Button("SettingsCloseButton", root, window.Close);

            var switches = Kit.Obj("DeveloperSwitches", root);
            window.Set("_developerSwitches", switches);
            // Both lambdas capture the window, so each switch button calls DeveloperLayout on that
            // same window with true or false.
            Kit.Button("DeveloperLayoutButton", switches.transform, () => window.DeveloperLayout(true));
            Kit.Button("ProductionLayoutButton", switches.transform, () => window.DeveloperLayout(false));
            // The production and developer layouts are sibling objects under the window; the debug
            // buttons below all go inside the developer one.
            window.Set("_productionLayout", Kit.Obj("ProductionLayout", root));
            var debug = Kit.Obj("DeveloperLayout", root);
            window.Set("_developerLayout", debug);
            // Each debug button calls its window method directly, with no confirmation step
            // between.
            Kit.Button("CleanAccountButton", debug.transform, window.CleanAccountPressed);
            Kit.Button("CompleteBlockerButton", debug.transform, window.CompleteBlocker);
            Kit.Button("SetLevel20Button", debug.transform, window.SetLevel20Pressed);
            Kit.Button("AddExp1000Button", debug.transform, window.AddExp1000Pressed);
            Kit.Button("AddExp10000Button", debug.transform, window.AddExp10000Pressed);
            Kit.Button("AddCrystals100Button", debug.transform, window.AddCry100Pressed);
            Kit.Button("AddGold1000Button", debug.transform, window.AddGold1000Pressed);
            Kit.Button("RewindTime1HourButton", debug.transform, window.RewindTime1HourPressed);
            Kit.Button("ShowAdsButton", debug.transform, window.ShowAds);
        }
    }
}
