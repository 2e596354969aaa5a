/*
 * Asset for an effect layered on a gem, such as ice or chains as its tooltips describe. It holds
 * an ID, board and UI sprites, a link to the next, weaker effect, and flags for moving, falling
 * and destruction. It registers a pool for its explosion prefab and spawns explosions from it at a
 * gem.
 */
using UnityEngine;

namespace MiriZa.Match3.Scriptable
{
	[CreateAssetMenu(menuName = "Match3/Negative Effect")]
	public class NegativeEffectItem : ScriptableObject, IPoolInitiator
	{
		[Tooltip("For unified serialization of levels")] public int Id;

		[Tooltip("Chained effects like \"Double Ice\" -> \"Single Ice\"")]
		public NegativeEffectItem NextEffect;
		[Tooltip("For game board")]
		public Sprite Sprite;
		[Tooltip("For UI / Goals")]
		public Sprite Icon;

		[Tooltip("Explosion prefab, created during effect disappearing, necessary")]
		public INegativeDestroyEffect ExplosionPrefab;

		public AudioClip ExplosionSound;

		[Tooltip("Can gem under effect be swapped or moved")]
		public bool IsInteractable;

		[Tooltip("Can effect be destroyed by near exploded gem (ice)")]
		public bool IsDestroyableByNearGem;

		[Tooltip("Can be destroyed in 3+ combo (chains)")]
		public bool IsCombinable = true;

		[Tooltip("Can effect be destroyed with bombs or other (chains / ice)")]
		public bool IsDestroyableByMagic = true;

		[Tooltip("Can fall down")]
		public bool IsFallable = true;

		public int ExplosionCacheSize = 10;

		public void InitiatePools()
		{
			if (!ExplosionPrefab)
			{
				Debug.LogError("Cannot create pool for " + name + ", explosionPrefab is null");
			}
			else
			{
				Match3Pooler.RegisterRuntimePool(ExplosionPrefab.gameObject, ExplosionCacheSize, ExplosionCacheSize);
			}
		}

		public INegativeDestroyEffect SpawnExplosionPrefab(Gem gem)
		{
			if (ExplosionPrefab == null)
			{
				Debug.LogError("Negative effect pool is null: " + name);
				return null;
			}
			// Spawned inside the gem's parent at the gem's position, then set up from the gem's
			// NegativeData, and ExplosionSound is played through Match3SharedAudio.
			var go = Match3Pooler.Spawn(ExplosionPrefab.gameObject.GetInstanceID(), 
				gem.transform.parent, gem.transform.position);
			var effect = go.GetComponent<INegativeDestroyEffect>();
			effect.Setup(gem.NegativeData);
			Match3SharedAudio.PlaySound(ExplosionSound, 0.1f);
			return effect;
		}
	}
}
