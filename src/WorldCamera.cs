/*
 * Drives the orthographic world camera from TouchManager input and from zoom intents. Screen-space
 * input is converted to world points and rebroadcast as WorldTouchEvents. Drags, pinches and the
 * mouse wheel move targetPosition and targetOrhtographicSize, which Update eases toward with
 * SmoothDamp. ZoomToAnchor, ZoomTopalaceCenter and ZoomOut start an auto-zoom that lerps from the
 * start pose to the target over about a quarter second of scaled time. While it runs, manual
 * movement is ignored, and when it ends a finish event is raised. Every frame the size is clamped
 * between the first and last ZoomAnchors entries and the view is pushed back inside the configured
 * world rectangle.
 */
using UnityEngine;
using System;
using ExEvent;


[System.Serializable]
public class AnchorEntry
{
	public AnchorType AnchorType;
	public float AnchorOrtoSize;
}

[RequireComponent(typeof(Camera))]
public class WorldCamera : Singleton<WorldCamera>
{
	/// <summary>
	/// World-space rectangle that CheckWorldBounds keeps the visible area inside.
	/// </summary>
	public Vector2 RightTopMaxScreenPoint;
	public Vector2 LeftBottomMaxScreenPoint;
	public PalaceSettingsItem Settings;
	/// <summary>
	/// SetSize uses the first entry as the minimum size and the last as the maximum, so entries
	/// must be ordered by ascending AnchorOrtoSize.
	/// </summary>
	public AnchorEntry[] ZoomAnchors;

	Camera cam;
	/// <summary>
	/// Time of the last pinch frame; a drag ending within 0.2 s of it is reported as a zoom
	/// cooldown.
	/// </summary>
	float multitouchCooldown = 0;

	Vector3 positionSmothVelocity = Vector3.zero;
	double lastTouchMagnitude = 0;
	bool isDraggingNow = false;
	float dragStartTime;
	Vector3 dragStartPoint;

	/// <summary>
	/// Reference size for zoom direction detection; it is re-based only after the size moves by
	/// more than 1.
	/// </summary>
	float zoomDirectionDetectorSize = 0;
	ZoomingDirection zoomDirection = ZoomingDirection.None;

	bool isAutoZoomingNow = false;
	float zoomPercent;
	float zoomStartOrtoSize;
	Vector3 zoomStartPosition;
	/// <summary>
	/// Non-null marks a zoom anchored on a room, which ends with the room finish event and cannot
	/// be interrupted by IntentZoomToPoint.
	/// </summary>
	IVector2 roomCell;

	float ortographicsSmothVelocity = 0;
	Vector3 targetPosition;
	float targetOrhtographicSize;

	bool _cameraMoveLocked = false;
	bool _isEditingRoom = false;
	bool longPress;

	public Camera Camera => cam;

	protected override void Awake()
	{
		base.Awake();
		cam = GetComponent<Camera>();
		targetOrhtographicSize = cam.orthographicSize;
		targetPosition = transform.position;

		TouchManager.OnStartDrag += OnStartDrag;
		TouchManager.OnDrag += OnDrag;
		TouchManager.OnEndDrag += OnEndDrag;
		
		TouchManager.OnMouseZoom += OnMouseZoom;
		
		TouchManager.OnStartMultitouch += OnStartMultitouch;
		TouchManager.OnProcessMultitouch += OnProcessMultitouch;
		TouchManager.OnEndMultitouch += OnEndMultitouch;

		TouchManager.OnSingleClick += OnClick;
		TouchManager.OnDoubleClick += OnDoubleClick;

        TouchManager.OnPointerDown += OnPointerDown;
        TouchManager.OnPointerUp += OnPointerUp;
    }

    void OnPointerDown(Vector3 pos)
    {
        // A long press starts on every pointer down; clicks, drag starts and drag steps call
        // OnPointerUp to cancel it.
        var worldTouchPoint = cam.ScreenToWorldPoint(pos);
        WorldTouchEvents.StartLongPress.Call(worldTouchPoint);
        longPress = true;
    }

    void OnPointerUp(Vector3 pos)
    {
        if(longPress)
        {
            WorldTouchEvents.StopLongPress.Call();
            longPress = false;
        }
    }

    void OnStartDrag(Vector3 pos)
	{
        OnPointerUp(pos);
        isDraggingNow = true;

        var worldTouchPoint = cam.ScreenToWorldPoint(pos);
		dragStartTime = Time.time;
		// Resetting the target to the current position drops any easing left over from before the
		// drag.
		dragStartPoint = targetPosition = transform.position;
		
		WorldTouchEvents.DragStart.Call (worldTouchPoint);
	}
	
