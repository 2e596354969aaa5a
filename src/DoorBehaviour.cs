/*
 * Door component that turns local X offsets along the door into world points for characters,
 * taking Y from a random floor point of the parent room. The wait point adds a random spread, and
 * the wait and outer points are clamped to the room, while the inner and hide points are not.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class DoorBehaviour : MonoBehaviour
{
    public SpriteRenderer FrameFront;
    public SpriteRenderer FrameBack;
    public SpriteRenderer Back;
    public SpriteRenderer Mask;

    [Range( -2, 2f)]
    public float AreaWait;
    [Range( 0.01f, 1)]
    public float AreaWaitWidth;
    
    [Range( -2, 2f)]
    public float PointSwitcOuter;
    [Range( -2, 2f)]
    public float PointSwitchInner;
    [Range( -2, 2)]
    public float PointHide;

    private RoomBehaviour parentRoom;

    protected void OnEnable()
    {
        // Looked up on each enable so the door uses the room it sits under at that moment; while
        // it is null, points are neither adjusted nor clamped.
        parentRoom = GetComponentInParent<RoomBehaviour>();
    }

    public Vector3 GetPointWait()
    {
        // Random offset within AreaWaitWidth centred on AreaWait; AreaWait 1 with width 0.4 gives
        // an X offset between 0.8 and 1.2 along the door's local axis.
        float offset = AreaWait + Random.Range(-AreaWaitWidth / 2, AreaWaitWidth / 2);
        Vector3 pointOffset = new Vector3(offset, 0, 0);

        var localPoint = transform.TransformPoint(pointOffset);
        if (parentRoom != null)
        {
            // Only the Y of the random floor point is used, so the point keeps the door-derived X
            // and Z.
            localPoint.y = parentRoom.GetRandomPointOnFloor().y;
        }

        return parentRoom == null ? localPoint : parentRoom.ClampPosition(localPoint);
    }

    public Vector3 GetPointSwitchOuter()
    {
        var worldPoint = transform.TransformPoint(new Vector3(PointSwitcOuter, 0, 0));
        if (parentRoom != null)
        {
            worldPoint.y = parentRoom.GetRandomPointOnFloor().y;
        }

        return parentRoom == null ? worldPoint : parentRoom.ClampPosition(worldPoint);
    }
    public Vector3 GetPointSwitchInner()
    {
        var worldPoint = transform.TransformPoint(new Vector3(PointSwitchInner, 0, 0));
        if (parentRoom != null)
        {
            worldPoint.y = parentRoom.GetRandomPointOnFloor().y;
        }

        return worldPoint;
    }

    public Vector3 GetPointHide()
    {
        var worldPoint = transform.TransformPoint(new Vector3(PointHide, 0, 0));
        if (parentRoom != null)
        {
            worldPoint.y = parentRoom.GetRandomPointOnFloor().y;
        }

        return worldPoint;
    }
}
