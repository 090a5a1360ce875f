// Stands in for Unity UI's selectables: Selectable with its ColorBlock, Button, Toggle, Slider and InputField.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color disabledColor;
    }

    public class Selectable : UIBehaviour
    {
        /// <summary>
        /// This is only stored here: unlike Unity, changing it starts no colour transition on the
        /// graphic.
        /// </summary>
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white, disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f) };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_Value;
        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = value < minValue ? minValue : value > maxValue ? maxValue : value;
                if (m_Value == v)
                {
                    return;
                }
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public float normalizedValue
        {
            get { return maxValue == minValue ? 0f : (value - minValue) / (maxValue - minValue); }
            set { this.value = minValue + (maxValue - minValue) * (value < 0f ? 0f : value > 1f ? 1f : value); }
        }
    }

    /// <summary>
    /// This adds no members in this stub, while Unity's InputField has text, onValueChanged and
    /// more.
    /// </summary>
    public class InputField : Selectable
    {
    }
}
