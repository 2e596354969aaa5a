/*
 * Guides the player on the map through running the one remaining mission, opening its reward chest
 * and heading back to the palace. StartStage hints the mission marker and destroys every other
 * mission object on the map. The window event handlers then drive the flow. The mission window
 * gets a start-button hint, and pressing it launches a coroutine that polls for mission
 * completion; dialogs then lead to a hinted chest click. Closing the chest window locks
 * interactions again and runs further dialogs, ending with a hinted palace button that completes
 * the stage. Actions 1 to 9 are reported along the way.
 */
using ExEvent;
using UI.Windows.Dialog;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tutorial.Stages
{
    public class FirstMissionFinishStage : BaseStage
    {
        private TutorialMissionMarker _missionMarker;
        private TutorialButtonMarker _missionCloseMarker;
        private TutorialButtonMarker _missionStartMarker;
        private TutorialButtonMarker _gotoPalace;

        public override GameState Scene { get { return GameState.MapScene; } }

        public override void ConditionsChecks()
        {
            TutorialUtils.AssertLevelAndExp(2);

            _missionMarker = MapController.Instance.Find<TutorialMissionMarker>("Mission1");
            TutorialUtils.Assert("_missionMarker != null", _missionMarker);

            _missionCloseMarker = MissionWindow.Instance.Find<TutorialButtonMarker>("CloseQuest");
            TutorialUtils.Assert("_missionCloseMarker != null", _missionCloseMarker);

            _missionStartMarker = MissionWindow.Instance.Find<TutorialButtonMarker>("StartQuest");
            TutorialUtils.Assert("_missionStartMarker != null", _missionStartMarker);

            _gotoPalace = MainMapWindow.Instance.Find<TutorialButtonMarker>("PalaceButton");
            TutorialUtils.Assert("_gotoPalace != null", _gotoPalace);

            // The mission is found through the marker's group resource id, and it must exist and
            // be playable before the stage starts.
            var group = _missionMarker.GetComponent<MapMission>().GetGroupResource();
            var mission = Missions.GetByResourceId(group.ResourceId);

            TutorialUtils.Assert("mission is available", mission != null && mission.IsPlayable);
            TutorialUtils.AssertEnoughHeroes(0, 1);
        }

        public override void StartStage(System.Action<int, string> onActionComplete, System.Action<bool> onComplete)
        {
            base.StartStage(onActionComplete, onComplete);

            HintFirstMission();

            // Removes every mission except the tutorial marker, so only that one remains to be
            // clicked.
            var missions = MapController.Instance.GetComponentsInChildren<MapMission>();
            foreach (var mission in missions)
            {
                if (mission.gameObject != _missionMarker.gameObject)
                {
                    Object.Destroy(mission.gameObject);
                }
            }
        }

        private void HintFirstMission()
        {
            IPointerClickHandler mission = _missionMarker.GetComponent<MapMission>();
            var col = _missionMarker.GetComponent<BoxCollider2D>();

            Singleton<Tutorial>.Instance.FadeAndHintCollider(col, mission.OnPointerClick, () =>
            {
                ActionComplete(1, "openmission");
            }, "tuthint.showinfo");
        }

        [ExEventHandler(typeof(WindowsEvents.WindowIsOpened))]
        private void OnWindowOpen(WindowsEvents.WindowIsOpened e)
        {
            // Every opening of the mission window hints its start button; pressing it reports
            // action 2 and begins waiting for the mission result.
            if (e.Type == WindowType.MissionWindow)
            {
                Button btn = _missionStartMarker.GetComponent<Button>();
                Singleton<Tutorial>.Instance.FadeAndHintButton(btn, () =>
                    {
                        ActionComplete(2, "startmission");

                        var group = _missionMarker.GetComponent<MapMission>().GetGroupResource();

                        // Runs as a UniRx micro coroutine, advanced by MainThreadDispatcher on
                        // each update.
                        MainThreadDispatcher.StartUpdateMicroCoroutine(WaitForChest(group));
                    }, "tuthint.startmission");
            }

            // Unity's overloaded null check becomes true once the marker is destroyed, so a later
            // chest window skips the destroy.
            if (e.Type == WindowType.ChestOpenWindow && _missionMarker != null)
            {
                GameObject.Destroy(_missionMarker.gameObject);
            }
        }

        private System.Collections.IEnumerator WaitForChest(MissionGroupItem mission)
        {
            // Each pass yields 20 times before checking: life runs from 20 down to 1, and the
            // post-decrement test fails at 0.
            while (true)
            {
                {
                    var life = 20;

                    while (life-- > 0)
                    {
                        yield return null;
                    }
                }

                // Completion is read again from Missions on each pass, using the resource id of
                // the group captured at the start.
                var data = Missions.GetByResourceId(mission.ResourceId);
                if (data.IsCompleted)
                {
                    break;
                }
            }

            DobrinyaPhrase1();
        }

        private void DobrinyaPhrase1()
        {
            DialogWindow.Show(DialogWindow.CharacterType.Dobrinya, DialogWindow.EmotionType.Angry, TranslationManager.GetTranslation("tutorial.firstquestfinish.1"), DobrinyaPhrase2);
        }

        private void DobrinyaPhrase2()
        {
            ActionComplete(3, "dialog1");

            DialogWindow.Show(DialogWindow.CharacterType.Dobrinya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquestfinish.2"), () =>
            {
                ActionComplete(4, "dialog2");
                DialogWindow.Close();

                HintChest();
            });
        }

        private void HintChest()
        {
            // Reuses the mission marker's collider and click handler for the chest step.
            IPointerClickHandler mission = _missionMarker.GetComponent<MapMission>();
            var col = _missionMarker.GetComponent<BoxCollider2D>();
            Singleton<Tutorial>.Instance.FadeAndHintCollider(col, mission.OnPointerClick, () =>
            {
                ActionComplete(5, "openchest");

                // Unlocked after the chest click; OnWindowClosed locks interactions again when the
                // chest window closes, before the remaining dialogs.
                Singleton<Tutorial>.Instance.UnlockInteractions();
            }, "tuthint.collectchest");
        }

        [ExEventHandler(typeof(WindowsEvents.WindowIsClosed))]
        private void OnWindowClosed(WindowsEvents.WindowIsClosed e)
        {
            // Closing the chest window leads to action 6 and the last three dialogs.
            if (e.Type == WindowType.ChestOpenWindow)
            {
                Singleton<Tutorial>.Instance.LockInteractions();

                DobrinyaPhrase3();
            }
        }

        private void DobrinyaPhrase3()
        {
            ActionComplete(6, "closechest");
            DialogWindow.Show(DialogWindow.CharacterType.Dobrinya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquestfinish.3"), DobrinyaPhrase4);
        }

        private void DobrinyaPhrase4()
        {
            ActionComplete(7, "dialog3");
            DialogWindow.Show(DialogWindow.CharacterType.Dobrinya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquestfinish.4"), DobrinyaPhrase5);
        }

        private void DobrinyaPhrase5()
        {
            ActionComplete(8, "dialog4");

            DialogWindow.Show(DialogWindow.CharacterType.Dobrinya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquestfinish.5"), HintPalace);
        }

        private void HintPalace()
        {
            ActionComplete(9, "dialog5");

            DialogWindow.Close();

            var btn = _gotoPalace.GetComponent<Button>();
            // Pressing the palace button ends the stage.
            Singleton<Tutorial>.Instance.FadeAndHintButton(btn, Complete, "tuthint.gotopalace");
        }
    }
}
