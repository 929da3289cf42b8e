// Stand-in's own driver for Unity's player loop (not a Unity name): frames, keys, focus, quit, scenes, clicks.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class StandIn
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<(string, AsyncOperation)> pendingScenes = new List<(string, AsyncOperation)>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysPressed = new HashSet<KeyCode>();
        internal static int frame;
        internal static double time;
        internal static bool quit;

        public static bool QuitCalled => quit;

        public static IReadOnlyList<GameObject> Roots => all.FindAll(g => g.parent == null && !g.destroyed);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void PressKey(KeyCode key) => keysPressed.Add(key);

        public static void Reset()
        {
            foreach (var mb in Live()) { mb.live = false; Lifecycle.Call(mb, "OnDisable"); }
            foreach (var go in all)
            {
                go.destroyed = true;
                foreach (var c in go.comps) c.destroyed = true;
            }
            all.Clear(); pendingDestroy.Clear(); coroutines.Clear(); scenes.Clear(); pendingScenes.Clear();
            keysDown.Clear(); keysPressed.Clear();
            frame = 0; time = 0; quit = false;
            PlayerPrefs.Forget(); Resources.Forget();
            QualitySettings.level = 3;
        }

        public static void RunFrame()
        {
            frame++;
            // Game time moves a fixed 1/60 second each frame, unlike Unity, where time advances by
            // the real time each frame took.
            time += 1.0 / 60.0;
            keysDown = keysPressed;
            keysPressed = new HashSet<KeyCode>();

            var loads = pendingScenes.ToArray();
            pendingScenes.Clear();
            foreach (var (name, op) in loads)
            {
                try { scenes[name](); } catch (Exception e) { Debug.LogException(e); }
                op.isDone = true;
            }

            foreach (var mb in Live())
                if (!mb.started && mb.live && !mb.destroyPending) { mb.started = true; Lifecycle.Call(mb, "Start"); }
            foreach (var mb in Live())
                if (mb.started && mb.live && !mb.destroyPending) Lifecycle.Call(mb, "Update");
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.Ready) co.Step();

            ProcessDestroys();
            keysDown.Clear();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds * 60 - 1e-3));

        public static void SendFocus(bool focus)
        {
            foreach (var mb in Live()) if (mb.live) Lifecycle.Call(mb, "OnApplicationFocus", focus);
        }

        public static bool Click(Button button)
        {
            if (button == null || !button.gameObject.activeInHierarchy || !button.interactable) return false;
            try { button.onClick.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        // Behaviours that have had OnEnable, in creation order.
        static List<MonoBehaviour> Live()
        {
            var r = new List<MonoBehaviour>();
            foreach (var go in all)
                foreach (var c in go.comps)
                    if (c is MonoBehaviour mb && mb.live && !mb.destroyed) r.Add(mb);
            return r;
        }

        static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list)
                {
                    if (o.destroyed) continue;
                    if (o is GameObject go) DestroyTree(go, true);
                    else if (o is Component c && !(c is Transform)) DestroyComponent(c);
                    else o.destroyed = true;
                }
            }
        }

        /// <summary>
        /// A destroyed behaviour gets only OnDisable here, unlike Unity, which also calls OnDestroy
        /// on a behaviour it destroys.
        /// </summary>
        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.live) { mb.live = false; Lifecycle.Call(mb, "OnDisable"); }
            }
            c.destroyed = true;
            c.gameObject.comps.Remove(c);
        }

        static void DestroyTree(GameObject go, bool detach)
        {
            foreach (var c in go.comps.ToArray()) if (!c.destroyed) DestroyComponent(c);
            foreach (var ch in go.children.ToArray()) DestroyTree(ch, false);
            go.destroyed = true;
            if (detach) go.Attach(null);
            all.Remove(go);
        }
    }
}
