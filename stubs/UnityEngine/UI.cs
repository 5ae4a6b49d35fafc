// Stand-in for Unity's events and UI widgets (UnityEngine.UI): only the members that the
// project's scripts call. A host plays the user by invoking onClick, setting Dropdown.value,
// InputField.text and Toggle.isOn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            calls?.Invoke();
        }
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call)
        {
            calls += call;
        }

        public void Invoke(T0 arg0)
        {
            calls?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : UIBehaviour
    {
        public string text = "";
    }

    public class InputField : UIBehaviour
    {
        public string text = "";
    }

    public class Button : UIBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : UIBehaviour
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Dropdown : UIBehaviour
    {
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        /// <summary>
        /// Setting options leaves the caption as it was, unlike Unity, whose setter refreshes the
        /// caption to the current option's text.
        /// </summary>
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText;
        public bool interactable = true;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        int current;

        /// <summary>
        /// Kept within the options; onValueChanged fires only when the value changes.
        /// </summary>
        public int value
        {
            get { return current; }
            set
            {
                if (Set(value))
                {
                    onValueChanged.Invoke(current);
                }
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input);
        }

        bool Set(int input)
        {
            input = Math.Max(0, Math.Min(input, options.Count - 1));
            if (input == current || options.Count == 0)
            {
                return false;
            }
            current = input;
            // A null captionText throws here, whereas Unity skips the caption when none is set.
            captionText.text = options[current].text;
            return true;
        }
    }
}
