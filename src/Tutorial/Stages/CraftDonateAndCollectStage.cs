/*
 * Runs a palace tutorial step in which the player speeds up three queued crafting slots on the
 * single repaired workbench and then collects the output. ConditionsChecks caches the workbench,
 * its room cell and the three donate buttons, and every later step reads those fields. Progress
 * then moves through dialog callbacks: two dialogs, then a zoom that waits for the workbench
 * window if it is not already open. A coroutine then polls the queue and moves the hint from slot
 * to slot, followed by a third dialog and a hinted click on the resource box that completes the
 * stage. Each step reports a numbered action through ActionComplete.
 */
using System.Collections.Generic;
using System.Linq;
using ExEvent;
using LastHero.Network.Data;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tutorial.Stages
{
    public class CraftDonateAndCollectStage : BaseStage
    {
        /// <summary>
        /// Indexed 0 to 2, matching markers donatebutton1 to donatebutton3 and the first three
        /// entries of the workbench queue.
        /// </summary>
        private BasicButtonBehaviour[] _donateButtons = new BasicButtonBehaviour[3];

        private WorkbenchBehaviour _workbench;
        private IVector2 _roomCell;
        /// <summary>
        /// Set when the camera is sent to the workbench, so WindowOpened starts the hints only for
        /// a workbench window opened after that, and only once.
        /// </summary>
        private bool _waitingForWBWindow;

        /// <summary>
        /// Index of the slot whose button currently carries the hint, or -1 when none; the polling
        /// loop re-hints only when the slot changes or after a reset to -1.
        /// </summary>
        private int _lastHintedButton = -1;

        public override GameState Scene { get { return GameState.PalaceScene; } }

        public override void ConditionsChecks()
        {
            TutorialUtils.AssertLevelAndExp(2);
            TutorialUtils.AssertRooms(1);

            var workbenches = Singleton<PalaceBehaviour>.Instance.GetComponentsInChildren<WorkbenchBehaviour>().ToList();
            var repaired = workbenches.Where(wb => wb.WbData.isRepaired).ToList();

            // Exactly one repaired workbench is required, so repaired[0] below is unambiguous.
            TutorialUtils.Assert("workbenches == 1", repaired.Count == 1);

            for (var i = 1; i < 4; i++)
            {
                var marker = WorkbenchWindow.Instance.Find<TutorialButtonMarker>("donatebutton" + i);
                TutorialUtils.Assert("donatebutton" + i + " != null", marker);
                _donateButtons[i-1] = marker.GetComponent<BasicButtonBehaviour>();
            }

            _roomCell = repaired[0].GetComponentInParent<RoomBehaviour>().Data.position;
            _workbench = repaired[0];

            // The hint loop expects three queued entries, one per donate button.
            TutorialUtils.Assert("queue == 3", _workbench.WbData.queue.Count == 3);
        }

        public override void StartStage(System.Action<int, string> onActionComplete, System.Action<bool> onComplete)
        {
            base.StartStage(onActionComplete, onComplete);

            IlyaPhraze1();
        }

        private void IlyaPhraze1()
        {
            UI.Windows.Dialog.DialogWindow.Show(UI.Windows.Dialog.DialogWindow.CharacterType.Ilya, UI.Windows.Dialog.DialogWindow.EmotionType.Joyful, TranslationManager.GetTranslation("tutorial.donatecraft.1"), IlyaPhraze2);
        }

        private void IlyaPhraze2()
        {
            ActionComplete(1, "dialog1");

            UI.Windows.Dialog.DialogWindow.Show(UI.Windows.Dialog.DialogWindow.CharacterType.Ilya, UI.Windows.Dialog.DialogWindow.EmotionType.Joyful, TranslationManager.GetTranslation("tutorial.donatecraft.2"), ZoomToWorkbench);
        }

        private void ZoomToWorkbench()
        {
            ActionComplete(2, "dialog2");

            UI.Windows.Dialog.DialogWindow.Close();

            // The buttons' parent is active only while the workbench window shows them, so hinting
            // can start at once; otherwise the camera zooms to the workbench room and WindowOpened
            // resumes the flow.
            if (_donateButtons[0].transform.parent.gameObject.activeInHierarchy)
            {
                Singleton<Tutorial>.Instance.StartCoroutine(HintDonateButtons());
            }
            else
            {
                _waitingForWBWindow = true;

                var point = PalaceBehaviour.CellToPosition(_roomCell);
                NavigationEvents.IntentZoomToPoint.CallAsync(point, AnchorType.BiggerThanOneRoom);
            }
        }

        [ExEventHandler(typeof(WindowsEvents.WindowIsOpened))]
        private void WindowOpened(WindowsEvents.WindowIsOpened e)
        {
            if (_waitingForWBWindow && e.Type == WindowType.WorkbenchWindow)
            {
                _waitingForWBWindow = false;
                Singleton<Tutorial>.Instance.StartCoroutine(HintDonateButtons());
            }
        }

        private System.Collections.IEnumerator HintDonateButtons()
        {
            // Polls every 0.2 seconds until no incomplete entry remains among the first three
            // queue entries.
            while (true)
            {
                var queue = _workbench.WbData.queue;

                var currentSlotInProgress = -1;

                // Finds the first incomplete entry; a queue shorter than the index stops the
                // search, so if all earlier entries are complete the slot stays -1. Example: entry
                // 0 complete and entry 1 not gives slot 1.
                for (var i = 0; i < _donateButtons.Length; i++)
                {
                    if (queue.Count - 1 < i)
                    {
                        break;
                    }
                    if (queue[i].IsComplete)
                    {
                        continue;
                    }
                    currentSlotInProgress = i;
                    break;
                }

                var queueComplete = currentSlotInProgress == -1;

                if (queueComplete)
                {
                    break;
                }

                if (currentSlotInProgress != _lastHintedButton)
                {
                    Singleton<Tutorial>.Instance.HideHint();
                    // If the button is hidden, _lastHintedButton stays unchanged, so the next poll
                    // tries again.
                    if (_donateButtons[currentSlotInProgress].gameObject.activeSelf)
                    {
                        _lastHintedButton = currentSlotInProgress;
                        // Slot index 0 to 2 maps to actions 3 to 5; for slot 1, actionId is 2 and
                        // the press reports action 4 with the name donate2.
                        var actionId = (currentSlotInProgress + 1);
                        Singleton<Tutorial>.Instance.FadeAndHintButton(_donateButtons[currentSlotInProgress], () =>
                        {
                            ActionComplete(2 + actionId, "donate" + actionId);
                        }, "tuthint.pressforspeedup");
                    }
                }
                else if (!_donateButtons[currentSlotInProgress].gameObject.activeSelf)
                {
                    // The slot is unchanged but its button has been hidden: drop the hint and
                    // reset to -1, so the hint is shown again once the button returns.
                    Singleton<Tutorial>.Instance.HideHint();
                    _lastHintedButton = -1;
                }

                yield return new WaitForSeconds(0.2f);
            }

            // Removes the last slot hint before the closing dialog.
            Singleton<Tutorial>.Instance.HideHint();

            IlyaPhraze3();
        }

        private void IlyaPhraze3()
        {
            UI.Windows.Dialog.DialogWindow.Show(UI.Windows.Dialog.DialogWindow.CharacterType.Ilya, UI.Windows.Dialog.DialogWindow.EmotionType.Joyful, TranslationManager.GetTranslation("tutorial.donatecraft.3"), HintResources);
        }

        private void HintResources()
        {
            ActionComplete(6, "dialog3");

            var col = _workbench.ResBox.GetComponent<BoxCollider2D>();

            UI.Windows.Dialog.DialogWindow.Close();

            // Clicks on the box collider are forwarded to the resource box's own click handler,
            // and Complete is the callback that ends the stage.
            Singleton<Tutorial>.Instance.FadeAndHintCollider(col, _workbench.ResBox.OnPointerClick, Complete, "tuthint.collectres");
        }
    }
}
