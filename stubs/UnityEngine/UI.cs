// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and
// TextMeshPro: the parts the scripts drive. What an element shows is printed when it changes.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveListener(UnityAction call) => _calls.Remove(call);
        public void Invoke() { foreach (var call in _calls.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var call in _calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        private Color _color = Color.white;

        public Color color
        {
            get => _color;
            set { if (_color != value) Shows("colour " + value); _color = value; }
        }

        internal void Shows(string what)
        {
            if (gameObject.activeInHierarchy)
                Player.Show(gameObject, what);
        }
    }

    public class Image : Graphic
    {
        private float _fillAmount = 1f;

        /// <summary>
        /// The setter stores the value as given, while Unity's Image clamps fillAmount to the range
        /// 0 to 1, so a value such as 1.3 stays 1.3 here.
        /// </summary>
        public float fillAmount
        {
            get => _fillAmount;
            set
            {
                if (System.Math.Round(_fillAmount, 1) != System.Math.Round(value, 1))
                    Shows(string.Format("fill {0:F1}", value));
                _fillAmount = value;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>A click reaches the listeners of an active, interactable button.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
                onClick.Invoke();
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        private float _position = 1f;

        public float verticalNormalizedPosition
        {
            get => _position;
            set { if (_position != value && gameObject.activeInHierarchy) Player.Show(gameObject, string.Format("scrolled to {0:F1}", value)); _position = value; }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        private string _text = "";

        public string text
        {
            get => _text;
            set { if (_text != value) Shows("text \"" + value + "\""); _text = value; }
        }
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = "";

        public SubmitEvent onEndEdit { get; } = new SubmitEvent();

        public string text
        {
            get => _text;
            set { if (_text != value && gameObject.activeInHierarchy) UnityEngine.Player.Show(gameObject, "text \"" + value + "\""); _text = value; }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        /// <summary>
        /// A Vector3 here, while Unity's PointerEventData.position is a Vector2.
        /// </summary>
        public Vector3 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public abstract class BaseRaycaster : MonoBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
