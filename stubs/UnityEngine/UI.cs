// Stand-in for Unity's UI (UnityEngine.UI), its events and the pointer handlers of UnityEngine.EventSystems.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action listeners;
        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T>
    {
        event Action<T> listeners;
        public void AddListener(Action<T> call) => listeners += call;
        public void Invoke(T value) => listeners?.Invoke(value);
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text { get; set; } = "";
        internal override string Describe() => $"Text \"{text.Replace("\n", "\\n")}\"";
    }

    public class Image : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new(1, 1, 1, 1);
        internal override string Describe() => $"Image sprite={sprite?.ToString() ?? "none"} color={color}";
    }

    public class Button : Component
    {
        public bool interactable { get; set; } = true;
        public Image image => GetComponent<Image>();
        public UnityEvent onClick { get; } = new();
        internal override string Describe() => $"Button interactable={interactable}";
    }

    public class ToggleGroup : Component
    {
        internal readonly List<Toggle> toggles = new();
    }

    public class Toggle : Component
    {
        bool on;
        ToggleGroup toggleGroup;
        public UnityEvent<bool> onValueChanged { get; } = new();
        /// <summary>
        /// Setting a group never removes the toggle from its old group, and a null group throws
        /// here. Unity's setter accepts null to leave the group.
        /// </summary>
        public ToggleGroup group { get => toggleGroup; set { toggleGroup = value; value.toggles.Add(this); } }

        /// <summary>Switched on, it switches the others of its group off.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                // Turning a toggle on switches the other members of its group off, each of which
                // raises its own onValueChanged.
                if (on && toggleGroup != null) foreach (var t in toggleGroup.toggles) if (t != this) t.isOn = false;
                onValueChanged.Invoke(on);
            }
        }

        internal override string Describe() => $"Toggle on={on}";
    }

    public class InputField : Component
    {
        public string text { get; set; } = "";
        internal override string Describe() => $"InputField \"{text}\"";
    }
}
