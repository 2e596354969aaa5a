/*
 * Turns pointer input into board actions. Pressing on a stable gem starts a touch. If the pointer
 * is released while still in that state, the gem under the release point is tapped. Moving more
 * than 3% of the screen width first turns the touch into a drag, which swaps the pressed gem
 * toward the pointer. The board camera is found by tag and the board by type in Start, and leaving
 * the screen cancels the gesture.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MiriZa.Match3
{
    public class GestureReceiver : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public string CameraTag = "BoardCamera";

        private Camera _boardCamera;
        private GameBoard _board;

        private GestureState _gestureState;

        private Vector2 _start;
        private Vector2 _end;
        private Gem _gem;

        private void Start()
        {
            var cameraGO = GameObject.FindGameObjectWithTag(CameraTag);
            if (cameraGO == null)
            {
                Debug.LogError("No camera with tag " + CameraTag + " found on scene!");
            }
            else
            {
                _boardCamera = cameraGO.GetComponent<Camera>();
            }

            _board = FindObjectOfType<GameBoard>();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // New presses are ignored while a gesture is running, so a second touch can't restart
            // it.
            if (_gestureState != GestureState.None) return;

            _gem = null;
            _gestureState = GestureState.Touch;
            _start = eventData.position;
            _gem = GetGem(_start);
            // A press on empty space or on a gem that isn't stable ends the gesture at once.
            if (_gem == null || !(_gem.IsStable))
            {
                Debug.Log("Clicked at wrong gem!");
                _gestureState = GestureState.None;
                _gem = null;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Only a gesture still in Touch counts as a tap; after a drag or a cancel, releasing
            // just resets the state.
            if (_gestureState == GestureState.Touch)
            {
                _end = eventData.position;
                // The tapped gem is the one under the release point, which can differ from the gem
                // that was pressed.
                _gem = GetGem(_end);
                if (_gem != null)
                    _board.TouchGem(_gem);
            }

            _gestureState = GestureState.None;
        }

        private void Update()
        {
            if (_gestureState != GestureState.Touch) return;

            var posX = Input.mousePosition.x;
            var posY = Input.mousePosition.y;
            // If the pointer leaves the screen the gesture is dropped, and the later pointer-up
            // then does nothing.
            if (posX < 0 || posX > Screen.width || posY < 0 || posY > Screen.height)
            {
                _gestureState = GestureState.None;
                return;
            }

            // drag gesture
            if (_gestureState != GestureState.Touch) return;
            // Example: on a screen 1080 px wide the drag starts once the pointer is 32.4 px from
            // the press point.
            if (Vector2.Distance(Input.mousePosition, _start) < Screen.width * 0.03f) return;
            // The state becomes Drag before the gem check, so each gesture tries at most one swap,
            // even if that swap is skipped.
            _gestureState = GestureState.Drag;
            Gem gem = GetGem(_start);
            // The gem under the press point is looked up again; if it is no longer the pressed
            // gem, no swap is made.
            if (gem != _gem) return;
            // Example: moving the pointer (40, 10) px from the press point gives a direction of
            // about (0.97, 0.24).
            var dir = new Vector2(posX, posY) - _start;
            dir.Normalize();
            _board.SwapGem(_gem, dir);
        }

        private Gem GetGem(Vector2 pos)
        {
            return _board.GetGem(_boardCamera.ScreenToWorldPoint(pos));
        }

        private enum GestureState
        {
            None,
            Touch,
            Drag
        }
    }
}
