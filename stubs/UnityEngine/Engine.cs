// Stand-in for the Unity engine: the frame loop, messages, coroutines, Instantiate, Destroy and scene loading.
// Engine is the stand-in's own entry for the host's part: it makes prefab assets, registers the build's scenes
// and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static int pendingScene = -1;
        static AsyncOperation pendingLoad;
        internal static int activeScene = -1;
        static int frame;

        // A GameObject that belongs to no scene: it gets no messages, FindObject* skip it, and Instantiate copies it.
        public static GameObject Prefab(string name) => new GameObject(name) { asset = true };

        // Registers the next scene of the build, by name, with the code that creates its objects.
        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        // Forgets every object, scene, coroutine and saved value, and restarts the clock.
        public static void Reset()
        {
            objects.ForEach(o => o.destroyed = true);
            components.ForEach(c => c.destroyed = true);
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            destroys.Clear();
            scenes.Clear();
            Physics.touching.Clear();
            pendingScene = activeScene = -1;
            pendingLoad = null;
            frame = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DeleteAll();
            AudioListener.pause = false;
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 60); i++)
            {
                Frame();
            }
        }

        // One frame of 1/60 s of scaled time.
        public static void Frame()
        {
            frame++;
            Time.BeginFrame();
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
            {
                if (!b.destroyed && b.enabled && Live(b.gameObject))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            while (Time.NextFixedStep())
            {
                Broadcast("FixedUpdate");
                Physics.Step();
                Resume(c => c.wait is WaitForFixedUpdate);
                Time.EndFixedStep();
            }
            Broadcast("Update");
            foreach (Animator a in components.OfType<Animator>().Where(a => a.enabled && Live(a.gameObject)).ToList())
            {
                a.Advance();
            }
            Resume(Ready);
            Broadcast("LateUpdate");
            foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
            LoadPendingScene();
            Input.EndFrame();
        }

        internal static bool Live(GameObject go) => !go.destroyed && go.activeInHierarchy && !go.Root.asset;

        static bool Receives(MonoBehaviour b) => !b.destroyed && b.enabled && b.started && Live(b.gameObject);

        static List<MonoBehaviour> Behaviours() =>
            components.OfType<MonoBehaviour>().Where(b => !b.destroyed && b.enabled && Live(b.gameObject)).ToList();

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (Receives(b))
                {
                    Send(b, message);
                }
            }
        }

        // Messages are found on the concrete type or its bases, whatever their access.
        static MethodInfo Message(Type type, string name, int parameters)
        {
            if (!messages.TryGetValue((type, name, parameters), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
                }
                messages[(type, name, parameters)] = method;
            }
            return method;
        }

        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo method = Message(b.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        // Sends a message, with its argument if it has one, to every enabled script on the object.
        internal static void SendMessage(GameObject go, string message, object argument)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(Receives).ToList())
            {
                if (argument == null)
                {
                    Send(b, message);
                }
                else
                {
                    Send(b, message, argument);
                }
            }
        }

        // As the engine's console prints an exception.
        static void Report(Exception e) => Console.WriteLine($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}");

        internal static IEnumerable<Object> Find(Type type)
        {
            if (type == typeof(GameObject))
            {
                return objects.Where(Live).ToList();
            }
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && Live(c.gameObject)).ToList();
        }

        internal static GameObject GameObjectOf(Object obj) => obj as GameObject ?? ((Component)obj).gameObject;

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Predicate<Coroutine> which)
        {
            foreach (Coroutine c in coroutines.Where(c => which(c)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                more = false;
            }
            // A coroutine stopped while it ran ends at its yield.
            if (!more || c.done)
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }
            c.wait = c.routine.Current;
            c.frame = frame;
            if (c.wait is WaitForSeconds w)
            {
                c.until = Time.time + w.seconds;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds _:
                    return Time.time >= c.until - 1e-6;
                case WaitForFixedUpdate _:
                    return false;
                case Coroutine other:
                    return other.done;
                case AsyncOperation load:
                    return load.isDone;
                default:
                    return c.frame < frame;
            }
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && ready(c))
                {
                    Step(c);
                }
            }
        }

        // Instantiate copies a GameObject with its children and components into the active scene.

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion rotation, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(GameObjectOf(original), map);
            copy.name += "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, activeSelf = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        // Public and [SerializeField] fields are copied; private ones keep their initialisers.
        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        f.SetValue(target, CopyValue(f.GetValue(source), map));
                    }
                }
            }
        }

        // References into the copied hierarchy point at the copies; lists, arrays and [Serializable] objects are copied.
        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case string _:
                case ValueType _:
                    return value;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map));
                    }
                    return newList;
            }
            // In this stub, a public or serialized field whose type is not [Serializable], such as
            // a Dictionary, ends up shared by reference between the original and the copy. Unity,
            // by contrast, does not serialize such a field, so the copy keeps the value from its
            // initialiser.
            Type type = value.GetType();
            if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(object).Assembly || value is Delegate)
            {
                return value;
            }
            object newObject = Activator.CreateInstance(type, true);
            CopyFields(value, newObject, map);
            return newObject;
        }

        // Destroy

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.IsNull(obj))
            {
                destroys.Add((obj, Time.time + t));
            }
        }

        static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToList())
                {
                    DestroyNow(c);
                }
                go.destroyed = true;
                objects.Remove(go);
                go.transform.parent?.children.Remove(go.transform);
                return;
            }
            // Only a started behaviour gets OnDestroy in this stub, so one destroyed before its
            // first frame gets none. Unity calls OnDestroy on any behaviour whose object has been
            // active.
            if (obj is MonoBehaviour b && b.started)
            {
                Send(b, "OnDestroy");
                StopCoroutines(c => c.owner == b);
            }
            obj.destroyed = true;
            components.Remove((Component)obj);
        }

        // Scenes

        internal static string SceneName(int index) => index >= 0 && index < scenes.Count ? scenes[index].name : "";

        internal static int SceneIndex(string nameOrPath) =>
            scenes.FindIndex(s => s.name == nameOrPath || $"Assets/Scenes/{s.name}.unity" == nameOrPath);

        internal static string ScenePath(int index) => SceneName(index) == "" ? "" : $"Assets/Scenes/{SceneName(index)}.unity";

        // The load happens at the end of the frame.
        internal static AsyncOperation LoadScene(int index, string asked)
        {
            if (SceneName(index) == "")
            {
                Debug.LogError($"Scene '{asked}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            pendingScene = index;
            return pendingLoad = pendingLoad ?? new AsyncOperation();
        }

        static void LoadPendingScene()
        {
            if (pendingScene < 0)
            {
                return;
            }
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.kept && !o.asset).ToList())
            {
                DestroyNow(go);
            }
            activeScene = pendingScene;
            pendingScene = -1;
            scenes[activeScene].build();
            pendingLoad.isDone = true;
            pendingLoad = null;
        }
    }
}
