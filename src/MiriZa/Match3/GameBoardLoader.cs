/*
 * Holds a selected pack and level index and, on enable (also in the editor), caches the IBoard
 * component on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MiriZa.Match3;

namespace MiriZa.Match3
{
    [ExecuteInEditMode]
    public class GameBoardLoader : MonoBehaviour
    {
        public int selectedPack;
        public int selectedLevel;
        [SerializeField] public IBoard Board;
        void OnEnable()
        {
            Board = GetComponent<IBoard>();
        }
    }
}
