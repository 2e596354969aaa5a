/*
 * Runs the palace-scene tutorial step in which the player hears an opening talk, buys a
 * decoration, places it, saves the room and then levels up. ConditionsChecks must run first: it
 * resolves every marker and room the stage uses and asserts the starting state (level 1, no rooms,
 * empty decoration storage). StartStage moves the character into the throne room and zooms the
 * camera to it. From then on, camera-finish, window-open and palace-data events move the flow
 * forward, mostly gated by boolean flags so that only the expected step reacts. Dialog callbacks
 * chain into one another and report numbered actions through ActionComplete. Coroutines on the
 * Tutorial singleton poll the UI until slots and buttons have finished appearing before hinting
 * them.
 */
using System;
using System.Collections;
using System.Linq;
using Characters;
using DG.Tweening;
using ExEvent;
using static ExEvent.CameraEvents;
using static ExEvent.NavigationEvents;
using static ExEvent.PalaceEvents;
using static ExEvent.WindowsEvents;
using UI.Windows.Dialog;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial.Stages
{
    public class BuyDecorationStage : BaseStage
    {
        public override GameState Scene { get { return GameState.PalaceScene; } }

        /// <summary>
        /// _waitingCharacterZoom and _waitingRoomZoom tell apart the two camera zooms that both end
        /// in OnFinishCameraAutoAnchor. Each flag is set just before its zoom request and cleared
        /// when OnZoom handles it.
        /// </summary>
        private bool _waitingCharacterZoom;
        private bool _waitingRoomZoom;

        /// <summary>
        /// Set once the decoration shop button is hinted. OnWindowOpened clears it, so the
        /// slot-polling coroutine starts only once.
        /// </summary>
        private bool _waitingForShopWindow;

        private RoomBehaviour _emptyRoom;
        private RoomBehaviour _throneRoom;

        private TutorialCharacterMarker _ilya;

        private TutorialButtonMarker _decorationShopButton;
        private TutorialButtonMarker _itemAcceptButton;
        private TutorialButtonMarker _layoutAceptButton;
        private TutorialRectTransformMarker _shopItemsRoot;  

        private TutorialButtonMarker _levelUpButton;

        /// <summary>
        /// Set when the level-up hint is clicked. LevelUpped completes the stage only if this flag
        /// is true when PalaceDataUpdated arrives.
        /// </summary>
        private bool _waitingForLevelup;

        /// <summary>
        /// StartStage and the handlers use these fields without null checks, so each lookup here is
        /// followed by a TutorialUtils assertion.
        /// </summary>
        public override void ConditionsChecks()
        {
            TutorialUtils.AssertLevel(1);
            TutorialUtils.AssertRooms(0);

            _ilya = Singleton<PalaceBehaviour>.Instance.Find<TutorialCharacterMarker>("Ilya");
            TutorialUtils.Assert("_ilya != null", _ilya);

            _shopItemsRoot = ShopWindow.Instance.Find<TutorialRectTransformMarker>("ShopItemsRoot");
            TutorialUtils.Assert("_shopItemsRoot != null", _shopItemsRoot);

            _decorationShopButton = MainPalaceWindow.Instance.Find<TutorialButtonMarker>("DecorationShopButton");
            TutorialUtils.Assert("_decorationShopButton != null", _decorationShopButton);

            TutorialUtils.Assert("Storage == 0", DecorationsStorage.GetStorageCount() == 0);

            _itemAcceptButton = RoomEditorWindow.Instance.Find<TutorialButtonMarker>("RoomEditorAcceptItemButton");
            TutorialUtils.Assert("_itemAcceptButton != null", _itemAcceptButton);

            _layoutAceptButton = RoomEditorWindow.Instance.Find<TutorialButtonMarker>("RoomEditorAcceptLayoutButton");
            TutorialUtils.Assert("_layoutAceptButton != null", _layoutAceptButton);

            _levelUpButton = LevelupWindow.Instance.Find<TutorialButtonMarker>("LevelupButton");
            TutorialUtils.Assert("_levelUpButton != null", _levelUpButton);

            var rooms = Singleton<PalaceBehaviour>.Instance.GetComponentsInChildren<RoomBehaviour>();

            // Takes the first non-unique room whose cell x is negative. If several rooms match,
            // the order returned by GetComponentsInChildren decides which one is used.
            _emptyRoom = rooms.FirstOrDefault(r => !r.IsUnique && r.Cell.x < 0);
            TutorialUtils.Assert("_emptyRoom != null", _emptyRoom);

            // The throne room is matched by the resource id looked up in the item database for
            // RoomType.Throne, and it must also be unique.
            var throneResId = UniformItemDatabase.GetRoomByType(RoomType.Throne).ResourceId;
            _throneRoom = rooms.FirstOrDefault(r => r.IsUnique && r.ResourceId == throneResId);
            TutorialUtils.Assert("throneRoom != null", _throneRoom);
        }

        public override void StartStage(Action<int, string> onActionComplete, Action<bool> onComplete)
        {
            base.StartStage(onActionComplete, onComplete);
            _waitingCharacterZoom = true;

            // Zoom to character
            var ilyaPos = _throneRoom.GetRandomPointOnFloor();

            // The character is placed on a random floor point of the throne room, and that same
            // point is used as the zoom target.
            _ilya.transform.position = ilyaPos;

            var visitor = _ilya.GetComponent<VisitorBehaviour>();
            visitor.Unhide(VisitorBehaviour.Layer.Tutorial);
            visitor.Select(true);

            // The result comes back later as OnFinishCameraAutoAnchor and is handled in OnZoom.
            IntentZoomToPoint.CallAsync(ilyaPos, AnchorType.Room, true);
        }

        [ExEventHandler(typeof(OnFinishCameraAutoAnchor))]
        void OnZoom(ExEvent.BaseEvent e)
        {
            // The first zoom starts the dialog chain at key buydecor.1 and clears the character's
            // selection once the dialog is shown.
            if (_waitingCharacterZoom)
            {
                _waitingCharacterZoom = false;

                DialogWindow.Show(
                    DialogWindow.CharacterType.Ilya,
                    DialogWindow.EmotionType.Joyful,
                    TranslationManager.GetTranslation("tutorial.buydecor.1"), IlyaDialog2);

                _ilya.GetComponent<VisitorBehaviour>().Select(false);
            }

            // The second zoom, requested from IlyaDialog8, hints the shop button. Clicking it
            // reports action 9, while the window opening is caught separately through
            // _waitingForShopWindow.
            if (_waitingRoomZoom)
            {
                _waitingRoomZoom = false;
                Singleton<Tutorial>.Instance.FadeAndHintButton(_decorationShopButton.GetComponent<Button>(),
                    () => { ActionComplete.Invoke(9, "opendecorshop"); },
                    "tuthint.opendecorshop");

                _waitingForShopWindow = true;
            }
        }

        /// <summary>
        /// IlyaDialog2 to IlyaDialog8 form a chain. Each one reports the action of the line just
        /// closed (1 to 7) and shows the next translation key, passing the next method as the close
        /// callback.
        /// </summary>
        private void IlyaDialog2()
        {
            ActionComplete.Invoke(1, "dialog1");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.buydecor.2"), IlyaDialog3);
        }

        private void IlyaDialog3()
        {
            ActionComplete.Invoke(2, "dialog2");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal,
                TranslationManager.GetTranslation("tutorial.buydecor.3"), IlyaDialog4);
        }

        private void IlyaDialog4()
        {
            ActionComplete.Invoke(3, "dialog3");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal,
                TranslationManager.GetTranslation("tutorial.buydecor.4"), IlyaDialog5);
        }

        private void IlyaDialog5()
        {
            ActionComplete.Invoke(4, "dialog4");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal,
                TranslationManager.GetTranslation("tutorial.buydecor.5"), IlyaDialog6);
        }

        private void IlyaDialog6()
        {
            ActionComplete.Invoke(5, "dialog5");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal,
                TranslationManager.GetTranslation("tutorial.buydecor.6"), IlyaDialog7);
        }

        private void IlyaDialog7()
        {
            ActionComplete.Invoke(6, "dialog6");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.buydecor.7"), IlyaDialog8);
        }

        private void IlyaDialog8()
        {
            ActionComplete.Invoke(7, "dialog7");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.buydecor.8"), () =>
                {
                    ActionComplete.Invoke(8, "dialog8");

                    // After the eighth line, the character is deselected, the dialog is closed and
                    // the camera moves to the empty room. Action numbering resumes at 9 in OnZoom.
                    _ilya.GetComponent<VisitorBehaviour>().Deselect();
                    DialogWindow.Close();

                    _waitingRoomZoom = true;
                    IntentZoomToPoint.CallAsync(_emptyRoom.transform.position, AnchorType.Room, true);
                });
        }

        [ExEventHandler(typeof(WindowIsOpened))]
        void OnWindowOpened(WindowIsOpened e)
        {
            // The shop branch checks for a WindowType.StorageWindow opening while the flag is set.
            // The level-up branch has no flag: any LevelupWindow opening reports action 12 and
            // starts the second dialog run.
            if (_waitingForShopWindow && e.Type == WindowType.StorageWindow)
            {
                _waitingForShopWindow = false;

                Singleton<Tutorial>.Instance.StartCoroutine(WaitForSlotsReady());
            }

            if (e.Type == WindowType.LevelupWindow)
            {
                ActionComplete.Invoke(12, "saveroom");
                IlyaDialog9();
            }
        }

        /// <summary>
        /// Every 0.2 s, checks whether the first slot exists, is active in the hierarchy and has
        /// reached x scale 1; an inactive slot counts as scale 0. Polling continues until these
        /// hold, then the slot is hinted.
        /// </summary>
        IEnumerator WaitForSlotsReady()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.2f);

                if (_shopItemsRoot.transform.childCount > 0)
                {
                    var firstSlot = _shopItemsRoot.transform.GetChild(0);
                    var firstSlotScale = firstSlot.gameObject.activeInHierarchy ? firstSlot.localScale.x : 0;

                    if (Mathf.Approximately(firstSlotScale, 1))
                    {
                        HintShopSlot(firstSlot);
                        yield break;
                    }
                }
            }
        }

        void HintShopSlot(Transform firstSlot)
        {
            // The hint goes on the first Button found under the slot. Its click reports action 10
            // and starts waiting for the room editor's accept-item button.
            Button button = firstSlot.GetComponentInChildren<Button>();
            Singleton<Tutorial>.Instance.FadeAndHintButton(button,
                () =>
                {
                    ActionComplete.Invoke(10, "buydecor");

                    Singleton<Tutorial>.Instance.StartCoroutine(WaitForItemButton());
                }, "tuthint.buydecor");
        }

        /// <summary>
        /// Uses the same 0.2 s scale polling as WaitForSlotsReady, this time on the accept-item
        /// button. The button is hinted only once it is active and at full scale.
        /// </summary>
        IEnumerator WaitForItemButton()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.2f);
                float buttonScale = _itemAcceptButton.gameObject.activeInHierarchy
                    ? _itemAcceptButton.transform.localScale.x
                    : 0;

                if (Mathf.Approximately(buttonScale, 1))
                {
                    break;
                }
            }

            Singleton<Tutorial>.Instance.FadeAndHintButton(_itemAcceptButton.GetComponent<Button>(),
                HintAcceptLayout, "tuthint.placedecor");
        }

        /// <summary>
        /// The save-layout hint has an empty callback. The flow continues when the LevelupWindow
        /// opens, which OnWindowOpened reports as action 12.
        /// </summary>
        private void HintAcceptLayout()
        {
            ActionComplete.Invoke(11, "placedecor");

            Singleton<Tutorial>.Instance.FadeAndHintButton(_layoutAceptButton.GetComponent<Button>(),
                () => { }, "tuthint.saveroom");
        }

        /// <summary>
        /// Starts the second dialog run. IlyaDialog9 reports nothing itself, and IlyaDialog10 and
        /// IlyaDialog11 report actions 13 and 14 as they chain keys buydecor.9 to buydecor.11.
        /// </summary>
        private void IlyaDialog9()
        {

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.buydecor.9"), IlyaDialog10);
        }

        private void IlyaDialog10()
        {
            ActionComplete.Invoke(13, "dialog9");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal,
                TranslationManager.GetTranslation("tutorial.buydecor.10"), IlyaDialog11);
        }

        private void IlyaDialog11()
        {
            ActionComplete.Invoke(14, "dialog10");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.buydecor.11"), () =>
                {
                    ActionComplete.Invoke(15, "dialog11");

                    // The level-up hint is given a null hint key. Clicking it arms
                    // _waitingForLevelup and reports action 16, and the dialog is closed after the
                    // hint is set up.
                    Singleton<Tutorial>.Instance.FadeAndHintButton(_levelUpButton.GetComponent<Button>(),
                        () =>
                        {
                            _waitingForLevelup = true;
                            ActionComplete.Invoke(16, "levelup");
                        }, null);

                    DialogWindow.Close();
                });
        }

        [ExEventHandler(typeof(PalaceDataUpdated))]
        void LevelUpped(ExEvent.BaseEvent e)
        {
            // Every PalaceDataUpdated clears the flag. Only the first one after the level-up click
            // completes the stage; later events do nothing.
            if (_waitingForLevelup)
            {
                Complete();
            }

            _waitingForLevelup = false;
        }
    }
}
