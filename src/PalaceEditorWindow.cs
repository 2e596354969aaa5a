/*
 * Drives the palace-editing overlay: it opens on StartEdit, closes on FinishEdit or an edit-room
 * intent, and turns a long press on a movable room into a swap edit. OnStartLongPress arms a press
 * only when the camera is zoomed far, no edit is running, no room placement is forced and a
 * movable room lies under the touch. Update then adds up the held time and drives the progress
 * indicator until it reports completion. A zoom change or a stopped press cancels it.
 */
using LastHero;
using UI.Windows;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PalaceEditorWindow : BaseWindow
{
    [SerializeField] GameObject _acceptButtonPanel;

    [SerializeField] PressProgress _longPressProgress;

    Camera worldCamera;

    /// <summary>
    /// Long-press state shared by the touch handlers and Update: whether a press is armed, the
    /// seconds held and its world position.
    /// </summary>
    bool isLongPressing;
    float longPressTime;
    Vector3 longPressPosition;

    bool _isEditing;
    bool _isSwapping;

    bool _isFarEnoughToEditPalace = true;

    protected void Awake()
    {
        base.Awake();
        worldCamera = GameObject.FindGameObjectWithTag("WorldCamera").GetComponent<Camera>();
        _longPressProgress.gameObject.SetActive(false);
    }

    public void OnFinishClick()
    {
        Singleton<PalaceEditor>.Instance.StopEdit(true);
    }

    void Update()
    {
        if (!isLongPressing) return;

        longPressTime += Time.deltaTime;

        // The indicator is placed only after 0.3 s of holding, at the press point converted to
        // viewport space, so brief touches show nothing.
        if(longPressTime > 0.3f && !_longPressProgress.gameObject.activeSelf)
        {
            Vector3 v = worldCamera.WorldToViewportPoint(longPressPosition);
            _longPressProgress.Setup(v);
        }

        // SetTime returning true ends the press; the flag is cleared first so Update stops before
        // the completion handler runs.
        if(_longPressProgress.SetTime(longPressTime))
        {
            isLongPressing = false;
            _longPressProgress.gameObject.SetActive(false);

            OnLongPressComplete();
        }
    }

    void OnLongPressComplete()
    {
        if(!_isEditing)
        {
            // The room is looked up again from the stored position, and the swap starts only if no
            // edit began during the hold.
            RoomBehaviour r = Singleton<PalaceBehaviour>.Instance.FindRoomByWorldCoordinates(longPressPosition);
            if(r != null)
            {
                _isSwapping = Singleton<PalaceEditor>.Instance.StartEditSwapRoom(r);
            }
        }
    }

    #region ExEvent handlers

    [ExEvent.ExEventHandler(typeof(ExEvent.PalaceEditorEvents.FinishEdit))]
    [ExEvent.ExEventHandler(typeof(ExEvent.NavigationEvents.IntentEditRoom))]
    void OnFinish(ExEvent.BaseEvent e)
    {
        _isEditing = false;
        _isSwapping = false;
        CloseWindow();
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.PalaceEditorEvents.StartEdit))]
    void OnStart(ExEvent.BaseEvent e)
    {
        _isEditing = true;
        // The accept panel is hidden while a room must be placed, so the player cannot finish
        // before placing it.
        _acceptButtonPanel.SetActive(!Singleton<PalaceEditor>.Instance.IsForcedToPlaceRoom());
        ShowWindow();
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.PalaceEditorEvents.LayoutChanged))]
    void OnRoomSwapped(ExEvent.BaseEvent e)
    {
        _isSwapping = false;
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.CameraEvents.OnZoomChanged))]
    void ZoomChanged(ExEvent.CameraEvents.OnZoomChanged e)
    {
        _isFarEnoughToEditPalace = e.IsFar;

        if(isLongPressing)
        {
            isLongPressing = false;
            _longPressProgress.gameObject.SetActive(false);
        }
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.WorldTouchEvents.StartLongPress))]
    void OnStartLongPress(ExEvent.WorldTouchEvents.StartLongPress e)
    {
        if(!_isFarEnoughToEditPalace)
        {
            return;
        }

        if(_isEditing || Singleton<PalaceEditor>.Instance.IsForcedToPlaceRoom())
        {
            return;
        }

        RoomBehaviour r = Singleton<PalaceBehaviour>.Instance.FindRoomByWorldCoordinates(e.World);

        if(r == null)
        {
            return;
        }

        if(!Singleton<PalaceEditor>.Instance.CanMoveRoom(r))
        {
            return;
        }

        isLongPressing = true;
        longPressTime = 0;
        longPressPosition = e.World;
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.WorldTouchEvents.StopLongPress))]
    void OnStopLongPress(ExEvent.WorldTouchEvents.StopLongPress e)
    {
        isLongPressing = false;
        _longPressProgress.gameObject.SetActive(false);
    }


    #endregion
}
