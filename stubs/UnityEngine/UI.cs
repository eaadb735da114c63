// Stand-in for Unity's UI (UnityEngine.UI) and events (UnityEngine.Events): text, buttons, input fields, sliders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // Calls set in the Inspector: a component and the name of its method; they are copied with the object.
        [NonSerialized] internal List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();

        public void AddPersistentListener(Object target, string method) { persistent.Add(new KeyValuePair<Object, string>(target, method)); }

        internal UnityEventBase Clone(Func<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.persistent = persistent.Select(p => new KeyValuePair<Object, string>(map(p.Key), p.Value)).ToList();
            return copy;
        }

        protected void Call(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogError((e is TargetInvocationException ? e.InnerException : e).ToString()); }
        }

        protected void InvokePersistent()
        {
            foreach (KeyValuePair<Object, string> p in persistent.ToList())
            {
                Component c = (Component)p.Key;
                // Persistent calls get only a method name here, so the argument given to
                // UnityEvent<T0>.Invoke never reaches them, whereas Unity can pass it to a dynamic
                // persistent call.
                if (c != null) Engine.SendTo(c.gameObject, p.Value);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in calls.ToList()) Call(() => call());
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }

        public void Invoke(T0 arg)
        {
            InvokePersistent();
            foreach (UnityAction<T0> call in calls.ToList()) Call(() => call(arg));
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;
        public Color color = Color.black;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Behaviour
    {
        string m_Text = string.Empty;
        public UnityEvent<string> onValueChange = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                m_Text = value;
                onValueChange.Invoke(value);
            }
        }
    }

    public class Slider : Behaviour
    {
        float m_Value;
        public float minValue;
        /// <summary>
        /// Changing minValue or maxValue here leaves the current value as it is, whereas Unity's
        /// Slider clamps the value again when either bound is set.
        /// </summary>
        public float maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
