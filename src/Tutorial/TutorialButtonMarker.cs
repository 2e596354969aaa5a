/*
 * Marker type allowed only on objects with a Button, carrying TutorialMarker's id.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial {
    [RequireComponent(typeof(Button))]
    public class TutorialButtonMarker : TutorialMarker {
    }
}
