// Stand-in for NGUI (the UI toolkit): the widgets (UIWidget, UISprite and its sliced/filled/tiled kinds, UILabel, UITexture) and their assets UIAtlas and UIFont; nothing is drawn, every widget keeps its state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// Base of everything NGUI draws: color and alpha, pivot, depth, the panel it belongs to. The widget's size is its local scale.
[ExecuteInEditMode]
public abstract class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Material mMat;
	[SerializeField] protected Texture mTex;
	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] int mDepth = 0;
	protected GameObject mGo;
	protected Transform mTrans;
	protected UIPanel mPanel;
	protected bool mChanged = true;

	public Color color { get { return mColor; } set { if (mColor != value) { mColor = value; mChanged = true; } } }
	public float alpha { get { return mColor.a; } set { Color c = mColor; c.a = value; color = c; } }
	public Pivot pivot { get { return mPivot; } set { if (mPivot != value) { mPivot = value; mChanged = true; } } }
	public int depth { get { return mDepth; } set { if (mDepth != value) { mDepth = value; mChanged = true; } } }

	/// The pivot's offset as NGUI measures it: x 0 (left pivot) .. -1 (right), y 0 (top pivot) .. 1 (bottom).
	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
			if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}

	public GameObject cachedGameObject { get { if (mGo == null) mGo = gameObject; return mGo; } }
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public virtual Material material { get { return mMat; } set { mMat = value; mChanged = true; } }
	public virtual Texture mainTexture { get { return mTex != null ? mTex : (mMat != null ? mMat.mainTexture : null); } set { mTex = value; mChanged = true; } }

	/// The panel above the widget (found on first use).
	public UIPanel panel { get { if (mPanel == null) CreatePanel(); return mPanel; } set { mPanel = value; } }

	/// The widget's size in units of its local scale (1 x 1 for most widgets).
	public virtual Vector2 relativeSize { get { return Vector2.one; } }
	/// Sliced borders in pixels (left, bottom, right, top); zero for widgets that are not sliced.
	public virtual Vector4 border { get { return Vector4.zero; } }
	/// True when the widget's state changed since the last MarkAsUnchanged (stand-in for NGUI's rebuild flag).
	public bool hasChanged { get { return mChanged; } }
	/// Visible when its object is active, the component enabled and it is not fully transparent.
	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; } }

	public virtual void MarkAsChanged() { mChanged = true; }
	public void MarkAsUnchanged() { mChanged = false; }
	public void CreatePanel() { if (mPanel == null) mPanel = UIPanel.Find(cachedTransform); }
	public void CheckParent() { mPanel = null; CreatePanel(); }
	public void CheckLayer() { if (mPanel != null && mPanel.gameObject.layer != gameObject.layer) gameObject.layer = mPanel.gameObject.layer; }

	/// Nothing is drawn, so there are no pixels to snap to: a no-op.
	public virtual void MakePixelPerfect() { }

	/// Puts the widget on whole units (pixels under a UIRoot), as NGUI does before drawing.
	public void MakePositionPerfect()
	{
		Vector3 p = cachedTransform.localPosition;
		Vector3 r = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
		if (r != p) cachedTransform.localPosition = r;
	}

	protected virtual void Awake() { mGo = gameObject; mTrans = transform; }
	protected virtual void OnEnable() { mChanged = true; }
	protected virtual void OnDisable() { mPanel = null; }

	public static int CompareFunc(UIWidget left, UIWidget right)
	{
		if (left.mDepth > right.mDepth) return 1;
		if (left.mDepth < right.mDepth) return -1;
		return 0;
	}
}

/// A texture atlas: named sprites with their outer and inner (slice) rectangles. Nothing is loaded: the sprites are whatever the list holds.
public class UIAtlas : MonoBehaviour
{
	public enum Coordinates { Pixels, TexCoords }

	[Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
		public bool rotated = false;
		public float paddingLeft = 0f;
		public float paddingRight = 0f;
		public float paddingTop = 0f;
		public float paddingBottom = 0f;
		public bool hasPadding { get { return paddingLeft != 0f || paddingRight != 0f || paddingTop != 0f || paddingBottom != 0f; } }
	}

	[SerializeField] Material material;
	[SerializeField] List<Sprite> sprites = new List<Sprite>();
	[SerializeField] Coordinates mCoordinates = Coordinates.Pixels;
	[SerializeField] float mPixelSize = 1f;
	[SerializeField] UIAtlas mReplacement;

