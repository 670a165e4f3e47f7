// Stand-in for the NGUI 2.x widgets (UIWidget, UILabel, UISprite, UIAtlas, UIFont, UIPanel): they keep
// their state (text, colour, alpha, sprite, fill, clip) and draw nothing. A label's size is worked out
// from its text: one unit per line, half a unit per character.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of the drawn widgets; the widget is centred on its transform and sized by its scale.</summary>
public class UIWidget : MonoBehaviour
{
	Color mColor = Color.white;

	public Color color { get { return mColor; } set { mColor = value; } }

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; mColor = c; }
	}

	public int depth;

	/// <summary>Size in local units, before the transform's scale.</summary>
	public virtual Vector2 relativeSize { get { return Vector2.one; } }
}

public class UILabel : UIWidget
{
	string mText = string.Empty;

	public UIFont font;
	public int lineWidth;

	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	public override Vector2 relativeSize
	{
		get {
			string[] lines = mText.Split('\n');
			int longest = 0;
			foreach (string line in lines) if (line.Length > longest) longest = line.Length;
			return new Vector2(longest * 0.5f, lines.Length);
		}
	}
}

public class UISprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled }

	public UIAtlas atlas;
	public string spriteName;
	public Type type = Type.Simple;

	float mFill = 1f;

	public float fillAmount
	{
		get { return mFill; }
		set { mFill = Mathf.Clamp01(value); }
	}

	/// <summary>The atlas entry the sprite shows, or null.</summary>
	public UIAtlas.Sprite GetAtlasSprite()
	{
		return atlas != null ? atlas.GetSprite(spriteName) : null;
	}
}

public class UIAtlas : MonoBehaviour
{
	public class Sprite
	{
		public string name;
		public Rect inner;
	}

	public List<Sprite> spriteList = new List<Sprite>();

	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (Sprite s in spriteList) if (s.name == name) return s;
		return null;
	}
}

/// <summary>A bitmap font; labels only hold a reference to it.</summary>
public class UIFont : MonoBehaviour
{
}

/// <summary>Clips its widgets to clipRange (centre x, y, width, height); the stand-in only keeps the range.</summary>
public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;
}
