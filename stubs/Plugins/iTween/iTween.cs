// Stand-in for the iTween tweening library: each call adds an iTween component to the target that moves,
// rotates, scales, punches, shakes or interpolates a value over game time (in Update, with UnityEngine.Time;
// "ignoretimescale" uses unscaled time) and calls its callbacks by name (SendMessage to "on*target", else to
// the tweened object, with "on*params"; ValueTo's onupdate gets the current value).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only eight of iTween's ease types exist in this stub. iTween also has the quad, cubic,
	/// quart, quint, back, elastic, bounce-in/out and spring curves. An "easetype" string naming
	/// one of those makes Enum.Parse in Launch throw an ArgumentException here, so the tween is
	/// never set up.
	/// </summary>
	public enum EaseType { linear, easeInSine, easeOutSine, easeInOutSine, easeOutCirc, easeOutExpo, easeInOutExpo, easeInOutBounce }

	enum Kind { Move, MoveFrom, Rotate, Scale, Value, PunchPosition, PunchRotation, PunchScale, ShakeRotation, CameraFade }

	static GameObject cameraFade;
	static float cameraFadeAmount;

	Kind kind;
	Hashtable args;
	EaseType ease = EaseType.easeOutExpo;
	float time = 1f, delay, elapsed;
	bool local, ignoreTimeScale, started, done;
	Vector3 from, to;
	System.Random random;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, Kind.MoveFrom, args); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.Rotate, args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }
	public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, Kind.PunchPosition, args); }
	public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, Kind.PunchRotation, args); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, Kind.PunchScale, args); }
	public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, Kind.ShakeRotation, args); }

	/// <summary>Running tweens on the object.</summary>
	public static int Count(GameObject target)
	{
		int n = 0;
		foreach (iTween t in target.GetComponents<iTween>()) if (!t.done) n++;
		return n;
	}

	/// <summary>Ends every tween on the object where it stands; a stopped tween calls no oncomplete.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) t.Finish();
	}

	/// <summary>A full-screen overlay of the texture; the fade amount is kept, nothing is drawn.</summary>
	public static GameObject CameraFadeAdd(Texture2D texture, int depth)
	{
		if (cameraFade == null) cameraFade = new GameObject("iTween Camera Fade");
		cameraFadeAmount = 0f;
		return cameraFade;
	}

	public static Texture2D CameraTexture(Color color)
	{
		// The colour only goes into the texture's name. The 1×1 texture is not painted with it,
		// unlike iTween's CameraTexture, which fills the texture with the given colour.
		return new Texture2D(1, 1) { name = "iTween camera fade " + color };
	}

	public static void CameraFadeTo(float amount, float time)
	{
		if (cameraFade != null) Launch(cameraFade, Kind.CameraFade, Hash("amount", amount, "time", time, "easetype", EaseType.linear));
	}

	static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		if (target == null) return;
		foreach (iTween running in target.GetComponents<iTween>()) {
			if (running.kind == kind && !running.done) running.Finish();
		}
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.args = args;
		t.time = Float("time", args, 1f);
		t.delay = Float("delay", args, 0f);
		t.local = args["islocal"] is bool && (bool)args["islocal"];
		t.ignoreTimeScale = args["ignoretimescale"] is bool && (bool)args["ignoretimescale"];
		object e = args["easetype"];
		if (e is EaseType) t.ease = (EaseType)e;
		else if (e is string) t.ease = (EaseType)Enum.Parse(typeof(EaseType), (string)e, true);
		else if (kind >= Kind.PunchPosition) t.ease = EaseType.linear;
		if (kind == Kind.MoveFrom) {
			t.to = t.local ? target.transform.localPosition : target.transform.position;
			t.from = Vector(args["position"], t.to);
			t.Apply(0f);
		}
	}

	static float Float(string key, Hashtable args, float fallback)
	{
		object v = args[key];
		return v == null ? fallback : Convert.ToSingle(v);
	}

	static Vector3 Vector(object v, Vector3 fallback)
	{
		if (v is Vector3) return (Vector3)v;
		if (v is Transform) return ((Transform)v).position;
		return fallback;
	}

	void Update()
	{
		if (done) return;
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!started) {
			delay -= dt;
			if (delay > 0f) return;
			Begin();
			dt = 0f;
		}
		elapsed += dt;
		float t = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
		Apply(t);
		if (kind == Kind.Value) Call("onupdate", Mathf.Lerp(from.x, to.x, Ease(t)));
		else Call("onupdate", args["onupdateparams"]);
		if (t >= 1f) {
			Finish();
			Call("oncomplete", args["oncompleteparams"]);
		}
	}

	void Begin()
	{
		started = true;
		Transform tr = transform;
		switch (kind) {
			case Kind.Move:
				from = local ? tr.localPosition : tr.position;
				to = Vector(args["position"], from);
				break;
			case Kind.Rotate:
				from = local ? tr.localEulerAngles : tr.eulerAngles;
				to = args["rotation"] is Transform ? ((Transform)args["rotation"]).eulerAngles : Vector(args["rotation"], from);
				for (int i = 0; i < 3; i++) to[i] = from[i] + Mathf.DeltaAngle(from[i], to[i]);
				break;
			case Kind.Scale:
				from = tr.localScale;
				to = args["scale"] is Transform ? ((Transform)args["scale"]).localScale : Vector(args["scale"], from);
				break;
			case Kind.Value:
				// Only plain numbers are handled for "from" and "to". iTween's ValueTo also tweens
				// Vector2, Vector3, Color and Rect values, which Convert.ToSingle cannot take, so
				// such a value throws here instead of being interpolated.
				from = new Vector3(Float("from", args, 0f), 0f, 0f);
				to = new Vector3(Float("to", args, 0f), 0f, 0f);
				break;
			case Kind.PunchPosition:
				from = tr.localPosition;
				break;
			case Kind.PunchRotation:
			case Kind.ShakeRotation:
				from = tr.localEulerAngles;
				break;
			case Kind.PunchScale:
				from = tr.localScale;
				break;
			case Kind.CameraFade:
				from = new Vector3(cameraFadeAmount, 0f, 0f);
				to = new Vector3(Float("amount", args, 0f), 0f, 0f);
				break;
		}
		if (kind >= Kind.PunchPosition && kind <= Kind.ShakeRotation) {
			to = args["amount"] is Vector3 ? (Vector3)args["amount"] : new Vector3(Float("x", args, 0f), Float("y", args, 0f), Float("z", args, 0f));
		}
		Call("onstart", args["onstartparams"]);
	}

	void Apply(float t)
	{
		Transform tr = transform;
		float e = Ease(t);
		switch (kind) {
			case Kind.Move:
			case Kind.MoveFrom:
				if (local) tr.localPosition = Vector3.Lerp(from, to, e); else tr.position = Vector3.Lerp(from, to, e);
				break;
			case Kind.Rotate:
				if (local) tr.localEulerAngles = Vector3.Lerp(from, to, e); else tr.eulerAngles = Vector3.Lerp(from, to, e);
				break;
			case Kind.Scale:
				tr.localScale = Vector3.Lerp(from, to, e);
				break;
			case Kind.PunchPosition:
				tr.localPosition = from + to * Punch(e);
				break;
			case Kind.PunchRotation:
				tr.localEulerAngles = from + to * Punch(e);
				break;
			case Kind.PunchScale:
				tr.localScale = from + to * Punch(e);
				break;
			case Kind.ShakeRotation:
				if (random == null) random = new System.Random();
				float left = t >= 1f ? 0f : 1f - e;
				tr.localEulerAngles = from + new Vector3(to.x * Shake(), to.y * Shake(), to.z * Shake()) * left;
				break;
			case Kind.CameraFade:
				cameraFadeAmount = Mathf.Lerp(from.x, to.x, e);
				break;
		}
	}

	// A swing that dies down and ends back at rest.
	static float Punch(float t)
	{
		return t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI * 6f) * (1f - t);
	}

	float Shake() { return (float)(random.NextDouble() * 2.0 - 1.0); }

	float Ease(float t)
	{
		switch (ease) {
			case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
			case EaseType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
			case EaseType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
			case EaseType.easeInOutBounce:
				return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
			default: return t;
		}
	}

	static float Bounce(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1f / d) return n * t * t;
		if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
		if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}

	void Finish()
	{
		if (done) return;
		done = true;
		Destroy(this);
	}

	void Call(string callback, object value)
	{
		string method = args[callback] as string;
		if (string.IsNullOrEmpty(method)) return;
		GameObject target = args[callback + "target"] as GameObject ?? gameObject;
		if (target == null) return;
		if (value == null) target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		else target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
	}
}
