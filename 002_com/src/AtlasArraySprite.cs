/*
 * Lets the UISprite on the same GameObject take a sprite name from any of several atlases. A name
 * is tried in the current atlas, first exact and then lowercased. If it is absent, the other
 * atlases in _atlasArray are searched in order, and the sprite switches to the first atlas holding
 * it. isHaveSprite runs the same search without changing anything.
 */
using UnityEngine;

public class AtlasArraySprite : MonoBehaviour 
{
	public UIAtlas[] _atlasArray;	
	private UISprite _ownerSprite;

	/// <summary>
	/// Fetches the UISprite on first use, so it works even before Awake.
	/// </summary>
	public UISprite ownerSprite
	{
		get
		{
			if (_ownerSprite == null)
				_ownerSprite = gameObject.GetComponent<UISprite>();
			return _ownerSprite;
		}
	}
	
	private void Awake() 
	{
		_ownerSprite = gameObject.GetComponent<UISprite>();
	}
	
	public UIAtlas spriteAtlas
	{
		get
		{
			return (null != _ownerSprite) ? _ownerSprite.atlas : null;
		}
		
		set
		{
			_ownerSprite.atlas = value;
		}
	}
	
	public string spriteName
	{
		get
		{
			return _ownerSprite.spriteName;
		}
		set
		{
			UIAtlas.Sprite curSprite = ownerSprite.atlas.GetSprite(value);
			if(curSprite == null)
				curSprite = _ownerSprite.atlas.GetSprite(value.ToLower());
			
			if(curSprite != null)
			{
				_ownerSprite.spriteName = curSprite.name;
			}
			else
			{
				// If no atlas has the name, the sprite keeps its atlas and name.
				UIAtlas defaultAtlas = _ownerSprite.atlas;
				foreach(UIAtlas curAtlas in _atlasArray)
				{
					if(curAtlas != null && !curAtlas.Equals(defaultAtlas))
					{
						UIAtlas.Sprite tempSprite = curAtlas.GetSprite(value);
						if(tempSprite == null)
							tempSprite = curAtlas.GetSprite(value.ToLower());
						if(tempSprite != null)
						{
							_ownerSprite.atlas = curAtlas;
							_ownerSprite.spriteName = tempSprite.name;
							break;
						}
					}
				}
			}
		}
	}
	
	public bool isHaveSprite(string name)
	{
		// Only the exact name is tried here, with no lowercase retry.
		UIAtlas.Sprite curSprite = ownerSprite.atlas.GetSprite(name);
		if(curSprite != null)
			return true;
		
		UIAtlas defaultAtlas = _ownerSprite.atlas;
		foreach(UIAtlas curAtlas in _atlasArray)
		{
			if(curAtlas != null && !curAtlas.Equals(defaultAtlas))
			{
				UIAtlas.Sprite tempSprite = curAtlas.GetSprite(name);
				if(tempSprite != null)
					return true;
			}
		}
		return false;
	}
	
}