	public Material spriteMaterial { get { return mReplacement != null ? mReplacement.spriteMaterial : material; } set { if (mReplacement != null) mReplacement.spriteMaterial = value; else material = value; } }
	public List<Sprite> spriteList { get { return mReplacement != null ? mReplacement.spriteList : sprites; } set { if (mReplacement != null) mReplacement.spriteList = value; else sprites = value ?? new List<Sprite>(); } }
	public Texture texture { get { Material m = spriteMaterial; return m != null ? m.mainTexture : null; } }
	public Coordinates coordinates { get { return mReplacement != null ? mReplacement.coordinates : mCoordinates; } set { mCoordinates = value; } }
	public float pixelSize { get { return mReplacement != null ? mReplacement.pixelSize : mPixelSize; } set { mPixelSize = value; } }
	public UIAtlas replacement { get { return mReplacement; } set { mReplacement = value == this ? null : value; } }

	/// The sprite of that exact name, or null.
	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (Sprite s in spriteList) if (s != null && s.name == name) return s;
		return null;
	}

	public List<string> GetListOfSprites()
	{
		var list = new List<string>();
		foreach (Sprite s in spriteList) if (s != null && !string.IsNullOrEmpty(s.name)) list.Add(s.name);
		list.Sort(StringComparer.Ordinal);
		return list;
	}

	/// Tells the sprites that use this atlas (through a replacement too) that it changed.
	public void MarkAsDirty()
	{
		foreach (UISprite sp in FindObjectsOfType<UISprite>())
			if (CheckIfRelated(this, sp.atlas)) sp.MarkAsChanged();
	}

	public static bool CheckIfRelated(UIAtlas a, UIAtlas b)
	{
		if (a == null || b == null) return false;
		return a == b || a.References(b) || b.References(a);
	}

	bool References(UIAtlas atlas)
	{
		for (UIAtlas r = this; r != null; r = r.mReplacement) if (r == atlas) return true;
		return false;
	}
}

/// A bitmap font: no glyphs are read; text is measured with every glyph half the line height wide.
public class UIFont : MonoBehaviour
{
	[SerializeField] Material mMat;
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;
	[SerializeField] int mSize = 16;
	[SerializeField] UIFont mReplacement;

	public Material material { get { return mReplacement != null ? mReplacement.material : mMat; } set { mMat = value; } }
	public UIAtlas atlas { get { return mReplacement != null ? mReplacement.atlas : mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mReplacement != null ? mReplacement.spriteName : mSpriteName; } set { mSpriteName = value; } }
	public int horizontalSpacing { get { return mReplacement != null ? mReplacement.horizontalSpacing : mSpacingX; } set { mSpacingX = value; } }
	public int verticalSpacing { get { return mReplacement != null ? mReplacement.verticalSpacing : mSpacingY; } set { mSpacingY = value; } }
	/// Line height in pixels.
	public int size { get { return mReplacement != null ? mReplacement.size : mSize; } set { mSize = value; } }
	public UIFont replacement { get { return mReplacement; } set { mReplacement = value == this ? null : value; } }
	public Texture2D texture { get { Material m = material; return m != null ? m.mainTexture as Texture2D : null; } }

	/// Width of a glyph in pixels: there is no glyph data, so every glyph is taken as half the line height wide.
	public float glyphWidth { get { return size * 0.5f + horizontalSpacing; } }

	/// Printed size of the text in pixels (glyphs as glyphWidth, lines as size + verticalSpacing).
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		if (encoding) text = NGUITools.StripSymbols(text);
		string[] lines = text.Split('\n');
		return new Vector2(lines.Max(l => l.Length) * glyphWidth, lines.Length * (size + verticalSpacing));
	}

	/// Breaks the text at spaces into lines no wider than maxWidth pixels, at most maxLineCount lines (0: any).
	public string WrapText(string text, float maxWidth, int maxLineCount, bool encoding, SymbolStyle symbolStyle)
	{
		return Wrap(text, maxWidth > 0f ? (int)(maxWidth / Mathf.Max(glyphWidth, 0.0001f)) : 0, maxLineCount);
	}
	public string WrapText(string text, float maxWidth, int maxLineCount, bool encoding) { return WrapText(text, maxWidth, maxLineCount, encoding, SymbolStyle.None); }
	public string WrapText(string text, float maxWidth, int maxLineCount) { return WrapText(text, maxWidth, maxLineCount, false, SymbolStyle.None); }

	/// Breaks text at spaces into lines of at most perLine characters (0: no limit), keeping at most maxLines lines (0: all).
	internal static string Wrap(string text, int perLine, int maxLines)
	{
		if (string.IsNullOrEmpty(text)) return text ?? "";
		var lines = new List<string>();
		foreach (string para in text.Split('\n'))
		{
			if (perLine <= 0) { lines.Add(para); continue; }
			string line = "";
			foreach (string word in para.Split(' '))
			{
				string next = line.Length == 0 ? word : line + " " + word;
				if (next.Length > perLine && line.Length > 0) { lines.Add(line); line = word; }
				else line = next;
			}
			lines.Add(line);
		}
		if (maxLines > 0 && lines.Count > maxLines) lines.RemoveRange(maxLines, lines.Count - maxLines);
		return string.Join("\n", lines);
	}

	public enum SymbolStyle { None, Uncolored, Colored }
}

