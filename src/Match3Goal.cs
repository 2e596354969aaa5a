/*
 * One goal counter in the match-3 UI. Setup stores the target count and resets progress.
 * UpdateCounter turns a remaining count into a done count. UpdateText shows either the "done/goal"
 * text or the done marker.
 */
using MiriZa.Match3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Match3Goal : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _counterText;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private GameObject _CounterObject;
    [SerializeField]
    private GameObject _DoneObject;

    private int _goalCount;
    private int _currentCount;

    public void Setup(Sprite icon, MiriZa.Match3.LevelConfiguration.GoalInfo lgi)
    {
        _icon.sprite = icon;

        _goalCount = lgi.Count;
        _currentCount = 0;
        UpdateText();
    }

    public void UpdateCounter(int countLeft)
    {
        // Example: goal 10 with 3 left gives 7. A negative countLeft clamps to 10, and more than
        // 10 left clamps to 0.
        _currentCount = Mathf.Clamp(_goalCount - countLeft, 0, _goalCount);

        UpdateText();
    }

    private void UpdateText()
    {
        // A goal count of 0 shows the done marker right after Setup.
        if (_goalCount == _currentCount)
        {
            _CounterObject.SetActive(false);
            _DoneObject.SetActive(true);
        }
        else
        {
            _CounterObject.SetActive(true);
            _DoneObject.SetActive(false);
            _counterText.text = _currentCount + "/" + _goalCount;
        }
    }
}
