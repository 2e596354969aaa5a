/*
 * Guides the player, at palace level 2 with only the default rooms, into the palace editor to
 * place a room. One Ilya dialog line leads to a fog hint on the editor button. From then on,
 * window events drive the stage: opening the editor window unlocks input, and closing it locks
 * input and completes the stage. ConditionsChecks fills _editorButton, which the hint needs;
 * Tutorial always runs ConditionsChecks before StartStage.
 */
using System;
using ExEvent;
using LastHero.Network.Data;
using UI;
using UI.Windows.Dialog;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Tutorial.Stages
{
  public class PlaceRoomStage : BaseStage
  {
    #region Маркеры триггерит хинт

    /// <summary>
    /// Set by ConditionsChecks and read in HintPalaceEditorButton. The assert right after the
    /// lookup guarantees it is not null when the hint uses it.
    /// </summary>
    private TutorialButtonMarker _editorButton;
   
    #endregion

    public override GameState Scene
    {
      get { return GameState.PalaceScene; }
    }

    public override void ConditionsChecks()
    {
      TutorialUtils.AssertLevel(2);
      // Zero additional rooms means the room count must equal the palace's default room count
      // exactly.
      TutorialUtils.AssertRooms(0);
      
      // Finds the marker whose Marker string is "PalaceEditorButton" among the window's children,
      // inactive ones included. A null result fails the assert below.
      _editorButton = MainPalaceWindow.Instance.Find<TutorialButtonMarker>("PalaceEditorButton");
      TutorialUtils.Assert("_editorButton != null", _editorButton);

      var rooms = PalaceBehaviour.Instance.GetComponentsInChildren<RoomBehaviour>();
      // Requires Wallet.Enough to accept an amount of 100 gold.
      TutorialUtils.Assert("currency > 100", Wallet.Enough(new CurrencyAmount(Currency.GOLD, 100)));
    }

    public override void StartStage(Action<int, string> onActionComplete, Action<bool> onComplete)
    {
      base.StartStage(onActionComplete, onComplete);
      IlyaDialog1();
    }

    #region Методы стадии

    private void IlyaDialog1()
    {
      DialogWindow.Show(
        DialogWindow.CharacterType.Ilya,
        DialogWindow.EmotionType.Joyful,
        TranslationManager.GetTranslation("tutorial.placeroom.1"),
        HintPalaceEditorButton);
    }

    private void HintPalaceEditorButton()
    {
      ActionComplete(1, "dialog1");
      DialogWindow.Close();

      var editorButton = _editorButton.GetComponent<Button>();
      // Forced placement is set before the hint, so the editor is already in that mode when the
      // copied button forwards its click to the real one.
      PalaceEditor.Instance.SetForcedToPlace();

      Tutorial.Instance.FadeAndHintButton(editorButton,
        () =>
        {
          ActionComplete(2, "openeditor");
        },
        "tuthint.palaceeditor");
    }

    [ExEventHandler(typeof(WindowsEvents.WindowIsOpened))]
    private void OnWindowOpened(WindowsEvents.WindowIsOpened e)
    {
      // Only the palace editor window matters here; every other window event is ignored.
      if (e.Type != WindowType.PalaceEditorWindow) return;
      Tutorial.Instance.UnlockInteractions();
    }

    [ExEventHandler(typeof(WindowsEvents.WindowIsClosed))]
    private void OnRoomPlaced(WindowsEvents.WindowIsClosed e)
    {
      if (e.Type != WindowType.PalaceEditorWindow) return;
      // Input stays blocked by the panel until UnlockInteractions is called, which StartTutorial
      // and CompleteTutorial both do.
      Tutorial.Instance.LockInteractions();
      Complete();
    }

    #endregion
  }
}
