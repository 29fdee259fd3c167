// Stand-in for the Unity engine (with its UI, events, scenes and TextMeshPro): a plain scene of
// GameObjects and components that draws nothing, holding only the members the plugins and their
// host call. AssetBundle reads a plain text format of its own (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        /// <summary>
        /// A GameObject leaves its parent or the scene; a component leaves its GameObject.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.Detach();
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, null);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Copy(parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // No scene is ever unloaded here, so every object already outlives a scene load.
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, new Transform())
        {
            roots.Add(this);
        }

        /// <summary>
        /// An object outside the scene, such as a part of a prefab, or a copy before it is placed.
        /// </summary>
        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            Attach(transform);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            // As the engine does, the component's own Awake runs as soon as it is added.
            componentType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        /// <summary>
        /// An active object, by names from a scene root down; empty parts are ignored.
        /// </summary>
        public static GameObject Find(string path)
        {
            GameObject found = null;
            IEnumerable<GameObject> candidates = roots;
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                found = candidates.FirstOrDefault(obj => obj.name == part && obj.activeSelf);
                if (found == null)
                {
                    return null;
                }
                candidates = found.transform.children.Select(child => child.gameObject);
            }
            return found;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        /// <summary>
        /// A deep copy: children and components with their field values.
        /// </summary>
        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name, (Transform)transform.Clone());
            foreach (Component component in components.Skip(1))
            {
                copy.Attach(component.Clone());
            }
            copy.activeSelf = activeSelf;
            copy.transform.SetParent(parent);
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 position;
        public Quaternion localRotation;

        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            Detach();
            this.parent = parent;
            if (parent == null)
            {
                GameObject.roots.Add(gameObject);
            }
            else
            {
                parent.children.Add(this);
            }
        }

        /// <summary>
        /// A child by '/'-separated names, inactive ones too.
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found?.children.FirstOrDefault(child => child.gameObject.name == part);
            }
            return found;
        }

        internal void Detach()
        {
            if (parent == null)
            {
                GameObject.roots.Remove(gameObject);
            }
            else
            {
                parent.children.Remove(this);
            }
            parent = null;
        }

        internal override Component Clone()
        {
            Transform copy = (Transform)base.Clone();
            copy.children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
    }

    /// <summary>
    /// The transform of UI objects, which here are the objects of a bundle's prefabs.
    /// </summary>
    public class RectTransform : Transform
    {
    }

    public struct Vector2
    {
        public static readonly Vector2 zero;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// A blank placeholder: a name and no samples.
    /// </summary>
    public class AudioClip : Object
    {
    }

    /// <summary>
    /// A blank placeholder: a name and no glyphs.
    /// </summary>
    public class Font : Object
    {
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }

        public void LoadRawTextureData(byte[] data)
        {
            if (data.Length < width * height * 4)
            {
                throw new ArgumentException("Not enough data for the texture's size.");
            }
            // Nothing is drawn here, so the pixels are checked but not kept.
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class RenderTexture : Object
    {
    }

    public class Camera : Component
    {
        public RenderTexture targetTexture;
    }

    public class Canvas : Component
    {
        public Camera worldCamera;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>
    /// A real bundle is built by the engine's editor only, so this one reads UTF-8 text, one asset a
    /// line: "&lt;type's full name&gt; &lt;name&gt;". A GameObject or a component is named by a
    /// '/'-path whose first part is a prefab's root; every object along it is made as needed and the
    /// last one gets that component.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            AssetBundle bundle = new AssetBundle();
            foreach (string line in Encoding.UTF8.GetString(binary).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] entry = line.Split(' ', 2);
                Type type = typeof(AssetBundle).Assembly.GetType(entry[0], true);
                if (type != typeof(GameObject) && !type.IsSubclassOf(typeof(Component)))
                {
                    Object asset = (Object)Activator.CreateInstance(type);
                    asset.name = entry[1];
                    bundle.assets.Add(asset);
                    continue;
                }
                string[] names = entry[1].Split('/');
                GameObject obj = bundle.LoadAsset<GameObject>(names[0]);
                if (obj == null)
                {
                    obj = new GameObject(names[0], new RectTransform());
                    bundle.assets.Add(obj);
                }
                foreach (string name in names.Skip(1))
                {
                    Transform child = obj.transform.Find(name);
                    if (child == null)
                    {
                        child = new GameObject(name, new RectTransform()).transform;
                        child.SetParent(obj.transform);
                    }
                    obj = child.gameObject;
                }
                if (type != typeof(GameObject))
                {
                    obj.AddComponent(type);
                }
            }
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return assets.OfType<T>().ToArray();
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return assets.OfType<T>().FirstOrDefault(asset => asset.name == name);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            assets.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode
    {
        Single
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName)
        {
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            calls?.Invoke();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public bool raycastTarget = true;
    }

    public class RawImage : MonoBehaviour
    {
        public bool raycastTarget = true;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();

        internal override Component Clone()
        {
            Button copy = (Button)base.Clone();
            copy.onClick = new UnityEvent();
            return copy;
        }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        private void Awake()
        {
            current = this;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public static TMP_FontAsset CreateFontAsset(UnityEngine.Font font)
        {
            return new TMP_FontAsset { name = font.name };
        }
    }
}
