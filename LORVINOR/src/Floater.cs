/*
 * A floating text popup. SetValue fills the main label and, if present, places a side label beside
 * it. Update then moves the object along direction, bending the vertical part downward and slowing
 * as duration runs out. Once less than fadeTime remains, it tweens alpha to zero and destroys
 * itself when the fade ends.
 */
using UnityEngine;

public class Floater : MonoBehaviour {
	public UILabel label;
	public UILabel sideLabel;
	public Vector3 direction = Vector3.up;
	public float duration = 1.0f;
	public float speed = 1.0f;
	public float fadeTime = 0.8f;

	private bool fadingOut = false;
	private float yDec;

	public void SetValue(string text, string sideText, Color textColor) {
		label.text = text;
		label.color = textColor;
		if (sideLabel != null) {
			sideLabel.text = sideText;
			sideLabel.color = textColor;

			Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(sideLabel.transform);
			Vector3 pos = label.transform.position;
			pos.x -= (bounds.size.x / 2f);
			label.transform.position = pos;

			bounds = NGUIMath.CalculateAbsoluteWidgetBounds(label.transform);
			pos.x += (bounds.size.x / 2f + 0.1f);
			sideLabel.transform.position = pos;
		}
		// This spreads a vertical change of twice direction.y over duration. For example, y = 1
		// and duration = 1 give 2 per second, which takes y from 1 to -1.
		yDec = direction.y * 2 / duration;
	}

	void FadeOut() {
		fadingOut = true;
		TweenAlpha.Begin (gameObject, fadeTime, 0);
		Invoke ("DestroyFloater", fadeTime);
	}

	void DestroyFloater() {
		Destroy (gameObject);
	}

	void Update() {
		if (duration >= 0) {
			duration -= Time.deltaTime;
			direction.y -= yDec * Time.deltaTime;
			transform.position += direction * Time.deltaTime * speed * duration;
			if (duration-fadeTime < 0 && !fadingOut) {
				FadeOut ();
			}
		}
	}

    void OnDestroy() {
        label = null;
    }
}
