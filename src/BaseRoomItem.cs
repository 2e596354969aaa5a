/*
 * Abstract priced base for room items, adding a sprite, a level and a rank that starts at one.
 */
using UnityEngine;

public abstract class BaseRoomItem : PricableItem
{
    public Sprite Sprite;
    public int Level;
    public int Rank = 1;
}
