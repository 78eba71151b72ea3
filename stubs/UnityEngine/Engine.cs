// Stand-in for the Unity engine (UnityEngine): the player loop, messages, coroutines, the serializer's defaults, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class Engine
    {
        internal class Invocation { public MonoBehaviour owner; public string method; public double due; }

        internal static int lastId;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        internal static string pendingScene, activeScene = "";

        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (s_methods.TryGetValue((type, name, argc), out var found)) return found;
            for (var k = type; k != null && k != typeof(MonoBehaviour) && found == null; k = k.BaseType)
                foreach (var m in k.GetMethods(Fields))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
            return s_methods[(type, name, argc)] = found;
        }

        internal static object Call(MonoBehaviour mb, string name) => Call(mb, FindMethod(mb.GetType(), name, 0), null);

        static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static void SendMessage(GameObject g, string name, object value, bool hasArg)
        {
            if (!g.activeInHierarchy) return;
            bool any = false;
            foreach (var c in g.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed && FindMethod(mb.GetType(), name, hasArg ? 1 : 0) is MethodInfo m)
                { any = true; Call(mb, m, hasArg ? new[] { value } : null); }
            if (!any) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // ---------------------------------------------------------------- lifecycle

        internal static void Refresh(MonoBehaviour mb)
        {
            var g = mb.m_go;
            if (mb.m_destroyed || g is null) return;
            if (g.activeInHierarchy && !mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
            bool live = !mb.m_destroyed && g.activeInHierarchy && mb.m_Enabled;
            if (live != mb.m_live) { mb.m_live = live; Call(mb, live ? "OnEnable" : "OnDisable"); }
            if (!g.activeInHierarchy) StopCoroutines(mb);
        }

        internal static List<GameObject> Tree(GameObject root)
        {
            var r = new List<GameObject> { root };
            for (int i = 0; i < r.Count; i++) foreach (var ch in r[i].m_transform.m_children) r.Add(ch.m_go);
            return r;
        }

        internal static void RefreshTree(GameObject root)
        {
            foreach (var g in Tree(root))
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb) Refresh(mb);
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            var r = new List<Object>();
            foreach (var g in objects)
            {
                if (g.m_destroyed || g.m_asset || !includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) r.Add(g);
                foreach (var c in g.m_components) if (type.IsInstanceOfType(c)) r.Add(c);
            }
            return r;
        }

        // ---------------------------------------------------------------- components and the serializer

        internal static Component Add(GameObject g, Type t)
        {
            if (t == typeof(Transform)) return g.m_transform;
            if (t == typeof(RectTransform)) return MakeRect(g);
            if (t.IsAbstract || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("AddComponent: " + t.Name + " is not a component type"); return null; }
            if (t.IsDefined(typeof(DisallowMultipleComponent), true) && g.GetComponent(t) != null)
            { Debug.LogWarning("The component " + t.Name + " can't be added because " + g.name + " already contains one."); return null; }
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (rt != null && g.GetComponent(rt) == null) Add(g, rt);
            var c = (Component)Activator.CreateInstance(t, true);
            c.m_go = g;
            g.m_components.Add(c);
            ApplyDefaults(c, 0);
            c.OnAdded();
            if (c is MonoBehaviour mb) { behaviours.Add(mb); Refresh(mb); }
            return c;
        }

        internal static RectTransform MakeRect(GameObject g)
        {
            if (g.m_transform is RectTransform r) return r;
            var old = g.m_transform;
            r = new RectTransform { m_go = g, m_localPosition = old.m_localPosition, m_localRotation = old.m_localRotation, m_localScale = old.m_localScale, m_parent = old.m_parent, m_children = old.m_children };
            if (old.m_parent is not null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = r;
            foreach (var ch in r.m_children) ch.m_parent = r;
            g.m_components[0] = r;
            g.m_transform = r;
            old.m_destroyed = true;
            return r;
        }

        static bool IsEngine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool SerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && (t.Attributes & TypeAttributes.Serializable) != 0
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (IsList(t)) return SerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface) return false;
            if (IsEngine(t)) return true;
            if (t.IsValueType) return !(t.Namespace ?? "").StartsWith("System") && (t.Attributes & TypeAttributes.Serializable) != 0;
            return SerializableClass(t);
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) return false;
            if (IsEngine(f.DeclaringType)) return true;
            if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) return false;
            return SerializableType(f.FieldType);
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static void ApplyDefaults(object o, int depth)
        {
            for (var k = o.GetType(); k != null && k != typeof(object) && !IsEngine(k); k = k.BaseType)
                foreach (var f in k.GetFields(Fields))
                {
                    if (!Serialized(f)) continue;
                    var ft = f.FieldType;
                    if (typeof(Object).IsAssignableFrom(ft)) continue;
                    var v = f.GetValue(o);
                    if (v == null)
                    {
                        if (ft == typeof(string)) v = "";
                        else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (IsList(ft)) v = Activator.CreateInstance(ft);
                        else if (depth < 7 && SerializableClass(ft)) v = New(ft);
                        else continue;
                        f.SetValue(o, v);
                    }
                    if (depth < 7 && !ft.IsValueType && SerializableClass(v.GetType())) ApplyDefaults(v, depth + 1);
                }
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.m_go;
            if (src is null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(src, map);
            foreach (var kv in map) if (kv.Key is Component from) CopyFields(from, kv.Value, map);
            foreach (var kv in map) if (kv.Value is MonoBehaviour mb) ApplyDefaults(mb, 0);
            root.m_name = src.m_name + "(Clone)";
            var t = root.m_transform;
            if (parent) t.Attach(parent);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent ? worldStays : src.m_transform.m_parent is not null) { t.position = src.m_transform.position; t.rotation = src.m_transform.rotation; }
            RefreshTree(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.m_name) { tag = s.tag, layer = s.layer, m_active = s.m_active };
            if (s.m_transform is RectTransform) MakeRect(g);
            map[s] = g;
            map[s.m_transform] = g.m_transform;
            foreach (var c in s.m_components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_go = g;
                g.m_components.Add(n);
                if (n is MonoBehaviour mb) behaviours.Add(mb);
                map[c] = n;
            }
            foreach (var ch in s.m_transform.m_children) CloneTree(ch.m_go, map).m_transform.Attach(g.m_transform);
            return g;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var k = from.GetType(); k != null && k != typeof(Object) && k != typeof(object); k = k.BaseType)
                foreach (var f in k.GetFields(Fields))
                    if (Serialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    {
                        var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                        return r;
                    }
                case IList l when IsList(v.GetType()):
                    {
                        var r = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var x in l) r.Add(CopyValue(x, map, depth));
                        return r;
                    }
                // In this stub, a UnityEvent field comes out of Instantiate as a new empty event.
                // Unity instead copies the event's serialized persistent listeners to the clone.
                case Events.UnityEventBase _: return Activator.CreateInstance(v.GetType(), true);
            }
            var t = v.GetType();
            if (t.IsValueType || depth >= 10 || !SerializableClass(t)) return v;
            var n = New(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }

        // ---------------------------------------------------------------- Destroy

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            switch (o)
            {
                case GameObject g:
                    var all = Tree(g);
                    foreach (var x in all)
                        foreach (var c in x.m_components.ToArray())
                            if (c is MonoBehaviour mb && mb.m_live) { mb.m_live = false; Call(mb, "OnDisable"); }
                    foreach (var x in all)
                        foreach (var c in x.m_components.ToArray())
                            if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
                    foreach (var x in all)
                    {
                        x.m_destroyed = true;
                        objects.Remove(x);
                        foreach (var c in x.m_components) Kill(c);
                    }
                    g.m_transform.m_parent?.m_children.Remove(g.m_transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour b)
                    {
                        if (b.m_live) { b.m_live = false; Call(b, "OnDisable"); }
                        if (b.m_awoken) Call(b, "OnDestroy");
                    }
                    Kill(c);
                    c.m_go.m_components.Remove(c);
                    break;
                default:
                    o.m_destroyed = true;
                    break;
            }
        }

        static void Kill(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                StopCoroutines(mb);
                invokes.RemoveAll(i => i.owner == (object)mb);
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_destroyed || owner.m_go is null || !owner.m_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            routines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            if (co.done || co.running) return;
            co.running = true;
            try
            {
                while (!co.done)
                {
                    var top = co.stack.Peek();
                    bool moved;
                    try { moved = top.MoveNext(); }
                    catch (Exception e) { Debug.LogException(e); Finish(new List<Coroutine> { co }); return; }
                    if (co.done) return;
                    if (!moved)
                    {
                        co.stack.Pop();
                        if (co.stack.Count == 0) { Finish(new List<Coroutine> { co }); return; }
                        continue;
                    }
                    var y = top.Current;
                    if (y is IEnumerator e2) { co.stack.Push(e2); continue; }
                    if (y is Coroutine c)
                    {
                        if (c.done) continue;
                        co.kind = 3;
                        (c.waiters ??= new List<Coroutine>()).Add(co);
                        return;
                    }
                    co.frame = Time.frameCount;
                    if (y is WaitForSeconds w) { co.kind = 1; co.until = Time.s_time + w.m_Seconds; }
                    else co.kind = y is WaitForEndOfFrame ? 2 : 0;
                    return;
                }
            }
            finally { co.running = false; }
        }

        internal static void Stop(List<Coroutine> list) => Finish(list);

        static void Finish(List<Coroutine> list)
        {
            var ended = list.FindAll(c => !c.done);
            foreach (var co in ended) { co.done = true; routines.Remove(co); }
            foreach (var co in ended)
            {
                var ws = co.waiters;
                co.waiters = null;
                if (ws != null) foreach (var w in ws) if (w.kind == 3) Step(w);
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            var mine = routines.FindAll(c => c.owner == (object)mb);
            if (mine.Count > 0) Finish(mine);
        }

        // ---------------------------------------------------------------- the frame

        internal static void Frame(float dt)
        {
            Input.BeginFrame();
            Time.Advance(dt);
            if (pendingScene != null) LoadPendingScene();

            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var mb in behaviours.ToArray())
                    if (mb.m_live && !mb.m_started && !mb.m_destroyed)
                    {
                        any = true;
                        mb.m_started = true;
                        if (Call(mb, "Start") is IEnumerator e && mb.m_go.activeInHierarchy) StartCoroutine(mb, e);
                    }
                if (!any) break;
            }

            foreach (var mb in behaviours.ToArray())
                if (mb.m_live && mb.m_started && !mb.m_destroyed && FindMethod(mb.GetType(), "Update", 0) is MethodInfo m) Call(mb, m, null);

            foreach (var co in routines.ToArray())
                if (!co.done && co.frame < Time.frameCount && (co.kind == 0 || co.kind == 1 && Time.s_time + 1e-5 >= co.until)) Step(co);

            foreach (var inv in invokes.ToArray())
                if (Time.s_time + 1e-5 >= inv.due && invokes.Remove(inv) && inv.owner)
                {
                    var im = FindMethod(inv.owner.GetType(), inv.method, 0);
                    if (im == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                    else Call(inv.owner, im, null);
                }

            foreach (var co in routines.ToArray())
                if (!co.done && co.kind == 2) Step(co);

            foreach (var d in destroys.ToArray())
                if (Time.s_time + 1e-5 >= d.due) { destroys.Remove(d); DestroyNow(d.obj); }

            Input.EndFrame();
        }

        static void LoadPendingScene()
        {
            var name = pendingScene;
            pendingScene = null;
            foreach (var g in objects.ToArray())
                if (!g.m_destroyed && g.m_transform.m_parent is null && !g.m_keep && !g.m_asset) DestroyNow(g);
            activeScene = name;
            Host.loadedScenes.Add(name);
            // In this stub, a scene name not registered with the host loads as an empty scene with
            // only a log message. Unity instead reports an error that the scene is not in the
            // build settings and does not load it.
            if (Host.s_scenes.TryGetValue(name, out var build)) build();
            else Debug.Log("Scene '" + name + "' is not registered with the host: empty scene");
        }

        internal static void MarkAsset(GameObject root)
        {
            foreach (var g in Tree(root)) g.m_asset = true;
            foreach (var g in Tree(root))
                foreach (var c in g.m_components)
                    if (c is MonoBehaviour mb) { mb.m_live = false; StopCoroutines(mb); }
        }

        internal static void Clear()
        {
            foreach (var g in objects.ToArray()) if (!g.m_destroyed && g.m_transform.m_parent is null) DestroyNow(g);
            foreach (var g in objects) { g.m_destroyed = true; foreach (var c in g.m_components) c.m_destroyed = true; }
            foreach (var co in routines) co.done = true;
            objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear(); destroys.Clear();
            pendingScene = null;
            activeScene = "";
        }
    }
}
