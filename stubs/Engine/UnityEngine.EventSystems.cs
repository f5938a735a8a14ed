// Stand-in for Unity's UnityEngine.EventSystems: pointer event data and event triggers. The
// player's taps reach buttons directly, so the pointer is never over a UI object here.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public RaycastResult pointerPressRaycast;
        public RaycastResult pointerCurrentRaycast;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem _fallback;

        public static EventSystem current
        {
            get
            {
                var found = FindObjectOfType<EventSystem>();
                // With no EventSystem in the scene, this creates one once and reuses it, where
                // Unity's current would give null.
                return found != null ? found : _fallback ?? (_fallback = new GameObject("EventSystem", false).AddComponent<EventSystem>());
            }
        }

        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    /// <summary>
    /// Unity's EventTrigger calls matching entries' callbacks on pointer events, but this one only
    /// holds its list and never invokes it.
    /// </summary>
    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}
