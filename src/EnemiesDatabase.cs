/*
 * Id-keyed lookup of enemy items through the shared cached database.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "DB/Enemies Database")]
public class EnemiesDatabase : BasicDatabase<EnemyItem> {
}
