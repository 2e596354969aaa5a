/*
 * Marker type allowed only on objects with a MapMission, carrying TutorialMarker's id.
 */
using UnityEngine;

namespace Tutorial {
    [RequireComponent(typeof(MapMission))]
    public class TutorialMissionMarker : TutorialMarker {
    }
}
