// Stand-in for the Unity engine: Input (mouse, touches, keys), fed by the host through StandIn.Pointer and StandIn.Keys;
// a press over a collider sends OnMouseDown/OnMouseDrag/OnMouseUp to its object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public float deltaTime { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static Touch[] mTouches = new Touch[0];
        public static Vector3 mousePosition { get; internal set; }
        public static Vector3 acceleration { get; internal set; }
        public static int touchCount { get { return mTouches.Length; } }
        public static Touch[] touches { get { return (Touch[])mTouches.Clone(); } }
        public static Touch GetTouch(int index) { return mTouches[index]; }
        public static bool GetMouseButton(int b) { return held.Contains(KeyCode.Mouse0 + b); }
        public static bool GetMouseButtonDown(int b) { return down.Contains(KeyCode.Mouse0 + b); }
        public static bool GetMouseButtonUp(int b) { return up.Contains(KeyCode.Mouse0 + b); }
        public static bool GetKey(KeyCode k) { return held.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
        /// <summary>
        /// Names are read as KeyCode member names, ignoring case, so "space" or "a" work. Unity's
        /// spaced or short names such as "left shift" or "up" give false in this stub.
        /// </summary>
        public static bool GetKey(string k) { return Enum.TryParse(k, true, out KeyCode c) && held.Contains(c); }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Keyboard for the host and tests: each call takes effect at the start of the next frame.</summary>
    public static class Keys
    {
        public static void Press(KeyCode k) { Pointer.queue.Enqueue(() => { if (Input.held.Add(k)) Input.down.Add(k); }); }
        public static void Release(KeyCode k) { Pointer.queue.Enqueue(() => { if (Input.held.Remove(k)) Input.up.Add(k); }); }
        public static void Tap(KeyCode k) { Press(k); Release(k); }
    }

    /// <summary>
    /// One finger / the left mouse button for the host and tests. Each call is queued and takes effect at the
    /// start of a later frame (one call per frame): Input follows, and the collider under the point gets
    /// OnMouseDown, then OnMouseDrag every later frame while held, then OnMouseUp.
    /// Points are in screen pixels, or in world units for the *World variants (through Camera.main).
    /// </summary>
    public static class Pointer
    {
        internal static readonly Queue<Action> queue = new Queue<Action>();
        static GameObject captured;
        static Vector2 lastPos;
        static bool isDown, ended, justPressed;

        public static bool Pending { get { return queue.Count > 0; } }
        public static bool IsDown { get { return isDown; } }
        public static Vector3 Acceleration { get { return Input.acceleration; } set { Input.acceleration = value; } }

        public static Vector2 WorldToScreen(Vector3 world) { var c = Camera.main; return c != null ? (Vector2)c.WorldToScreenPoint(world) : (Vector2)world; }
        public static Vector3 ScreenToWorld(Vector2 screen) { var c = Camera.main; return c != null ? c.ScreenToWorldPoint(new Vector3(screen.x, screen.y, -c.transform.position.z)) : (Vector3)screen; }

        public static void Press(Vector2 screen) { queue.Enqueue(() => DoPress(screen, null)); }
        public static void PressWorld(Vector3 world) { queue.Enqueue(() => DoPress(WorldToScreen(world), world)); }
        public static void Move(Vector2 screen) { queue.Enqueue(() => DoMove(screen)); }
        public static void MoveWorld(Vector3 world) { queue.Enqueue(() => DoMove(WorldToScreen(world))); }
        public static void Release() { queue.Enqueue(DoRelease); }
        public static void Tap(Vector2 screen) { Press(screen); Release(); }
        public static void TapWorld(Vector3 world) { PressWorld(world); Release(); }
        /// <summary>Press at from, move in steps to to, release.</summary>
        public static void DragWorld(Vector3 from, Vector3 to, int steps = 5)
        {
            PressWorld(from);
            for (int i = 1; i <= steps; i++) MoveWorld(Vector3.Lerp(from, to, (float)i / steps));
            Release();
        }

        /// <summary>The object whose collider lies under the point: 2D colliders by containment, 3D colliders by a ray from Camera.main.</summary>
        public static GameObject Pick(Vector2 screen, Vector3? world = null)
        {
            var cam = Camera.main;
            Vector3 wp = world ?? ScreenToWorld(screen);
            var best = Physics2D.OverlapPointAll(wp, ~4).OrderBy(c => c.transform.position.z).Select(c => c.gameObject).FirstOrDefault();
            if (best == null && cam != null && Physics.Raycast(cam.ScreenPointToRay(screen), out var hit, float.PositiveInfinity, ~4)) best = hit.collider.gameObject;
            return best;
        }

        static void Set(Vector2 pos, TouchPhase phase)
        {
            var delta = pos - lastPos;
            lastPos = pos;
            Input.mousePosition = new Vector3(pos.x, pos.y, 0);
            Input.mTouches = new[] { new Touch { position = pos, deltaPosition = phase == TouchPhase.Began ? Vector2.zero : delta, phase = phase, deltaTime = Time.deltaTime } };
        }

        static void DoPress(Vector2 screen, Vector3? world)
        {
            if (isDown) DoRelease();
            isDown = justPressed = true;
            lastPos = screen;
            Set(screen, TouchPhase.Began);
            Input.held.Add(KeyCode.Mouse0); Input.down.Add(KeyCode.Mouse0);
            captured = Pick(screen, world);
            if (captured != null) Engine.Send(captured, "OnMouseDown", null);
        }

        static void DoMove(Vector2 screen)
        {
            if (!isDown) { lastPos = screen; Input.mousePosition = screen; return; }
            Set(screen, TouchPhase.Moved);
        }

        static void DoRelease()
        {
            if (!isDown) return;
            isDown = false;
            ended = true;
            Set(lastPos, TouchPhase.Ended);
            Input.held.Remove(KeyCode.Mouse0); Input.up.Add(KeyCode.Mouse0);
            var g = captured; captured = null;
            if (g != null) Engine.Send(g, "OnMouseUp", null);
        }

        internal static void BeginFrame()
        {
            bool acted = queue.Count > 0;
            if (acted) queue.Dequeue()();
            if (!acted && isDown && Input.mTouches.Length > 0)
                Set(lastPos, TouchPhase.Stationary);
            if (isDown && !justPressed && captured != null) Engine.Send(captured, "OnMouseDrag", null);
            justPressed = false;
        }

        internal static void EndFrame()
        {
            Input.down.Clear();
            Input.up.Clear();
            if (ended) { ended = false; Input.mTouches = new Touch[0]; }
        }

        internal static void Reset()
        {
            queue.Clear();
            captured = null; isDown = ended = false;
            Input.held.Clear(); Input.down.Clear(); Input.up.Clear();
            Input.mTouches = new Touch[0];
            Input.mousePosition = Vector3.zero;
        }
    }
}