/// A sprite from an atlas, by name.
public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;
	UIAtlas.Sprite mSprite;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas == value) return;
			mAtlas = value;
			mSprite = null;
			if (mAtlas != null && string.IsNullOrEmpty(mSpriteName) && mAtlas.spriteList.Count > 0) mSpriteName = mAtlas.spriteList[0].name;
			mChanged = true;
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (string.IsNullOrEmpty(value))
			{
				if (string.IsNullOrEmpty(mSpriteName)) return;
				mSpriteName = "";
				mSprite = null;
				mChanged = true;
			}
			else if (mSpriteName != value)
			{
				mSpriteName = value;
				mSprite = null;
				mChanged = true;
			}
		}
	}

	/// The atlas entry for spriteName (null when the atlas lacks it).
	public UIAtlas.Sprite GetAtlasSprite()
	{
		if (mSprite == null || mSprite.name != mSpriteName) mSprite = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
		return mSprite;
	}
	public UIAtlas.Sprite sprite { get { return GetAtlasSprite(); } set { mSprite = value; if (value != null) mSpriteName = value.name; mChanged = true; } }
	public bool isValid { get { return GetAtlasSprite() != null; } }
	public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : null; } }
	public Rect outerUV { get { UIAtlas.Sprite s = GetAtlasSprite(); return s != null ? s.outer : new Rect(0f, 0f, 1f, 1f); } }
	public override void MarkAsChanged() { mSprite = null; base.MarkAsChanged(); }
}

/// A sprite drawn in nine slices: its border comes from the atlas sprite's inner rectangle.
public class UISlicedSprite : UISprite
{
	[SerializeField] bool mFillCenter = true;
	public bool fillCenter { get { return mFillCenter; } set { if (mFillCenter != value) { mFillCenter = value; MarkAsChanged(); } } }

	public override Vector4 border
	{
		get
		{
			UIAtlas.Sprite s = GetAtlasSprite();
			if (s == null) return Vector4.zero;
			Rect o = s.outer, i = s.inner;
			if (atlas.coordinates == UIAtlas.Coordinates.TexCoords && atlas.texture != null)
			{
				float w = atlas.texture.width, h = atlas.texture.height;
				o = new Rect(o.x * w, o.y * h, o.width * w, o.height * h);
				i = new Rect(i.x * w, i.y * h, i.width * w, i.height * h);
			}
			return new Vector4(i.xMin - o.xMin, i.yMin - o.yMin, o.xMax - i.xMax, o.yMax - i.yMax) * atlas.pixelSize;
		}
	}
}

/// A sliced sprite whose center is tiled.
public class UITiledSprite : UISlicedSprite { }

/// A sprite shown only in part: fillAmount of it, along fillDirection (progress bars, cooldowns).
public class UIFilledSprite : UISprite
{
	public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }

	[SerializeField] FillDirection mFillDirection = FillDirection.Radial360;
	[SerializeField] float mFillAmount = 1f;
	[SerializeField] bool mInvert = false;

	public FillDirection fillDirection { get { return mFillDirection; } set { if (mFillDirection != value) { mFillDirection = value; mChanged = true; } } }
	public float fillAmount { get { return mFillAmount; } set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; mChanged = true; } } }
	public bool invert { get { return mInvert; } set { if (mInvert != value) { mInvert = value; mChanged = true; } } }
}

