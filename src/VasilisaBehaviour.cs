/*
 * Plays a visitor in a looping fight against a punch bag. Each completed fight loop restarts the
 * bag's one-shot hit animation, and the empty Update stops the base visitor's per-frame work,
 * including drop checks.
 */
using Spine;
using UnityEngine;

public class VasilisaBehaviour : Characters.VisitorBehaviour
{
    public Characters.VasilisaPunchbagBehaviour PunchBag;

    protected override void Start()
    {
        base.Start();

        // Falls back to the first punch bag found in the scene when none is assigned.
        if (PunchBag == null)
        {
            PunchBag = FindObjectOfType<Characters.VasilisaPunchbagBehaviour>();
        }

        StartFighting();
    }

    protected override void Update()
    {
        
    }

    private void StartFighting()
    {
        Skeleton.state.SetAnimation(0, "Fight_1", true);
        PunchBag.Skeleton.state.SetAnimation(0, "animation", false);
    }
    
    /// <summary>
    /// Spine reports completion at the end of every loop, so the bag's hit restarts once per fight
    /// cycle.
    /// </summary>
    protected  override void AnimationComplete(TrackEntry trackentry) {


        if (trackentry.animation.name == "Fight_1")
        {
            PunchBag.Skeleton.state.SetAnimation(0, "animation", false);
        }

    }
}
