/*
 * Identifiable asset pairing a frame sprite with its room frame type.
 */
using UnityEngine;

public class FrameItem : IdentifiableScriptable
{
    public Sprite Sprite;
    public RoomFrameType frameType;
}
