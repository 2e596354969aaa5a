/*
 * Marker type allowed only on objects with a VisitorBehaviour, carrying TutorialMarker's id.
 */
using Characters;
using UnityEngine;

namespace Tutorial {
    [RequireComponent(typeof(VisitorBehaviour))]
    public class TutorialCharacterMarker : TutorialMarker {
    }
}
