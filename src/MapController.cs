/*
 * Scrolls the world camera horizontally across map locations by dragging, and snaps to a
 * neighbouring location on release. Drags move the camera directly, with rubber-band resistance
 * past the first and last locations. Release sets a lerp target that FixedUpdate eases toward.
 * Both paths report the current location and a 0–1 scroll fraction through OnLocationChanged and
 * OnValueChanged. Child colliders are switched off when a drag starts and back on when a drag that
 * moved ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapController : MonoBehaviour
{
    private static MapController _instance;
    public static MapController Instance
    {
        get { return _instance; }
    }

    public GameObject QuestInProgressPrefab;

    public Action<float> OnValueChanged;
    public Action<LocationItem> OnLocationChanged;

    private Camera _worldCamera;

    /// <summary>
    /// Transforms sorted left to right by x, so an index is a screen number; _sortedLoc keeps
    /// hierarchy order and is used only for its count and ContainsPoint.
    /// </summary>
    private List<Transform> _sortedLocTransforms;
    private List<MapLocationController> _sortedLoc;

    /// <summary>
    /// Index into _sortedLocTransforms of the location the camera last snapped to.
    /// </summary>
    private int _currentScreen;

    private bool _lerp;
    private bool _dragging;

    private readonly List<Collider2D> _disabledColliders = new List<Collider2D>();

    private Vector3 _lerpTarget;
    private Vector3 _startPoint;
    private Vector3 _dragPoint;

    private int _minLocation;
    private int _maxLocation;

	LocationItem _lastLocation;

	public void Reset()
    {
        _lerp = false;
        _currentScreen = 0;

        Vector3 pos = _worldCamera.transform.position;
        pos.x = _sortedLocTransforms[0].position.x;
        _lerpTarget = pos;
        // Only the lerp target forces z to -10; the camera keeps its current z here.
        _lerpTarget.z = -10;
        _worldCamera.transform.position = pos;

	    // Stored without raising OnLocationChanged, so the starting location is not announced.
	    _lastLocation = GetCurrentLocation();
    }

    private void Awake()
    {
        _instance = this;

        _worldCamera = GameObject.FindGameObjectWithTag("WorldCamera").GetComponent<Camera>();
        _sortedLoc = GetComponentsInChildren<MapLocationController>().ToList();
        _sortedLocTransforms = GetComponentsInChildren<MapLocationController>().Select(l => l.transform).ToList();
        _sortedLocTransforms.Sort((l, r) => l.position.x.CompareTo(r.position.x));

        TouchManager.OnStartDrag += DragStart;
        TouchManager.OnDrag += OnDrag;
        TouchManager.OnEndDrag += DragEnd;
    }

    private void Start()
    {
        Reset();
    }

    private void FixedUpdate()
    {
        if (!_lerp)
        {
            return;
        }

        // Time.deltaTime inside FixedUpdate is the fixed step, so with 0.02 each step covers 20%
        // of the remaining gap.
        _worldCamera.transform.position = Vector3.Lerp(_worldCamera.transform.position, _lerpTarget, 10 * Time.deltaTime);
        // Lerping stops within 0.001 units, but the location check and events still run for this
        // final step.
        if (Vector3.Distance(_worldCamera.transform.position, _lerpTarget) < 0.001)
        {
            _lerp = false;
        }

		CheckLocation();
		EmitEvents();
    }

    void DragStart(Vector3 pos)
    {
        var colliders = GetComponentsInChildren<Collider2D>();

        foreach (var col in colliders)
        {
            // The map's own collider stays on, and already-disabled colliders are not recorded, so
            // release will not enable them.
            if (col.gameObject == gameObject)
            {
                continue;
            }

            if (!col.enabled)
            {
                continue;
            }

            _disabledColliders.Add(col);
            col.enabled = false;
        }
    }

    private void DragEnd(Vector3 pos)
    {
        if (!_dragging)
        {
            return;
        }

        _dragging = false;

        _lerp = true;

        foreach (var col in _disabledColliders)
        {
            // Colliders destroyed during the drag are skipped.
            if (col != null)
            {
                col.enabled = true;
            }
        }
        _disabledColliders.Clear();

        float diff = _worldCamera.transform.position.x - _startPoint.x;
        // Sign gives -1 or 1, and 1 for zero, so the target is one screen left or right of the
        // current one.
        int target = _currentScreen + (int)Mathf.Sign(diff);

        // Short drags snap back because _lerpTarget is left unchanged: the move must reach a tenth
        // of the gap between the first two locations. With a 20-unit gap, a 1.5-unit drag returns
        // and a 3-unit drag advances. At least two locations are required.
        if (Mathf.Abs(diff) * 10 < _sortedLocTransforms[1].position.x - _sortedLocTransforms[0].position.x)
        {
            // return back to current screen
            return;
        }

        if (target > _maxLocation)
        {
            target = _maxLocation;
        }
        if (target < _minLocation)
        {
            target = _minLocation;
        }

        _currentScreen = target;

        // Only x changes; y and z keep the values set in Reset.
        _lerpTarget.x = _sortedLocTransforms[target].position.x;
    }

    private void OnDrag(Vector3 from, Vector3 to)
    {
        if (!_dragging)
        {
            // The first OnDrag of a gesture records the start position that DragEnd compares
            // against.
            _startPoint = _worldCamera.transform.position;
            _dragging = true;
            RefreshLocationLimits();
        }

        // The world-space delta is subtracted so the camera moves opposite to the finger and the
        // map follows it.
        Vector3 start = _worldCamera.ScreenToWorldPoint(from);
        Vector3 end = _worldCamera.ScreenToWorldPoint(to);
        Vector3 dragPoint = _worldCamera.transform.position;

        float max = _sortedLocTransforms[_maxLocation].position.x;
        float min = _sortedLocTransforms[_minLocation].position.x;

        // Past the outer locations, movement is divided by the square of 1 plus the overshoot: 0.5
        // units beyond max gives 2.25, so a 1-unit drag moves about 0.44.
        if (dragPoint.x > max)
        {
            float dist = 1 + dragPoint.x - max;
            dragPoint.x += (start.x - end.x) / Mathf.Pow(dist, 2);
        }
        else if (dragPoint.x < min)
        {
            float dist = 1 + min - dragPoint.x;
            dragPoint.x += (start.x - end.x) / Mathf.Pow(dist, 2);
        }
        else
        {
            dragPoint.x += start.x - end.x;
        }

        float limit = 1;

        // Hard stop one unit beyond the outermost locations, whatever the drag speed.
        dragPoint.x = Mathf.Clamp(dragPoint.x, _sortedLocTransforms[0].position.x - limit, _sortedLocTransforms[_sortedLocTransforms.Count - 1].position.x + limit);

        _worldCamera.transform.position = dragPoint;

        // Direct dragging cancels any snap in progress.
        _lerp = false;

		CheckLocation();
		EmitEvents();
    }

    /// <summary>
    /// The limits always span every location.
    /// </summary>
    private void RefreshLocationLimits()
    {
        _minLocation = 0;
        _maxLocation = _sortedLoc.Count - 1;
    }

    public LocationItem GetCurrentLocation()
    {
		LocationItem location = null;
		// If several locations contain the camera point, the last in _sortedLoc wins; null if none
		// does.
		foreach (MapLocationController locationController in _sortedLoc)
		{
			if (locationController.ContainsPoint(_worldCamera.transform.position))
			{
				location = locationController.Resource;
			}
		}
	    return location;
    }

    void CheckLocation()
    {
		LocationItem currentLoc = GetCurrentLocation();

        if (currentLoc != _lastLocation)
        {
 			_lastLocation = currentLoc;
			Debug.Log("Loc: " + currentLoc);

            if (currentLoc != null)
            {
                // The sound plays only on entering a location, not on leaving all of them.
                SharedAudio.View();
            }

            if (OnLocationChanged != null)
            {
                OnLocationChanged(_lastLocation);
            }
        }
    }

    private void EmitEvents()
    {
        if (OnValueChanged != null)
        {
            // 0 at the first location's x and 1 at the last; InverseLerp clamps, so rubber-band
            // overshoot still reports 0 or 1.
            OnValueChanged(Mathf.InverseLerp(_sortedLocTransforms[0].position.x, _sortedLocTransforms[_sortedLocTransforms.Count - 1].position.x, _worldCamera.transform.position.x));
        }
    }

	private void OnDestroy()
	{
		// The events are static, so without this they would keep calling the destroyed controller.
		TouchManager.OnStartDrag -= DragStart;
		TouchManager.OnDrag -= OnDrag;
		TouchManager.OnEndDrag -= DragEnd;
	}
}
