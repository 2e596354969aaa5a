/*
 * Board configuration asset: item definitions for gems, cells, cell effects and negative effects,
 * plus prefabs, combo rules and sounds. On its first call InitCaches builds ID lookup tables and a
 * combo table, and every call then runs InitPools, which registers pools for the prefabs and all
 * items once per pooler. The Get*ById lookups call InitCaches themselves, but GetGemForCombo reads
 * _combos directly, so InitCaches must run before it. The instance getters spawn from Match3Pooler
 * pools keyed by prefab instance ID.
 */
using System.Collections.Generic;
using System.Linq;
using MiriZa.Match3.Extensions;
using UnityEngine;

namespace MiriZa.Match3.Scriptable
{
	[CreateAssetMenu(menuName = "Match3/Board Settings")]
	public class BoardSettingsItem : ScriptableObject
	{
		public float CellSpacing;

		public GemItem[] Gems;
		public CellItem[] Cells;
		public CellEffectItem[] CellEffects;
		public NegativeEffectItem[] NegativeEffects;

		public Gem GemPrefab;
		public Cell CellPrefab;

		public GameObject HintPrefab;

		public CombinationToGemAccordance[] DefaultCombinationAccordance;

		[Tooltip("Override Defaults for specified gems")]
		public GemToAccordanceMapping[] GemToAccordanceMapping;

		public AudioClip FallSound;
		public AudioClip CombinationSound;
		public AudioClip WrongSwapSound;

		/// <summary>
		/// These lookups are not serialized, so they are null after the asset loads until
		/// InitCaches runs.
		/// </summary>
		[System.NonSerialized]
		private Dictionary<int, CellEffectItem> _cellEffectMap;
		[System.NonSerialized]
		private Dictionary<int, CellItem> _cellMap;
		[System.NonSerialized]
		private Dictionary<int, GemItem> _gemMap;
		[System.NonSerialized]
		private Dictionary<int, NegativeEffectItem> _negativeMap;

		[System.NonSerialized]
		private Dictionary<int, List<GemItem>> _combos;

		/// <summary>
		/// Fills the hidden Name labels for the custom inspector and flags accordances that have no
		/// gem variations.
		/// </summary>
		private void OnValidate()
		{
			foreach (var cAccordance in DefaultCombinationAccordance)
			{
				cAccordance.Name = "Combination " + cAccordance.ComboCount + (cAccordance.GemVariations.Length == 0 ? " EMPTY!!!" : string.Empty);
			}

			foreach (var mapping in this.GemToAccordanceMapping)
			{
				mapping.Name = mapping.Accordance.GemVariations.Length == 0 || mapping.Gem == null ? "NOT SET!!!" : mapping.Gem.name;
			}
		}
		
		/// <summary>
		/// Packs count and gem ID into one key; for example, count 4 with gem ID 7 gives 407.
		/// </summary>
		private int GetComboHash(GemItem gem, int count)
		{
			return count*100 + gem.Id;
		}

		public CellEffectItem GetCellEffectById(int serializedEffectId)
		{
			InitCaches();
			return _cellEffectMap.GetOrDefault(serializedEffectId);
		}

		public CellItem GetCellById(int serializedCellId)
		{
			InitCaches();
			return _cellMap.GetOrDefault(serializedCellId);
		}

		public GemItem GetGemById(int serializedGemId)
		{
			InitCaches();
			return _gemMap.GetOrDefault(serializedGemId);
		}

		public NegativeEffectItem GetNegativeById(int serialzedNegativeId)
		{
			InitCaches();
			return _negativeMap.GetOrDefault(serialzedNegativeId);
		}

		public void InitCaches()
		{
			// Once the maps exist, only InitPools runs, and it returns early after pools are
			// registered.
			if (_cellMap != null)
			{
				InitPools();
				return;
			}

			_cellMap = new Dictionary<int, CellItem>();
			foreach (var cell in Cells)
			{
				// Dictionary.Add throws on a repeated key, so IDs must be unique within each
				// array.
				_cellMap.Add(cell.Id, cell);
			}
			
			_cellEffectMap = new Dictionary<int, CellEffectItem>();
			foreach (var cellEffect in CellEffects)
			{
				_cellEffectMap.Add(cellEffect.Id, cellEffect);
			}

			_gemMap = new Dictionary<int, GemItem>();
			foreach (var gem in Gems)
			{
				_gemMap.Add(gem.Id, gem);
			}

			_negativeMap = new Dictionary<int, NegativeEffectItem>();
			foreach (var negative in NegativeEffects)
			{
				_negativeMap.Add(negative.Id, negative);
			}
			
			_combos = new Dictionary<int, List<GemItem>>();
			// Only combinable gems get combo entries.
			foreach (var gem in Gems)
			{
				if (!gem.IsCombinable)
				{
					continue;
				}
				
				// a gem's own accordance for a count takes the place of the default one
				var accordances = DefaultCombinationAccordance.Where(a => !GemToAccordanceMapping.Any(m => m.Gem == gem && m.Accordance.ComboCount == a.ComboCount))
					.Concat(GemToAccordanceMapping.Where(m => m.Gem == gem).Select(m => m.Accordance));
				// Example: defaults for counts 4 and 5 plus a mapping for this gem at count 5
				// yield the default for 4 and the mapped accordance for 5.
				foreach (var cAccordance in accordances)
				{
					var hash = GetComboHash(gem, cAccordance.ComboCount);
					foreach (var variant in cAccordance.GemVariations)
					{
						// All variations for the same gem and count go into one list, from which
						// GetGemForCombo picks at random.
						_combos.GetOrUpdate(hash, () => new List<GemItem>()).Add(variant);
					}
				}
			}
			
			InitPools();
		}

