/*
 * Drives one session round trip by taps, palace to map to warcamp and back to the palace. After
 * each load it checks which scene manager type is current and, for palace and map, which main
 * window the screen lists.
 */
using LastHero.Start;
using Xunit;

// Job 4 of the start: the shutter covers each scene switch and the new scene's manager is initialized.
public class SceneSwitchTests
{
    [Fact]
    public void NavigationButtonsGoFromPalaceToMapToWarcampAndBack()
    {
        using (var session = new Session())
        {
            session.WaitFor("PalaceScene");

            session.Game.Tap("MapButton");
            // This is checked right after the tap, before WaitFor. Session.Shows counts a scene as
            // shown only once ShutterImage is gone, so the shutter can only be seen here.
            Assert.NotNull(Game.Find("ShutterImage"));
            session.WaitFor("MapScene");
            Assert.IsType<MapSceneManager>(GameManager.CurrentSceneManager);
            Assert.Contains("[MainMapWindow]", session.ScreenLines());

            session.Game.Tap("WarcampButton");
            session.WaitFor("WarcampScene");
            Assert.IsType<WarcampSceneManager>(GameManager.CurrentSceneManager);

            session.Game.Tap("PalaceButton");
            session.WaitFor("PalaceScene");
            Assert.IsType<PalaceSceneManager>(GameManager.CurrentSceneManager);
            Assert.Contains("[MainPalaceWindow]", session.ScreenLines());
        }
    }
}
