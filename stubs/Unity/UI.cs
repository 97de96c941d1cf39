// Stand-in de Unity : Animator, images, UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems,
// UnityEngine.U2D et TextMeshPro (TMPro). Aucun rendu : les composants gardent leurs valeurs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> names = new();
        internal static readonly List<(Animator, Action<bool>, bool)> pending = new();
        private readonly Dictionary<int, bool> bools = new();
        private readonly List<(int, Action<bool>)> events = new();
        private string lastTrigger;

        /// <summary>
        /// StringToHash returns string.GetHashCode, which .NET randomizes per process, so an id
        /// differs between runs, unlike Unity's fixed hash. The name is also recorded for
        /// SetTrigger and State.
        /// </summary>
        public static int StringToHash(string name)
        {
            var hash = name.GetHashCode();
            names[hash] = name;
            return hash;
        }

        // Stand-in des événements d'animation : la scène attache une action à un paramètre ;
        // elle tourne à la frame suivante, comme un événement de clip (un trigger lui passe true)
        public void AddEvent(string parameter, Action<bool> action) => events.Add((StringToHash(parameter), action));

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        /// <summary>
        /// An id that never went through StringToHash throws KeyNotFoundException here, while Unity
        /// only logs a warning for an unknown parameter.
        /// </summary>
        public void SetTrigger(int id)
        {
            lastTrigger = names[id];
            Queue(id, true);
        }

        public void SetBool(int id, bool value)
        {
            bools[id] = value;
            Queue(id, value);
        }

        private void Queue(int id, bool value)
        {
            foreach (var (parameter, action) in events)
                if (parameter == id) pending.Add((this, action, value));
        }

        internal static void RunEvents()
        {
            foreach (var (animator, action, value) in pending.ToList())
            {
                if (!animator.gameObject.activeInHierarchy) continue;
                pending.Remove((animator, action, value));
                try { action(value); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal string State() =>
            string.Join(" ", bools.Select(pair => $"{names[pair.Key]}={pair.Value}").Prepend(lastTrigger == null ? "animator" : $"animator({lastTrigger})"));
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Lit la taille dans l'en-tête PNG ; pour d'autres données, renvoie false et ne change rien
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // JPEG data gives false here, although Unity decodes JPEG as well as PNG. No pixels
            // are read either, only the size from the header.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect, name = $"{rect.width}x{rect.height}" };
    }

    public class Canvas : Behaviour
    {
        // Mise en page des VerticalLayoutGroup actifs : enfants actifs du haut vers le bas, localPosition.y au centre de chacun
        public static void ForceUpdateCanvases()
        {
            foreach (var group in FindObjectsOfType<UI.VerticalLayoutGroup>(false).Where(group => group.enabled))
            {
                var top = 0f;
                foreach (var child in group.transform.children.Where(child => child.gameObject.activeSelf).OfType<RectTransform>())
                {
                    child.localPosition = new Vector3(child.localPosition.x, -top - child.rect.height / 2, child.localPosition.z);
                    top += child.rect.height + group.spacing;
                }
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Appels persistants, comme la liste OnClick d'une scène : ils suivent leur cible dans Instantiate
        private readonly List<(object target, MethodInfo method, object[] args)> persistent = new();
        protected readonly List<Delegate> runtime = new();

        public void AddPersistentListener(Object target, string methodName, params object[] args)
        {
            var method = target.GetType().GetMethod(methodName, args.Select(arg => arg.GetType()).ToArray());
            persistent.Add((target, method, args));
        }

        internal UnityEventBase CopyFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var (target, method, args) in persistent)
                copy.persistent.Add((SerializedFields.Copy(target, map), method, args.Select(arg => SerializedFields.Copy(arg, map)).ToArray()));
            return copy;
        }

        protected void InvokeAll(params object[] args)
        {
            try
            {
                foreach (var (target, method, arguments) in persistent.ToList()) method.Invoke(method.IsStatic ? null : target, arguments);
                foreach (var listener in runtime.ToList()) listener.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);

        // Comme dans Unity : changer la valeur d'un contrôle prévient ses écouteurs, seulement si elle change
        internal void Change(ref T0 current, T0 value)
        {
            if (EqualityComparer<T0>.Default.Equals(current, value)) return;
            current = value;
            Invoke(value);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Button : Behaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new();
        public bool interactable = true;
    }

    public class Slider : Behaviour
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new();
        public bool wholeNumbers;
        [SerializeField] private float current;

        public float value
        {
            get => current;
            // Unity clamps a slider value to minValue..maxValue (0..1 by default) before
            // notifying. This stub has no bounds and stores any value.
            set => onValueChanged.Change(ref current, wholeNumbers ? Mathf.RoundToInt(value) : value);
        }
    }

    public class Toggle : Behaviour
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new();
        [SerializeField] private bool current;

        public bool isOn
        {
            get => current;
            set => onValueChanged.Change(ref current, value);
        }
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution = new(800, 600);
    }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 spacing;
        public Vector2 cellSize = new(100, 100);
    }

    public class VerticalLayoutGroup : Behaviour
    {
        public float spacing;
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
    }
}

namespace UnityEngine.U2D
{
    public class Spline
    {
        private readonly List<(Vector3 position, float height)> points = new();
        public void Clear() => points.Clear();
        public int GetPointCount() => points.Count;
        public void InsertPointAt(int index, Vector3 point) => points.Insert(index, (point, 1f));
        public void SetPosition(int index, Vector3 point) => points[index] = (point, points[index].height);
        public void SetHeight(int index, float height) => points[index] = (points[index].position, height);
    }

    public class SpriteShapeController : Behaviour
    {
        public Spline spline { get; } = new();
        /// <summary>
        /// Empty in this stub, while Unity's BakeMesh builds the sprite shape mesh from the spline
        /// points.
        /// </summary>
        public void BakeMesh() { }
    }
}

namespace TMPro
{
    using UnityEngine;

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomLeft = bottomLeft;
            this.bottomRight = bottomRight;
        }
    }

    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public float fontSize = 36;
        public bool enableVertexGradient;
        public VertexGradient colorGradient;
    }

    public class TMP_InputField : Behaviour
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new();
        [SerializeField] private string current = "";

        public string text
        {
            get => current;
            set => onValueChanged.Change(ref current, value);
        }
    }

    public class TMP_Dropdown : Behaviour
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) => this.text = text;
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new();
        public List<OptionData> options = new();
        [SerializeField] private int current;

        public int value
        {
            get => current;
            // Unity's TMP_Dropdown clamps the value to the range of its options. Here any int is
            // stored, even when the option list is empty.
            set => onValueChanged.Change(ref current, value);
        }
    }
}
