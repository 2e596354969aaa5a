/*
 * Waypoints that drive BaseCharacter movement. Each Tick moves the character toward WorldPosition
 * and returns true while it is still travelling, false once it is there. Subclasses call the base
 * move and run their action on a tick that returns false: destroy the character, hide or unhide
 * it, change its draw order, or count down a wait. The teleport node instead fades the character
 * out, moves it, and reports done from a callback.
 */
using System;
using Characters;
using UnityEngine;


public class PathNode
{
    /// <summary>
    /// Node targets and each movement step are pinned to this z, so the character stays at one
    /// depth.
    /// </summary>
    private const float zAxisCorrection = -0.1f;

    public Vector3 WorldPosition;
    public PathNodeType Type = PathNodeType.Simple;
    public float VelocityMultiplier = 1;

    public PathNode(Vector3 world)
    {
        this.WorldPosition = world;
        WorldPosition.z = zAxisCorrection;
    }

    public bool IsSimple
    {
        get { return Type == PathNodeType.Simple; }
    }

    /// <summary>
    /// Unity's Vector3 == compares approximately, so a near match counts as arrived. If this
    /// frame's step is at least the remaining distance, the character snaps onto the target.
    /// Example: 0.3 left with speed 2, multiplier 1 and deltaTime 0.2 gives a 0.4 step, so it snaps
    /// and returns false.
    /// </summary>
    public virtual bool Tick(float speed, BaseCharacter character)
    {
        if (WorldPosition == character.transform.position)
        {
            return false;
        }
        Vector3 nextStep = WorldPosition - character.transform.position;
        Vector3 magnitude = nextStep.normalized * VelocityMultiplier * speed * Time.deltaTime;
        if (nextStep.sqrMagnitude <= magnitude.sqrMagnitude)
        {
            character.transform.position = WorldPosition;
            return false;
        }
        else
        {
            Vector3 newPosition = character.transform.position + magnitude;
            newPosition.z = zAxisCorrection;
            character.transform.position = newPosition;
            return true;
        }
    }
}

public class PathNodeDestroy : PathNode
{
    public PathNodeDestroy(Vector3 world) : base(world)
    {
        Type = PathNodeType.Destroy;
    }
    /// <summary>
    /// Destroys the character on every tick that reaches the target or finds it already there, and
    /// passes the base result through.
    /// </summary>
    public override bool Tick(float speed, BaseCharacter character)
    {
        bool result = base.Tick(speed, character);
        bool selfDestroy = !result;
        if (selfDestroy)
        {
            character.DestroyCharacter();
        }
        return result;
    }
}

public class PathNodeHide : PathNode
{
    public bool DoHide;
    public PathNodeHide(Vector3 world, bool doHide) : base(world)
    {
        Type = PathNodeType.Hide;
        DoHide = doHide;
    }

    /// <summary>
    /// Once the point is reached, DoHide picks between hiding on the garden layer and unhiding
    /// behind the room.
    /// </summary>
    public override bool Tick(float speed, BaseCharacter character)
    {
        bool result = base.Tick(speed, character);
        bool doHide = !result;
        if (doHide)
        {
            if (DoHide) { character.Hide((int) DRAW_ORDER.GARDEN); }
            else { character.Unhide((int) DRAW_ORDER.BEHIND_ROOM); }
        }
        return result;
    }
}

public class PathNodeSwitch : PathNode
{
    public int Layer;
    public PathNodeSwitch(Vector3 world, int layer) : base(world)
    {
        Type = PathNodeType.SwitchLayer;
        Layer = layer;
    }

    public override bool Tick(float speed, BaseCharacter character)
    {
        bool result = base.Tick(speed, character);
        bool doSwitch = !result;
        if (doSwitch)
        {
            character.SetDrawOrder(Layer);
        }
        return result;
    }
}

public class PathNodeTeleport : PathNode
{
    private int _layer;
    private bool _hideAfterTeleport;
    private bool _isTeleporting;
    private bool _isFinishedTeleporting;

    public PathNodeTeleport(Vector3 world, bool hideAfterTeleport = true) : base(world)
    {
        Type = PathNodeType.Teleport;
        _hideAfterTeleport = hideAfterTeleport;
        _layer = (int)DRAW_ORDER.GARDEN;
    }

    /// <summary>
    /// Ignores speed. The first tick starts the fade-out; later ticks return true until OnHidden or
    /// the fade-in callback sets the finished flag.
    /// </summary>
    public override bool Tick(float speed, BaseCharacter character)
    {
        if (!_isTeleporting)
        {
            _isTeleporting = true;
            character.gameObject.EaseInHide(() => OnHidden(character));
        }

        bool result = _isFinishedTeleporting == false;
        return result;
    }

    /// <summary>
    /// Keeps the character's current z rather than the node's z. When hiding, the character stays
    /// invisible on the garden layer at unit scale and finishes at once. Otherwise it is unhidden
    /// in the hall and finishes after the fade-in.
    /// </summary>
    private void OnHidden(BaseCharacter character)
    {
        float z = character.transform.position.z;
        character.transform.position = new Vector3(WorldPosition.x, WorldPosition.y, z);

        if (_hideAfterTeleport)
        {
            character.SetDrawOrder(_layer);
            character.Hide((int)DRAW_ORDER.GARDEN);
            character.transform.localScale = Vector3.one;
            _isFinishedTeleporting = true;
        }
        else
        {
            character.Unhide((int)DRAW_ORDER.WORKER_IN_HALL);
            character.gameObject.EaseOutShow(() => _isFinishedTeleporting = true);
        }
    }
}

public class PathNodeWait : PathNode
{
    public float WaitTime;
    public PathNodeWait(Vector3 world, float waitTime) : base(world)
    {
        Type = PathNodeType.Wait;
        WaitTime = waitTime;
    }

    /// <summary>
    /// The timer only runs after arrival and is decremented in place, clamped at 0, so it consumes
    /// the node's WaitTime. With WaitTime 1.5 at a steady 60 frames per second it lasts about 90
    /// ticks.
    /// </summary>
    public override bool Tick(float speed, BaseCharacter character)
    {
        bool result = base.Tick(speed, character);
        if (result) { return true; }
        WaitTime = Mathf.Max(0, WaitTime - Time.deltaTime);
        return WaitTime > 0;
    }
}
