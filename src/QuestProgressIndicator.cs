/*
 * Shows the current quest's progress as an image fill and pulses the indicator with DOTween. The
 * pulse is gentle while the quest is in progress and stronger once it is complete. A null quest
 * hides the graphics. Awake subscribes to QuestsManager.CurrentQuest, and clicking the child
 * button opens QuestWindow for that quest.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Network.Data;

public class QuestProgressIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject _graphics;
    [SerializeField]
    private Image _progress;

    private Tween _mainTween;
    private bool _isHighAmplitude;


    void Awake()
    {
        QuestsManager.CurrentQuest.AddListener(this, QuestUpdated);

        GetComponentInChildren<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        QuestWindow.Instance.Show(QuestsManager.CurrentQuest.Value);
    }

    private void QuestUpdated(QuestData quest)
    {
        if (quest == null)
        {
            _graphics.EaseInHide();
            return;
        }

        // A scale under 0.9 is treated as hidden, so EaseOutShow runs only when not already shown.
        if (_graphics.transform.localScale.x < 0.9f)
        {
            _graphics.EaseOutShow();
        }

        // Example: progress 3 of 10 gives a fill of 0.3.
        _progress.fillAmount = (float)quest.progress / (float)quest.targetAmount;

        if (quest.progress == quest.targetAmount)
        {
            HighAmplitudeTween();
        }
        else if (_mainTween == null || _isHighAmplitude)
        {
            LowAmplitudeTween();
        }
    }

    private void LowAmplitudeTween()
    {
        // Each tween kills the old one and resets the scale to 1, then yoyos forever. Low goes to
        // 1.05 over 2 s each way; high goes to 1.1 over 1 s.
        if(_mainTween != null) _mainTween.Kill();
        _isHighAmplitude = false;

        transform.localScale = Vector3.one;
        _mainTween = transform.DOScale(1.05f, 2.0f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    private void HighAmplitudeTween()
    {
        if (_mainTween != null) _mainTween.Kill();
        _isHighAmplitude = true;

        transform.localScale = Vector3.one;
        _mainTween = transform.DOScale(1.1f, 1.0f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }
}
