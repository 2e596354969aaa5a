using MiriZa.Match3.LevelConfiguration;
using MiriZa.Match3.Scriptable;
using UnityEngine;

namespace MiriZa.Match3
{
    /// <summary>
    /// One cell of the game board (the BoardSettingsItem.CellPrefab).
    /// Shows the cell sprite and its cell effect ("Busy" layers), keeps the negative effect
    /// that is put on the gem created in this cell, and knows the level config values of the cell.
    /// </summary>
    public class Cell : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _sr;

        [SerializeField]
        private SpriteRenderer _effectSr;

        [SerializeField]
        private int _x;

        [SerializeField]
        private int _y;

        [SerializeField]
        private bool _isSpawnCell;

        [SerializeField]
        private bool _isBottomCell;

        private int _gemId;
        private CellEffectItem _effect;
        private NegativeEffectItem _negative;

        public int x
        {
            get { return _x; }
        }

        public int y
        {
            get { return _y; }
        }

        public CellItem Data { get; private set; }

        /// <summary>
        /// Gems appear here and fall down from it
        /// </summary>
        public bool IsSpawnCell
        {
            get { return _isSpawnCell; }
        }

        public bool IsBottomCell
        {
            get { return _isBottomCell; }
        }

        #region Level serialization

        public int SerializedCellId
        {
            get { return Data == null ? 0 : Data.Id; }
        }

        public int SerializedCellEffectId
        {
            get { return _effect == null ? 0 : _effect.Id; }
        }

        public int SerializedNegativeId
        {
            get { return _negative == null ? 0 : _negative.Id; }
        }

        public int SerializedGemId
        {
            get { return _gemId; }
        }

        #endregion

        /// <summary>
        /// Set cell type and level settings (info can be null for a default cell)
        /// </summary>
        public Cell Setup(CellItem data, CellInfo info)
        {
            Data = data;
            _sr.sprite = data == null ? null : data.Sprite;

            _isSpawnCell = info != null && info.IsSpawnCell;
            _isBottomCell = info != null && info.IsBottomCell;
            _gemId = info == null ? 0 : info.GemId;
            return this;
        }

        public Cell SetCellEffect(CellEffectItem effect)
        {
            _effect = effect;
            if (effect == null)
            {
                _effectSr.gameObject.SetActive(false);
                return this;
            }

            _effectSr.gameObject.SetActive(true);
            _effectSr.sprite = effect.Sprite;
            _effectSr.transform.localRotation = effect.Random90DegreeRotation
                ? Quaternion.Euler(new Vector3(0, 0, 90f * Random.Range(0, 4)))
                : Quaternion.identity;
            return this;
        }

        /// <summary>
        /// Negative waits in the cell until a gem appears here (ApplyEffect)
        /// </summary>
        public Cell SetNegative(NegativeEffectItem negative)
        {
            _negative = negative;
            return this;
        }

        public void SetPosition(Vector3 localPosition, int cellX, int cellY)
        {
            transform.localPosition = localPosition;
            _x = cellX;
            _y = cellY;
        }

        /// <summary>
        /// Level editor: show predefined gem of the cell
        /// </summary>
        public void SetEditorGem(GemItem gem)
        {
            _gemId = gem.Id;
            IBoard.Instance.AddEditorGem(gem, x, y);
        }

        /// <summary>
        /// Gem is created or has fallen into this cell: it takes the negative of the cell
        /// </summary>
        public void ApplyEffect(Gem gem)
        {
            if (_negative == null)
            {
                return;
            }

            gem.SetNegative(_negative);
            _negative = null;
        }

        /// <summary>
        /// Board is refilled: the negative of the gem goes back to the cell, for the new gem
        /// </summary>
        public void GrabEffectBack(Gem gem)
        {
            if (gem.NegativeData == null)
            {
                return;
            }

            _negative = gem.NegativeData;
            gem.SetNegative(null);
        }

        /// <summary>
        /// Gem of this cell is gone: one layer of the cell effect breaks
        /// </summary>
        public void GemDestroyed()
        {
            if (_effect == null || !_effect.IsDestroyableByInnerGem)
            {
                return;
            }

            var effect = _effect;
            effect.SpawnExplosionPrefab(transform);
            IBoard.Instance.Goals.DoCountCell(effect, 1);
            SetCellEffect(effect.NextEffect);
        }
    }
}
