/*
 * Runs the opening tutorial stage in the palace scene as a chain of ten Svyatozar dialog lines.
 * StartStage shows the first line. Each DialogWindow.Show call is given the next phrase method as
 * its callback, so the lines run strictly in order. Each later method first reports the line
 * before it as an action, then shows its own line. The tenth line's callback closes the window and
 * completes the stage.
 */
using System;
using UI.Windows.Dialog;
using UnityEngine;

namespace Tutorial.Stages
{
  public class GreetingStage : BaseStage
  {
    public override GameState Scene
    {
      get { return GameState.PalaceScene; }
    }

    public override void ConditionsChecks()
    {
      // Needs exactly palace level 1 with CanLevelUp false. Any other state throws
      // ConditionAssetrionException, which Tutorial catches by ending the whole tutorial instead
      // of starting this stage.
      TutorialUtils.AssertLevelAndExp(1, false);
    }

    public override void StartStage(Action<int, string> onActionComplete, Action<bool> onComplete)
    {
      base.StartStage(onActionComplete, onComplete);
      // Only the first line is started here; every later line is reached through the callback of
      // the line before it.
      SvyatozarPhraze1();
    }

    #region Стадии

    private void SvyatozarPhraze1()
    {
      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar,
        DialogWindow.EmotionType.Joyful,
        TranslationManager.GetTranslation("tutorial.greetings.1"),
        SvyatozarPhraze2);
    }

    private void SvyatozarPhraze2()
    {
      ActionComplete(1, "dialog1");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar,
        DialogWindow.EmotionType.Joyful,
        TranslationManager.GetTranslation("tutorial.greetings.2"), 
        SvyatozarPhraze3);
    }

    void SvyatozarPhraze3()
    {
      ActionComplete(2, "dialog2");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar,
        DialogWindow.EmotionType.Normal,
        TranslationManager.GetTranslation("tutorial.greetings.3"),
        SvyatozarPhraze4);
    }

    private void SvyatozarPhraze4()
    {
      ActionComplete(3, "dialog3");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar, 
        DialogWindow.EmotionType.Normal, 
        TranslationManager.GetTranslation("tutorial.greetings.4"),
        SvyatozarPhraze5);
    }

    private void SvyatozarPhraze5()
    {
      ActionComplete(4, "dialog4");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar,
        DialogWindow.EmotionType.Normal, 
        TranslationManager.GetTranslation("tutorial.greetings.5"),
        SvyatozarPhraze6);
    }

    private void SvyatozarPhraze6()
    {
      ActionComplete(5, "dialog5");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar, 
        DialogWindow.EmotionType.Normal, 
        TranslationManager.GetTranslation("tutorial.greetings.6"),
        SvyatozarPhraze7);
    }

    private void SvyatozarPhraze7()
    {
      ActionComplete(6, "dialog6");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar,
        DialogWindow.EmotionType.Normal,
        TranslationManager.GetTranslation("tutorial.greetings.7"),
        SvyatozarPhraze8);
    }

    private void SvyatozarPhraze8()
    {
      ActionComplete(7, "dialog7");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar,
        DialogWindow.EmotionType.Normal,
        TranslationManager.GetTranslation("tutorial.greetings.8"),
        SvyatozarPhraze9);
    }

    private void SvyatozarPhraze9()
    {
      ActionComplete(8, "dialog8");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar,
        DialogWindow.EmotionType.Joyful,
        TranslationManager.GetTranslation("tutorial.greetings.9"),
        SvyatozarPhraze10);
    }

    private void SvyatozarPhraze10()
    {
      ActionComplete(9, "dialog9");

      DialogWindow.Show(
        DialogWindow.CharacterType.Svyatozar, 
        DialogWindow.EmotionType.Joyful,
        TranslationManager.GetTranslation("tutorial.greetings.10"),
        () =>
        {
          // The window is closed before Complete, so the last line is not left on screen when
          // Tutorial moves on to the next stage.
          DialogWindow.Close();
          Complete();
        });
    }

    #endregion
  }
}
