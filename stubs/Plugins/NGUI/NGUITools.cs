// Stand-in for NGUI 2.x's helpers (NGUITools, NGUIMath): adding a child from a prefab, and the world-space
// bounds of the widgets under a transform.
using UnityEngine;

public static class NGUITools
{
	/// <summary>A copy of the prefab under parent, at the parent's origin and scale one, on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (go != null && parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}
}

public static class NGUIMath
{
	/// <summary>Bounds, in world space, of the enabled widgets on the transform and its children.</summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		bool any = false;
		Bounds b = new Bounds(trans.position, Vector3.zero);
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>()) {
			if (!w.enabled) continue;
			Vector2 size = w.relativeSize;
			for (int i = 0; i < 4; i++) {
				Vector3 corner = w.transform.TransformPoint(new Vector3(((i & 1) - 0.5f) * size.x, ((i >> 1) - 0.5f) * size.y, 0f));
				if (!any) { b = new Bounds(corner, Vector3.zero); any = true; }
				else b.Encapsulate(corner);
			}
		}
		return b;
	}
}
