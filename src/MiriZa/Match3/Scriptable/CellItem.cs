/*
 * Cell type asset with a level ID and sprite; a cell counts as a container only when it is neither
 * blank nor a static block.
 */
using UnityEngine;

namespace MiriZa.Match3.Scriptable
{
    [CreateAssetMenu(menuName = "Match3/Cell")]
    public class CellItem : ScriptableObject, IPoolInitiator
    {
        [Tooltip("For unified serialization of levels")]
        public int Id;
        [Tooltip("For game board")]
        public Sprite Sprite;
        [Tooltip("Transparent, fallable, empty cell, can have a decoration sprite")]
        public bool IsBlank;
        [Tooltip("NonInteractable static block, not a container")]
        public bool IsStaticBlock = true;

        public bool IsContainer
        {
	        get { return !IsBlank && !IsStaticBlock; }
        }

        /// <summary>
        /// Registers no pool and only logs a warning.
        /// </summary>
        public void InitiatePools()
        {
        	Debug.LogWarning("Initiate pool");
        }
    }
}
