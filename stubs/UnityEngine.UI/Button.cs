// Stand-in for UnityEngine.UI selectables: a Button invokes onClick when clicked while active, enabled and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A click from any pointer button counts here; Unity's Button reacts only to the left
            // button.
            if (!isActiveAndEnabled || !interactable)
            {
                return;
            }

            m_OnClick.Invoke();
        }

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}