	void OnEndDrag(Vector3 pos)
	{
		// Computed before the dragging check so the cooldown reflects the moment the finger
		// lifted.
		bool cooldownMultitouch = Time.time < multitouchCooldown + 0.2f;
		if (!isDraggingNow) return;
		
		isDraggingNow = false;

		var worldTouchPoint = cam.ScreenToWorldPoint(pos);
        Vector3 diff = transform.position - dragStartPoint;
		
		Vector2 borders = Settings.RoomSizeOuter;
		Vector3 additionalMovement;

		// A drag longer than one outer room size gets no fling. Example: borders (10,6), diff
		// (2,0) gives 11.66*1.3=15.16 in x, clamped to 13, minus diff gives 11; after 0.5 s the
		// time factor is 0.75 and the distance factor 2/(10/3)=0.6, so endPosition lies 4.95
		// further in x.
		if (diff.sqrMagnitude > borders.sqrMagnitude)
		{
			additionalMovement = Vector3.zero;
		}
		else
		{
			float additionK = 1.3f;
			additionalMovement = diff.normalized * (borders.magnitude) * additionK;
			additionalMovement = new Vector3(
				Mathf.Clamp(additionalMovement.x, -borders.x * additionK, borders.x * additionK), 
				Mathf.Clamp(additionalMovement.y, -borders.y * additionK, borders.y * additionK)) - diff;
		}

		// Slower drags fling less; a drag of 2 s or more adds nothing.
		float addictionalMovementK = 1f - Mathf.Clamp01((Time.time - dragStartTime) / 2);		
		// Short drags fling less; the factor reaches 1 at a third of the room width.
		float distanceK = Mathf.Clamp01(diff.magnitude / (borders.x / 3f));

		// The end position is only reported as the lead position in DragEnd; the camera itself is
		// not moved here.
		var endPosition = transform.position + (additionalMovement * addictionalMovementK * distanceK);
		WorldTouchEvents.DragEnd.Call (
			worldTouchPoint, transform.position, endPosition, zoomDirection, cooldownMultitouch);
	}
	
	void OnDrag(Vector3 dFrom, Vector3 dTo)
	{
		if (!isDraggingNow) return;
        OnPointerUp(dFrom);

        var fromPoint = cam.ScreenToWorldPoint(dFrom);
		var toPoint = cam.ScreenToWorldPoint(dTo);
		
		WorldTouchEvents.Drag.Call (fromPoint, toPoint);

		// Drag events are still broadcast while editing, auto-zooming or locked; only the camera
		// movement is suppressed.
		if (_isEditingRoom || isAutoZoomingNow || _cameraMoveLocked) return;
		
		// Reversing the delta makes the world follow the finger; 1.6 makes the camera travel
		// farther than the finger.
		targetPosition += (fromPoint - toPoint) * 1.6f;
		targetPosition.z = transform.position.z;
	}

	void OnClick(Vector3 touch)
	{
        OnPointerUp(touch);
        var clickPoint = cam.ScreenToWorldPoint(touch);
		WorldTouchEvents.ClickDetected.Call (clickPoint);

        var raycastHit = Physics2D.Raycast(clickPoint, Vector2.zero);        
        
        if (raycastHit.collider == null)
        {
            WorldTouchEvents.ClickBypassCollidersDetected.Call(clickPoint);
        }
    }

	void OnDoubleClick(Vector3 touch)
	{
		var clickPoint = cam.ScreenToWorldPoint(touch);
		WorldTouchEvents.DoubleClickDetected.Call (clickPoint);
	}


	void OnStartMultitouch(Vector3 touch1, Vector3 touch2)
	{
		zoomDirection = ZoomingDirection.None;

		targetOrhtographicSize = zoomDirectionDetectorSize = cam.orthographicSize;
		lastTouchMagnitude = (touch2 - touch1).magnitude;
	}
	
	void OnProcessMultitouch(Vector3 touch1, Vector3 touch2)
	{
		if (_isEditingRoom || isAutoZoomingNow) return;

		multitouchCooldown = Time.time;
		
		var curDistance = (touch2 - touch1).magnitude;
		// Positive when the fingers close, which grows the size (zoom out). Example: fingers 100
		// px closer on a 1000 px wide screen at size 5 give 0.5, so 1.3 is added.
		var diffTouchMagnitude = lastTouchMagnitude - curDistance;
		
		// conversion to world units size change
		var distanceK = (diffTouchMagnitude / cam.pixelWidth) * targetOrhtographicSize;
		
		targetOrhtographicSize += (float)distanceK * 2 * 1.3f;
		
		lastTouchMagnitude = curDistance;

		// for zoom direction detection
		float zoomSizeChange = Mathf.Abs(cam.orthographicSize - zoomDirectionDetectorSize);
		// Direction compares the actual, lagging size with the reference; changes up to 0.1 leave
		// the previous direction in place.
		if (zoomSizeChange > 0.1f)
		{
			if (cam.orthographicSize > zoomDirectionDetectorSize)
			{
				zoomDirection = ZoomingDirection.ZoomOut;
			}
			else if (cam.orthographicSize < zoomDirectionDetectorSize)
			{
				zoomDirection = ZoomingDirection.ZoomIn;
			}
			if (zoomSizeChange > 1)
			{
				zoomDirectionDetectorSize = cam.orthographicSize;
			}
		}

		CheckWorldBounds();
	}

