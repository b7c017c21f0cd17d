// Stand-in for the Unity engine and TextMeshPro: objects, components in a GameObject tree, the
// clock and the keyboard, which the host (the example or a test) sets each frame.
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Component> live = new();
        public string name;

        /// <summary>
        /// Only components are found, and every one ever added stays listed. Unity also finds other
        /// object types and leaves out destroyed ones.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        public readonly List<Component> components = new();
        public readonly List<GameObject> children = new();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { name = name, gameObject = this };
            components.Add(c);
            live.Add(c);
            return c;
        }

        internal IEnumerable<Component> Tree() => components.Concat(children.SelectMany(c => c.Tree()));
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.Tree().OfType<T>().ToArray();
    }

    public class MonoBehaviour : Component { }

    public static class Time
    {
        public static float unscaledTime;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public enum KeyCode { None, C, F9, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt }

    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new(), pressed = new();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>
        /// GetKeyDown stays true until the host clears pressed, unlike Unity, which reports it only
        /// in the frame the key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_FontAsset : Object { }

    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public TMP_FontAsset font = new() { name = "handwriting" };
        public float fontSize = 12f, lineSpacing, characterSpacing, wordSpacing, fontSizeMin, fontSizeMax;
        public bool enableWordWrapping, enableAutoSizing;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public string text;
        public TMP_FontAsset fontAsset = new() { name = "handwriting" };
        public TMP_Text textComponent;
        public bool isFocused;
    }
}
