// Stand-in for the NGUI 2.x controls and tweens (UIButton, UICamera, UISlider, UIDraggablePanel,
// UIDragPanelContents, SpringPanel, TweenAlpha). A tap is NGUI sending OnClick to the tapped object; a
// button is enabled through its collider; spring panels and alpha tweens move over game time in Update.
// No touch input reaches the stand-in, so UICamera's touch state stays empty unless the host sets it.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>An enabled button is one whose collider takes taps.</summary>
	public bool isEnabled
	{
		get {
			Collider c = GetComponent<Collider>();
			return c != null && c.enabled;
		}
		set {
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
		}
	}
}

public class UICamera : MonoBehaviour
{
	/// <summary>A touch or the mouse, as NGUI tracks it.</summary>
	public class MouseOrTouch
	{
		public Vector2 totalDelta;
	}

	public static GameObject hoveredObject;
	public static MouseOrTouch currentTouch;
}

public class UISlider : MonoBehaviour
{
	float mValue = 1f;

	public float sliderValue
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished();

	/// <summary>Called when a drag of the panel ends.</summary>
	public OnDragFinished onDragFinished;

	/// <summary>Stops a spring that is moving the panel.</summary>
	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}
}

/// <summary>Lets the widgets of a cell drag their panel; disabled, the cell does not drag it.</summary>
public class UIDragPanelContents : MonoBehaviour
{
}

/// <summary>
/// Pulls a panel to a local position, and keeps its clip area where it was in the parent. A panel keeps
/// its one SpringPanel, handlers included, from one Begin to the next.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target;
	public float strength = 10f;
	public OnFinished onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, Mathf.Clamp01(strength * Time.deltaTime));
		bool arrived = (after - target).sqrMagnitude < 0.0001f;
		if (arrived) after = target;
		t.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) {
			Vector4 cr = panel.clipRange;
			cr.x -= after.x - before.x;
			cr.y -= after.y - before.y;
			panel.clipRange = cr;
		}
		if (arrived) {
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}
}

/// <summary>Fades the widgets of an object (and its children) to an alpha over a duration.</summary>
public class TweenAlpha : MonoBehaviour
{
	float from, to, duration, elapsed;

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha tw = go.GetComponent<TweenAlpha>();
		if (tw == null) tw = go.AddComponent<TweenAlpha>();
		UIWidget w = go.GetComponentInChildren<UIWidget>();
		tw.from = w != null ? w.alpha : 1f;
		tw.to = alpha;
		tw.duration = duration;
		tw.elapsed = 0f;
		tw.enabled = true;
		if (duration <= 0f) tw.Set(1f);
		return tw;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		Set(duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration));
	}

	void Set(float t)
	{
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>()) w.alpha = Mathf.Lerp(from, to, t);
		if (t >= 1f) enabled = false;
	}
}
