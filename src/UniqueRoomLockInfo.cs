using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Popup over a locked unique room telling how to unlock it; goes back to the pool by itself
/// </summary>
public class UniqueRoomLockInfo : MonoBehaviour
{
    [SerializeField] private TextMeshPro _text;
    [SerializeField] private float _showTime = 2.5f;

    private Sequence _sequence;

    public void Setup(string text)
    {
        _text.text = text;

        if (_sequence != null)
        {
            _sequence.Kill();
        }

        transform.localScale = Vector3.zero;
        _sequence = DOTween.Sequence()
            .Append(transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack))
            .AppendInterval(_showTime)
            .Append(transform.DOScale(0f, 0.2f).SetEase(Ease.InBack))
            .AppendCallback(() =>
            {
                _sequence = null;
                Pooler.Return(PoolType.UniqueRoomLockInfo, gameObject);
            });
    }
}
