/*
 * Turns raw touches, or mouse buttons when no touches exist, into gesture events published through
 * static delegates: pointer down and up, single and double click, drag start, move and end,
 * two-finger gestures and scroll zoom. Update tracks one touch phase, synthesises Began, Moved and
 * Ended for the mouse, and routes each phase to BeginFirstTouch, MoveFirstTouch or EndFirstTouch,
 * which share the drag, click series and position fields. Input over anything on the UI layer is
 * ignored, except that a release there still reports pointer up.
 */
using System;
using System.Linq;
using ExEvent;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;


public class TouchManager : EventBehaviour {
    /// <summary>
    /// Seconds between releases within which a second click continues the click series.
    /// </summary>
    private const float DOUBLE_CLICK_DELAY = 0.4f;
    /// <summary>
    /// Fraction of screen width: on a 1080 pixel wide screen, movement under 43.2 pixels still
    /// counts as a click.
    /// </summary>
    private const float DRAG_TRESHOLD = 0.04f;

    /// <summary>
    /// The static delegates start as empty lambdas, so they can be invoked without null checks.
    /// </summary>
    public static UnityAction<Vector3> OnMove = (a) => { };
    public static UnityAction<Vector3, Vector3> OnStartMultitouch = (a, b) => { };
    public static UnityAction<Vector3, Vector3> OnProcessMultitouch = (a, b) => { };
    public static UnityAction OnEndMultitouch = () => { };
    public static UnityAction<float> OnMouseZoom= (a) => { };
    public static UnityAction<Vector3> OnStartDrag = (a) => { };
    public static UnityAction<Vector3, Vector3> OnDrag = (a, b) => { };
    public static UnityAction<Vector3> OnEndDrag = (a) => { };
    public static UnityAction<Vector3> OnDoubleClick = (a) => { };
    public static UnityAction<Vector3> OnSingleClick = (a) => { };
    public static UnityAction<Vector3> OnPointerDown = (a) => { };
    public static UnityAction<Vector3> OnPointerUp = (a) => { };
    
    /// <summary>
    /// True from pointer down until a drag, cancel or second finger makes the touch ineligible to
    /// be a click.
    /// </summary>
    private bool isNotDragTouch;
    private bool drag;
    private bool wasMultiTouch;
    /// <summary>
    /// Stationary means no touch is being tracked; Update sets it to Began, Moved or Ended for the
    /// mouse.
    /// </summary>
    private TouchPhase touchPhase = TouchPhase.Stationary;
    private Vector3 _currentPointerPosition;
    private Vector3 _pointerDownPosition;
    private Vector3 _currentDragPosition;

    private float _pointerDownTime;
    private float _clickTime;
    private int _clickSerie;
    private Vector3 _lastClickPoint;
    private bool multitouchBegan;
    private int _clickBlockingLayer;
    
    private void Start()
    {
        _clickBlockingLayer = LayerMask.NameToLayer("UI");
    }

    private void Update() {
        // No gestures are read while there is no enabled event system or a UI element holds
        // selection.
        if (EventSystem.current == null || !EventSystem.current.enabled || EventSystem.current.currentSelectedGameObject != null) return;
        
        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            if (!IsPointerOverGraphics(Input.mousePosition))
                OnMouseZoom(Input.GetAxis("Mouse ScrollWheel"));
        }

        var touchCount = Input.touchCount;
        var emulateTouch = false;

        if (touchCount == 0)
        {
            // A Moved phase keeps the emulated touch alive one frame after the button is released,
            // so that frame can turn into Ended.
            touchCount = Input.GetButton("Fire1") || Input.GetButton("Fire3") || touchPhase == TouchPhase.Moved ? 1 : 0;
            emulateTouch = true;
        }
        
        // Multitouch ends as soon as fewer than two fingers remain, before any other processing.
        if (multitouchBegan && touchCount < 2) {
            multitouchBegan = false;
            if (OnEndMultitouch != null) OnEndMultitouch();
        }
        
