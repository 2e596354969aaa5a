/*
 * Id-keyed lookup of hero items through the shared cached database.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "DB/Heroes Database")]
public class HeroesDatabase : BasicDatabase<HeroItem> {
}
