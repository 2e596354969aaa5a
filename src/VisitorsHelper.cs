/*
 * Drives periodic visitor work once Visitors is loaded: a server query after the first 10 seconds
 * and then every 20, and Visitors.Tick once a second. Unscaled time keeps both timers running when
 * the time scale is changed.
 */
using LastHero.Network;
using UnityEngine;

public class VisitorsHelper : MonoBehaviour
{
    private float serverQueryTimer = 10f;
    private float tickTimer = 1f;

    private void Start()
    {
        var allHelpers = FindObjectsOfType<VisitorsHelper>();
        if (allHelpers.Length > 1)
        {
            Debug.LogError("More than 1 VisitorsHelper on scene");
        }
    }

    private void Update()
    {
        if (!Visitors.IsLoaded)
            return;
        
        serverQueryTimer -= Time.unscaledDeltaTime;
        if (serverQueryTimer < 0)
        {
            // The timer resets even when NetworkManager is not loaded, so the next attempt comes
            // 20 seconds later.
            serverQueryTimer = 20f;
            if (NetworkManager.IsLoaded)
                NetworkManager.Api.GetVisitors(null);
        }

        tickTimer -= Time.unscaledDeltaTime;
        if (tickTimer < 0)
        {
            tickTimer = 1f;
            Visitors.Tick();
        }
    }
}
