/*
 * Introduces the first mission on the map. After three dialogs the player is hinted to open the
 * mission marker, and the mission window's opening triggers three more dialogs. Hinted presses on
 * the window's close button and then the war camp button finish the stage. StartStage also
 * destroys every mission object other than the tutorial marker. Actions 1 to 8 are reported in
 * order as the dialogs close and the hinted buttons are pressed.
 */
using ExEvent;
using UI.Windows.Dialog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tutorial.Stages
{
    public class FirstMissionStage : BaseStage
    {
        private TutorialMissionMarker _missionMarker;
        private TutorialButtonMarker _missionCloseMarker;
        private TutorialButtonMarker _gotoWarcamp;

        public override GameState Scene { get { return GameState.MapScene; } }

        public override void ConditionsChecks()
        {
            TutorialUtils.AssertLevelAndExp(2);

            _missionMarker = MapController.Instance.Find<TutorialMissionMarker>("Mission1");
            TutorialUtils.Assert("_missionMarker != null", _missionMarker);

            _missionCloseMarker = MissionWindow.Instance.Find<TutorialButtonMarker>("CloseQuest");
            TutorialUtils.Assert("_missionCloseMarker != null", _missionCloseMarker);

            // All three markers must be present before StartStage, which later reads them without
            // further checks.
            _gotoWarcamp = MainMapWindow.Instance.Find<TutorialButtonMarker>("WarcampButton");
            TutorialUtils.Assert("_gotoWarcamp != null", _gotoWarcamp);
        }

        public override void StartStage(System.Action<int, string> onActionComplete, System.Action<bool> onComplete)
        {
            base.StartStage(onActionComplete, onComplete);
            IlyaPhrase1();
            // Only the tutorial mission is left on the map, so the hinted marker is the only
            // mission that can be opened.
            var missions = MapController.Instance.GetComponentsInChildren<MapMission>();
            foreach (var mission in missions)
            {
                if (mission.gameObject != _missionMarker.gameObject)
                {
                    Object.Destroy(mission.gameObject);
                }
            }
        }

        private void IlyaPhrase1()
        {
            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Angry, TranslationManager.GetTranslation("tutorial.firstquest.1"), IlyaPhrase2);
        }

        private void IlyaPhrase2()
        {
            ActionComplete(1, "dialog1");
            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquest.2"), IlyaPhrase3);
        }

        private void IlyaPhrase3()
        {
            ActionComplete(2, "dialog2");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquest.3"), () =>
            {
                ActionComplete(3, "dialog3");

                DialogWindow.Close();

                IPointerClickHandler mission = _missionMarker.GetComponent<MapMission>();
                var col = _missionMarker.GetComponent<BoxCollider2D>();
                // Clicks on the marker's collider are forwarded to the mission's own click
                // handler; the dialogs continue from OnWindowOpen, not from this callback.
                Singleton<Tutorial>.Instance.FadeAndHintCollider(col, mission.OnPointerClick, () =>
                {
                    ActionComplete(4, "openmission");
                }, "tuthint.showinfo");
            });
        }

        [ExEventHandler(typeof(WindowsEvents.WindowIsOpened))]
        private void OnWindowOpen(WindowsEvents.WindowIsOpened e)
        {
            // Fires on every mission window opening and starts the dialog chain that reports
            // actions 5 to 7.
            if (e.Type == WindowType.MissionWindow)
            {
                IlyaPhrase4();
            }
        }

        private void IlyaPhrase4()
        {
            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquest.4"), IlyaPhrase5);
        }

        private void IlyaPhrase5()
        {
            ActionComplete(5, "dialog4");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquest.5"), IlyaPhrase6);
        }

        private void IlyaPhrase6()
        {
            ActionComplete(6, "dialog5");

            DialogWindow.Show(DialogWindow.CharacterType.Ilya, DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.firstquest.6"), () =>
            {
                ActionComplete(7, "dialog6");
                DialogWindow.Close();
                Button btn = _missionCloseMarker.GetComponent<Button>();
                // Pressing the close button calls HintWarcamp, which reports action 8 and moves
                // the hint to the war camp button.
                Singleton<Tutorial>.Instance.FadeAndHintButton(btn, HintWarcamp, "tuthint.close");
            });
        }

        private void HintWarcamp()
        {
            ActionComplete(8, "closemission");

            Button btn = _gotoWarcamp.GetComponent<Button>();
            // Pressing the war camp button completes the stage.
            Singleton<Tutorial>.Instance.FadeAndHintButton(btn, Complete, "tuthint.gotowarcamp");
        }
    }
}
