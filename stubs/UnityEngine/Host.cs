// The stand-in's frame loop (not an engine API): boot, frames, message dispatch, coroutines, deferred destroys and reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class Host
    {
        public static string RunFolder = Path.Combine(Environment.CurrentDirectory, "run");
        public static string ResourcesDir = FindResources();
        public static bool Quit;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pending = new List<Object>();
        internal static GameObject constructing;
        static Thread mainThread;
        internal static bool OnMainThread => mainThread == null || mainThread == Thread.CurrentThread;

        static partial void BeforeFrame();
        static partial void GuiPass();
        static partial void ResetInput();

        static string FindResources()
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Resources")) && File.Exists(Path.Combine(d.FullName, "Program.sln")))
                        return Path.Combine(d.FullName, "Resources");
            return null;
        }
        internal static string RunDir(string sub)
        {
            var p = Path.Combine(RunFolder ?? Path.Combine(Environment.CurrentDirectory, "run"), sub);
            Directory.CreateDirectory(p);
            return p;
        }

        public static void Reset(string runFolder = null)
        {
            mainThread = Thread.CurrentThread;
            foreach (var g in objects.ToArray()) if ((object)g.tr.par == null) Kill(g);
            foreach (var b in behaviours.ToArray()) if (!b.destroyed) Kill(b);
            objects.Clear(); behaviours.Clear(); pending.Clear();
            Quit = false;
            RunFolder = runFolder ?? Path.Combine(Environment.CurrentDirectory, "run");
            Time.Reset(); Application.Reset(); PlayerPrefs.Reload(); Resources.Clear();
            ResetInert();
            ResetInput();
        }

        public static void Boot(Assembly game)
        {
            mainThread ??= Thread.CurrentThread;
            var found = new List<(int rank, string key, MethodInfo m)>();
            System.Type[] types;
            try { types = game.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a != null && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                        found.Add((a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1, t.FullName + "." + m.Name, m));
                }
            // The load order differs from Unity. BeforeSceneLoad methods run first, and every
            // other load type shares the second rank. So any load type that Unity runs before
            // BeforeSceneLoad, such as SubsystemRegistration, would run after it here. Within a
            // rank, methods run in ordinal order of type full name and then method name, an order
            // Unity does not promise. Only parameterless, non-generic static methods are taken.
            foreach (var f in found.OrderBy(x => x.rank).ThenBy(x => x.key, StringComparer.Ordinal))
                try { f.m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e); }
        }

        public static void Frame()
        {
            mainThread ??= Thread.CurrentThread;
            Time.Step();
            BeforeFrame();
            var list = Ordered();
            foreach (var b in list)
                if (Runs(b) && !b.started) { b.started = true; Call(b, b.Msg.Start); }
            foreach (var b in list) if (b.started && Runs(b)) Call(b, b.Msg.Update);
            foreach (var b in Ordered())
            {
                if (b.destroyed || !b.go.inScene || !b.go.activeInHierarchy || b.routines.Count == 0) continue;
                foreach (var c in b.routines.ToArray()) if (!c.done && c.frame != Time.frames) Step(c);
                b.routines.RemoveAll(c => c.done);
            }
            foreach (var b in list) if (b.started && Runs(b)) Call(b, b.Msg.LateUpdate);
            GuiPass();
            EndOfFrame();
        }

        // Each script starts with the GUI state reset; lower GUI.depth (as last set) gets input first and paints last (on top).
        internal static void CallOnGUI()
        {
            bool paint = Event.current != null && Event.current.type == EventType.Repaint;
            var l = Ordered().Where(b => b.Msg.OnGUI != null);
            foreach (var b in (paint ? l.OrderByDescending(b => b.guiDepth) : l.OrderBy(b => b.guiDepth)).ToList())
                if (b.started && Runs(b)) { GUI.ResetForScript(); Call(b, b.Msg.OnGUI); b.guiDepth = GUI.depth; }
        }

        // Live behaviours, by [DefaultExecutionOrder] then creation.
        static List<MonoBehaviour> Ordered()
        {
            var l = new List<MonoBehaviour>(behaviours.Count);
            foreach (var b in behaviours) if (!b.destroyed) l.Add(b);
            return l.OrderBy(b => b.Msg.order).ToList();
        }
        static bool Runs(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.go.inScene && b.go.activeInHierarchy;

        internal static void Call(MonoBehaviour b, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                var r = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any message that returns an IEnumerator becomes a coroutine here, including
                // Update, LateUpdate, Awake and OnGUI. Unity runs only Start among these as a
                // coroutine. The routine is not started when the object is inactive in the
                // hierarchy.
                if (r is IEnumerator e && b.go.activeInHierarchy) b.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            Call(b, b.Msg.Awake);
        }
        // Awake for every behaviour of the hierarchy that is now active and not yet awake.
        internal static void Awaken(GameObject root)
        {
            if (!root.inScene) return;
            foreach (var b in root.GetComponentsInChildren<MonoBehaviour>()) Awake(b);
        }

        // Advances a coroutine until it waits (yield) or ends; nested IEnumerators run as sub-routines.
        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.wait != null) { if (Waiting(c.wait)) return; c.wait = null; }
                if (c.stack.Count == 0) { c.done = true; return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { c.done = true; Debug.LogException(e); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator sub && !(y is CustomYieldInstruction)) { c.stack.Push(sub); continue; }
                c.wait = y;
                if (y is CustomYieldInstruction ci && !ci.keepWaiting) { c.wait = null; continue; }
                return;
            }
        }
        static bool Waiting(object w) => w switch
        {
            CustomYieldInstruction y => y.keepWaiting,
            AsyncOperation op => !op.isDone,
            Coroutine co => !co.done,
            _ => false
        };

        // Deferred destroys: runs until nothing is pending (OnDestroy may destroy more).
        static void EndOfFrame()
        {
            if (pending.Count == 0) return;
            while (pending.Count > 0)
            {
                var now = pending.ToArray(); pending.Clear();
                foreach (var o in now) DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }
        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if ((object)g.tr.par != null) { g.tr.par.kids.Remove(g.tr); g.tr.par = null; }
                Kill(g);
            }
            else if (o is Transform) { o.dying = false; Debug.LogError("Destroying the transform component is not permitted."); }
            else if (o is Component c) { c.go?.comps.Remove(c); Kill(c); }
            else o.destroyed = true;
        }
        static void Kill(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) Kill(c);
            foreach (var k in g.tr.kids.ToArray()) Kill(k.go);
            g.destroyed = true;
        }
        static void Kill(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour m)
            {
                m.StopAllCoroutines();
                if (m.awoken) Call(m, m.Msg.OnDestroy);
            }
            c.destroyed = true;
        }

        internal sealed class Messages
        {
            public MethodInfo Awake, Start, Update, LateUpdate, OnGUI, OnDestroy;
            public int order;
        }
        static readonly Dictionary<Type, Messages> messages = new Dictionary<System.Type, Messages>();
        internal static Messages MessagesOf(System.Type t)
        {
            if (messages.TryGetValue(t, out var m)) return m;
            return messages[t] = new Messages
            {
                Awake = Find(t, "Awake"), Start = Find(t, "Start"), Update = Find(t, "Update"),
                LateUpdate = Find(t, "LateUpdate"), OnGUI = Find(t, "OnGUI"), OnDestroy = Find(t, "OnDestroy"),
                order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0
            };
        }
        // Private or public, parameterless, declared on the type or any script base class.
        static MethodInfo Find(System.Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (m != null && !m.ContainsGenericParameters) return m;
            }
            return null;
        }
    }
}
