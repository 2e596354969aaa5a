/*
 * Guides the player through buying a workbench from its shop and placing it in a room.
 * ConditionsChecks expects palace level 2, one room and no workbenches, resolves the shop slots
 * root, the shop button and the accept button, and picks the target room. StartStage zooms to that
 * room, and the camera-finish event opens a two-line dialog, after which the shop button is
 * hinted. When the WorkbenchShopWindow opens, a coroutine waits for the first slot to finish
 * appearing and hints its buy button, then waits for the room editor's accept-item button and
 * hints that. The stage completes on the room editor's FinishEdit event.
 */
using System;
using System.Collections;
using System.Linq;
using Characters;
using ExEvent;
using static ExEvent.CameraEvents;
using static ExEvent.NavigationEvents;
using static ExEvent.PalaceEvents;
using static ExEvent.RoomEditorEvents;
using static ExEvent.WindowsEvents;
using UI.Windows.Dialog;
using UnityEngine;
using UnityEngine.UI;
using VisitorBehaviour = Characters.VisitorBehaviour;

namespace Tutorial.Stages
{
    public class BuyWorkbenchStage : BaseStage
    {
        public override GameState Scene { get { return GameState.PalaceScene; } }

        /// <summary>
        /// Set just before the zoom so that OnZoom reacts only to this stage's own camera move.
        /// </summary>
        private bool _waitingRoomZoom;

        /// <summary>
        /// Armed after the shop button is hinted; OnShopOpening clears it so the slot polling
        /// starts once.
        /// </summary>
        private bool _waitingForShopWindow;

        private TutorialButtonMarker _workbenchesButton;
        private TutorialButtonMarker _itemAcceptButton;
        private TutorialRectTransformMarker _slotsRoot;

        private RoomBehaviour _emptyRoom;

        public override void ConditionsChecks()
        {
            TutorialUtils.AssertLevel(2);
            TutorialUtils.AssertRooms(1);

            _slotsRoot = WorkbenchShopWindow.Instance.Find<TutorialRectTransformMarker>("WorkbenchesShopSlotsRoot");
            TutorialUtils.Assert("_slotsRoot != null", _slotsRoot);

            _workbenchesButton = MainPalaceWindow.Instance.Find<TutorialButtonMarker>("WorkbenchShopButton");
            TutorialUtils.Assert("_workbenchesButton != null", _workbenchesButton);

            _itemAcceptButton = RoomEditorWindow.Instance.Find<TutorialButtonMarker>("RoomEditorAcceptItemButton");
            TutorialUtils.Assert("_itemAcceptButton != null", _itemAcceptButton);

            TutorialUtils.AssertWorkbenches(0);

            var rooms = Singleton<PalaceBehaviour>.Instance.GetComponentsInChildren<RoomBehaviour>();

            // The target is the first non-unique room that holds exactly one item, as returned by
            // GetAllItems.
            _emptyRoom = rooms.FirstOrDefault(r => !r.IsUnique && r.GetAllItems().Length == 1);
            TutorialUtils.Assert("_emptyRoom != null", _emptyRoom);
        }

        public override void StartStage(Action<int, string> onActionComplete, Action<bool> onComplete)
        {
            base.StartStage(onActionComplete, onComplete);
            _waitingRoomZoom = true;

            // Zoom to room
            IntentZoomToPoint.CallAsync(_emptyRoom.transform.position, AnchorType.BiggerThanOneRoom, true);
            StackTraceUtility.ExtractStackTrace();
        }

        [ExEventHandler(typeof(OnFinishCameraAutoAnchor))]
        void OnZoom(ExEvent.BaseEvent e)
        {
            if (_waitingRoomZoom)
            {
                _waitingRoomZoom = false;

                IlyaDialog1();
            }
        }

        /// <summary>
        /// The first line reports no action; numbering starts at 1 when this dialog is closed.
        /// </summary>
        private void IlyaDialog1()
        {

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal,
                TranslationManager.GetTranslation("tutorial.buyworkbench.1"), IlyaDialog2);
        }

        private void IlyaDialog2()
        {
            ActionComplete.Invoke(1, "dialog1");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal,
                TranslationManager.GetTranslation("tutorial.buyworkbench.2"), () =>
                {
                    ActionComplete.Invoke(2, "dialog2");

                    DialogWindow.Close();
                    // Clicking the hinted shop button reports action 3. The flag set afterwards
                    // lets OnShopOpening react once to the WorkbenchShopWindow.
                    Singleton<Tutorial>.Instance.FadeAndHintButton(_workbenchesButton.GetComponent<Button>(),
                        () => { ActionComplete.Invoke(3, "openworkbenchshop"); }, "tuthint.openwbshop");

                    _waitingForShopWindow = true;
                });
        }

        [ExEventHandler(typeof(WindowIsOpened))]
        void OnShopOpening(WindowIsOpened e)
        {
            if (_waitingForShopWindow && e.Type == WindowType.WorkbenchShopWindow)
            {
                _waitingForShopWindow = false;

                Singleton<Tutorial>.Instance.StartCoroutine(WaitForSlotsReady());
            }
        }

        /// <summary>
        /// Every 0.2 s, checks that the first slot exists, is active in the hierarchy and has x
        /// scale 1; an inactive slot counts as 0. Polling continues until this holds.
        /// </summary>
        IEnumerator WaitForSlotsReady()
        {
            while (true)
            {
                yield return new WaitForSeconds(0.2f);

                if (_slotsRoot.transform.childCount > 0)
                {
                    var firstSlot = _slotsRoot.transform.GetChild(0);
                    var firstSlotScale = firstSlot.gameObject.activeInHierarchy ? firstSlot.localScale.x : 0;

                    if (Mathf.Approximately(firstSlotScale, 1))
                    {
                        HintWorkbenchBuyButton(firstSlot);
                        yield break;
                    }
                }
            }
        }

        void HintWorkbenchBuyButton(Transform firstSlot)
        {
            // The hint targets the first Button under the slot. Its click reports action 4 and
            // starts polling for the accept-item button.
            Button button = firstSlot.GetComponentInChildren<Button>();
            Singleton<Tutorial>.Instance.FadeAndHintButton(button,
                () =>
                {
                    ActionComplete.Invoke(4, "buyworkbench");

                    Singleton<Tutorial>.Instance.StartCoroutine(WaitForItemButton());
                }, "tuthint.buywb");
        }

        /// <summary>
        /// Waits until the accept-item button is active at full scale before hinting it. The hint
        /// callback is empty because completion comes from FinishEdit.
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
                () => { }, "tuthint.placewb");
        }

        /// <summary>
        /// Completes on a FinishEdit received while the stage is handling events; no flag gates it.
        /// </summary>
        [ExEventHandler(typeof(FinishEdit))]
        void RoomEditorFinished(ExEvent.BaseEvent e) {
            Complete();
        }
    }
}
