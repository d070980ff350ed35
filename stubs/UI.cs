// A plain stand-in for the Unity engine's UI package (not the real one): the controls keep their values.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        // Listeners added at run time belong to this button: a copy made by Instantiate starts with none.
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        protected virtual void Start() { }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Slider : MonoBehaviour
    {
        float v;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public float value { get => v; set => v = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }
}
