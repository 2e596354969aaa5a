/*
 * Shows a fill bar for a long press near the touch point. Setup places the bar, SetTime reports
 * when the press is complete, and Hide removes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PressProgress : MonoBehaviour
{
    const float LONG_PRESS_TIME = 0.9f;
    [SerializeField] Image _progressBar;

    RectTransform _rect;
    RectTransform _parentRect;
    
    private void Awake()
    {
        _parentRect = transform.parent.GetComponent<RectTransform>();
        _rect = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        _progressBar.fillAmount = 0;
    }

    public void Setup(Vector2 screen)
    {
        gameObject.SetActive(true);
        var isUp = screen.y > 0.7f;

        var pos = new Vector2(screen.x * _parentRect.rect.width, screen.y * _parentRect.rect.height) + _parentRect.rect.position;
        // Screen coordinates are normalized. A point above 0.7 gets the bar one own height below
        // it; any other point gets it one height above.
        pos.y += (isUp ? -1 : 1) * _rect.rect.height;
        _rect.anchoredPosition = pos;
        
    }

    public bool SetTime(float time)
    {
        // At 0.45 s the bar is half full, and completion is reported once the time passes about
        // 0.891 s.
        float value = Mathf.Clamp01(time / LONG_PRESS_TIME);
        _progressBar.fillAmount = value;
        return value > 0.99f;
    }
    
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
