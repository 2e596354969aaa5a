/*
 * Has the player collect gold from the single repaired workbench. ConditionsChecks requires level
 * 2, one room and exactly one repaired workbench, then stores that workbench and the cell of its
 * room. StartStage runs a four-line dialog chain whose end zooms to that cell. When the zoom
 * finishes and the workbench has no gold bag, BuyFromWorkbench is called with the
 * not-yet-visualized reward amount. A coroutine then waits roughly 10 seconds at most for a bag
 * that is not falling. If no bag appears the stage fails; otherwise the bag's collider is hinted,
 * and the final dialogs end in Complete.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using ExEvent;
using static ExEvent.CameraEvents;
using static ExEvent.NavigationEvents;
using static ExEvent.VisitorsEvents;
using UI.Windows.Dialog;
using UnityEngine;

namespace Tutorial.Stages
{
    public class CollectWorkbenchRewardStage : BaseStage
    {
        public override GameState Scene { get { return GameState.PalaceScene; } }

        private bool _waitingRoomZoom;

        private WorkbenchBehaviour _workbench;
        private CurrencyResourceBag _bag;
        private IVector2 _roomCell;

        public override void ConditionsChecks()
        {
            TutorialUtils.AssertLevelAndExp(2, false);
            TutorialUtils.AssertRooms(1);
            

            var workbenches = Singleton<PalaceBehaviour>.Instance.GetComponentsInChildren<WorkbenchBehaviour>().ToList();
            // Only repaired workbenches are counted; unrepaired ones can exist alongside without
            // breaking the check.
            var repairedWorkbenches = workbenches.Where(wb => wb.WbData.isRepaired).ToList();

            TutorialUtils.Assert("workbenches == 1", repairedWorkbenches.Count == 1);

            // The room cell is stored rather than a position, and PalaceBehaviour.CellToPosition
            // converts it at zoom time.
            _roomCell = repairedWorkbenches[0].GetComponentInParent<RoomBehaviour>().Data.position;
            _workbench = repairedWorkbenches[0];
        }

        public override void StartStage(Action<int, string> onActionComplete, Action<bool> onComplete)
        {
            base.StartStage(onActionComplete, onComplete);

            IlyaDialog1();
        }

        private void IlyaDialog1()
        {
            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.wbcollectgold.1"), IlyaDialog2);
        }

        private void IlyaDialog2()
        {
            ActionComplete.Invoke(1, "dialog1");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.wbcollectgold.2"), IlyaDialog3);
        }

        private void IlyaDialog3()
        {
            ActionComplete.Invoke(2, "dialog2");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.wbcollectgold.3"), IlyaDialog4);
        }

        private void IlyaDialog4()
        {
            ActionComplete.Invoke(3, "dialog3");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.wbcollectgold.4"),
                () =>
                {
                    // The flag is set before the zoom request so that OnZoom knows the camera
                    // finish belongs to this step.
                    _waitingRoomZoom = true;
                    ActionComplete.Invoke(4, "dialog4");

                    // Zoom to room
                    var roomPos = PalaceBehaviour.CellToPosition(_roomCell);
                    IntentZoomToPoint.CallAsync(roomPos, AnchorType.BiggerThanOneRoom, true);

                    DialogWindow.Close();
                });
        }

        [ExEventHandler(typeof(OnFinishCameraAutoAnchor))]
        void OnZoom(ExEvent.BaseEvent e)
        {
            if (_waitingRoomZoom)
            {
                _waitingRoomZoom = false;

                _bag = _workbench.GoldBag;

                // An existing bag is reused. Only when there is none is BuyFromWorkbench called,
                // with the amount from GetNotVisualizedReward.
                if (_bag == null)
                {
                    BuyFromWorkbench.Call(_workbench.Id, _workbench.WbData.GetNotVisualizedReward().amount);
                }

                Singleton<Tutorial>.Instance.StartCoroutine(WaitForBag());
            }
        }

        /// <summary>
        /// Adds 0.2 to seconds on each poll. The loop stops when a bag exists and isFalling is
        /// false, or once seconds exceeds 10, which takes about 50 polls. The bag field is
        /// refreshed on every poll either way.
        /// </summary>
        IEnumerator WaitForBag()
        {
            float seconds = 0;
            while (true)
            {
                yield return new WaitForSeconds(0.2f);
                seconds += 0.2f;

                _bag = _workbench.GoldBag;
                if (_bag != null && !_bag.isFalling) break;
                if(seconds > 10) break;
            }

            IlyaDialog5();
        }

        private void IlyaDialog5()
        {
            // After a timeout with no bag, the stage fails instead of showing the dialog.
            if (_bag == null)
            {
                Fail();
                return;
            }

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.wbcollectgold.5"), () =>
                {
                    ActionComplete.Invoke(5, "dialog5");

                    var bagCollider = _bag.GetComponent<BoxCollider2D>();
                    DialogWindow.Close();
                    // FadeAndHintCollider receives the bag's collider, its OnPointerClick handler
                    // and IlyaDialog6 as the follow-up step.
                    Singleton<Tutorial>.Instance.FadeAndHintCollider(
                        bagCollider, _bag.OnPointerClick, IlyaDialog6, "tuthint.collectgold");
                });
        }

        private void IlyaDialog6()
        {
            ActionComplete.Invoke(6, "collectgold");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal,
                TranslationManager.GetTranslation("tutorial.wbcollectgold.6"), IlyaDialog7);
        }

        /// <summary>
        /// The last line reports no action of its own; closing it closes the dialog and completes
        /// the stage.
        /// </summary>
        private void IlyaDialog7()
        {
            ActionComplete.Invoke(7, "dialog6");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Joyful,
                TranslationManager.GetTranslation("tutorial.wbcollectgold.7"), () =>
                {
                    DialogWindow.Close();
                    Complete();
                });
        }
    }
}
