using UnityEngine;

/// <summary>
/// Screen and widget helpers of the NGUI screens. The UI root is 1280 units high, so its width
/// follows the screen's aspect.
/// </summary>
public static class UIPositionHelpUtil {

	public static float GetScreenWidth() {
		return 1280f * Screen.width / Screen.height;
	}

	/// <summary>
	/// Fits the sprite's own aspect into the larger side of baseScale.
	/// </summary>
	public static Vector3 GetSpriteRelativeSpriteSize(UISprite sprite, Vector3 baseScale) {
		UIAtlas.Sprite atlasSprite = sprite.GetAtlasSprite();
		if (atlasSprite == null || atlasSprite.inner.width <= 0f || atlasSprite.inner.height <= 0f) {
			return baseScale;
		}
		float size = Mathf.Max(baseScale.x, baseScale.y);
		float ratio = atlasSprite.inner.width / atlasSprite.inner.height;
		return ratio >= 1f ? new Vector3(size, size / ratio, baseScale.z) : new Vector3(size * ratio, size, baseScale.z);
	}

	/// <summary>
	/// Binds each material again to the shader of the same name, as SlingGameManager.resetShader
	/// does for models from bundles.
	/// </summary>
	public static void ResetShader(GameObject o) {
		foreach (Renderer r in o.GetComponentsInChildren<Renderer>()) {
			foreach (Material m in r.sharedMaterials) {
				m.shader = Shader.Find(m.shader.name);
			}
		}
	}

	/// <summary>
	/// Turns input of the named UI camera on or off. The callers' third flag changes nothing here.
	/// </summary>
	public static void EnableUICamera(string cameraName, bool enable, bool flag = false) {
		GameObject go = GameObject.Find(cameraName);
		if (go != null && go.GetComponent<UICamera>() != null) {
			go.GetComponent<UICamera>().enabled = enable;
		}
	}

	/// <summary>
	/// Gives the label the font that LabelFontChangeHelper uses.
	/// </summary>
	public static void ReplaceFont(UILabel label) {
		GameObject uiFontObject = Resources.Load("Font/Slackey") as GameObject;
		label.font = uiFontObject.GetComponent<UIFont>();
	}
}
