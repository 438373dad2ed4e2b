// Plain stand-in for the Unity engine (not Unity's code): UI widgets, drag events and TextMeshPro texts.
namespace UnityEngine.UI
{
    // The value stays within minValue..maxValue.
    public class Slider : MonoBehaviour
    {
        float current, low, high = 1f;

        public float minValue { get => low; set { low = value; this.value = current; } }
        public float maxValue { get => high; set { high = value; this.value = current; } }

        public float value
        {
            get => current;
            set
            {
                // Setting value here raises no onValueChanged event, unlike Unity's Slider, which
                // invokes it when the value changes.
                current = Mathf.Clamp(value, low, high);
            }
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public bool raycastTarget { get; set; } = true;
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    // Made by the host when it plays a drag.
    public class PointerEventData
    {
        public GameObject pointerDrag { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
