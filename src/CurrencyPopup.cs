/*
 * Pooled floating text that shows a currency amount at a world position. It pops in, rises one
 * unit, shrinks away and then returns itself to the pool.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshPro))]
public class CurrencyPopup : MonoBehaviour
{
    [SerializeField] private TextMeshPro _text;

    public static void Spawn(CurrencyAmount amount, Vector3 worldPos)
    {
        // The pooled object must carry a CurrencyPopup component, or GetComponent returns null and
        // Setup fails.
        CurrencyPopup obj = Pooler.Spawn(PoolType.CurrencyPopup).GetComponent<CurrencyPopup>();
        obj.Setup(amount, worldPos);
    }
    
    private void Awake()
    {
        _text = GetComponent<TextMeshPro>();
    }

    public void Setup(CurrencyAmount amount, Vector3 worldPosition)
    {
        _text.SetPrice(amount);
        _text.transform.position = worldPosition;
        // Starting at zero scale lets the first tween grow the text in, and it also resets an
        // instance reused from the pool.
        _text.transform.localScale = Vector3.zero;

        Sequence sequence = DOTween.Sequence();

        // The three tweens run one after another, 0.2 s + 1 s + 0.2 s, and the rise is relative to
        // the current local Y; when the sequence ends the object goes back to the pool.
        sequence.Append(_text.transform.DOScale(1, 0.2f)
                                       .SetEase(Ease.OutBack)
                                       )
                .Append(_text.transform.DOLocalMoveY(1, 1)
                                       .SetRelative()
                                       )
                .Append(_text.transform.DOScale(0, 0.2f)
                                       .SetEase(Ease.InBack)
                                       )
                .OnComplete(() => Pooler.Return(PoolType.CurrencyPopup, _text.gameObject));
    }
}
