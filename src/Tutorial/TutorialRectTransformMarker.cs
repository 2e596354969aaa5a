/*
 * Marker type allowed only on objects with a RectTransform, carrying TutorialMarker's id.
 */
using UnityEngine;

namespace Tutorial {
    [RequireComponent(typeof(RectTransform))]
    public class TutorialRectTransformMarker : TutorialMarker {
    }
}