/// Text in a bitmap font.
public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline }

	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mMaxLineWidth = 0;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] bool mPassword = false;
	[SerializeField] bool mShowLastChar = false;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] UIFont.SymbolStyle mSymbols = UIFont.SymbolStyle.Uncolored;
	[SerializeField] Vector2 mEffectDistance = Vector2.one;
	[SerializeField] bool mShrinkToFit = false;

	public UIFont font { get { return mFont; } set { if (mFont != value) { mFont = value; mChanged = true; } } }
	public override Material material { get { return mFont != null ? mFont.material : mMat; } set { base.material = value; } }

	/// The label's text (never null).
	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText != value) { mText = value; mChanged = true; }
		}
	}

	public bool supportEncoding { get { return mEncoding; } set { if (mEncoding != value) { mEncoding = value; mChanged = true; } } }
	public UIFont.SymbolStyle symbolStyle { get { return mSymbols; } set { if (mSymbols != value) { mSymbols = value; mChanged = true; } } }
	/// Maximum line width in pixels (0: no wrapping).
	public int lineWidth { get { return mMaxLineWidth; } set { if (mMaxLineWidth != value) { mMaxLineWidth = value; mChanged = true; } } }
	public bool multiLine { get { return mMaxLineCount != 1; } set { if ((mMaxLineCount != 1) != value) { mMaxLineCount = value ? 0 : 1; mChanged = true; } } }
	public int maxLineCount { get { return mMaxLineCount; } set { if (mMaxLineCount != value) { mMaxLineCount = Mathf.Max(value, 0); mChanged = true; } } }
	public bool password { get { return mPassword; } set { if (mPassword != value) { mPassword = value; mChanged = true; } } }
	public bool showLastPasswordChar { get { return mShowLastChar; } set { if (mShowLastChar != value) { mShowLastChar = value; mChanged = true; } } }
	public Effect effectStyle { get { return mEffectStyle; } set { if (mEffectStyle != value) { mEffectStyle = value; mChanged = true; } } }
	public Color effectColor { get { return mEffectColor; } set { if (mEffectColor != value) { mEffectColor = value; mChanged = true; } } }
	public Vector2 effectDistance { get { return mEffectDistance; } set { if (mEffectDistance != value) { mEffectDistance = value; mChanged = true; } } }
	public bool shrinkToFit { get { return mShrinkToFit; } set { if (mShrinkToFit != value) { mShrinkToFit = value; mChanged = true; } } }

	/// Glyph width and line height in units of the font size (the label's local scale): 0.5 and 1 without a font (no glyph data either way).
	Vector2 GlyphSize
	{
		get
		{
			if (mFont == null) return new Vector2(0.5f, 1f);
			float px = Mathf.Max(1f, mFont.size);
			return new Vector2(mFont.glyphWidth / px, (mFont.size + mFont.verticalSpacing) / px);
		}
	}

	/// The text as it would be printed: colour codes dropped (with encoding), wrapped to lineWidth pixels and maxLineCount lines, hidden for passwords.
	public string processedText
	{
		get
		{
			string s = mText;
			if (mPassword)
			{
				string hidden = new string('*', Math.Max(0, s.Length - (mShowLastChar ? 1 : 0)));
				return mShowLastChar && s.Length > 0 ? hidden + s[s.Length - 1] : hidden;
			}
			if (mEncoding) s = NGUITools.StripSymbols(s);
			int perLine = 0;
			if (mMaxLineWidth > 0) perLine = Mathf.Max(1, (int)(mMaxLineWidth / Mathf.Max(cachedTransform.localScale.x * GlyphSize.x, 0.0001f)));
			return UIFont.Wrap(s, perLine, mMaxLineCount);
		}
	}

	/// Size of the printed text in units of the font size (multiply by the local scale for pixels).
	public override Vector2 relativeSize
	{
		get
		{
			string s = processedText;
			if (s.Length == 0) return Vector2.one;
			string[] lines = s.Split('\n');
			Vector2 g = GlyphSize;
			return new Vector2(Mathf.Max(lines.Max(l => l.Length) * g.x, 0.001f), lines.Length * g.y);
		}
	}
}

/// A widget that shows a whole texture (avatars, pictures loaded at run time).
public class UITexture : UIWidget
{
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] Shader mShader;

	public Rect uvRect { get { return mRect; } set { if (mRect != value) { mRect = value; mChanged = true; } } }
	public Shader shader { get { return mShader != null ? mShader : (mMat != null ? mMat.shader : null); } set { mShader = value; mChanged = true; } }
	public override Texture mainTexture
	{
		get { return mTex != null ? mTex : (mMat != null ? mMat.mainTexture : null); }
		set { mTex = value; if (mMat != null) mMat.mainTexture = value; mChanged = true; }
	}
}
