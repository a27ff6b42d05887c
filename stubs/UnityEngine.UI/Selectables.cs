// Stand-in for UnityEngine.UI selectables (Unity UI package): Selectable, Button, Slider and Scrollbar with their values and events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        float m_Value;
        float m_MinValue;
        float m_MaxValue = 1f;

        public float minValue { get => m_MinValue; set { m_MinValue = value; m_Value = Clamp(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; m_Value = Clamp(m_Value); } }
        /// <summary>
        /// Unlike Unity's Slider and Scrollbar, neither type has onValueChanged, so value and
        /// SetValueWithoutNotify act the same.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Clamp(value); }

        public void SetValueWithoutNotify(float input) { m_Value = Clamp(input); }

        float Clamp(float v) => Mathf.Clamp(v, m_MinValue, m_MaxValue);
    }

    public class Scrollbar : Selectable
    {
        float m_Value;
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
        [SerializeField] RectTransform m_HandleRect;
        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }

        public void SetValueWithoutNotify(float input) { m_Value = Mathf.Clamp01(input); }
    }
}
