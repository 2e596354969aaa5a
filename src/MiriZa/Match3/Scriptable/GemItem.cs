/*
 * Gem type asset: level ID, sprite and sorting order, colours, effect prefabs, sound, and the
 * flags for how the gem can be moved, combined, destroyed and activated. InitiatePools registers
 * pools for the explosion, stack and additional effect prefabs. The two Spawn methods take an
 * effect from those pools and place it at the gem inside the gem's parent. They also pass the
 * gem's grandparent to Setup and Shake, so a gem must sit two transform levels below that object.
 */
using UnityEngine;

namespace MiriZa.Match3.Scriptable
{
    [CreateAssetMenu(menuName = "Match3/Gem")]
    public class GemItem : ScriptableObject, IPoolInitiator
    {
        [Tooltip("For unified serialization of levels")]
        public int Id;
        [Tooltip("For game board")]
        public Sprite Sprite;
        public int SpriteSortingOrder;
	    [Tooltip("Just for \"Negative gems\", chaining.")]
	    public GemItem NextGem;
	    [Tooltip("Main gamma of the sprite, for explosion effects")]
	    public Color Color1;
        public Color Color2;
        [Tooltip("Explosion prefab, created during gem disappearing, necessary")]
        public IGemExplosionEffect ExplosionPrefab;
	    [Tooltip("Explosion prefab, created during gem stacking, not necessary")]
	    public IGemExplosionEffect StackPrefab;
        public AudioClip ExplosionSound;
        [Tooltip("Static effect, for magic, not necessary")]
        public IGemStaticEffect AdditionalEffectPrefab;
        
        [Tooltip("Can be destroyed with near gems")]
	    public bool IsDestroyableByNearBlow;
	    [Tooltip("Can be destroyed on bottom of the board, like crosses")]
	    public bool IsDestroyableAtBottomLine;
        public GemItemMagicType MagicType;
	    
	    [Tooltip("Can be swapped or moved")]
        public bool IsInteractable = true;
        [Tooltip("Can be destroyed in 3+ combo")]
	    public bool IsCombinable = true;
	    [Tooltip("Can be destroyed with bombs or other")]
        public bool IsDestroyableByMagic = true;

	    [Tooltip("Tap on magic to explode")]
        public bool IsMagicActivatedByClick = true;
        [Tooltip("Move magic to explode")]
        public bool IsMagicActivatedByMove = true;
        /// <summary>
        /// The explosion and stack pools both use ExplosionCacheSize; EffectCacheSize sizes only
        /// the additional effect pool.
        /// </summary>
        public int ExplosionCacheSize = 10;
        public int EffectCacheSize = 5;

        public IGemExplosionEffect SpawnExplosionPrefab(Gem gem)
	    {
		    if (ExplosionPrefab == null)
		    {
			    Debug.LogError("Explosion pool for " + name + ", explosionPrefab is null");
			    return null;
		    }
		    // The effect is parented to the gem's parent at the gem's position, while Setup takes
		    // the grandparent's position and Shake takes the grandparent itself.
		    var go = Match3Pooler.Spawn(ExplosionPrefab.gameObject.GetInstanceID(), 
			    gem.transform.parent, gem.transform.position);
		    var effect = go.GetComponent<IGemExplosionEffect>();
		    var worldCoords = gem.transform.parent.parent.position;
		    effect.Setup(this, worldCoords);
		    effect.Shake(gem.transform.parent.parent);
		    return effect;
	    }

	    public IGemExplosionEffect SpawnStackPrefab(Gem gem)
	    {
		    if (StackPrefab == null)
		    {
			    Debug.LogError("Explosion pool for " + name + ", explosionPrefab is null");
			    return null;
		    }
		    var go = Match3Pooler.Spawn(StackPrefab.gameObject.GetInstanceID(), 
			    gem.transform.parent, gem.transform.position);
		    var effect = go.GetComponent<IGemExplosionEffect>();
		    var worldCoords = gem.transform.parent.parent.position;
		    effect.Setup(this, worldCoords);
		    effect.Shake(gem.transform.parent.parent);
		    return effect;
	    }
        
        public void InitiatePools()
        {
	        // A missing explosion prefab only logs; the stack and additional effect pools are
	        // still registered.
	        if (!ExplosionPrefab)
	        {
		        Debug.LogError("Cannot create pool for " + name + ", explosionPrefab is null");
	        }
	        else
	        {
		        Match3Pooler.RegisterRuntimePool(ExplosionPrefab.gameObject, ExplosionCacheSize, ExplosionCacheSize);
	        }
	        // StackPrefab is optional, so its pool exists only when it is assigned.
	        if (StackPrefab)
	        {
		        Match3Pooler.RegisterRuntimePool(StackPrefab.gameObject, ExplosionCacheSize, ExplosionCacheSize);
	        }
            if (AdditionalEffectPrefab)
            {
            	Match3Pooler.RegisterRuntimePool(AdditionalEffectPrefab.gameObject, EffectCacheSize, EffectCacheSize);
            }
        }
    }
}