	void OnEndMultitouch()
	{
        WorldTouchEvents.MultitouchZoomEnd.Call(transform.position, zoomDirection);
	}

	void OnMouseZoom(float axisChange)
	{
		if (_isEditingRoom || isAutoZoomingNow) return;
		targetOrhtographicSize += axisChange;
		CheckWorldBounds();
	}

	void SetSize(float size)
	{
		float prevOrthoSize = cam.orthographicSize;
		int maxAnchorIndex = ZoomAnchors.Length - 1;

		// The target is clamped too, so repeated wheel or pinch input cannot accumulate past the
		// limits.
		targetOrhtographicSize = Mathf.Clamp(
			targetOrhtographicSize, 
			ZoomAnchors [0].AnchorOrtoSize, 
			ZoomAnchors [maxAnchorIndex].AnchorOrtoSize);

		float newOrthoSize = Mathf.Clamp(size, ZoomAnchors [0].AnchorOrtoSize, ZoomAnchors[maxAnchorIndex].AnchorOrtoSize);
		cam.orthographicSize = newOrthoSize;

		// Overwrites targetPosition.z on every call, so depth follows size; for example, size 3
		// gives z = -4.
		targetPosition.z = -(2f + cam.orthographicSize / 1.5f);

		// Percent is 0 at the smallest anchor and 1 at the largest; no event is raised when
		// clamping leaves the size unchanged.
		if (prevOrthoSize != newOrthoSize) {
			float percent = Mathf.InverseLerp(
				ZoomAnchors [0].AnchorOrtoSize, 
				ZoomAnchors [maxAnchorIndex].AnchorOrtoSize, 
				newOrthoSize);

			CameraEvents.OnZoomChanged.Call (percent);
		}
	}
	
