/*
 * Runs the whole game against a local server and checks what the start shows when the network
 * fails. With no server, the maintenance window appears, and its button boots again once the
 * server is started. With the config service in maintenance, the same button quits instead. A
 * refusal below 500 shows a popup that can be closed, and a 401 is answered by a token refresh and
 * a second send of the request. Each test holds its Session in a using block, so the session is
 * disposed even when an assertion fails.
 */
using System.Linq;
using LastHero.Network;
using LastHero.Network.Data;
using LastHero.Start;
using UnityEngine;
using Xunit;

// Job 3 of the start: what the player sees when the server is away or refuses, and the token refreshed on a 401.
public class NetworkErrorTests
{
    [Fact]
    public void NoServerShowsMaintenanceAndItsButtonBootsAgainOnceTheServerIsUp()
    {
        // serverUp: false starts the game with the server stopped, so the very first requests fail
        // and the maintenance window is reached without any server answer.
        using (var session = new Session(serverUp: false))
        {
            Assert.True(session.WaitUntil(() => Game.Find("MaintenanceWindow") != null));
            Assert.Contains("MaintenanceText: No network connection. Check it and restart the game.", session.ScreenLines());

            // The server has to be started before the tap: the restart runs the start again, and
            // it reaches PalaceScene only if the server now answers.
            session.Server.Start();
            session.Game.Tap("RestartButton");

            session.WaitFor("PalaceScene");
            Assert.Null(Game.Find("MaintenanceWindow"));
        }
    }

    [Fact]
    public void MaintenanceOnTheConfigServiceShowsItsTextAndTheButtonQuits()
    {
        using (var session = new Session(prepare: server => server.Maintenance = true))
        {
            Assert.True(session.WaitUntil(() => Game.Find("MaintenanceWindow") != null));
            Assert.Contains("MaintenanceText: The server is under maintenance. Please come back later.", session.ScreenLines());
            session.Game.Tap("RestartButton");
            // In this case the button asks the player loop to quit rather than restart. The scene
            // is still "Begin", so the start never went past its first scene.
            Assert.True(PlayerLoop.QuitRequested);
            Assert.Equal("Begin", session.Scene);
        }
    }

    [Fact]
    public void RequestRefusedUnder500ShowsThePopup()
    {
        using (var session = new Session())
        {
            session.WaitFor("PalaceScene");

            // An unknown mission id gets a 404 from the server. That is a code below 500, so the
            // popup opens and the maintenance window stays closed, as the next asserts check.
            NetworkManager.Api.StartMission("no-such-mission", null);
            Assert.True(session.WaitUntil(() => Game.Find("PopupWindow") != null));

            var screen = session.ScreenLines();
            Assert.Contains("[PopupWindow]", screen);
            Assert.Contains("Title: Net error 404", screen);
            Assert.Null(Game.Find("MaintenanceWindow"));

            // The close tap waits until the popup's stage is Opened, with a 1 s limit, so it lands
            // on a window that has finished opening.
            Assert.True(session.Game.WaitUntil(() => PopupWindow.Instance.Stage == BaseWindow.ShowStage.Opened, 1f));
            session.Game.Tap("CloseButton");
            Assert.True(session.Game.WaitUntil(() => Game.Find("PopupWindow") == null, 1f));
        }
    }

    [Fact]
    public void ExpiredTokenIsRefreshedAndTheRequestSentAgain()
    {
        using (var session = new Session())
        {
            session.WaitFor("PalaceScene");
            // After ExpireToken the next palace request is answered with 401, as the request list
            // below shows.
            session.Server.ExpireToken();

            PalaceData palace = null;
            NetworkManager.Api.RefreshPalaceData(data => palace = data);
            Assert.True(session.WaitUntil(() => palace != null));

            // The trailing space in "/palace " and "/token/refresh " keeps out longer paths such
            // as /palace/mood. The exact order then proves a single 401, a single refresh and a
            // single repeat of the request, which succeeds.
            Assert.Equal(new[]
                {
                    "GET /lasthero/user/1.0/palace 401",
                    "POST /identity/user/1.0/token/refresh 200",
                    "GET /lasthero/user/1.0/palace 200"
                },
                session.Requests.Where(r => r.Contains("/palace ") || r.Contains("/token/refresh ")));
            // The data handed to the callback comes from the repeated request and matches the
            // account. No popup shows, because the 401 was handled without the player.
            Assert.Equal(session.Server.Account.palace.level, palace.level);
            Assert.Null(Game.Find("PopupWindow"));
        }
    }
}
