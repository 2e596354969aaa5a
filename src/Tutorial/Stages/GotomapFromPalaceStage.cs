/*
 * Palace tutorial step that shows two dialogs, reporting actions 1 and 2, then hints the main
 * palace window's map button and completes when it is pressed. ConditionsChecks must find that
 * button first, because the final hint uses it directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tutorial.Stages
{
    public class GotomapFromPalaceStage: BaseStage
    {
        private TutorialButtonMarker _mapButton;

        public override GameState Scene { get { return GameState.PalaceScene; } }
        public GotomapFromPalaceStage()
        {
        }

        public override void ConditionsChecks()
        {
            TutorialUtils.AssertLevelAndExp(2);

            _mapButton = MainPalaceWindow.Instance.Find<TutorialButtonMarker>("MapButton");
            TutorialUtils.Assert("_mapButton != null", _mapButton);
        }

        public override void StartStage(System.Action<int, string> onActionComplete, System.Action<bool> onComplete)
        {
            base.StartStage(onActionComplete, onComplete);

            IlyaPhraze1();
        }

        private void IlyaPhraze1()
        {
            UI.Windows.Dialog.DialogWindow.Show(UI.Windows.Dialog.DialogWindow.CharacterType.Ilya, UI.Windows.Dialog.DialogWindow.EmotionType.Normal, TranslationManager.GetTranslation("tutorial.gotomap.1"), IlyaPhraze2);
        }

        private void IlyaPhraze2()
        {
            ActionComplete(1, "dialog1");

            UI.Windows.Dialog.DialogWindow.Show(UI.Windows.Dialog.DialogWindow.CharacterType.Ilya, UI.Windows.Dialog.DialogWindow.EmotionType.Joyful, TranslationManager.GetTranslation("tutorial.gotomap.2"), () =>
            {
                ActionComplete(2, "dialog2");

                UI.Windows.Dialog.DialogWindow.Close();

                // The marker's Button component is the hint target, and Complete runs once it is
                // pressed.
                Singleton<Tutorial>.Instance.FadeAndHintButton(_mapButton.GetComponent<Button>(), Complete, "tuthint.gotomap");
            });
        }
    }
}
