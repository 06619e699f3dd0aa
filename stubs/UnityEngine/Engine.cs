// Stand-in for the Unity engine: the driver (Engine: frames, lifecycle, message dispatch, destroy, Instantiate cloning).
#pragma warning disable SYSLIB0050 // IsNotSerialized / TypeAttributes.Serializable: the flags Unity serialization follows
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: runs frames headless. One frame: pending Starts; fixed steps (FixedUpdate, Physics2D.Simulate,
    /// WaitForFixedUpdate); Update, with the UI pointer events sent first; coroutines; mouse messages; LateUpdate; OnGUI twice (layout, repaint); deferred destroys; a pending scene load.
    /// </summary>
    public static class Engine
    {
        [ThreadStatic] internal static GameObject s_Constructing;
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<(Object obj, double due)> s_PendingDestroy = new List<(Object, double)>();
        static readonly List<Exception> s_Exceptions = new List<Exception>();
        static GameObject s_MousePressed, s_MouseOver;
        static bool s_InFrame;

        /// <summary>Exceptions thrown by game code (messages, coroutines) and logged since the last Reset.</summary>
        public static IReadOnlyList<Exception> Exceptions => s_Exceptions;

        // ================= driver =================
        public static void Step(int frames = 1)
        {
            if (s_InFrame) throw new InvalidOperationException("Engine.Step called from inside a frame.");
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs frames of Time.captureDeltaTime until `seconds` have passed.</summary>
        public static void RunFor(float seconds) =>
            Step((int)Math.Ceiling(seconds / Time.captureDeltaTime - 1e-4));

        /// <summary>Steps frames until done() is true (checked before each frame); false if maxSeconds pass first.</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            double elapsed = 0;
            while (!done())
            {
                if (elapsed >= maxSeconds - 1e-6) return false;
                Step();
                elapsed += Time.captureDeltaTime;
            }
            return true;
        }

        /// <summary>Destroys every object at once and clears time, input, scenes, screen and physics settings, and the ad and billing stand-ins' next results.</summary>
        public static void Reset()
        {
            if (s_InFrame) throw new InvalidOperationException("Engine.Reset called from inside a frame.");
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear(); s_Behaviours.Clear(); s_PendingStart.Clear(); s_PendingDestroy.Clear();
            CoroutineRunner.Reset();
            Camera.s_All.Clear();
            s_MousePressed = s_MouseOver = null;
            Time.Reset(); Input.Reset(); Screen.Reset(); SceneManager.Reset(); PlayerPrefs.Reset();
            Physics2D.ResetState();
            Services.AdService.NextResult = Services.AdResult.Finished;
            Services.BillingService.Reset();
            s_Exceptions.Clear();
        }

        static void Frame()
        {
            s_InFrame = true;
            try
            {
                Time.BeginFrame();
                Input.BeginFrame();
                RunStarts();
                double fdt = Time.fixedDeltaTime;
                while (fdt > 0 && Time.s_FixedTime + fdt <= Time.s_Time + 1e-6)
                {
                    Time.s_FixedTime += fdt;
                    Time.s_InFixed = true;
                    try
                    {
                        Pass(Msg.FixedUpdate);
                        Physics2D.Simulate((float)fdt);
                        CoroutineRunner.ResumeFixed();
                    }
                    finally { Time.s_InFixed = false; }
                }
                RunStarts();
                // The event system sends its pointer events from its own Update.
                Pass(Msg.Update, EventSystems.EventSystem.ProcessPointer);
                CoroutineRunner.RunPass();
                // In this stub the OnMouse messages go out after Update and the coroutine pass.
                // Unity sends them in its input step, before Update. So state set in OnMouseDown
                // or OnMouseUp is first seen by Update one frame later here than in Unity.
                MouseMessages();
                Pass(Msg.LateUpdate);
                // OnGUI runs for a layout and a repaint event each frame, as the engine sends them.
                Pass(Msg.OnGUI);
                Pass(Msg.OnGUI);
                ProcessDestroys();
                SceneManager.ProcessPendingLoad();
                Input.EndFrame();
                s_Objects.RemoveAll(g => g.m_Destroyed);
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                Camera.s_All.RemoveAll(c => c.m_Destroyed);
            }
            finally { s_InFrame = false; }
        }

        static void RunStarts()
        {
            if (s_PendingStart.Count == 0) return;
            var list = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            foreach (var c in list)
            {
                c.m_StartQueued = false;
                if (c.m_Destroyed || c.m_Started || !c.m_OnEnabled || !c.m_GameObject.activeInHierarchy) continue;
                c.m_Started = true;
                if (Call(c, Msg.Start) is IEnumerator e && !c.m_Destroyed) ((MonoBehaviour)c).StartCoroutine(e);
            }
        }

        /// <summary>A behaviour enabled during a pass gets that message from the next frame on.</summary>
        static void Pass(Msg m, Action first = null)
        {
            var live = s_Behaviours.Where(mb => Runs(mb, m)).ToArray();
            first?.Invoke();
            foreach (var mb in live) if (Runs(mb, m)) Call(mb, m);
        }

        static bool Runs(MonoBehaviour mb, Msg m) => !mb.m_Destroyed && mb.m_Started && mb.m_IsEnabled
            && Messages(mb.GetType())[(int)m] != null && mb.m_GameObject.activeInHierarchy;

        static void MouseMessages()
        {
            GameObject hit = null;
            var cam = Camera.main;
            if (cam != null)
            {
                Vector3 w = cam.ScreenToWorldPoint(Input.mousePosition);
                // The collider nearest the camera takes the mouse, as the engine's ray does.
                foreach (var col in Physics2D.Overlaps(PhysShape.Circle(new Vector2(w.x, w.y), 0f), Physics2D.DefaultRaycastLayers))
                    if (hit == null || col.transform.position.z < hit.transform.position.z) hit = col.gameObject;
            }
            if (Input.GetMouseButtonDown(0))
            {
                s_MousePressed = hit;
                if (hit != null) hit.SendMessage("OnMouseDown");
            }
            else if (Input.GetMouseButton(0) && s_MousePressed != null) s_MousePressed.SendMessage("OnMouseDrag");
            if (Input.GetMouseButtonUp(0))
            {
                var p = s_MousePressed;
                s_MousePressed = null;
                if (p != null)
                {
                    p.SendMessage("OnMouseUp");
                    if (p == hit) p.SendMessage("OnMouseUpAsButton");
                }
            }
            if (hit != s_MouseOver)
            {
                if (s_MouseOver != null) s_MouseOver.SendMessage("OnMouseExit");
                s_MouseOver = hit;
                if (hit != null) hit.SendMessage("OnMouseEnter");
            }
            if (hit != null) hit.SendMessage("OnMouseOver");
        }

        // ================= registry =================
        internal static void Register(GameObject go) => s_Objects.Add(go);

        /// <summary>Every GameObject not destroyed (active or not), in creation order.</summary>
        internal static IEnumerable<GameObject> Objects
        {
            get { for (int i = 0; i < s_Objects.Count; i++) if (!s_Objects[i].m_Destroyed) yield return s_Objects[i]; }
        }

        /// <summary>Every live component assignable to T whose GameObject is active in the hierarchy (creation order).</summary>
        internal static IEnumerable<T> Live<T>()
        {
            for (int i = 0; i < s_Objects.Count; i++)
            {
                var go = s_Objects[i];
                if (!go.activeInHierarchy) continue;
                var cs = go.m_Components;
                for (int j = 0; j < cs.Count; j++) if (cs[j] is T t && !cs[j].m_Destroyed) yield return t;
            }
        }

        internal static void MoveRoot(GameObject go, bool first)
        {
            s_Objects.Remove(go);
            if (first) s_Objects.Insert(0, go); else s_Objects.Add(go);
        }

        // ================= messages =================
        enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy }
        static readonly string[] s_MsgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> s_MsgCache = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<(Type, string), MethodInfo[]> s_SendCache = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static IEnumerable<Type> GameChain(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                yield return t;
        }

        static MethodInfo[] Messages(Type t)
        {
            if (s_MsgCache.TryGetValue(t, out var r)) return r;
            r = new MethodInfo[s_MsgNames.Length];
            if (typeof(MonoBehaviour).IsAssignableFrom(t))
                for (int i = 0; i < r.Length; i++)
                    r[i] = GameChain(t).Select(ty => ty.GetMethod(s_MsgNames[i], Declared, null, Type.EmptyTypes, null))
                        .FirstOrDefault(mi => mi != null);
            return s_MsgCache[t] = r;
        }

        static object Call(Component c, Msg m)
        {
            if (!(c is MonoBehaviour)) return null;
            var mi = Messages(c.GetType())[(int)m];
            return mi == null ? null : Invoke(c, mi, null);
        }

        static object Invoke(Component c, MethodInfo mi, object[] args)
        {
            try { return mi.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception ex) { LogException($"{c.GetType().Name}.{mi.Name}", ex); return null; }
        }

        internal static void LogException(string where, Exception ex)
        {
            s_Exceptions.Add(ex);
            Console.Error.WriteLine($"Exception in {where}: {ex}");
        }

        /// <summary>SendMessage to one MonoBehaviour: the method of that name with 0 or 1 parameter (a returned IEnumerator runs as a coroutine).</summary>
        internal static void Send(MonoBehaviour mb, string name, object value)
        {
            var key = (mb.GetType(), name);
            if (!s_SendCache.TryGetValue(key, out var ms))
            {
                var all = GameChain(mb.GetType()).SelectMany(ty => ty.GetMethods(Declared)).Where(mi => mi.Name == name).ToList();
                s_SendCache[key] = ms = new[]
                {
                    all.FirstOrDefault(mi => mi.GetParameters().Length == 0),
                    all.FirstOrDefault(mi => mi.GetParameters().Length == 1)
                };
            }
            MethodInfo zero = ms[0], one = ms[1];
            object result;
            if (one != null && (value == null ? zero == null : one.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                var pt = one.GetParameters()[0].ParameterType;
                result = Invoke(mb, one, new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) });
            }
            else if (zero != null) result = Invoke(mb, zero, null);
            else return;
            if (result is IEnumerator e && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine(e);
        }

        // ================= lifecycle =================
        internal static Component CreateComponent(GameObject go, Type t)
        {
            var prev = s_Constructing;
            s_Constructing = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, nonPublic: true); }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            finally { s_Constructing = prev; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type t)
        {
            if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
                throw new ArgumentException($"AddComponent: {t} is not a concrete Component type.");
            if (go.m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(t)) return ReplaceTransform(go, t);
            foreach (var req in RequiredTypes(t))
                if (go.GetComponent(req) == null) AddComponent(go, req);
            var c = CreateComponent(go, t);
            if (go.activeInHierarchy)
            {
                Awaken(c);
                if (!c.m_Destroyed && go.activeInHierarchy) Enable(c);
            }
            return c;
        }

        /// <summary>Concrete component types named by [RequireComponent] on t (Transform types excepted unless RectTransform).</summary>
        static IEnumerable<Type> RequiredTypes(Type t)
        {
            foreach (var a in t.GetCustomAttributes(true))
            {
                if (a.GetType().Name != "RequireComponent") continue;
                var ts = a.GetType().GetFields().Where(f => f.FieldType == typeof(Type)).Select(f => f.GetValue(a))
                    .Concat(a.GetType().GetProperties().Where(p => p.PropertyType == typeof(Type)).Select(p => p.GetValue(a)));
                foreach (Type r in ts.OfType<Type>().Distinct())
                    if (typeof(Component).IsAssignableFrom(r) && !r.IsAbstract && r != typeof(Transform)) yield return r;
            }
        }

        /// <summary>Swaps the GameObject's Transform for a Transform subclass (RectTransform), keeping values and hierarchy.</summary>
        static Transform ReplaceTransform(GameObject go, Type t)
        {
            var old = go.m_Transform;
            if (t.IsInstanceOfType(old)) return old;
            var prev = s_Constructing;
            s_Constructing = go;
            Transform n;
            try { n = (Transform)Activator.CreateInstance(t, nonPublic: true); } finally { s_Constructing = prev; }
            n.m_GameObject = go;
            n.m_LocalPosition = old.m_LocalPosition; n.m_LocalRotation = old.m_LocalRotation; n.m_LocalScale = old.m_LocalScale;
            n.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = n;
            n.m_Children.AddRange(old.m_Children);
            foreach (var ch in n.m_Children) ch.m_Parent = n;
            n.m_Awoken = old.m_Awoken; n.m_OnEnabled = old.m_OnEnabled;
            go.m_Components[go.m_Components.IndexOf(old)] = n;
            go.m_Transform = n;
            old.m_Destroyed = true;
            return n;
        }

        static void Awaken(Component c)
        {
            if (c.m_Awoken) return;
            c.m_Awoken = true;
            c.EngineAwake();
            Call(c, Msg.Awake);
        }

        static void Enable(Component c)
        {
            if (c.m_OnEnabled || c.m_Destroyed || !c.EngineEnabled) return;
            c.m_OnEnabled = true;
            c.EngineEnable();
            Call(c, Msg.OnEnable);
            if (c is MonoBehaviour && !c.m_Started && !c.m_StartQueued) { c.m_StartQueued = true; s_PendingStart.Add(c); }
        }

        static void Disable(Component c)
        {
            if (!c.m_OnEnabled) return;
            c.m_OnEnabled = false;
            c.EngineDisable();
            Call(c, Msg.OnDisable);
        }

        /// <summary>go has just become active in the hierarchy: Awake (first time) and OnEnable on it and its active descendants.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var g in go.Tree(false).ToList())
                foreach (var c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed || !g.activeInHierarchy) continue;
                    Awaken(c);
                    if (g.activeInHierarchy) Enable(c);
                }
        }

        /// <summary>go has just become inactive in the hierarchy: OnDisable, and its (and its children's) coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var g in go.Tree(true).ToList())
                foreach (var c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    Disable(c);
                }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.m_Awoken || b.m_Destroyed || !b.m_GameObject.activeInHierarchy) return;
            if (b.m_IsEnabled) Enable(b); else Disable(b);
        }

        // ================= destroy =================
        internal static void ScheduleDestroy(Object o, float t) => s_PendingDestroy.Add((o, Time.s_Time + Math.Max(0f, t)));

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 1000; guard++)
            {
                double now = Time.s_Time + 1e-6;
                var due = s_PendingDestroy.Where(p => p.due <= now).ToList();
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.due <= now);
                foreach (var p in due) if (!p.obj.m_Destroyed) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object o)
        {
            switch (o)
            {
                case GameObject go: DestroyObject(go); break;
                case Transform _: Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead."); break;
                case Component c:
                    Disable(c);
                    Finish(c);
                    c.m_GameObject?.m_Components.Remove(c);
                    break;
                default: o.m_Destroyed = true; break;
            }
        }

        static void DestroyObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var tree = go.Tree(true).ToList();
            if (go.activeInHierarchy) Deactivate(go);
            foreach (var g in tree)
            {
                foreach (var c in g.m_Components.ToArray()) Finish(c);
                g.m_Destroyed = true;
            }
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            if (s_MousePressed == go) s_MousePressed = null;
        }

        static void Finish(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c.m_Awoken) Call(c, Msg.OnDestroy);
            c.EngineDestroy();
            c.m_Destroyed = true;
        }

        // ================= Instantiate =================
        internal static Object Clone(Object original, Transform parent, bool setPosRot, Vector3 pos, Quaternion rot, bool worldStays)
        {
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null)
            {
                // An Object that is neither a GameObject nor a Component is copied field by field
                // with MemberwiseClone in this stub, so its lists, arrays and class-typed fields
                // stay shared with the original. Unity's Instantiate copies such an object through
                // serialization, which gives its serialized lists and serializable class fields
                // their own copies.
                var copy = (Object)s_MemberwiseClone.Invoke(original, null);
                copy.m_InstanceId = ++Object.s_NextId;
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(src, map, pairs);
            foreach (var (s, d) in pairs) CopyFields(s, d, d.GetType(), map, 0);
            root.m_Name = src.m_Name + "(Clone)";
            Transform rt = root.m_Transform, st = src.m_Transform;
            if (parent != null) { rt.m_Parent = parent; parent.m_Children.Add(rt); }
            if (setPosRot) { rt.position = pos; rt.rotation = rot; }
            else if (parent == null || worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
            if (root.activeInHierarchy) Activate(root);
            return map[original];
        }

        static readonly MethodInfo s_MemberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.m_Name, true) { layer = src.layer, tag = src.tag };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component d;
                if (c is Transform st)
                {
                    var dt = ReplaceTransform(go, st.GetType());
                    dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
                    d = dt;
                }
                else d = CreateComponent(go, c.GetType());
                if (c is Behaviour sb) ((Behaviour)d).m_IsEnabled = sb.m_IsEnabled;
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var ch in src.m_Transform.m_Children)
            {
                if (ch.m_Destroyed || ch.m_GameObject.m_Destroyed) continue;
                var cg = CloneTree(ch.m_GameObject, map, pairs);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_SerialCache = new Dictionary<Type, bool>();
        static readonly Assembly s_EngineAsm = typeof(Object).Assembly;

        /// <summary>The fields Instantiate copies: engine types all fields not [NonSerialized]; game types public or
        /// [SerializeField] ones (not readonly); only fields of serializable types; down to the engine base classes.</summary>
        static FieldInfo[] SerialFields(Type t)
        {
            if (s_FieldCache.TryGetValue(t, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var ty = t; ty != null && ty != typeof(object) && ty != typeof(ValueType) && ty != typeof(MonoBehaviour)
                 && ty != typeof(Behaviour) && ty != typeof(Component) && ty != typeof(Transform) && ty != typeof(Object); ty = ty.BaseType)
            {
                bool engine = ty.Assembly == s_EngineAsm;
                foreach (var f in ty.GetFields(Declared))
                {
                    if (f.IsNotSerialized || f.IsLiteral || !Serializable(f.FieldType)) continue;
                    if (!engine && (f.IsInitOnly || !(f.IsPublic || f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField"))))
                        continue;
                    list.Add(f);
                }
            }
            return s_FieldCache[t] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (s_SerialCache.TryGetValue(t, out var r)) return r;
            s_SerialCache[t] = false; // guards recursion
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) r = true;
            else if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t.IsAbstract) r = false;
            else if (t.IsArray) r = t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) r = Serializable(t.GetGenericArguments()[0]);
            else if (t.IsValueType) r = t.Assembly == s_EngineAsm || (t.Attributes & TypeAttributes.Serializable) != 0;
            else r = !t.IsGenericType && (t.Attributes & TypeAttributes.Serializable) != 0;
            return s_SerialCache[t] = r;
        }

        static void CopyFields(object src, object dst, Type t, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerialFields(t)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(CopyValue(e, map, depth));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || (t.IsValueType && t.Assembly == s_EngineAsm)) return v;
            if (depth >= 10) return t.IsValueType ? v : null;
            object copy = t.IsValueType ? RuntimeHelpers.GetObjectValue(v) : NewPlain(t);
            CopyFields(v, copy, t, map, depth + 1);
            return copy;
        }

        static object NewPlain(Type t)
        {
            try { return Activator.CreateInstance(t, nonPublic: true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}
