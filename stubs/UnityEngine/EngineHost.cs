// Stand-in for the Unity engine's player loop. Not part of Unity: the host (the example or a test)
// loads a scene built in code, feeds input and runs frames; the engine calls the behaviours' life
// cycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines and Invoke.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Object> s_toDestroy = new List<Object>();
        static List<Action> s_posted = new List<Action>();
        static readonly List<(MonoBehaviour target, string method, float time)> s_invokes = new List<(MonoBehaviour, string, float)>();
        static readonly Dictionary<(System.Type, string), MethodInfo> s_methods = new Dictionary<(System.Type, string), MethodInfo>();
        static bool s_loading;
        static bool s_initialized;
        internal static HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_nextKeys = new HashSet<KeyCode>();
        static string s_nextText = "";

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Loads a scene: objects built by <paramref name="build"/> wake together once it returns, as
        /// a loaded scene does; then, the first time, the [RuntimeInitializeOnLoadMethod] methods run.
        /// </summary>
        public static void LoadScene(Action build)
        {
            // The old scene goes and the new one wakes within this call, before the host's next
            // Frame; Unity's SceneManager.LoadScene completes only in the following frame.
            foreach (var go in AllObjects().Where(g => g.transform.parent == null && !g.m_dontDestroy))
                DestroyNow(go);
            s_loading = true;
            try { build(); }
            finally { s_loading = false; }
            foreach (var go in AllObjects())
                if (go.activeInHierarchy)
                    WakeTree(go);
            if (!s_initialized)
            {
                s_initialized = true;
                RunInitializers();
            }
        }

        /// <summary>Destroys every object and forgets the session, so the next LoadScene starts afresh.</summary>
        public static void Reset()
        {
            foreach (var go in AllObjects().Where(g => g.transform.parent == null))
                DestroyNow(go);
            s_objects.Clear();
            s_toDestroy.Clear();
            s_posted.Clear();
            s_invokes.Clear();
            s_keysDown.Clear();
            s_nextKeys.Clear();
            s_nextText = "";
            s_initialized = false;
            QuitRequested = false;
            Input.inputString = "";
        }

        /// <summary>A key that is down in the next frame.</summary>
        public static void PressKey(KeyCode key) => s_nextKeys.Add(key);

        /// <summary>Text typed in the next frame; the focused input field takes it.</summary>
        public static void Type(string text) => s_nextText += text;

        /// <summary>Runs an action in the next frame, before Start and Update (SDK answers use it).</summary>
        public static void Post(Action action) => s_posted.Add(action);

        /// <summary>A click on an object: a Button, Toggle, input field or EventTrigger on it.</summary>
        public static void Click(GameObject target)
        {
            if (!target || !target.activeInHierarchy)
                return;
            // Only components on target itself answer; Unity's event system would hand the click
            // up to the nearest parent that handles it.
            var selectable = target.GetComponent<Selectable>();
            if (selectable != null && !selectable.interactable)
                return;
            EventSystem.current?.SetSelectedGameObject(target);
            if (target.GetComponent<TMP_InputField>() is TMP_InputField field)
                field.ActivateInputField();
            if (target.GetComponent<Toggle>() is Toggle toggle)
                toggle.isOn = !toggle.isOn;
            target.GetComponent<Button>()?.onClick.Invoke();
            var trigger = target.GetComponent<EventTrigger>();
            if (trigger != null)
                foreach (var entry in trigger.triggers.Where(e => e.eventID == EventTriggerType.PointerClick).ToList())
                    entry.callback.Invoke(new BaseEventData(EventSystem.current));
        }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            s_keysDown = s_nextKeys;
            s_nextKeys = new HashSet<KeyCode>();
            Input.inputString = s_nextText;
            s_nextText = "";

            var posted = s_posted;
            s_posted = new List<Action>();
            foreach (var action in posted)
                Guard(action);

            foreach (var mb in Behaviours().Where(b => b.m_awoken && !b.m_started && b.isActiveAndEnabled))
            {
                mb.m_started = true;
                Call(mb, "Start");
            }
            TMP_InputField.ProcessInput();
            foreach (var mb in Behaviours().Where(b => b.m_started && b.isActiveAndEnabled))
                Call(mb, "Update");
            foreach (var mb in Behaviours())
            {
                foreach (var coroutine in mb.m_coroutines.ToList())
                    Guard(coroutine.Step);
                mb.m_coroutines.RemoveAll(c => c.Done);
            }
            foreach (var due in s_invokes.Where(i => i.time <= Time.time).ToList())
            {
                s_invokes.Remove(due);
                if (due.target)
                    Call(due.target, due.method);
            }
            foreach (var mb in Behaviours().Where(b => b.m_started && b.isActiveAndEnabled))
                Call(mb, "LateUpdate");
            var doomed = s_toDestroy.ToList();
            s_toDestroy.Clear();
            foreach (var obj in doomed)
                DestroyNow(obj);
        }

        /// <summary>Runs frames covering <paramref name="seconds"/> of game time.</summary>
        public static void RunFor(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds; t += deltaTime)
                Frame(deltaTime);
        }

        /// <summary>Every live object, active or not, for the host to read.</summary>
        public static IEnumerable<GameObject> SceneObjects => AllObjects();

        internal static IEnumerable<GameObject> AllObjects() => s_objects.Where(g => !g.m_destroyed).ToList();

        static List<MonoBehaviour> Behaviours() => AllObjects().SelectMany(g => g.m_components.OfType<MonoBehaviour>()).ToList();

        internal static void Track(GameObject go) => s_objects.Add(go);

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && !s_loading && c.gameObject.activeInHierarchy)
                Wake(mb);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (s_loading)
                return;
            if (active)
            {
                WakeTree(go);
                return;
            }
            foreach (var mb in go.GetComponentsInChildrenAll())
            {
                foreach (var c in mb.m_coroutines) c.m_done = true;
                if (mb.m_awoken && mb.enabled)
                    Call(mb, "OnDisable");
            }
        }

        static void WakeTree(GameObject go)
        {
            foreach (var mb in go.GetComponentsInChildrenAll())
            {
                if (!mb.m_destroyed && mb.gameObject.activeInHierarchy)
                {
                    if (!mb.m_awoken) Wake(mb);
                    else if (mb.enabled) Call(mb, "OnEnable");
                }
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            mb.m_awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && mb.gameObject.activeInHierarchy)
                Call(mb, "OnEnable");
        }

        internal static List<MonoBehaviour> GetComponentsInChildrenAll(this GameObject go)
        {
            var list = new List<MonoBehaviour>();
            void Walk(Transform t)
            {
                list.AddRange(t.gameObject.m_components.OfType<MonoBehaviour>());
                foreach (var child in t.m_children.ToList()) Walk(child);
            }
            Walk(go.transform);
            return list;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            var method = FindMethod(mb.GetType(), name);
            if (method != null)
                Guard(() => method.Invoke(mb, null));
        }

        static MethodInfo FindMethod(System.Type type, string name)
        {
            if (!s_methods.TryGetValue((type, name), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                s_methods[(type, name)] = method;
            }
            return method;
        }

        /// <summary>As in Unity, an exception in a callback is logged and the frame goes on.</summary>
        static void Guard(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void RunInitializers()
        {
            var stubs = typeof(EngineHost).Assembly.GetName().Name;
            // Every such method runs at this one point after Awake; the attribute here takes no
            // load type, so Unity's earlier timings such as BeforeSceneLoad have no counterpart.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == stubs)))
                foreach (var type in assembly.GetTypes())
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
                            Guard(() => method.Invoke(null, null));
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay) => s_invokes.Add((target, method, Time.time + delay));

        /// <summary>Destroy takes effect at the end of the frame, as in Unity.</summary>
        internal static void Destroy(Object obj)
        {
            if (obj && !s_toDestroy.Contains(obj)) s_toDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is Component component && !(obj is Transform))
            {
                if (component is MonoBehaviour mb) Finish(mb);
                component.gameObject.m_components.Remove(component);
                component.m_destroyed = true;
                return;
            }
            // A Transform passed here destroys its whole GameObject, where Unity refuses to
            // destroy a Transform on its own and logs an error.
            var go = obj as GameObject ?? ((Component)obj).gameObject;
            foreach (var mb in go.GetComponentsInChildrenAll())
                Finish(mb);
            go.transform.m_parent?.m_children.Remove(go.transform);
            go.transform.m_parent = null;
            void Mark(Transform t)
            {
                t.gameObject.m_destroyed = true;
                foreach (var c in t.gameObject.m_components) c.m_destroyed = true;
                foreach (var child in t.m_children) Mark(child);
            }
            Mark(go.transform);
            s_objects.RemoveAll(g => g.m_destroyed);
        }

        static void Finish(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            foreach (var c in mb.m_coroutines) c.m_done = true;
            if (mb.m_awoken && mb.isActiveAndEnabled) Call(mb, "OnDisable");
            if (mb.m_awoken) Call(mb, "OnDestroy");
        }

        /// <summary>Instantiate: clones the object with its children and its components' fields;
        /// references inside the cloned tree point at the clones, and events start empty.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject CloneTree(GameObject src)
            {
                var go = new GameObject(true) { name = src.name, m_activeSelf = src.m_activeSelf };
                map[src] = go;
                foreach (var c in src.m_components)
                {
                    var copy = (Component)c.ShallowCopy();
                    copy.m_gameObject = go;
                    if (copy is Transform t) { t.m_parent = null; t.m_children = new List<Transform>(); }
                    if (copy is MonoBehaviour mb) { mb.m_awoken = mb.m_started = false; mb.m_coroutines = new List<Coroutine>(); }
                    go.m_components.Add(copy);
                    map[c] = copy;
                }
                foreach (var child in src.transform.m_children)
                {
                    var childClone = CloneTree(child.gameObject);
                    childClone.transform.m_parent = go.transform;
                    go.transform.m_children.Add(childClone.transform);
                }
                s_objects.Add(go);
                return go;
            }
            var root = CloneTree(source);
            root.name = source.name + "(Clone)";
            foreach (var copy in map.Values.OfType<Component>())
                for (var t = copy.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // A UnityEvent field gets a new empty event, so listeners set up in the
                        // inspector are lost too, where Unity's Instantiate keeps persistent
                        // listeners and drops only those added at runtime.
                        var value = field.GetValue(copy);
                        if (value is Object o && map.TryGetValue(o, out var mapped))
                            field.SetValue(copy, mapped);
                        else if (value is Events.UnityEventBase)
                            field.SetValue(copy, Activator.CreateInstance(value.GetType(), true));
                        else if (value is System.Collections.IList list && !(value is Array))
                        {
                            // Items are copied as they are, so a list entry pointing into the
                            // source tree still points at the original, where Unity's Instantiate
                            // remaps such references inside lists as well.
                            var fresh = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                            foreach (var item in list) fresh.Add(item);
                            field.SetValue(copy, fresh);
                        }
                    }
            if (parent != null)
            {
                root.transform.m_parent = parent;
                parent.m_children.Add(root.transform);
            }
            if (!s_loading && root.activeInHierarchy)
                WakeTree(root);
            return map[original];
        }
    }
}
