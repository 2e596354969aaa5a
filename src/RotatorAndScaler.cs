using DG.Tweening;
using UnityEngine;

/// <summary>
/// Keeps rotating its object and pulses its scale (shine rays of a map chest)
/// </summary>
public class RotatorAndScaler : MonoBehaviour
{
    [SerializeField] private float _degreesPerSecond = 30f;
    [SerializeField] private float _scaleTo = 1.15f;
    [SerializeField] private float _scaleDuration = 1f;

    private Vector3 _startScale;

    private void Awake()
    {
        _startScale = transform.localScale;
    }

    private void OnEnable()
    {
        transform.localScale = _startScale;
        transform.DOScale(_startScale * _scaleTo, _scaleDuration).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDisable()
    {
        transform.DOKill();
    }

    private void Update()
    {
        transform.Rotate(Vector3.forward, _degreesPerSecond * Time.deltaTime);
    }
}