	void CheckWorldBounds()
	{
		var nextPos = transform.position;
		var cameraMin = cam.ScreenToWorldPoint(Vector3.zero);
		var cameraMax = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, 0));
		
		// Uses else-if, so when both edges of an axis overflow, only the left or bottom correction
		// is applied; the transform is moved directly.
		if (cameraMin.x < LeftBottomMaxScreenPoint.x)
		{
			nextPos.x += LeftBottomMaxScreenPoint.x - cameraMin.x;
		}
		else if (cameraMax.x > RightTopMaxScreenPoint.x)
		{
			nextPos.x += RightTopMaxScreenPoint.x - cameraMax.x;
		}
		
		if (cameraMin.y < LeftBottomMaxScreenPoint.y)
		{
			nextPos.y += LeftBottomMaxScreenPoint.y - cameraMin.y;
		}
		else if (cameraMax.y > RightTopMaxScreenPoint.y)
		{
			nextPos.y += RightTopMaxScreenPoint.y - cameraMax.y;
		}
		
		transform.position = nextPos;
	}

	void Update()
	{
		// Auto-zoom bypasses the SmoothDamp easing entirely.
		if (isAutoZoomingNow)
		{
			AutoZoom();
			return;
		}


		transform.position = Vector3.SmoothDamp(
			transform.position, targetPosition, ref positionSmothVelocity, 0.05f);

		SetSize(Mathf.SmoothDamp(
			cam.orthographicSize, 
			targetOrhtographicSize, 
			ref ortographicsSmothVelocity, 0.05f));

		CheckWorldBounds();
	}

	void AutoZoom()
	{
		if (!isAutoZoomingNow)
			return;
		
		SetSize(Mathf.Lerp(zoomStartOrtoSize, targetOrhtographicSize, zoomPercent));
		transform.position = Vector3.Lerp(zoomStartPosition, targetPosition, zoomPercent);

		// On the first frame, a zoom that would change neither size nor position is completed at
		// once.
		if (Mathf.Abs (cam.orthographicSize - targetOrhtographicSize) < 0.05f && 
			Vector3.Distance(zoomStartPosition, targetPosition) < 0.05f && zoomPercent == 0)
		{
			zoomPercent = 1;
		}

		CheckWorldBounds();
		
		// This check runs before the increment, so the finish event fires on the frame after the
		// percent reaches 1.
		if (zoomPercent > 0.999f)
		{
			if(roomCell != null){
				CameraEvents.OnFinishCameraAutoAnchorToRoom.Call(roomCell);
			}else{
				CameraEvents.OnFinishCameraAutoAnchor.Call(targetPosition);
			}

			isAutoZoomingNow = false;
			// Velocities are zeroed so SmoothDamp restarts from rest instead of replaying motion
			// from before the auto-zoom.
			positionSmothVelocity = Vector3.zero;
			ortographicsSmothVelocity = 0;
			roomCell = null;
			
			return;
		}
		
		zoomPercent += Time.deltaTime * 4;
		if (zoomPercent > 1)
		{
			zoomPercent = 1;
		}
	}

	public AnchorEntry GetAnchor(AnchorType type)
	{
		for (int i = 0; i < ZoomAnchors.Length; ++i) 
			if(type == ZoomAnchors[i].AnchorType)
				return ZoomAnchors[i];

		// An anchor type missing from the array falls back to the last, largest entry.
		return ZoomAnchors[ZoomAnchors.Length - 1];
	}
	
	public void ZoomToAnchor(Vector3 world, AnchorType anchor, IVector2 cell, bool doNotZoomOut)
	{
		isAutoZoomingNow = true;
		zoomPercent = 0;
		zoomStartPosition = transform.position;
		zoomStartOrtoSize = cam.orthographicSize;

		targetPosition = world;
		targetPosition.z = zoomStartPosition.z;
		targetOrhtographicSize = GetAnchor(anchor).AnchorOrtoSize;
		// Keeps the current size when it is already at or below the anchor's size; for example,
		// start 3 and anchor 5 stay at 3.
		if(doNotZoomOut && zoomStartOrtoSize <= targetOrhtographicSize){
			targetOrhtographicSize = zoomStartOrtoSize;
		}
		roomCell = cell;
	}

	public void ZoomTopalaceCenter()
	{
		isAutoZoomingNow = true;
		zoomPercent = 0;
		zoomStartPosition = transform.position;
		zoomStartOrtoSize = cam.orthographicSize;
		
		// Only x is recentred; y keeps its current value.
		targetPosition = zoomStartPosition;
		targetPosition.x = 0;
		targetPosition.z = zoomStartPosition.z;
		targetOrhtographicSize = GetAnchor(AnchorType.SixRooms).AnchorOrtoSize;
	}

	public void ZoomOut(AnchorType anchorType)
	{
		var newAnchor = GetAnchor(anchorType);
		// Does nothing when the camera is already at or beyond the requested size.
		if(newAnchor.AnchorOrtoSize <= cam.orthographicSize)
			return;
		
		isAutoZoomingNow = true;
		zoomPercent = 0;
		zoomStartPosition = targetPosition = transform.position;
		zoomStartOrtoSize = cam.orthographicSize;
		targetOrhtographicSize = newAnchor.AnchorOrtoSize;
	}

	public void LockMove()
	{
		_cameraMoveLocked = true;
	}

	public void UnlockMove()
	{
		_cameraMoveLocked = false;
	}

	[ExEventHandler(typeof(NavigationEvents.IntentEditRoom))]
	void OnEditIntent(NavigationEvents.IntentEditRoom e)
	{
		// Passing the room cell makes the zoom finish with OnFinishCameraAutoAnchorToRoom, which
		// CameraNavigationManager uses to start the room editor.
		ZoomToAnchor(e.World, AnchorType.Room, e.Cell, false);
	}

	[ExEventHandler(typeof(NavigationEvents.IntentZoomToPoint))]
	void OnIntentZoomToPoint(NavigationEvents.IntentZoomToPoint e)
	{
		if (isAutoZoomingNow && roomCell != null) {
			return;
		}
		ZoomToAnchor(e.World, e.Anchor, null, e.DontZoomout);
	}
		
	[ExEventHandler(typeof(RoomEditorEvents.FinishEdit))]
	void OnRoomEditorFinished(BaseEvent e)
	{
	}

	[ExEventHandler(typeof(WindowsEvents.WindowIsOpening))]
	void OnWindowOpening(WindowsEvents.WindowIsOpening e)
	{
		// While the room editor window is open, drag movement, pinch and wheel zoom are ignored.
		if(e.Type == WindowType.RoomEditorWindow) {
			_isEditingRoom = true;
		}
	}

	[ExEventHandler(typeof(WindowsEvents.WindowIsClosed))]
	void OnWindowClosed(WindowsEvents.WindowIsClosed e)
	{
		if(e.Type == WindowType.RoomEditorWindow) {
			_isEditingRoom = false;
		}
	}
}
