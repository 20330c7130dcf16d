// Stand-in for the Unity engine: UnityEvents, the UI components (UnityEngine.UI, TMPro) and the
// pointer events. Nothing is drawn; the components keep what the scripts and the host set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Unlike Unity, whose AddListener takes a UnityAction delegate, this stub records a target
    /// object, a method name and an optional argument, and Invoke finds the target's public method
    /// by that name through reflection.
    /// </summary>
    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Clone(Func<Object, Object> remap);
    }

    /// <summary>Calls wired as the editor wires them: a target, a method name and an optional argument.</summary>
    public class UnityEvent : UnityEventBase
    {
        readonly List<(Object target, string method, object argument)> calls = new();

        public void AddListener(Object target, string method, object argument = null) => calls.Add((target, method, argument));

        public void Invoke()
        {
            foreach (var (target, method, argument) in calls.ToList())
            {
                var args = argument == null ? Array.Empty<object>() : new[] { argument };
                var info = target.GetType().GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length
                    && (args.Length == 0 || m.GetParameters()[0].ParameterType.IsInstanceOfType(argument)));
                try { info.Invoke(target, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        internal override UnityEventBase Clone(Func<Object, Object> remap)
        {
            var copy = new UnityEvent();
            foreach (var (target, method, argument) in calls)
                copy.calls.Add((remap(target), method, argument is Object o ? remap(o) : argument));
            return copy;
        }
    }

    public class UnityEvent<T> : UnityEventBase
    {
        readonly List<Action<T>> listeners = new();

        public void AddListener(Action<T> call) => listeners.Add(call);

        public void Invoke(T value)
        {
            foreach (var listener in listeners.ToList()) listener(value);
        }

        // What a UI control's value setter does: a new value is kept and sent to the listeners.
        internal void Change(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            Invoke(value);
        }

        // Listeners added at run time are not copied, as in Unity.
        internal override UnityEventBase Clone(Func<Object, Object> remap) => new UnityEvent<T>();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public bool interactable = true;
        public UnityEvent onClick = new();
    }

    public class Slider : Component
    {
        [SerializeField] float sliderValue;
        public UnityEvent<float> onValueChanged = new();

        /// <summary>
        /// Unity's Slider clamps a set value to minValue..maxValue (0 to 1 by default); this setter
        /// keeps any value as given.
        /// </summary>
        public float value { get => sliderValue; set => onValueChanged.Change(ref sliderValue, value); }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;

    public class TMP_Text : Component
    {
        public string text = "";
        public Color color;
    }

    public class TMP_InputField : Component
    {
        [SerializeField] string fieldText = "";
        public UnityEvent<string> onValueChanged = new();

        public string text { get => fieldText; set => onValueChanged.Change(ref fieldText, value); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton
        {
            Left,
            Right
        }

        public InputButton button;
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
