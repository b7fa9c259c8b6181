// Stand-in for NGUI (the UI toolkit): Localization (the current language's key = value dictionary, with the game's patch: virtual Awake and currentLanguage, protected state for LocalizationExt) and ByteReader (reads those key = value files).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// Reads a text asset line by line; ReadDictionary turns "key = value" lines into a dictionary.
public class ByteReader
{
	readonly byte[] mBuffer;
	int mOffset;

	public ByteReader(byte[] bytes)
	{
		mBuffer = bytes ?? new byte[0];
		// A UTF-8 byte order mark is not part of the first line.
		if (mBuffer.Length >= 3 && mBuffer[0] == 0xEF && mBuffer[1] == 0xBB && mBuffer[2] == 0xBF) mOffset = 3;
	}
	public ByteReader(TextAsset asset) : this(asset != null ? asset.bytes : null) { }

	/// True while there is something left to read.
	public bool canRead { get { return mOffset < mBuffer.Length; } }

	/// The next line that is not empty (without its line break), or null at the end.
	public string ReadLine()
	{
		int max = mBuffer.Length;
		while (mOffset < max && mBuffer[mOffset] < 32) ++mOffset;
		if (mOffset >= max) { mOffset = max; return null; }
		int end = mOffset;
		while (end < max && mBuffer[end] != '\n' && mBuffer[end] != '\r') ++end;
		string line = Encoding.UTF8.GetString(mBuffer, mOffset, end - mOffset);
		mOffset = end < max ? end + 1 : max;
		return line;
	}

	/// Every "key = value" line (key and value trimmed, "\n" in a value made a line break); "//" lines are comments; a repeated key keeps its last value.
	public Dictionary<string, string> ReadDictionary()
	{
		var dict = new Dictionary<string, string>();
		char[] separator = { '=' };
		while (canRead)
		{
			string line = ReadLine();
			if (line == null) break;
			if (line.StartsWith("//")) continue;
			string[] split = line.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
			if (split.Length != 2) continue;
			dict[split[0].Trim()] = split[1].Trim().Replace("\\n", "\n");
		}
		return dict;
	}
}

/// The text of the current language: Get(key) gives the entry, or the key itself when there is none.
/// A language is a "key = value" text asset: one of `languages`, else Resources "<language>", else Resources "TextResources/Locale/<language>".
public class Localization : MonoBehaviour
{
	/// Where the game keeps its locale files under Resources.
	public const string LocaleFolder = "TextResources/Locale/";

	static Localization mInstance;

	/// The Localization in the scene (a LocalizationExt counts); when there is none, one is made on a kept "_Localization" object.
	public static Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = FindObjectOfType(typeof(Localization)) as Localization;
				if (mInstance == null)
				{
					GameObject go = new GameObject("_Localization");
					DontDestroyOnLoad(go);
					mInstance = go.AddComponent<Localization>();
				}
			}
			return mInstance;
		}
	}

	/// The language loaded when none is saved in PlayerPrefs ("Language").
	public string startingLanguage;
	/// Language assets set on the object (the asset's name is the language's).
	public TextAsset[] languages;

	protected Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	protected string mLanguage;

	/// The loaded language; setting it loads that language (remembered in PlayerPrefs "Language") and broadcasts OnLocalize to the UI roots, or empties the dictionary when no asset has it.
	public virtual string currentLanguage
	{
		get
		{
			if (string.IsNullOrEmpty(mLanguage))
			{
				currentLanguage = PlayerPrefs.GetString("Language");
				if (string.IsNullOrEmpty(mLanguage))
				{
					currentLanguage = startingLanguage;
					if (string.IsNullOrEmpty(mLanguage) && languages != null && languages.Length > 0) currentLanguage = languages[0].name;
				}
			}
			return mLanguage;
		}
		set
		{
			if (mLanguage == value) return;
			startingLanguage = value;
			if (!string.IsNullOrEmpty(value))
			{
				if (languages != null)
					foreach (TextAsset asset in languages)
						if (asset != null && asset.name == value) { Load(asset); return; }
				TextAsset txt = Resources.Load(value, typeof(TextAsset)) as TextAsset;
				if (txt == null) txt = Resources.Load(LocaleFolder + value, typeof(TextAsset)) as TextAsset;
				if (txt != null) { Load(txt); return; }
			}
			mDictionary.Clear();
			PlayerPrefs.DeleteKey("Language");
		}
	}

	/// The first Localization becomes the instance, is kept across levels and loads the saved (or starting) language; a second one destroys its object.
	public virtual void Awake()
	{
		if (mInstance == null || mInstance == this)
		{
			mInstance = this;
			DontDestroyOnLoad(gameObject);
			currentLanguage = PlayerPrefs.GetString("Language", startingLanguage);
			if (string.IsNullOrEmpty(mLanguage) && languages != null && languages.Length > 0) currentLanguage = languages[0].name;
		}
		else Destroy(gameObject);
	}

	protected virtual void OnEnable() { if (mInstance == null) mInstance = this; }
	protected virtual void OnDestroy() { if (mInstance == this) mInstance = null; }

	/// Makes the asset's entries the current language (named as the asset).
	protected void Load(TextAsset asset)
	{
		mLanguage = asset.name;
		PlayerPrefs.SetString("Language", mLanguage);
		mDictionary = new ByteReader(asset).ReadDictionary();
		UIRoot.Broadcast("OnLocalize", this);
	}

	/// The text for the key in the current language; the key itself when the language has no such entry.
	public string Get(string key)
	{
		if (key == null) return null;
		string val;
		return mDictionary.TryGetValue(key, out val) ? val : key;
	}

	/// True when the current language has an entry for the key.
	public bool Exists(string key) { return key != null && mDictionary.ContainsKey(key); }
}
