/*
 * Cell effect asset holding a level ID, a sprite, a chained next effect and an explosion prefab.
 * It registers a pool for that prefab on request and spawns explosions from it, passing itself to
 * Setup.
 */
using MiriZa.Match3;
using UnityEngine;

namespace MiriZa.Match3.Scriptable
{
	[CreateAssetMenu(menuName = "Match3/Cell Effect")]
	public class CellEffectItem : ScriptableObject, IPoolInitiator
	{
		[Tooltip("For unified serialization of levels")]
		public int Id;

		public CellEffectItem NextEffect;

		[Tooltip("For game board")]
		public Sprite Sprite;

		[Tooltip("Explosion prefab, created during gem disappearing, necessary")]
		public ICellEffectExplosion ExplosionPrefab;

		public bool Random90DegreeRotation = true;
		[Tooltip("Inner gem disappearing (Busy 1/2/3)")]
		public bool IsDestroyableByInnerGem = true;
		public int ExplosionCacheSize = 10;

		public ICellEffectExplosion SpawnExplosionPrefab(Transform parent)
		{
			// Needs InitiatePools to have run first, since Spawn returns null for an unregistered
			// prefab.
			var explosion = Match3Pooler.Spawn(ExplosionPrefab.gameObject.GetInstanceID(), parent).GetComponent<ICellEffectExplosion>();
			explosion.Setup(this);
			return explosion;
		}
		
		public void InitiatePools()
		{
			Match3Pooler.RegisterRuntimePool(ExplosionPrefab.gameObject, ExplosionCacheSize, ExplosionCacheSize);
		}
	}

	/// <summary>
	/// Base for explosion components; Setup receives the effect that spawned them.
	/// </summary>
	public abstract class ICellEffectExplosion : MonoBehaviour
	{
		public abstract void Setup(CellEffectItem effect);
	}
}
