/*
 * Takes the player through the warcamp scene. Four Dobrinya lines come first. If no warcamp part
 * is owned, the player buys one in the warcamp shop and closes it; if one part is already owned,
 * that step is skipped. Then the player opens the heroes shop, buys a hero, closes the shop, hears
 * two more lines, and is hinted to the map button, whose click completes the stage. Control passes
 * between dialog callbacks, hint callbacks and the window open and close handlers. When a shop
 * opens, a polling coroutine waits until its first slot is fully scaled before hinting that slot's
 * buy button.
 */
using System;
using System.Collections;
using ExEvent;
using ModestTree;
using UI;
using UI.Windows.Dialog;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial.Stages
{
  public class WarcampStage : BaseStage
  {
    #region Инжектимые компоненты

    private TutorialButtonMarker _heroesMarker;
    private TutorialButtonMarker _warcampMarker;
    private TutorialButtonMarker _heroCloseButton;
    private TutorialButtonMarker _warcampCloseButton;
    private TutorialButtonMarker _gotoMap;
        
    #endregion

    #region Состояния

    /// <summary>
    /// Becomes true only in DobrinyaPhrase6. The dialog close in DobrinyaPhrase4's callback happens
    /// while it is still false, so that close does not start the map hint; only the close after the
    /// sixth line does.
    /// </summary>
    private bool _finalDialog;

    /// <summary>
    /// True when exactly one warcamp part exists. In that case the stage skips the warcamp shop and
    /// goes straight to the heroes shop.
    /// </summary>
    private bool _fistmanBought;

    #endregion

    public override GameState Scene
    {
      get { return GameState.WarcampScene; }
    }

    public override void ConditionsChecks()
    {
      TutorialUtils.AssertLevelAndExp(2, false);

      // Find includes inactive children by default, so these close buttons are looked up even if
      // their windows are not showing yet.
      _heroCloseButton = WarcampUnitShopWindow.Instance.Find<TutorialButtonMarker>("CloseButton");
      TutorialUtils.Assert("_heroCloseButton != null", _heroCloseButton);

      _warcampCloseButton = WarcampShopWindow.Instance.Find<TutorialButtonMarker>("CloseButton");
      TutorialUtils.Assert("_warcampCloseButton != null", _warcampCloseButton);

      _heroesMarker = WarcampUI.Instance.Find<TutorialButtonMarker>("HeroesShopButton");
      TutorialUtils.Assert("_heroesMarker != null", _heroesMarker);

      _warcampMarker = WarcampUI.Instance.Find<TutorialButtonMarker>("WarcampShopButton");
      TutorialUtils.Assert("_warcampMarker != null", _warcampMarker);

      _gotoMap = WarcampUI.Instance.Find<TutorialButtonMarker>("MapButton");
      TutorialUtils.Assert("_gotoMap != null", _gotoMap);

      // The part count must be 0 or 1. With 0 the player is sent to the warcamp shop; with 1 the
      // next line sets _fistmanBought and the shop is skipped.
      TutorialUtils.Assert("warcampPartscount < 2", Warcamp.GetPartsCount() < 2);
      _fistmanBought = Warcamp.GetPartsCount() == 1;
    }

    public override void StartStage(Action<int, string> onActionComplete, Action<bool> onComplete)
    {
      base.StartStage(onActionComplete, onComplete);
      DobrinyaPhrase1();
    }

    #region Методы стадии

    private void DobrinyaPhrase1()
    {
      DialogWindow.Show(
        DialogWindow.CharacterType.Dobrinya,
        DialogWindow.EmotionType.Joyful,
        TranslationManager.GetTranslation("tutorial.warcamp.1"),
        DobrinyaPhrase2);
    }

    private void DobrinyaPhrase2()
    {
      ActionComplete(1, "dialog1");

      DialogWindow.Show(
        DialogWindow.CharacterType.Dobrinya,
        DialogWindow.EmotionType.Normal,
        TranslationManager.GetTranslation("tutorial.warcamp.2"),
        DobrinyaPhrase3);
    }

    private void DobrinyaPhrase3()
    {
      ActionComplete(2, "dialog2");

      DialogWindow.Show(
        DialogWindow.CharacterType.Dobrinya,
        DialogWindow.EmotionType.Joyful,
        TranslationManager.GetTranslation("tutorial.warcamp.3"),
        DobrinyaPhrase4);
    }

    private void DobrinyaPhrase4()
    {
      ActionComplete(3, "dialog3");

      DialogWindow.Show(
        DialogWindow.CharacterType.Dobrinya,
        DialogWindow.EmotionType.Normal,
        TranslationManager.GetTranslation("tutorial.warcamp.4"),
        () =>
        {
          ActionComplete(4, "dialog4");
          DialogWindow.Close();

          // Both branches come back together: closing the warcamp shop also leads to
          // HintHeroesWindow, through OnWindowClosed.
          if (_fistmanBought)
          {
            HintHeroesWindow();
          }
          else
          {
            HintWarcampWindow();
          }
        });
    }

    private void HintWarcampWindow()
    {
      // The flow does not continue from this callback. It continues when the WarcampShop window
      // opens and OnWindowOpen starts polling for its first slot.
      Tutorial.Instance.FadeAndHintButton(_warcampMarker.GetComponent<Button>(),
        () =>
        {
        },
        "tuthint.openwarcampshop");
    }

    [ExEventHandler(typeof(WindowsEvents.WindowIsOpened))]
    private void OnWindowOpen(WindowsEvents.WindowIsOpened e)
    {
      // The unit shop is polled by a Unity coroutine hosted on Tutorial.Instance, and the warcamp
      // shop by a UniRx update micro coroutine. Each ends by hinting the first slot's buy button.
      if (e.Type == WindowType.WarcampUnitShop)
        Tutorial.Instance.StartCoroutine(WaitForHeroWindow());

      if (e.Type == WindowType.WarcampShop)
        MainThreadDispatcher.StartUpdateMicroCoroutine(WaitForWarcampWindow());
    }

    [ExEventHandler(typeof(WindowsEvents.WindowIsClosed))]
    private void OnWindowClosed(WindowsEvents.WindowIsClosed e)
    {
      // Closing the unit shop leads to the fifth and sixth lines. Closing the warcamp shop leads
      // to the heroes hint, which completes the path that starts with no parts.
      if (e.Type == WindowType.WarcampUnitShop)
        DobrinyaPhrase5();
      if (e.Type == WindowType.WarcampShop)
        HintHeroesWindow();
      // DobrinyaPhrase6's callback closes the dialog, and that close is the one this check lets
      // through to HintMap.
      if (e.Type == WindowType.DialogWindow && _finalDialog)
        HintMap();
    }

    private IEnumerator WaitForWarcampWindow()
    {
      Transform firstSlot;
      while (true)
      {
        // Each pass skips ten yields before looking at the slot list again.
        for (var i = 0; i < 10; i++) yield return null;

        // An empty list means the slots have not been created yet, so polling continues.
        if (WarcampShopWindow.Instance.ScrollRoot.childCount == 0) continue;
        
        firstSlot = WarcampShopWindow.Instance.ScrollRoot.GetChild(0);
        
        // The loop exits only once the first slot's x scale is 1 within float tolerance. A slot at
        // scale 0.6, for example, is checked again on the next pass.
        if (Mathf.Approximately(firstSlot.transform.localScale.x, 1)) break;
      }
      HintFirstWarcampPart(firstSlot);
    }

    private void HintFirstWarcampPart(Component slot)
    {
      // Hints the first Button found in the slot's hierarchy.
      var slotBuyButton = slot.GetComponentInChildren<Button>();
      Tutorial.Instance.FadeAndHintButton(slotBuyButton,
        HintWarcampWindowCloseButton,
        "tuthint.buywarcamp");
    }
    
    private void HintWarcampWindowCloseButton()
    {
      var warcampCloseButton = _warcampCloseButton.GetComponentInChildren<Button>();
      Tutorial.Instance.FadeAndHintButton(warcampCloseButton,
        () =>
        {
        },
        "tuthint.close");
    }

    private void HintHeroesWindow()
    {
      var heroesButton = _heroesMarker.GetComponent<Button>();
      Tutorial.Instance.FadeAndHintButton(heroesButton,
        () =>
        {
          // Action 5 is sent only after the copied heroes button has been clicked and the click
          // has been forwarded to the real button.
          ActionComplete(5, "openherowindow");
        },
        "tuthint.openheroesshop");
    }

    private IEnumerator WaitForHeroWindow()
    {
      Transform firstSlot;
      while (true)
      {
        // The unit shop is checked every 0.2 seconds instead of every few frames.
        yield return new WaitForSeconds(0.2f);
        
        if (WarcampUnitShopWindow.Instance.ScrollRoot.childCount == 0) continue;

        firstSlot = WarcampUnitShopWindow.Instance.ScrollRoot.GetChild(0);
        
        if (Mathf.Approximately(firstSlot.transform.localScale.x, 1)) break;
      }
      HintFirstUnit(firstSlot);
    }
    
    private void HintFirstUnit(Component slot)
    {
      var slotBuyButton = slot.GetComponentInChildren<Button>();
      Tutorial.Instance.FadeAndHintButton(slotBuyButton,
        HintHeroWindowCloseButton,
        "tuthint.buyhero");
    }

    private void HintHeroWindowCloseButton()
    {
      // Runs as the callback of the buy-hero hint, so "buyhero" is sent after the buy button copy
      // was clicked.
      ActionComplete(6, "buyhero");
      
      var heroCloseButton = _heroCloseButton.GetComponentInChildren<Button>();
      Tutorial.Instance.FadeAndHintButton(heroCloseButton,
        () =>
        {
          ActionComplete(7, "closeherowindow");
        },
        "tuthint.close");
    }
    
    private void DobrinyaPhrase5()
    {
      DialogWindow.Show(
        DialogWindow.CharacterType.Dobrinya,
        DialogWindow.EmotionType.Normal,
        TranslationManager.GetTranslation("tutorial.warcamp.5"),
        DobrinyaPhrase6);
    }

    private void DobrinyaPhrase6()
    {
      ActionComplete(8, "dialog5");

      // Set before the last line is shown, so that the close at the end of this dialog is the one
      // that triggers HintMap.
      _finalDialog = true;
      DialogWindow.Show(
        DialogWindow.CharacterType.Dobrinya,
        DialogWindow.EmotionType.Angry,
        TranslationManager.GetTranslation("tutorial.warcamp.6"),
        () =>
        {
          ActionComplete(9, "dialog6");
          DialogWindow.Close();
        });
    }
    
    private void HintMap()
    {
      var gotoMap = _gotoMap.GetComponentInChildren<Button>();
      // Complete runs as the hint callback. Tutorial's click listener invokes the real map
      // button's onClick before calling it.
      Tutorial.Instance.FadeAndHintButton(gotoMap,
        Complete,
        "tuthint.gotomap");
    }
    
    #endregion
  }
}