        if (touchCount <= 0) return;

        Vector3 touch;
        if (!emulateTouch)
        {
            touchPhase = Input.GetTouch(0).phase;
            touch = Input.GetTouch(0).position;
        }
        else
        { 
            if (Input.GetButton("Fire1") || Input.GetButton("Fire3"))
            {
                // Only the first held frame becomes Began; later held frames keep Moved, which the
                // Began case sets.
                if (touchPhase == TouchPhase.Stationary)
                    touchPhase = TouchPhase.Began;
            }
            else
            {
                touchPhase = TouchPhase.Ended;
            }
            touch = Input.mousePosition;
        }

        // A press over UI is swallowed unless a drag is in progress; only its release is reported,
        // and tracking is reset.
        if (!drag && IsPointerOverGraphics(touch)) {
            if (touchPhase == TouchPhase.Ended) {
                OnPointerUp(touch);
                touchPhase = TouchPhase.Stationary;
            }
            return;
        }

        // With two fingers, the gesture follows their midpoint instead of the first finger.
        var anyTouch = touchCount > 1
            ? (Vector3)(Input.GetTouch(0).position + Input.GetTouch(1).position) / 2
            : touch;
        switch (touchPhase) {
            case TouchPhase.Began:
                BeginFirstTouch(anyTouch);
                touchPhase = TouchPhase.Moved;
                break;
            case TouchPhase.Moved:
                MoveFirstTouch(anyTouch);
                break;
            case TouchPhase.Ended:
                EndFirstTouch(anyTouch);
                touchPhase = TouchPhase.Stationary;
                break;
            case TouchPhase.Canceled:
                // A cancelled touch can never count as a click, but any drag still gets its end
                // event.
                isNotDragTouch = false;
                EndFirstTouch(anyTouch);
                touchPhase = TouchPhase.Stationary;
                break;
        }
        
