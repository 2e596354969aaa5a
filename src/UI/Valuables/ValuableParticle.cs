using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Valuables
{
    /// <summary>
    /// Icon flying from where something was gained to its counter on the HUD, then back to the pool
    /// </summary>
    public class ValuableParticle : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Sprite _expSprite;
        [SerializeField] private Sprite _goldSprite;
        [SerializeField] private Sprite _crystalSprite;
        [SerializeField] private float _flyTime = 0.6f;

        private Sequence _sequence;

        /// <summary>
        /// Positions are local to the valuables panel
        /// </summary>
        public ValuableParticle Setup(Vector2 start, Vector2 end, float delay)
        {
            if (_sequence != null)
            {
                _sequence.Kill();
            }

            transform.localPosition = start;
            transform.localScale = Vector3.zero;

            _sequence = DOTween.Sequence()
                .AppendInterval(delay)
                .Append(transform.DOScale(1f, 0.15f).SetEase(Ease.OutBack))
                .Append(transform.DOLocalMove(end, _flyTime).SetEase(Ease.InSine))
                .Append(transform.DOScale(0f, 0.1f))
                .AppendCallback(() =>
                {
                    _sequence = null;
                    RuntimePooler.Return(gameObject);
                });
            return this;
        }

        /// <summary>
        /// Icon of the particle; a resource brings its own icon
        /// </summary>
        public void SetType(ValuableParticleType type, Sprite icon)
        {
            switch (type)
            {
                case ValuableParticleType.Exp:
                    _icon.sprite = _expSprite;
                    break;
                case ValuableParticleType.Gold:
                    _icon.sprite = _goldSprite;
                    break;
                case ValuableParticleType.Cry:
                    _icon.sprite = _crystalSprite;
                    break;
                default:
                    _icon.sprite = icon;
                    break;
            }
        }
    }
}
