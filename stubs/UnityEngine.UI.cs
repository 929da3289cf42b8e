// Stand-in for Unity's UnityEngine.Events and UnityEngine.UI: UnityEvent, Text, Image, Button, Slider, Dropdown, InputField, ScrollRect, LayoutElement, CanvasScaler.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners() => calls.Clear();
        protected void Add(Delegate d) { if (d != null) calls.Add(d); }
        protected void Remove(Delegate d) => calls.RemoveAll(x => x.Equals(d));

        // For Instantiate: only listeners that are methods of objects inside the copied hierarchy move to the copy.
        internal UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            // Unity's Instantiate carries over only persistent listeners, not ones added with
            // AddListener, but here those run-time listeners are copied too.
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in calls)
                if (d.Target is Object o && map.TryGetValue(o, out var target))
                    copy.calls.Add(Delegate.CreateDelegate(d.GetType(), target, d.Method));
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public float preferredWidth => sprite != null ? sprite.rect.width : 0f;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f, maxValue = 1f;
        float _value;

        // Clamped to the range; fires onValueChanged only on a change.
        public float value
        {
            get => _value;
            set
            {
                var v = Math.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int _value;

        // Ignored without options; clamped to them; fires onValueChanged only on a change.
        public int value
        {
            get => _value;
            set
            {
                if (options.Count == 0) return;
                var v = Math.Clamp(value, 0, options.Count - 1);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        string _text = "";
        bool focused;

        // Fires onValueChanged only on a change.
        public string text
        {
            get => _text;
            set
            {
                var v = value ?? "";
                if (v == _text) return;
                _text = v;
                onValueChanged.Invoke(v);
            }
        }

        public bool isFocused => focused;
        /// <summary>
        /// Focus is only a flag: no keyboard input ever reaches the field, unlike Unity.
        /// </summary>
        public void Select() { focused = true; }
        public void DeactivateInputField() { focused = false; }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition = 1f;
    }

    public class LayoutElement : MonoBehaviour
    {
        /// <summary>
        /// Only stored, since no layout pass reads it here, whereas Unity's layout system sizes the
        /// object by it.
        /// </summary>
        public float preferredHeight = -1;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}
