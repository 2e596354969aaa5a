/*
 * Snaps a ScrollRect's content to one of ScreensCount equally wide pages, numbered from 1. Reset
 * precomputes one container position per page. OnDrag and DragEnd bracket a drag: OnDrag records
 * the start and stops easing, and DragEnd picks the neighbouring page if the drag went far enough.
 * FixedUpdate eases ScreensContainer toward _lerpTarget, and SetTargetPage sets that target from
 * code.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class HorizontalScrollSnap : MonoBehaviour
{
    public int ScreensCount = 1;
    [Tooltip("which screen or page to start on")]
    public int StartingScreen = 1;
    [Tooltip("the container the screens or pages belong to")]
    public RectTransform ScreensContainer;

    private ScrollRect _scrollRect;
    private Vector3 _lerpTarget;
    private RectTransform _rectTransform;
    private bool _lerp;
    private System.Collections.Generic.List<Vector3> _positions;

    private int _currentScreen;
    private bool _dragging;
    private Vector3 _startPoint;

    void Awake()
    {
        _scrollRect = gameObject.GetComponent<ScrollRect>();
        _rectTransform = gameObject.GetComponent<RectTransform>();
    }

    void Start()
    {
        Reset();
    }

    public void Reset()
    {
        var t = base.transform;
        _scrollRect.inertia = false;
        _lerp = false;
        _positions = new System.Collections.Generic.List<Vector3>();
        Canvas.ForceUpdateCanvases();

        // Example: a 3000-wide container with 3 screens gives screenWidth 1000, start x -500 and
        // end x -2500, so the page positions are -500, -1500 and -2500.
        var screenWidth = ScreensContainer.rect.width / ScreensCount;
        var viewportWidth = _rectTransform.rect.width;
        var extra = screenWidth - viewportWidth;
        var start = new Vector3(-screenWidth / 2, t.localPosition.y, 0F);
        var end = start + Vector3.left * (ScreensCount - 1) * screenWidth;

        // ScreensCount must be positive and StartingScreen within 1..ScreensCount. Otherwise the
        // list lookup below throws.
        if (ScreensCount > 0)
        {
            for (var i = 0; i < ScreensCount; i++)
            {
                float l;
                if (ScreensCount == 1)
                {
                    l = 0;
                }
                else
                {
                    l = i / ((float)ScreensCount - 1);
                }
                _positions.Add(Vector3.Lerp(start, end, l));
            }
        }

        _currentScreen = StartingScreen;
        _lerpTarget = _positions[_currentScreen - 1];
        ScreensContainer.localPosition = _lerpTarget;
        // Example: StartingScreen 2 of 3 gives (2-1)/(3-1) = 0.5.
        _scrollRect.horizontalNormalizedPosition = ScreensCount > 1 ? (float)(StartingScreen - 1) / (ScreensCount - 1) : 0f;
    }

    /// <summary>
    /// Page is 1-based and not range-checked.
    /// </summary>
    public void SetTargetPage(int page)
    {
        _currentScreen = page;
        _lerpTarget = _positions[page - 1];
        _lerp = true;
    }

    void FixedUpdate()
    {
        if (!_lerp) return;
        // Inside FixedUpdate, Time.deltaTime is the fixed step. With a 0.02 s step the factor is
        // 0.2, closing 20% of the remaining gap per step until it is under 0.001.
        ScreensContainer.localPosition = Vector3.Lerp(ScreensContainer.localPosition, _lerpTarget, 10f * Time.deltaTime);
        if (Vector3.Distance(ScreensContainer.localPosition, _lerpTarget) < 0.001f)
        {
            _lerp = false;
        }
    }

    public void DragEnd()
    {
        if (!_dragging) return;
        _dragging = false;
        _lerp = true;

        // A positive dist means the content moved left, so shift +1 moves to the next page.
        var dist = _startPoint.x - ScreensContainer.localPosition.x;
        var shift = (int)Mathf.Sign(dist);

        // A drag shorter than a tenth of the viewport width, for example under 80 on an 800-wide
        // viewport, keeps the current target with lerping on, so the content snaps back.
        if (Mathf.Abs(dist) * 10 < _rectTransform.rect.width)
        {
            return;
        }

        var pos = _currentScreen + shift;

        // Clamps the page to 1..page count at both ends.
        if (pos > _positions.Count)
        {
            pos = _positions.Count;
        }
        if (pos < 1)
        {
            pos = 1;
        }

        _currentScreen = pos;
        _lerpTarget = _positions[pos - 1];
    }

    public void OnDrag()
    {
        if (!_dragging)
        {
            _startPoint = ScreensContainer.localPosition;
            _dragging = true;
        }
        _lerp = false;
    }
}
