/*
 * Id-keyed lookup of resource items through the shared cached database.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "DB/Resource Database")]
public class ResourcesDatabase: BasicDatabase<ResourceItem> {
}
