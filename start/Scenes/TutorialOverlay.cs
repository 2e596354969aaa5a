using TMPro;
using UI.Windows.Dialog;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // What a scene with tutorial stages holds: the dialog window (its characters, text and DialogNextButton) among the
    // scene's windows, and over everything the tutorial with its blocker panel, its fog and its arrow with the hint text
    // (HintText); the player taps the copy the tutorial lays over the hinted button (buttonCopy).
    public static class TutorialOverlay
    {
        public static void Build(Transform ui)
        {
            Dialog(ui);
            var tutorial = Kit.Obj("Tutorial", Kit.Canvas("TutorialCanvas"), typeof(Tutorial.Tutorial)).transform;
            tutorial.GetComponent<Tutorial.Tutorial>().Set("_interactionsBlockerPanel", Kit.Obj("InteractionsBlocker", tutorial, typeof(Image)));
            var fog = Kit.Obj("Fog", tutorial, typeof(Image), typeof(Tutorial.FogHelper));
            fog.GetComponent<Image>().material = (Material)Kit.Placeholder(typeof(Material), "Fog");
            fog.SetActive(false);
            var arrow = Kit.Obj("Arrow", tutorial, typeof(Tutorial.Stages.ArrowHelper));
            Kit.Add<Image>(arrow.transform, "ArrowImage");
            Kit.Add<TextMeshProUGUI>(arrow.transform, "HintText");
            arrow.SetActive(false);
        }

        // Stays active when closed (slid away), so the characters it instantiates wake up at once.
        static void Dialog(Transform ui)
        {
            var window = Kit.Window<DialogWindow>("DialogWindow", ui);
            window.WindowType = WindowType.DialogWindow;
            window.IsActiveAfterClose = true;
            var root = window.transform;
            window.Set("_characterRoot", Kit.Obj("CharacterRoot", root).transform);
            window.Set("_characters", new[] { Character("Svyatozar"), Character("Dobrinya"), Character("Ilya"), Character("Varvara") });
            window.Set("_nextButton", Kit.Add<Button>(root, "DialogNextButton"));
            window.Set("_dialogText", Kit.Add<TextMeshProUGUI>(root, "DialogText"));
        }

        // A character's portrait: the child image shows the emotion's sprite.
        static DialogCharacter Character(string name)
        {
            var character = Kit.Prefab(name, typeof(RectTransform), typeof(Image), typeof(DialogCharacter)).GetComponent<DialogCharacter>();
            Kit.Add<Image>(character.transform, name + "Emotion");
            return character.Fill();
        }
    }
}
