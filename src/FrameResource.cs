/*
 * Room frame resource that adds the frame type read from a FrameItem to the base id and name.
 */
using System;
using UnityEngine;

[System.Serializable]
public class FrameResource : BaseResource {

    public RoomFrameType frameType;

    public FrameResource(FrameItem frame) : base(frame) {
        frameType = frame.frameType;
    }
}
