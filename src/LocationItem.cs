/*
 * Map location asset with a display name and an index.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Map/Location")]
public class LocationItem : IdentifiableScriptable
{
    public string Name;
    public int LocationIndex;
}