        if (touchCount > 1)
        {
            ProcessSecondTouch(Input.GetTouch(0), Input.GetTouch(1));
        }
    }

    /// <summary>
    /// Clearing isNotDragTouch means a two-finger gesture never ends in a click.
    /// </summary>
    private void ProcessSecondTouch(Touch first, Touch second) {
        isNotDragTouch = false;
        var firstP = first.phase == TouchPhase.Began;
        var secondP = second.phase == TouchPhase.Began;
        
        // Either finger beginning restarts the multitouch gesture; movement is reported only when
        // both fingers move in the same frame.
        if (firstP || secondP)
        {
            multitouchBegan = true;
            if (OnStartMultitouch != null)
                OnStartMultitouch(first.position, second.position);
            return;
        }
        
        firstP = first.phase == TouchPhase.Moved;
        secondP = second.phase == TouchPhase.Moved;
        
        if (firstP && secondP)
        {
            if (OnProcessMultitouch != null)
                OnProcessMultitouch(first.position, second.position);
        }
    }

    /// <summary>
    /// Pointer up is always reported first; click handling runs only for a touch that never
    /// dragged.
    /// </summary>
    private void EndFirstTouch(Vector3 pointerUpPosition) {
        OnPointerUp(pointerUpPosition);
        if (!drag && isNotDragTouch) {
            // Example: a release 0.3 s after the last click raises the series from 1 to 2; after
            // 0.5 s it restarts at 1.
            if (Time.unscaledTime - _clickTime > DOUBLE_CLICK_DELAY) {
                _clickSerie = 1;
            }
            else {
                _clickSerie++;
            }
            
            var dist = Vector3.Distance(_pointerDownPosition, pointerUpPosition);
            var click = dist < Screen.width * DRAG_TRESHOLD;
            // The click time is updated even when the release fails the click test below.
            _clickTime = Time.unscaledTime;
            float dt = _clickTime - _pointerDownTime;

            // A release that moved too far or was held longer than 0.3 s resets the series and
            // fires nothing.
            if (!click || dt > 0.3f) {
                _clickSerie = 0;
                return;
            }
            
            // The first click of a pair fires OnSingleClick right away, so a double click is
            // preceded by a single click.
            switch (_clickSerie) {
                case 1:
                    _lastClickPoint = pointerUpPosition;
                    OnSingleClick(pointerUpPosition);
                    break;
                case 2:
                    var clickDist = Vector3.Distance(_lastClickPoint, pointerUpPosition);
                    // The second click must land within 1.2 times the drag threshold of the first,
                    // 51.84 pixels on a 1080 pixel wide screen, to count as double.
                    var isDoubleClick = clickDist < Screen.width * DRAG_TRESHOLD * 1.2f;
                    if (isDoubleClick) {
                        OnDoubleClick(pointerUpPosition);
                    }
                    else {
                        OnSingleClick(pointerUpPosition);
                    }
                    _lastClickPoint = pointerUpPosition;
                    _clickSerie = 0;
                    break;
                // Any series value above 2 resets the series and throws.
                default:
                    _clickSerie = 0;
                    throw new ArgumentException("Click count > 2 ");
            }
        }
        else {
            if (drag) {
                OnEndDrag(pointerUpPosition);
                drag = false;
            }
            isNotDragTouch = false;
        }
    }

    private void MoveFirstTouch(Vector3 touch) {
        var currentlyMultiTouch = Input.touchCount > 1;
        // When the finger count changes, the anchors move to the new point and any drag ends, so
        // the midpoint jump is not read as drag movement.
        if (wasMultiTouch != currentlyMultiTouch) {
            wasMultiTouch = currentlyMultiTouch;
            _currentDragPosition = touch;
            _currentPointerPosition = touch;

            if (drag) {
                drag = false;
                OnEndDrag(touch);
            }
            return;
        }

        wasMultiTouch = Input.touchCount > 1;
        // During a drag, each call reports the previous and current positions and then advances
        // the previous one.
        if (drag) {
            OnDrag(_currentDragPosition, touch);
            _currentDragPosition = touch;
        }
        else if (!drag) {
            var dist = Vector3.Distance(touch, _currentPointerPosition);
            // Movement below the threshold from the press point leaves the touch a possible click.
            if (dist < Screen.width * DRAG_TRESHOLD) return;

            drag = true;
            isNotDragTouch = false;
            // The drag start is reported at the press point, not at the position that crossed the
            // threshold.
            _currentDragPosition = _currentPointerPosition;
            OnStartDrag(_currentDragPosition);
        }
    }

    /// <summary>
    /// Resets drag and click eligibility for a new press and stores the press position and time
    /// used by EndFirstTouch.
    /// </summary>
    private void BeginFirstTouch(Vector3 touch) {
        drag = false;
        isNotDragTouch = true;
        wasMultiTouch = false;
        _currentPointerPosition = touch;
        _pointerDownPosition = touch;
        _pointerDownTime = Time.unscaledTime;
        OnPointerDown(touch);
    }

    private bool IsPointerOverGraphics(Vector3 touch) {
        var pointerData = new PointerEventData(EventSystem.current) {position = touch};
        var results = new System.Collections.Generic.List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);
        // Counts only raycast hits on the UI layer, so objects on other layers do not block input.
        var clickBlockingCount = results.Count(a => a.gameObject.layer == _clickBlockingLayer);
        return clickBlockingCount > 0;
    }

    /// <summary>
    /// The static delegates outlive this instance, so they are reset to empty lambdas here to drop
    /// every subscriber.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();
        OnMove = (a) => {} ;
        OnStartMultitouch = (a, b) => {};
        OnProcessMultitouch = (a, b) => {};
        OnEndMultitouch = () => {};
        OnMouseZoom = (a) => {};
        OnStartDrag = (a) => {};
        OnDrag = (a, b) => {};
        OnEndDrag = (a) => {};
        OnDoubleClick = (a) => {};
        OnSingleClick = (a) => {};
        OnPointerDown = (a) => {};
        OnPointerUp = (a) => {};
    }
}
