// Stand-in for the Unity engine's event system (UnityEngine.EventSystems: EventSystem,
// BaseEventData, PointerEventData, EventTrigger, the pointer handler interfaces), for running the game's scripts off-engine.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        // The first enabled, live one, as in Unity.
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                systems.Remove(value);
                if (value != null) systems.Insert(0, value);
            }
        }

        // No pointer is ever over the UI here.
        public bool IsPointerOverGameObject(int pointerId) => false;

        void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        void OnDisable() { systems.Remove(this); }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IPointerClickHandler { }
    public interface IPointerDownHandler { }
    public interface IPointerUpHandler { }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }
    }
}
