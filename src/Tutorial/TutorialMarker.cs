using UnityEngine;

namespace Tutorial {
    /// <summary>
    /// Базовый класс для маркеров
    /// </summary>
    public abstract class TutorialMarker : MonoBehaviour {
        /// <summary>
        /// Строковый идентификатор маркера
        /// </summary>
        public string Marker;
    }
}
