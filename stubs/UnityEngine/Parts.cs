// Stand-in for the Unity engine (UnityEngine): time, input, application, screen, saved prefs, resources and the
// plain components (camera, renderers, text, colliders, animation, audio, canvas, GUI).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at one sixtieth of a second, where Unity's deltaTime measures each real frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Escape = 27,
        Space = 32
    }

    public enum TouchPhase
    {
        Began,
        Moved
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 deltaPosition;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && Host.keyDown == key; }
        public static bool anyKey { get { return Host.keyDown != KeyCode.None || Host.tapping || Host.touches.Length > 0; } }
        public static int touchCount { get { return Host.touches.Length; } }
        public static Touch[] touches { get { return Host.touches; } }
    }

    public enum SystemLanguage
    {
        English = 10,
        German = 15,
        Unknown = 42
    }

    public static class Application
    {
        static string dataPath;

        /// <summary>
        /// Always true, as in a built player; Unity's is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Settable here and falling back to the working directory; Unity's is read-only and points
        /// at a per-application folder.
        /// </summary>
        public static string persistentDataPath
        {
            get { return dataPath ?? Directory.GetCurrentDirectory(); }
            set { dataPath = value; }
        }

        /// <summary>The process's UI culture (LANG), as its neutral language; Unknown when none fits.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !Equals(culture, CultureInfo.InvariantCulture))
                {
                    culture = culture.Parent;
                }
                SystemLanguage language;
                // Since the enum has only English and German, any other language, French for one,
                // falls to Unknown, where Unity would name it.
                return Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }

        public static void Quit()
        {
            Host.Quit();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size, where Unity reports the real screen or window in pixels.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    /// <summary>Int and string values in one text file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            var parts = line.Split('\t');
                            if (parts.Length == 3)
                            {
                                values[Uri.UnescapeDataString(parts[1])] = parts[0] == "i" ? (object)int.Parse(parts[2]) : Uri.UnescapeDataString(parts[2]);
                            }
                        }
                    }
                }
                return values;
            }
        }

        internal static void Forget()
        {
            values = null;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int i ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }

        /// <summary>The saved keys and values, for the host's display.</summary>
        public static IEnumerable<KeyValuePair<string, object>> All { get { return Values.ToList(); } }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => (kv.Value is int ? "i" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t"
                + (kv.Value is int ? kv.Value.ToString() : Uri.EscapeDataString((string)kv.Value))));
        }
    }

    public static class Resources
    {
        public static ResourceRequest LoadAsync(string path)
        {
            var request = new ResourceRequest { asset = Host.LoadAsset(path) };
            Host.loads.Add(request);
            return request;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
        }

        /// <summary>
        /// Always projects orthographically from orthographicSize; Unity uses a perspective
        /// projection unless the camera is set orthographic, which it is not by default.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (2 * orthographicSize * aspect) + 0.5f, local.y / (2 * orthographicSize) + 0.5f, local.z);
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
        public Bounds bounds;

        public Sprite(Vector2 size)
        {
            bounds = new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0));
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        public int sortingLayerID;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material material
        {
            // Hands back the stored first material itself, where Unity's getter gives this
            // renderer its own copy, so a change here reaches every renderer holding the same
            // Material.
            get
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new[] { new Material() };
                }
                return m_Materials[0];
            }
            set { m_Materials = new[] { value }; }
        }

        public Material[] materials
        {
            get { return m_Materials; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
    }

    public class BoxCollider : Collider { }

    /// <summary>
    /// Keeps its current state. Animation events, given by the host as a clip would
    /// hold them, send a message to the object some seconds after a trigger or state starts.
    /// </summary>
    public class Animator : Behaviour
    {
        [Serializable]
        internal class AnimatorEvent
        {
            public string on;
            public float seconds;
            public string message;
        }

        [SerializeField] List<AnimatorEvent> events = new List<AnimatorEvent>();
        public string state = string.Empty;

        public void AddEvent(string triggerOrState, float seconds, string message)
        {
            events.Add(new AnimatorEvent { on = triggerOrState, seconds = seconds, message = message });
        }

        public void SetTrigger(string name)
        {
            Begin(name);
        }

        /// <summary>
        /// Does nothing, as SetTrigger switches state at once and leaves no pending trigger;
        /// Unity's clears a trigger that no transition has used yet.
        /// </summary>
        public void ResetTrigger(string name)
        {
        }

        public void Play(string stateName)
        {
            Begin(stateName);
        }

        public void Rebind()
        {
            state = string.Empty;
        }

        void Begin(string name)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            state = name;
            foreach (var e in events.Where(e => e.on == name))
            {
                Host.After(e.seconds, () =>
                {
                    if (this != null && gameObject.activeInHierarchy)
                    {
                        Host.SendMessage(gameObject, e.message);
                    }
                });
            }
        }
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Plays nothing and always reports success; Unity's returns false when there is no clip to
        /// play.
        /// </summary>
        public bool Play()
        {
            return true;
        }

    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    /// <summary>Playing writes one line to the host's log, as what a player would hear.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public float pitch = 1f;

        public void Play()
        {
            if (!mute)
            {
                Host.Log("[sound] " + (clip != null ? clip.name : name));
            }
        }

    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    /// <summary>cull is true while the graphic's rect lies wholly outside its parent's rect.</summary>
    public class CanvasRenderer
    {
        readonly Component graphic;

        internal CanvasRenderer(Component graphic)
        {
            this.graphic = graphic;
        }

        public bool cull
        {
            get
            {
                var rect = graphic.transform as RectTransform;
                var parent = rect != null ? rect.parent as RectTransform : null;
                if (parent == null)
                {
                    return false;
                }
                Vector2 size = new Vector2(rect.sizeDelta.x * rect.localScale.x, rect.sizeDelta.y * rect.localScale.y);
                var own = new Rect(rect.anchoredPosition.x - size.x / 2, rect.anchoredPosition.y - size.y / 2, size.x, size.y);
                return !own.Overlaps(parent.rect);
            }
        }
    }

    public enum TextAnchor
    {
        UpperLeft
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public TextAnchor alignment;
        public int fontSize;
    }

    public static class GUI
    {
        /// <summary>
        /// Ignores position and style and only records the text; Unity draws the label on screen.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Host.GuiLabels.Add(text);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Host.RequestScene(sceneBuildIndex);
        }

        /// <summary>Progress rises to 0.9 and stops there while allowSceneActivation is false.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return Host.RequestSceneAsync(sceneBuildIndex);
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    /// <summary>The analytics service: writes each event and its fields to the host's log.</summary>
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Host.Log("[analytics] " + customEventName + " " + string.Join(" ", eventData.Select(kv => kv.Key + "=" + kv.Value)));
            return AnalyticsResult.Ok;
        }
    }
}