		public Gem GetGemInstance(Transform gemsRoot)
		{
			if (GemPrefab == null)
			{
				Debug.LogError("Gem prefab is not set in board settings item");
				return null;
			}

			// Uses the pool registered for GemPrefab in InitPools.
			var go = Match3Pooler.Spawn(GemPrefab.gameObject.GetInstanceID(), gemsRoot);
			return go.GetComponent<Gem>();
		}

		public Cell GetCellInstance(Transform cellsRoot)
		{
			// In the editor outside play mode, cells are instantiated directly and bypass the
			// pool.
			if (!Application.isPlaying)
			{
				var cell = Instantiate(CellPrefab, cellsRoot);
				cell.transform.localScale = Vector3.one;
				return cell.GetComponent<Cell>();
			}
			if (CellPrefab == null)
			{
				Debug.LogError("Cell prefab is not set in board settings item");
				return null;
			}
			
			var go = Match3Pooler.Spawn(CellPrefab.gameObject.GetInstanceID(), cellsRoot);
			return go.GetComponent<Cell>();
		}

		public void CreateHintInstanceAt(Vector3 position)
		{
			if (HintPrefab == null)
			{
				Debug.LogError("HintPrefab is not set in board settings item");
				return;
			}

			// The hint keeps the parent it had in the pool; only scale, position and rotation are
			// set.
			var go = Match3Pooler.Spawn(HintPrefab.GetInstanceID());
			go.transform.localScale = Vector3.one;
			go.transform.SetPositionAndRotation(position, Quaternion.identity);
		}

		private void InitPools()
		{
			// Runs once per pooler, since the flag is stored on the pooler instance.
			if (Match3Pooler.IsPoolsInstantiated)
			{
				return;
			}

			if (GemPrefab)
			{
				Match3Pooler.RegisterRuntimePool(GemPrefab.gameObject, 64, 64);
			}
			if (CellPrefab)
			{
				Match3Pooler.RegisterRuntimePool(CellPrefab.gameObject, 64, 64);
			}
			if (HintPrefab)
			{
				Match3Pooler.RegisterRuntimePool(HintPrefab.gameObject, 3, 3);
			}

			// The HashSet drops an item listed twice, so each item's InitiatePools runs once.
			var initList = new HashSet<IPoolInitiator>();
			foreach (var item in Cells)
			{
				initList.Add(item);
			}
			foreach (var item in CellEffects)
			{
				initList.Add(item);
			}
			foreach (var item in Gems)
			{
				initList.Add(item);
			}
			foreach (var item in NegativeEffects)
			{
				initList.Add(item);
			}

			// This only logs; registration still proceeds when it is called more than one second
			// after the level loads.
			if (Time.timeSinceLevelLoad > 1f)
			{
				Debug.LogError("Pool initiations should be in first frame of scene");
				Debug.LogError("run BoardSettingsItem.InitCaches() in Start()");
			}
			foreach (var item in initList)
			{
				item.InitiatePools();
			}

			Match3Pooler.IsPoolsInstantiated = true;
		}

		// for combination creation of 4+
		public GemItem GetGemForCombo(GemItem comboGem, int comboCount)
		{
			// Counts below 4 never map to a special gem.
			if (comboCount < 4)
			{
				return null;
			}

			var hash = GetComboHash(comboGem, comboCount);
			// A gem and count with no accordance return null.
			if (!_combos.ContainsKey(hash))
			{
				return null;
			}

			var variations = _combos[hash];
			// Integer Random.Range excludes the upper bound, so the index runs from 0 to Count-1.
			var rnd = Random.Range(0, variations.Count);
			return variations[rnd];
		}
	}

	/// <summary>
	/// Replaces the default accordance for one gem at the accordance's ComboCount.
	/// </summary>
	[System.Serializable]
	public class GemToAccordanceMapping
	{
		[HideInInspector]
		public string Name;	// for custom inspector
		public GemItem Gem;
		public CombinationToGemAccordance Accordance;
	}

	/// <summary>
	/// Lists the gems that may come from a combo of ComboCount gems.
	/// </summary>
	[System.Serializable]
	public class CombinationToGemAccordance
	{
		[HideInInspector]
		public string Name;	// for custom inspector
		public int ComboCount;
		public GemItem[] GemVariations;
	}
}
