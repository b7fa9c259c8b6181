/*
 * Tints the emission color of selected materials to a target, then fades each back toward its
 * remembered original color frame by frame. onAdd picks the materials, RunColorAnimation saves
 * originals and applies the tint, and Update blends back until a material reaches its original,
 * which stops the whole animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorAnimatorComponent : GameEntityComponent {
	
	private List<Material> _materialsToAffect;
	private Dictionary<Material, Color> _defaultMaterialColors;

	#region Controlling members
	public Renderer[] renderersToAnimate;
	private bool _isRunning = false;
	private float _coloringSpeed = 3.0f;
	
	
	public ColorAnimatorComponent()
	{
		_materialsToAffect = new List<Material>();
		_defaultMaterialColors = new Dictionary<Material, Color>();
	}

	public float ColoringSpeed
	{
		set
		{
			_coloringSpeed = value;
		}
	}

	/// <summary>
	/// Originals are stored only the first time a material is tinted, so a second run during a fade
	/// keeps the true original rather than the current tint. Materials without _Emission are left
	/// alone.
	/// </summary>
	public void RunColorAnimation(Color targetColor, float coloringSpeed)
	{
		if (Owner == null || _materialsToAffect.Count == 0)
			return;

		_coloringSpeed = coloringSpeed;
		IsRunning = true;
		for (int i = 0; i < _materialsToAffect.Count; i++) 
		{
			if (_materialsToAffect[i].HasProperty("_Emission"))
			{
				if (!_defaultMaterialColors.ContainsKey(_materialsToAffect[i]))
				{
					_defaultMaterialColors.Add(_materialsToAffect[i], _materialsToAffect[i].GetColor("_Emission"));	
				}
                _materialsToAffect[i].SetColor("_Emission", targetColor);
			}			
		}
	}
	#endregion

	protected override void onReset()
	{
		base.onReset();
		IsRunning = false;
	}

	protected override void onAdd()
	{
		base.onAdd();
		
		// если указаны рендереры, то будем закрашивать только их материалы
		if (renderersToAnimate != null && renderersToAnimate.Length > 0)
		{
			if (_materialsToAffect == null)
				_materialsToAffect = new List<Material>();
			else
			{
				_materialsToAffect.Clear();
				_materialsToAffect.TrimExcess();
			}
			
			foreach (var renderer in renderersToAnimate)
			{
				// Renderer.material gives each renderer its own material instance, so the tint
				// does not reach other objects sharing the material.
				_materialsToAffect.Add(renderer.material);
			}
			
			return;
		}
		
		if (Owner != null)
		{
			if (null != Owner.info.renderer)
			    _materialsToAffect = new List<Material>(Owner.info.renderer.materials);
		}
	}	
	
	
	public override void Update ()
	{
		if (_isRunning)
		{
			for (int i = 0; i < _materialsToAffect.Count; i++) 
			{
				if (_materialsToAffect[i].HasProperty("_Emission"))
				{
					// Each frame moves a fraction Time.deltaTime * _coloringSpeed of the remaining
					// gap; for example, speed 3 at 60 fps closes 5% per frame. The first material
					// reaching its exact original, or any material without _Emission, stops the
					// animation for all.
					Color c = Color.Lerp(_materialsToAffect[i].GetColor("_Emission"),_defaultMaterialColors[_materialsToAffect[i]], Time.deltaTime * _coloringSpeed);
					_materialsToAffect[i].SetColor("_Emission", c);
					if(c == _defaultMaterialColors[_materialsToAffect[i]])
					{
						IsRunning = false;
						_materialsToAffect[i].SetColor("_Emission", _defaultMaterialColors[_materialsToAffect[i]]);
					}
				}					
				else
				    IsRunning = false;
			}				
		}
	}
	
	public bool IsRunning
	{
		get { return _isRunning; }
		// Both starting and stopping snap every material with a saved original back to it, so a
		// new tint is always applied over the original color.
		set
		{
			_isRunning = value;
			
			for (int i = 0; i < _materialsToAffect.Count; i++) 
			{
				if (_materialsToAffect[i].HasProperty("_Emission") && _defaultMaterialColors.ContainsKey(_materialsToAffect[i]))
				{
					_materialsToAffect[i].SetColor("_Emission", _defaultMaterialColors[_materialsToAffect[i]]);
				}		
			}			
		}
	}

}
