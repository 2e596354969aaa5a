using UnityEngine;

namespace Tutorial {
    /// <summary>
    /// Marker type allowed only on objects with a BoxCollider2D, carrying TutorialMarker's id.
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public class TutorialWarcampColliderTriggerMarker : TutorialMarker {
    }
}
