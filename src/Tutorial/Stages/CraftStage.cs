/*
 * Runs a palace tutorial step that has the player queue three crafts from the first recipe slot of
 * the single repaired workbench. ConditionsChecks caches the workbench, its room cell and the slot
 * button, and it requires at least three units of one resource. Three chained dialogs then lead to
 * a zoom that waits for the workbench window if it is closed. HintCraft subscribes to the
 * workbench's data. Each update either re-hints the recipe slot or, once the queue holds three
 * entries, completes the stage. Dispose removes that subscription.
 */
using System.Linq;
using ExEvent;
using LastHero.Network.Data;
using UnityEngine;
using UniRx;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tutorial.Stages
{
    public class CraftStage: BaseStage
    {
        //WB
        private WorkbenchBehaviour _workbench;
        private IVector2 _roomCell;
        /// <summary>
        /// Makes WindowOpened react only to the workbench window opened after the zoom, and only
        /// once.
        /// </summary>
        private bool _waitingForWBWindow;
        private BasicButtonBehaviour _firstSlot;

        /// <summary>
        /// Kept so Dispose can remove the listener registered in HintCraft.
        /// </summary>
        private Utility.ValueDelegate<WorkbenchData> _workbenchObserver;

        public override GameState Scene { get { return GameState.PalaceScene; } }
        public CraftStage()
        {
        }

        public override void ConditionsChecks()
        {
            TutorialUtils.AssertLevelAndExp(2);
            TutorialUtils.AssertRooms(1);

            var workbenches = Singleton<PalaceBehaviour>.Instance.GetComponentsInChildren<WorkbenchBehaviour>().ToList();
            var repaired = workbenches.Where(wb => wb.WbData.isRepaired).ToList();

            TutorialUtils.Assert("workbenches == 1", repaired.Count == 1);

            var marker = WorkbenchWindow.Instance.Find<TutorialButtonMarker>("recipeslot1");
            TutorialUtils.Assert("Recipe slot != null", marker);
            _firstSlot = marker.GetComponent<BasicButtonBehaviour>();

            // The resource is looked up by a hard-coded id; the assertion below requires a count
            // of at least 3.
            var wheatCount = Wallet.GetResourceCount("229b2ecc-e773-d1d4-698b-de7458f421f1");

            TutorialUtils.Assert("wheat >= 3", wheatCount >= 3);
            
            _roomCell = repaired[0].GetComponentInParent<RoomBehaviour>().Data.position;
            _workbench = repaired[0];
        }

        public override void StartStage(System.Action<int, string> onActionComplete, System.Action<bool> onComplete)
        {
            base.StartStage(onActionComplete, onComplete);

            IlyaPhraze1();
        }

        private void IlyaPhraze1()
        {
            UI.Windows.Dialog.DialogWindow.Show(UI.Windows.Dialog.DialogWindow.CharacterType.Ilya, UI.Windows.Dialog.DialogWindow.EmotionType.Joyful, TranslationManager.GetTranslation("tutorial.craft.1"), IlyaPhraze2);
        }

        private void IlyaPhraze2()
        {
            ActionComplete(1, "dialog1");
            UI.Windows.Dialog.DialogWindow.Show(UI.Windows.Dialog.DialogWindow.CharacterType.Ilya, UI.Windows.Dialog.DialogWindow.EmotionType.Joyful, TranslationManager.GetTranslation("tutorial.craft.2"), IlyaPhraze3);
        }

        private void IlyaPhraze3()
        {
            ActionComplete(2, "dialog2");

            UI.Windows.Dialog.DialogWindow.Show(UI.Windows.Dialog.DialogWindow.CharacterType.Ilya, UI.Windows.Dialog.DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.craft.3"), ZoomToWorkbench);
        }

        private void ZoomToWorkbench()
        {
            ActionComplete(3, "dialog3");

            UI.Windows.Dialog.DialogWindow.Close();

            // The slot is active in the hierarchy only while the workbench window is open; then
            // hinting starts at once, otherwise WindowOpened starts it after the zoom.
            if (_firstSlot.gameObject.activeInHierarchy)
            {
                HintCraft();
            }
            else
            {
                _waitingForWBWindow = true;

                var point = PalaceBehaviour.CellToPosition(_roomCell);
                NavigationEvents.IntentZoomToPoint.CallAsync(point, AnchorType.BiggerThanOneRoom);
            }
        }

        [ExEvent.ExEventHandler(typeof(WindowsEvents.WindowIsOpened))]
        private void WindowOpened(WindowsEvents.WindowIsOpened e)
        {
            if (_waitingForWBWindow && e.Type == WindowType.WorkbenchWindow)
            {
                _waitingForWBWindow = false;
                HintCraft();
            }
        }

        private void HintCraft()
        {
            _workbenchObserver = WorkbenchesStorage.ObserveWorkbench(_workbench.Id);
            // The Tutorial singleton is passed as the listener owner; Dispose uses the same owner
            // and method to remove it.
            _workbenchObserver.AddListener(Singleton<Tutorial>.Instance, CraftSlotEnqueued);
        }

        private void CraftSlotEnqueued(WorkbenchData data)
        {
            // Each update with fewer than three queued entries re-issues the slot hint; at three
            // the stage completes.
            if (data.queue.Count < 3)
            {
                Singleton<Tutorial>.Instance.FadeAndHintButton(_firstSlot, () =>
                {
                    // Computed when the button is pressed, from this update's data. With an empty
                    // queue, slot is 1 and the action is 4, craft1; with two entries, it is 3 and
                    // action 6, craft3.
                    var slot = data.queue.Count + 1;
                    ActionComplete(3 + slot, "craft" + slot);
                }, "tuthint.pressforcraft");
            }
            else
            {
                Complete();
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // The observer exists only if HintCraft ran, so a stage disposed before reaching the
            // workbench skips removal.
            if (_workbenchObserver != null)
            {
                _workbenchObserver.RemoveListener(Singleton<Tutorial>.Instance, CraftSlotEnqueued);
            }
            _workbenchObserver = null;
        }
    }
}
