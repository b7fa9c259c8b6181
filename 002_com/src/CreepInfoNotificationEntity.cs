/*
 * Fills a talk notification with details about one creep type. Awake finds the named child widgets
 * under the notification and caches their sprite and label components, and a missing child just
 * leaves its field null. The creep type is stored when the notification is initialized. The text,
 * name and stat setters then borrow a free BaseEnemyEntity of that type from the WavesManager
 * enemy pool. They read the description, title, health, speed and gold cost from it and release it
 * back to the pool.
 */
using UnityEngine;
using System;

public class CreepInfoNotificationEntity : TalkNotificationEntity
{
	private GameEntitiesSL  _enemiesSL;
	private UISprite		_creepWaveIcon;
	private UILabel			_creepHealthTF;
	private UILabel			_creepSpeedTF;
	private UILabel			_creepCostTF;
	private string			enemyType;

	public CreepInfoNotificationEntity() : base()
	{}
	
	public override void Awake()
	{
		base.Awake();
		
		_enemiesSL = ResourceManager.Instance.Creeps;
		
		Transform creepWaveIconTransform = SearchForGameObject(this.info.transform, "CreepWaveIcon");
		if(null != creepWaveIconTransform)
		{
			_creepWaveIcon = creepWaveIconTransform.GetComponent<UISprite>();
		}
		
		Transform creepHealthTFTransform = SearchForGameObject(this.info.transform, "CreepHealthTF");
		if(null != creepHealthTFTransform)
		{
			_creepHealthTF = creepHealthTFTransform.GetComponent<UILabel>();
		}
		
		creepHealthTFTransform = SearchForGameObject(this.info.transform, "CreepSpeedTF");
		if(null != creepHealthTFTransform)
		{
			_creepSpeedTF = creepHealthTFTransform.GetComponent<UILabel>();
		}
		
		creepHealthTFTransform = SearchForGameObject(this.info.transform, "CreepCostTF");
		if(null != creepHealthTFTransform)
		{
			_creepCostTF = creepHealthTFTransform.GetComponent<UILabel>();
		}
	}
	
	public override void InitializeWithNotificationSL(NotificationSL settings)
	{
		if(settings == null)
		{
			return;
		}
		
		_setting    = (TalkSL)settings;
		// A null entityType falls back to "n_small_creep". An empty string is kept, and SetText
		// and SetCharacterName then skip the pool lookup. The type is stored before the base call
		// so that it is already set if that call reaches the setters below.
		enemyType	= (settings.entityType == null) ? "n_small_creep" : settings.entityType;
		
		base.InitializeWithNotificationSL(settings);
	}
	
	/// <summary>
	/// The icon argument is ignored: the character sprite is named after the creep type, and the
	/// wave icon uses that type's defaultIcon from the creep settings.
	/// </summary>
	protected override void SetCharacterIcon(string icon)
	{
		if(null == WavesManager.Instance)
		{
			_characterIcon.enabled = false;
			return;
		}
		
		if(null != _creepWaveIcon)
		{
			_creepWaveIcon.enabled		= true;
			_creepWaveIcon.spriteName	= _enemiesSL.GetEntityWithName(enemyType).defaultIcon;
		}
		
		_characterIcon.enabled		= true;
		_characterIcon.spriteName 	= enemyType;
	}
	
	protected override void SetText(string text)
	{
		// The base text is shown first and is replaced only when a pooled creep is found whose
		// description is non-empty. The replacement is localized from descriptionLocKey, not from
		// the description itself.
		base.SetText(text);
		
		if( WavesManager.Instance != null && !string.IsNullOrEmpty( enemyType ) )
		{
			//Check for free instances
			BaseEnemyEntity freeInstance = WavesManager.Instance.EnemyPool.GetFreeObject(delegate (BaseEnemyEntity e) {
			   return e.creepType == enemyType;
			},enemyType);			
			
			if(null != freeInstance)
			{
				if(null != _text && !String.IsNullOrEmpty(freeInstance.entitySL.description))
				{
					_text.text = Localization.instance.Get(freeInstance.entitySL.descriptionLocKey);
				}
				
				// The borrowed creep goes back to the pool once its data has been read, so the
				// pool does not lose a free instance.
				WavesManager.Instance.EnemyPool.ReleaseObject(freeInstance);	
			}
		}
	}
	
	/// <summary>
	/// Left empty so the base notification icon is not applied.
	/// </summary>
	protected override void SetIcon(string icon)
	{
		return;
	}
	
	protected override void SetCharacterName(string text)
	{
		if(WavesManager.Instance != null && !string.IsNullOrEmpty(enemyType))
		{
			//Check for free instances
			BaseEnemyEntity freeInstance = WavesManager.Instance.EnemyPool.GetFreeObject(delegate (BaseEnemyEntity e) {
			   return e.creepType == enemyType;
			},enemyType);			
			
			if(null != freeInstance)
			{
				if(!String.IsNullOrEmpty(freeInstance.entitySL.title))
				{
			    	// When the title is empty, the base setter is not called, so the name label
			    	// keeps whatever it held before.
			    	_characterName.text = Localization.instance.Get(freeInstance.entitySL.titleLocKey);
				}
				
				if(null !=_creepHealthTF && freeInstance.entitySL.setting != null && freeInstance.entitySL.setting.modifier != null)
				{
					float healthValue = freeInstance.entitySL.setting.modifier.GetValueByType(com.fenbenix.td.core.ModifierFieldTypes.Health);
					// Health is rounded to a whole number for display, for example 149.6 shows as
					// 150.
					_creepHealthTF.text = Mathf.RoundToInt(healthValue).ToString();
				}
				
				if(null !=_creepSpeedTF && null != freeInstance.entitySL.properties && !String.IsNullOrEmpty(freeInstance.entitySL.properties.speed))
				{
					_creepSpeedTF.text = Localization.instance.Get(freeInstance.entitySL.properties.speed);
				}
				
				if(null !=_creepCostTF)
				{
					// Cost is read from the instance's current modifier, not from entitySL, and is
					// shown as the Gold field's modValue.
					_creepCostTF.text = freeInstance.modifierComponent.currentModifier.GetFieldByType( com.fenbenix.td.core.ModifierFieldTypes.Gold ).modValue.ToString();
				}

				WavesManager.Instance.EnemyPool.ReleaseObject(freeInstance);	
			}
		}
	}
}
