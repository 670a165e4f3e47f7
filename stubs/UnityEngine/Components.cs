// Stand-in for the Unity engine: rendering, camera, audio, animation and particle components.
// They keep their state and draw or play nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats;
        public bool enabled { get; set; } = true;
        public Material material
        {
            get { if (mats == null || mats.Length == 0 || mats[0] == null) mats = new[] { new Material(Shader.Find("Diffuse")) { name = name } }; return mats[0]; }
            set { if (mats == null || mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material[] materials { get { if (mats == null) material.ToString(); return mats; } set { mats = value; } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        /// <summary>
        /// These bounds are centred on the transform's position and sized by its lossy scale. Unity
        /// instead gives the world-space box around the rendered mesh.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Color color { get; set; } = Color.white; }
    public class LineRenderer : Renderer
    {
        internal Vector3[] positions = new Vector3[2];
        public void SetPosition(int i, Vector3 p) { if (i >= 0 && i < positions.Length) positions[i] = p; }
    }
    public class TrailRenderer : Renderer { public float time { get; set; } public float startWidth { get; set; } }

    public class GUIText : Behaviour
    {
        Material mat;
        public string text { get; set; } = "";
        public Material material { get { return mat ?? (mat = new Material(Shader.Find("GUI/Text Shader"))); } set { mat = value; } }
    }

    public class Camera : Behaviour
    {
        Matrix4x4? proj;
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// A new camera is orthographic here, while a Camera added in Unity starts in perspective
        /// mode.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// The ratio comes from the whole screen and ignores rect, and it cannot be set. Unity uses
        /// the camera's own pixel rect and allows an override.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Math.Max(1, Screen.height); } }
        /// <summary>
        /// Until a matrix is set this gives the identity. Unity computes one from the field of view
        /// or orthographic size and the clip planes.
        /// </summary>
        public Matrix4x4 projectionMatrix { get { return proj ?? Matrix4x4.identity; } set { proj = value; } }
        public void ResetProjectionMatrix() { proj = null; }
        /// <summary>
        /// This stub leaves its empty body doing nothing, whereas Unity restores the camera's view
        /// matrix to follow its transform.
        /// </summary>
        public void ResetWorldToCameraMatrix() { }

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Engine.objects.Where(g => g.CompareTag("MainCamera") && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }

        // The view looks down the camera's +z: half its height at depth z is orthographicSize, or z·tan(fov/2).
        float HalfHeight(float z) { return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = HalfHeight(p.z), w = h * aspect;
            var local = new Vector3((p.x / Math.Max(1, Screen.width) * 2 - 1) * w, (p.y / Math.Max(1, Screen.height) * 2 - 1) * h, p.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(l.z), w = h * aspect;
            if (h == 0) h = w = 1;
            return new Vector3((l.x / w + 1) / 2 * Screen.width, (l.y / h + 1) / 2 * Screen.height, l.z);
        }
        internal Ray ScreenPointToRay(Vector3 p)
        {
            var near = ScreenToWorldPoint(new Vector3(p.x, p.y, orthographic ? 0 : 0.3f));
            var dir = orthographic ? transform.rotation * Vector3.forward : ScreenToWorldPoint(new Vector3(p.x, p.y, 1)) - near;
            return new Ray(near, dir);
        }
    }

    internal struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        internal Vector3 GetPoint(float d) { return origin + direction * d; }
    }

    public class AudioSource : Behaviour
    {
        float playEnd = -1;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get { return playEnd >= 0 && (loop || Time.time < playEnd) && gameObject.activeInHierarchy; } }
        public void Play() { playEnd = Time.time + (clip != null ? clip.length : 0f); }
        /// <summary>
        /// Neither overload plays anything or changes isPlaying; Unity plays the clip once
        /// alongside the current one.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { playEnd = -1; }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public class AnimationClip : Object { public float length { get; set; } = 1f; }

    public class AnimationState
    {
        internal Animation owner;
        internal float startedAt = -1;
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }
        public float time
        {
            get { return startedAt < 0 ? 0 : (Time.time - startedAt) * speed; }
            set { startedAt = Time.time - (speed != 0 ? value / speed : 0); }
        }
        internal bool Playing
        {
            get
            {
                if (startedAt < 0) return false;
                var w = wrapMode == WrapMode.Default ? owner.wrapMode : wrapMode;
                return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever || Math.Abs(time) < length;
            }
        }
    }

    // Legacy animation: Play marks a clip playing for its length (or for ever when it loops); nothing moves.
    public class Animation : Behaviour
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        /// <summary>
        /// An unknown name makes a new state with a placeholder clip here, where Unity's indexer
        /// gives null.
        /// </summary>
        public AnimationState this[string name] { get { return State(name, true); } }
        AnimationState State(string n, bool create)
        {
            var s = states.FirstOrDefault(x => x.name == n);
            if (s == null && create) states.Add(s = new AnimationState { owner = this, clip = clip != null && clip.name == n ? clip : new AnimationClip { name = n }, name = n });
            return s;
        }
        public bool isPlaying { get { return states.Any(s => s.Playing); } }
        public bool IsPlaying(string n) { var s = State(n, false); return s != null && s.Playing; }
        public bool Play() { return clip != null && Play(clip.name); }
        /// <summary>
        /// Any name gets a state and true is always returned, while Unity returns false when no
        /// clip of that name exists.
        /// </summary>
        public bool Play(string n)
        {
            var s = State(n, true);
            foreach (var o in states) o.startedAt = -1;
            s.startedAt = Time.time;
            return true;
        }
        public void Stop() { foreach (var s in states) s.startedAt = -1; }
    }

    // Keeps parameters; no state machine runs.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parms = new Dictionary<string, object>();
        /// <summary>Triggers set so far, by name, newest last (for the host and tests).</summary>
        public readonly List<string> firedTriggers = new List<string>();
        public bool applyRootMotion { get; set; }
        public void SetTrigger(string n) { parms[n] = true; firedTriggers.Add(n); }
        public void SetBool(string n, bool v) { parms[n] = v; }
        public bool GetBool(string n) { return parms.TryGetValue(n, out var v) && v is bool b && b; }
    }

    public class ParticleSystem : Component
    {
        public struct Particle { public Vector3 position, velocity; public float lifetime; }
        Particle[] particles = new Particle[0];
        public int particleCount { get { return particles.Length; } }
        /// <summary>
        /// This only checks for stored particles; Unity also counts a system that is still emitting
        /// as alive.
        /// </summary>
        public bool IsAlive() { return particles.Length > 0; }
        public int GetParticles(Particle[] buf) { int n = Math.Min(buf.Length, particles.Length); Array.Copy(particles, buf, n); return n; }
        public void SetParticles(Particle[] buf, int size) { particles = buf.Take(Math.Max(0, size)).ToArray(); }
    }
}
