/*
 * Runs one buildable turret: it loads its settings by type name, finds a child shooter that does
 * the actual firing, and builds one hidden upgrade entity per upgrade entry in the shooter's
 * settings. Calls must come in order: Awake finds bones, UI and the grid renderer; WarmUp loads
 * the settings and the shooter; SpawnAtTile claims a tile, charges and applies the tile's rune and
 * booster modifiers, then Activate runs; the spawn animation's end switches the shooter on. After
 * that, UpgradeTower steps _upgradeLevel through _upgradesList, Update turns the head bones toward
 * the shooter's target, and RemoveTower refunds the sale value and hands off to ResetEntity so the
 * object can be reused.
 */
#region using

using System;
using System.Collections.Generic;
using JsonFx;

using UnityEngine;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.render;
using Object = UnityEngine.Object;
using com.fenbenix.td.gamecenter;
using com.fenbenix.td.map;

#endregion

public class BaseTowerEntity : GameEntity, com.fenbenix.td.entities.enchants.IEnchantable
{
	#region restore status after load from file

	/// <summary>
	/// Used two ways in Update: as a Slerp fraction scaled by deltaTime for turns under 90 degrees,
	/// and as degrees per frame scaled by timeScale in RotateTowards for larger turns.
	/// </summary>
	public float headRotateSpeed;

	/// <summary>
	/// Kept in step by ShowArea; the modifier handlers redraw the range area only while this is
	/// false.
	/// </summary>
	[HideInInspector] public bool isAreaHidden;
	[HideInInspector] public bool isGridHidden;

	// Save and Load ////////
	protected Card _cardItem;
	/// <summary>
	/// Must be set before any upgrade query: GetNextUpgrade and IsMaxUpgradeLevel read its
	/// EvolLevel, and UpgradeTower passes modifiers and abilities through its Params.
	/// </summary>
	public Card CardItem
	{
		get { return _cardItem; }
		set { _cardItem = value; }
	}

	protected Cards _towerType;
	/// <summary>
	/// WarmUp looks up the tower settings by this value's ToString, so it has to be assigned before
	/// WarmUp.
	/// </summary>
	public Cards towerType
	{
		get { return _towerType; }
		set { _towerType = value; }
	}
	
	/// <summary>
	/// Filled from the settings entry's type in InitWithSetting; a null type leaves the previous
	/// value and logs a warning.
	/// </summary>
	protected string _shooterType;
	public string shooterType
	{
		get { return _shooterType; }
		set { _shooterType = value; }
	}

	/// <summary>
	/// Reads the settings entry found in WarmUp, so it is only usable after WarmUp found one.
	/// </summary>
	public string groupsTag { get { return _geEntitySL.groups; } }
	public bool IsPrebuiltTower { get { return _prebuiltTower; } }
	
	/// <summary>
	/// -1 means no upgrade is applied; a value N means entries 0..N of _upgradesList are applied.
	/// GetSaleModifier and the icon sprite suffix both depend on this.
	/// </summary>
	protected int _upgradeLevel = -1;
	public int UpgradeLevel { get { return _upgradeLevel; } }

	/// <summary>
	/// Built in WarmUp with one entity per upgrade entry of the shooter's settings; index i holds
	/// the entity whose UpgradeLevel is i + 1.
	/// </summary>
	protected List<BaseUpgradeEntity> _upgradesList;

	/// <summary>
	/// When false, both enchant checks refuse every enchant; Activate sets it back to true.
	/// </summary>
	protected bool _interactive = true;
	
	public bool Interactive
	{
		get { return _interactive; }
		set { _interactive = value; }
	}

	private GCPlayer _appliedFriend;
	public GCPlayer appliedFriend
	{
		get { return _appliedFriend; }
		set { _appliedFriend = value; }
	}
	private BaseShooter _shooter;
	public BaseShooter shooter
	{
		get { return _shooter; }
		set { _shooter = value; }
	}

	private AbilityFXSL _shootFXSL;

	public float waitForRotationAngle = 90.0f;
	private bool _isReadyToShoot = false;
	/// <summary>
	/// With no shooter the tower always counts as ready. Otherwise Update sets the flag from the
	/// head's yaw gap to the target, and OnShoot clears it.
	/// </summary>
	public bool IsReadyToShoot
	{
		get { return shooter != null ? _isReadyToShoot : true; }
		set { _isReadyToShoot = value; }
	}
	/// <summary>
	/// The tile's own ModifierComponent, captured in SpawnAtTile, cleared in RemoveTower and
	/// re-applied to the shooter after each upgrade.
	/// </summary>
	private ModifierComponent _runeModifierComponent;
	public ModifierComponent runeModifier
	{
		get { return _runeModifierComponent; }
	}

	#endregion

	#region render

	/// <summary>
	/// Used for the tile's booster modifier in SpawnAtTile and again after each upgrade, so both
	/// the tower and its shooter carry the boost.
	/// </summary>
	public override void ApplyGameEntityModifier(Modifier modifier, bool replace)
	{
		base.ApplyGameEntityModifier(modifier, replace);
		if ( null != _shooter )
		{
			// The shooter gets its own deep copy so later changes to one component's modifier do
			// not leak into the other. A stat's saved default bounds it; the booster's modifier
			// widens the bound first, as a rune does.
			_shooter.modifierComponent.EnlargeModifier(modifier);
			_shooter.modifierComponent.ApplyModifier(modifier.DeepCopy(), replace);
		}
	}

	/// <summary>
	/// Mirror of ApplyGameEntityModifier: the modifier is removed from the tower's own component
	/// and then, if a shooter exists, from the shooter's.
	/// </summary>
	public override void UnapplyGameEntityModifier(Modifier modifier)
	{
		base.UnapplyGameEntityModifier(modifier);
		if ( null != _shooter )
		{
			_shooter.modifierComponent.UnapplyModifier(modifier);
		}
	}

	/// <summary>
	/// Yaw bone of the head; Update turns it toward the target and IsLookingAtTarget measures its
	/// gap to the target.
	/// </summary>
	private Transform _bone_rotY;
	/// <summary>
	/// Pitch bone; it is restored from _bone_rotXDefault on Activate, on reset, when it ends up
	/// facing backward, and eased back toward it while idle.
	/// </summary>
	private Transform _bone_rotX;
	private Quaternion _bone_rotXDefault;

	private Vector3 _towerOffset = Vector3.zero;
	private Vector3 _lastTargetPoint = Vector3.zero;
	private Quaternion _startBoneXVector;
	private float _startAngle;

	public Transform Bone_Y
	{
		get { return _bone_rotY; }
	}

	/// <summary>
	/// Runs once per instance: it subscribes to game state events, finds the bones and the icon
	/// anchor under the model, creates the floating icon panel, hooks the spawn and despawn
	/// animation ends, and loads the three rune decal materials.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		_entityType = GameEntityTypes.Tower;
		GameManager.Instance.onStateChanged += GameStateHasChanged;

		GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
		
		// The scene has to contain an object with this name; the tower icon panel is parented
		// under it.
		_uiContainer = GameObject.Find("TowerIconsContainer").transform;
		// The camera chosen by the model's layer projects the icon anchor to viewport space in
		// Update; the UI camera found below maps it back into UI space.
		_gameCamera = NGUITools.FindCameraForLayer(info.gameObject.layer);
		_bone_rotY = SearchForGameObject(info.transform, BoneNames.Bone_RotY);
		_bone_rotX = SearchForGameObject(info.transform, BoneNames.Bone_RotX);
		if (_bone_rotX != null)
			_bone_rotXDefault = _bone_rotX.localRotation;

		_upgradesList = new List<BaseUpgradeEntity>();

		_iconsContainer = SearchForGameObject(info.transform, "icons_point");
		
		if (_iconsContainer == null)
		{
			Logger.LogWarning("WARNING: No enchant container with index for tower " + info.transform.name);
		}
		else
		{
			GameObject towerIcon = (GameObject)Instantiate(Library.instance.GetOthersByName("towerIcon"), Vector3.zero,Quaternion.identity);
			_towerIcon = towerIcon.GetComponent<UIPanel>();
			if(_towerIcon != null)
			{
				_towerIcon.transform.parent = _uiContainer;
				_towerIcon.transform.localPosition = Vector3.zero;
				_towerIcon.transform.localScale = Vector3.one;

				_upgradeSprite = SearchForGameObject(_towerIcon.transform, "UpgradeSprite").GetComponent<UISprite>();

				// The icon panel starts hidden; PlaceEnchant, UpgradeTower and the play state None
				// are what switch it on.
				_towerIcon.enabled = false;
				
				_uiCamera = NGUITools.FindCameraForLayer(_upgradeSprite.gameObject.layer);
			}
		}

		if (animatorComponent != null)
		{
			MeshAnimation spawnAnim = animatorComponent.GetAnimation(AnimationNames.Spawn);
			// The spawn end starts the shooter (GrowUpAnimationEnded) and the despawn end resets
			// the tower, so both steps depend on these callbacks when an animator exists.
			if (spawnAnim != null)
				spawnAnim.onAnimationDidFinish.Add(AnimationNames.Spawn,GrowUpAnimationEnded);
			MeshAnimation despawnAnim = animatorComponent.GetAnimation(AnimationNames.Despawn);
			if (despawnAnim != null)
				despawnAnim.onAnimationDidFinish.Add(AnimationNames.Despawn,GrowDownAnimationEnded);
		}
		// The grid decal under the tower: SpawnAtTile swaps its material by rune kind, and
		// UpgradeTower tints it per level.
		Transform gridT = SearchForGameObject(info.transform,"grid");
		if (gridT != null)
		{
			_towerGrid = gridT.gameObject.renderer;
			_towerGridAnimation = gridT.gameObject.GetComponent<Animation>();
			_defaultTowerGridMaterial = _towerGrid.material;
			// The keys "damage", "speed" and "radius" must match the names SpawnAtTile chooses
			// from the rune's fields.
			_runeMaterials = new Dictionary<string, Material>();
			_runeMaterials.Add("damage", (Material)Resources.Load("Materials/Runes/fx_rune_decal_damage", typeof(Material)));
			_runeMaterials.Add("speed", (Material)Resources.Load("Materials/Runes/fx_rune_decal_speed", typeof(Material)));
			_runeMaterials.Add("radius", (Material)Resources.Load("Materials/Runes/fx_rune_decal_radius", typeof(Material)));
		}
	}

	/// <summary>
	/// A placeholder FX object created in WarmUp; ShowArea toggles it and scales it to the fire
	/// range.
	/// </summary>
	private Mediator _shootingArea;
	private Material _defaultTowerGridMaterial;
	private Dictionary<string,Material> _runeMaterials;
	private Material _runeTowerGridMaterial;
	bool _prebuiltTower = false;
	
	private Renderer _towerGrid;
	private Animation _towerGridAnimation;
	
	private Transform _iconsContainer;


	private UIPanel _towerIcon;
	private UISprite _upgradeSprite;


	/// <summary>
	/// Lock marker shown on boss levels that block building; released in RemoveTower.
	/// </summary>
	private GameEntity lockFX = null;
	
	private Transform _uiContainer;
	
	private Camera _gameCamera;
	private Camera _uiCamera;

	public BaseEnchantEntity appliedEnchant
	{
		get { return _appliedEnchant; }
		set { _appliedEnchant = value; }
	}

	protected BaseEnchantEntity _appliedEnchant;

	/// <summary>
	/// Prepares a freshly placed tower: it restores interactivity, hides the icon and stops
	/// particles, attaches the spawn FX, applies the shooter's abilities to the tower itself, hides
	/// the range area and puts the pitch bone back to rest.
	/// </summary>
	public override void Activate()
	{
		base.Activate();

		_interactive = true;

		if (_towerIcon != null)
		{
			_towerIcon.enabled = false;
		}

		if (particlesController != null)
		{
			particlesController.StopAll();
		}

		if ( _entityFXSL != null && !string.IsNullOrEmpty(_entityFXSL.spawnFX.name) )
		{
			spawnFX = Library.instance.GetSessionFXObjectByName(_entityFXSL.spawnFX.name.ToLower());
			if(spawnFX != null)
			{
				spawnFX.info.transform.parent = info.transform;
				// masterTileMediator must already be set here; SpawnAtTile assigns it before it
				// calls Activate.
				spawnFX.info.transform.position = masterTileMediator.info.transform.position;
			}
		}

		if (shooter != null && shooter.abilityComponent.HasAbilities())
		{
			// The shooter's abilities are cloned and applied to the tower through a pooled affect
			// with an empty modifier; if the pool has no free affect, the abilities are not
			// applied.
			List<IAbility> abilities = shooter.abilityComponent.Clone(this.entityType, true);
			if (abilities.Count > 0)
			{
				Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
				if(null != affect)
				{
					affect.InitializeAffect(new Modifier(), abilities, 1);
					affect.Activate();
					affect.ApplyToEntityBy(this, this);
				}
			}
		}
		ShowArea(false);

		if ( null != _bone_rotX )
		{
			_bone_rotX.localRotation = _bone_rotXDefault;
		}
	}

	/// <summary>
	/// Loads this tower's settings by type name, chooses where the shoot FX comes from, binds the
	/// child named "Shooter", builds the upgrade entities and subscribes to the shooter's modifier
	/// events. It leaves the shooter deactivated.
	/// </summary>
	public override void WarmUp()
	{
		base.WarmUp();

		GameEntitiesSL settings = ResourceManager.Instance.Towers;
		_geEntitySL = settings.GetEntityWithName(_towerType.ToString());
		if (_geEntitySL != null)
		{
			InitWithSetting(_geEntitySL);
		}

		// Shoot FX source, in order of preference: the tower's own entity FX, then the shooter's
		// setting FX. OnShoot repeats the same fallback whenever this is still null.
		if (_shootFXSL == null)
		{
			if (_entityFXSL != null && _entityFXSL.shootFX != null)
			{
				_shootFXSL = _entityFXSL.shootFX;
			}
			else if ((shooter != null) && (shooter.entitySL.setting.fx != null))
			{
				_shootFXSL = shooter.entitySL.setting.fx.shootFX;
			}
		}
		if (_shootFXSL != null && !string.IsNullOrEmpty(_shootFXSL.name))
		{
			// Pre-warms one instance: it is taken from the pool, given an auto-destroyer, put back
			// on the free list and deactivated, so OnShoot can fetch it later.
			shootFX = Library.instance.PoolSessionFXObjectByName(_shootFXSL.name.ToLower());
			shootFX.AddAutoDestroyer();
			Library.instance.SessionFXPool.AddFree(shootFX);
			shootFX.Deactivate();
		}

		Transform shooterT = SearchForGameObject(info.transform,"Shooter");
		if(shooterT != null)
		{
			_shooter = shooterT.GetComponent<BaseShooter>();
		}

		if (_shooter != null)
		{
			// A placeholder FX instance parented to the tower serves as the visible range circle.
			GameObject areaGO = (GameObject)Instantiate(Library.instance.GetFXByName("placeholder_fx"),Vector3.zero,Quaternion.identity);
			if(areaGO != null)
			{
				_shootingArea = areaGO.AddComponent<Mediator>();
				_shootingArea.info.transform.parent = info.transform;
			}
			ShowArea(false);
			// The back reference is set before the shooter's WarmUp runs.
			_shooter.parentTower = this;
			_shooter.WarmUp();

			if(_shooter.entitySL != null && _shooter.entitySL.upgrades != null )
			{
				// One upgrade entity per entry: it gets its settings, level i + 1, the entry's
				// modifier (replacing) and abilities, then the upgrade-cost talent stacked on top.
				// Example: three entries give list indices 0, 1 and 2 with UpgradeLevel 1, 2 and
				// 3.
				for(int i = 0; i < _shooter.entitySL.upgrades.Length; i++)
				{
					GameObject upObj = (GameObject)Instantiate(Library.instance.GetOthersByName("upgradeEntity"),Vector3.zero,Quaternion.identity);
					if(upObj != null)
					{
						BaseUpgradeEntity upEntity = upObj.GetComponent<BaseUpgradeEntity>();
						if(upEntity != null)
						{
							
							upEntity.settings = _shooter.entitySL.upgrades[i];
							upEntity.Deactivate();
							upEntity.UpgradeLevel = i + 1;
							upEntity.InitWithOwnerOrType(this,towerType);
							if(_shooter.entitySL.upgrades[i].modifier != null)
							{
								upEntity.modifierComponent.ApplyModifier(_shooter.entitySL.upgrades[i].modifier.GetModifier(), true);
							}
							if(_shooter.entitySL.upgrades[i].abilities != null)
							{
								upEntity.abilityComponent.AddAbilities(_shooter.entitySL.upgrades[i].abilities,true);
							}
							//Apply global talent modifiers
							ModifierSL talentsUpg_Cost = new ModifierSL();
							talentsUpg_Cost = BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.DecreaseUpgradesCost, 0);
							if (talentsUpg_Cost != null)
							{
								upEntity.modifierComponent.ApplyModifier(new Modifier(talentsUpg_Cost.CloneFields()), false);
							}						
							// The snapshot is taken after the talent is applied, so a later reset
							// of the upgrade keeps the discounted values.
							upEntity.modifierComponent.currentModifier.SaveToDefault();
							_upgradesList.Add(upEntity);
							
						}
					}
				}
			}

			// subscribe for events
			if (null != shooter)
			{
				// Whenever the shooter gains or loses a modifier that contains FireRange, the
				// visible range circle is rescaled.
				shooter.modifierComponent.onModifierApplied += onModifierApplied;
				shooter.modifierComponent.onModifierUnapplied += onModifierUnapplied;
			}
			
			// The shooter stays off until GrowUpAnimationEnded activates it after the spawn
			// animation.
			_shooter.Deactivate();
		}
		else
		{
			Logger.LogWarning("WARNING: Shooter not found on tower " + info.transform.name);
		}
	}
	
	public override void Update()
	{
		base.Update();
		
		//towericon
		if(_towerIcon != null && _towerIcon.enabled)
		{
			// World to viewport with the game camera, then viewport to world with the UI camera,
			// places the icon over the tower's icon anchor; z is forced to -3 in world and in
			// local space.
			Vector3 worldIcon = _gameCamera.WorldToViewportPoint(_iconsContainer.position);
			worldIcon = _uiCamera.ViewportToWorldPoint(worldIcon);
			worldIcon.z = -3f;
			_towerIcon.transform.position = worldIcon;
			_towerIcon.transform.localPosition = new Vector3(_towerIcon.transform.localPosition.x,_towerIcon.transform.localPosition.y,-3f);
		}

		// \\towericon


		if ( GameManager.Instance.currentGameState != GameStates.Play )
		{
			return;
		}

		//rotate to target
		var rotateStep = Time.deltaTime * headRotateSpeed;
		// The head only turns while both the tower and the shooter are active and the shooter has
		// a target.
		if ( null != shooter && shooter.isActive && isActive && shooter.currentEnemyToShoot != null )
		{
			float rotateHead = 0;
			if ( _bone_rotY != null )
			{
				Vector3 dirToTarget = shooter.currentEnemyToShoot.info.transform.position - _bone_rotY.position;
				Quaternion newRotY = Quaternion.LookRotation(dirToTarget, _bone_rotY.up);
				// Only the yaw of the look direction is kept; X is fixed at -90 and Z at 0 to
				// build the target rotation.
				newRotY = Quaternion.Euler(-90.0f, newRotY.eulerAngles.y, 0.0f);
				// Example: bone yaw 30 and target yaw 100 give a gap of 70, which is under the
				// default threshold of 90, so the tower is ready to shoot while it keeps turning.
				rotateHead = Mathf.Abs(_bone_rotY.rotation.eulerAngles.y - newRotY.eulerAngles.y);
				if (rotateHead < waitForRotationAngle)
				{	
					_isReadyToShoot = true; 
				}
				else
				{
					_isReadyToShoot = false;
				}
				// Within 2 degrees the head is left alone, which avoids jitter.
				if (rotateHead > 2)
				{
					// Gaps over 90 degrees turn at a fixed step per frame; smaller gaps Slerp by
					// deltaTime times speed, which slows down as the gap shrinks.
					if (rotateHead > 90.0f)
					{
						_bone_rotY.rotation = Quaternion.RotateTowards(_bone_rotY.rotation, newRotY, headRotateSpeed * Time.timeScale);
					}
					else
					{
						_bone_rotY.rotation = Quaternion.Slerp(_bone_rotY.rotation, newRotY, rotateStep);
					}
				}
			}

			// Without a yaw bone there is nothing to wait for, so the tower is always ready.
			if ( _bone_rotY == null )
			{
				_isReadyToShoot = true;
			}

			// Pitch is only adjusted once the yaw gap is under 45 degrees and the shooter has
			// reported a target point; Vector3.zero stands for no point.
			if ( _bone_rotX != null && _shooter.LastTargetPoint != Vector3.zero && rotateHead < 45f )
			{
				Vector3 dirToLastPoint = _shooter.LastTargetPoint - _bone_rotX.position;
				Vector3 localDirToLastPoint = _bone_rotX.InverseTransformDirection(dirToLastPoint);
				float lookingAt = Vector3.Dot(_bone_rotX.forward, dirToLastPoint.normalized);

				// When the bone's forward is nearly perpendicular to the target direction (|dot|
				// at most 0.1), the pitch is left unchanged this frame.
				if (Mathf.Abs(lookingAt) > 0.1f)
				{
					// local space
					float lookAngX = Mathf.Atan2(localDirToLastPoint.y, localDirToLastPoint.z) * Mathf.Rad2Deg;
					float newAng = lookAngX + (lookAngX > 0 ? 1f : -1f) * 90;
					float angNew = Mathf.LerpAngle(0, newAng, Time.deltaTime);

					_bone_rotX.Rotate(Vector3.right, angNew);

					// With no yaw bone the check counts as facing forward, so there is no snap
					// back.
					float facingForward = _bone_rotY != null ? Vector3.Dot(_bone_rotX.forward, _bone_rotY.forward) : 1f;
					if (facingForward < 0f)
					{
						// Here we rotated head up and we facing back
						_bone_rotX.localRotation = _bone_rotXDefault;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// While the shooter is active but has no target, the pitch bone eases back to rest during idle
	/// or when no animation plays, and a random idle is queued with a 2 second delay.
	/// </summary>
	public override void LateUpdate()
	{
		base.LateUpdate();
		if ( null != shooter && shooter.isActive && null == shooter.currentEnemyToShoot )
		{
			if ( null != _bone_rotX && null != animatorComponent )
			{
				if ( !animatorComponent.isPlaying ||
				     (animatorComponent.isPlaying && animatorComponent.currentPlaying != null &&
				      (animatorComponent.currentPlaying.playingAnimationName == AnimationNames.Idle1 ||
				       animatorComponent.currentPlaying.playingAnimationName == AnimationNames.Idle2)) )
				{
					if ( _bone_rotX.localRotation != _bone_rotXDefault )
					{
						_bone_rotX.localRotation = Quaternion.Slerp(_bone_rotX.localRotation, _bone_rotXDefault, Time.deltaTime);
					}
				}
			}

			if ( null != animatorComponent && !animatorComponent.isPlaying )
			{
				// Range(1, 10) on ints returns 1 to 9, so 4 to 9 (six of nine) pick Idle1 and 1 to
				// 3 pick Idle2.
				int rand = UnityEngine.Random.Range(1, 10);
				string idleAnim = rand > 3 ? AnimationNames.Idle1 : AnimationNames.Idle2;
				animatorComponent.PlayAnimationWithDelay(idleAnim, 2f);
			}
		}
	}

	/// <summary>
	/// Uses the same yaw test as Update but without turning; it returns true when there is no yaw
	/// bone or no target. With a yaw bone present, shooter must be non-null.
	/// </summary>
	public bool IsLookingAtTarget()
	{
		if (_bone_rotY != null)
		{
			if (shooter.currentEnemyToShoot != null)
			{
				Vector3 dirToTarget = shooter.currentEnemyToShoot.info.transform.position - _bone_rotY.position;
				Quaternion newRotY = Quaternion.LookRotation(dirToTarget, _bone_rotY.up);
				newRotY = Quaternion.Euler(-90.0f, newRotY.eulerAngles.y, 0.0f);
				float rotateHead = Mathf.Abs(_bone_rotY.rotation.eulerAngles.y - newRotY.eulerAngles.y);
				if (rotateHead < waitForRotationAngle)
				{	
					return true; 
				}
				return false;
			}
			return true;
		}
		return true;
	}

	/// <summary>
	/// Redraws the range circle when the shooter's fire range changes, but only if the circle is
	/// currently shown.
	/// </summary>
	protected void onModifierApplied(Modifier modifierToApply)
	{
		if ((modifierToApply != null) && modifierToApply.HasModifierField(ModifierFieldTypes.FireRange))
		{
			if (isAreaHidden == false)
			{
				ShowArea(true);
			}
		}
	}

	protected void onModifierUnapplied(Modifier modifierToApply)
	{
		if (modifierToApply.HasModifierField(ModifierFieldTypes.FireRange))
		{
			if (isAreaHidden == false)
			{
				ShowArea(true);
			}
		}
	}

	public bool EnoughMoney()
	{
		if (null != _modifierComponent && null != _modifierComponent.currentModifier)
		{
			// Example: player Gold 100 and tower Gold -120 give Abs 120, so the tower is not
			// affordable.
			float playerGold = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;
			// The tower's own Gold field is its price (a negative value, as the deck reads it with
			// Abs), compared with the player's Gold; without a modifier the tower counts as affordable.
			return playerGold >= Mathf.Abs(_modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
		}
		return true;
	}

	/// <summary>
	/// Shows or hides the range circle. Its X and Z scale is FireRange times 0.02, so a range of
	/// 150 gives a scale of 3. isAreaHidden only changes when the circle object exists.
	/// </summary>
	public void ShowArea(bool show)
	{
		if ( null == shooter )
		{
			return;
		}
		if (_shootingArea != null)
		{
			if (show == false)
			{
				_shootingArea.Deactivate();
			}
			else
			{
				_shootingArea.Activate();
			}
			isAreaHidden = !show;
			if (show && shooter.modifierComponent.currentModifier != null)
			{
				float scale = shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue * 0.02f;
				_shootingArea.info.transform.localScale = new Vector3(scale,1,scale);
			}
		}
	}

	/// <summary>
	/// Subscribes to the enchant's deactivation and shows the icon. This method does not set
	/// appliedEnchant.
	/// </summary>
	public void PlaceEnchant(BaseEnchantEntity ecnhant)
	{
		if (ecnhant == null)
		{
			return;
		}

		ecnhant.onDeactivated += OnEnchantDeactivated;

		if (_towerIcon != null && _upgradeSprite != null)
		{
			if (_towerIcon.enabled == false)
			{
				_towerIcon.enabled = true;
			}
			// The sprite suffix is level + 1, so level 0 shows sprite 1; at -1 (no upgrade) only
			// the icon panel shows.
			if (_upgradeLevel < 0)
			{
				_upgradeSprite.enabled = false;
			}
			else
			{
				_upgradeSprite.enabled = true;
				_upgradeSprite.spriteName = "Session_GUI_upgrade" + (_upgradeLevel + 1);
			}
		}
	}

	/// <summary>
	/// Unsubscribes through the sender and clears the enchant reference on both the tower and its
	/// shooter.
	/// </summary>
	private void OnEnchantDeactivated(object sender, EventArgs e)
	{
		if (sender != null)
		{
			((BaseEnchantEntity)sender).onDeactivated -= OnEnchantDeactivated;
		}
		appliedEnchant = null;
		if (null != shooter && null != shooter.appliedEnchant)
		{
			shooter.appliedEnchant = null;
		}
	}

	/// <summary>
	/// A dialog hides the icon; it comes back through play state None or the next enchant or
	/// upgrade.
	/// </summary>
	private void GameStateHasChanged(object state, EventArgs e)
	{
		if ((GameStates)state == GameStates.Dialog && _towerIcon != null)
		{
			_towerIcon.enabled = false;
		}
	}
	private void GamePlayStateHasChanged(object state, EventArgs e)
	{
		if ((GamePlayStates)state == GamePlayStates.TalkNotification && _towerIcon != null)
		{
			_towerIcon.enabled = false;
		}
		// The icon comes back here only for upgraded towers, so an icon shown only for an enchant
		// stays hidden after a talk notification.
		if ((GamePlayStates)state == GamePlayStates.None && _towerIcon != null && _upgradeLevel > -1)
		{
			_towerIcon.enabled = true;
		}
	}

	/// <summary>
	/// One enchant at a time: an enchant of the same type as the current one is refused, any other
	/// type is allowed, and non-interactive towers refuse all.
	/// </summary>
	public bool AbleToApplyEnchantWithType(Cards enchantType )
	{
		if (!Interactive)
		{
			return false;
		}
		if (_appliedEnchant == null)
		{
			return true;
		}
		
		return (_appliedEnchant.enchantType != enchantType);
	}

	/// <summary>
	/// Same rule as AbleToApplyEnchantWithType, taking the type from the enchant instance.
	/// </summary>
	public bool AbleToApplyEnchant(BaseEnchantEntity enchant)
	{
		if (!Interactive)
		{
			return false;
		}
		if (_appliedEnchant == null)
		{
			return true;
		}
		
		return (_appliedEnchant.enchantType != enchant.enchantType);
	}
	
	#region tower flow control

	/// <summary>
	/// PlaceTower
	/// Called from PlaceEntityCommand under Place Tower CreationState(PC). Must have actions:
	///	- decrease player money (on View? :/ or Controller?)
	///	- play place animation
	///	- change all modifiers (dependency: Modifier Component, but he has no data about Gold)
	///	- make areal with new radius
	/// </summary>
	public BaseTowerEntity SpawnAtTile(FieldTileEntity fieldTile, bool freeBuilt )
	{
		// A null tile fails. A free build skips the gold check and marks the tower as prebuilt.
		// The gold itself is not deducted in this method.
		if (null == fieldTile)
		{
			return null;
		}
		if (!freeBuilt)
		{
			if (!EnoughMoney())
			{
				return null;
			}
		}
		else
		{
			_prebuiltTower = true;
		}

		var sfxs = _geEntitySL.sfx;
		if ( sfxs != null )
		{
			// Only the first "build" entry plays; its volume is written into the settings entry
			// before playing.
			for ( int i = 0; i < sfxs.Length; ++i )
			{
				if ( sfxs[i].eventName.Equals("build") )
				{
					sfxs[i].relativeVolume = 0.6f;
					AudioManager.Instance.PlayEvent(sfxs[i], gameObject.transform);
					break;
				}
			}
		}
		
		// The grid is reset to its default material and a white tint, which clears any rune decal
		// or upgrade tint from an earlier use.
		if(_defaultTowerGridMaterial != null)
			_towerGrid.material = _defaultTowerGridMaterial;
		if (_towerGrid != null && _towerGrid.material.HasProperty("_TintColor"))
		{
			_towerGrid.material.SetColor("_TintColor",Color.white);
		}
		masterTileMediator = fieldTile;
		fieldTile.occupiedBy = this;
		fieldTile.occupied = true;
		info.transform.position = fieldTile.info.transform.position;		
		// Add modifiers from tile
		if (shooter != null)
		{
			// The tile's rune modifier is copied onto the shooter additively. The grid decal is
			// chosen by field priority: Health gives "damage", else FireRate gives "speed", else
			// FireRange gives "radius"; a rune with FireRate and FireRange shows "speed".
			_runeModifierComponent = fieldTile.LookupComponentByType<ModifierComponent>();
			_runeModifierComponent.currentModifier.parentComponent = _runeModifierComponent;
			ModifierComponent shooterModifier = shooter.LookupComponentByType<ModifierComponent>() as ModifierComponent;

			if (_runeModifierComponent != null  && _runeModifierComponent.currentModifier != null && _runeModifierComponent.currentModifier.fields.Count > 0 && shooterModifier != null
				&& shooterModifier.currentModifier != null)
			{
				shooterModifier.ApplyModifier(_runeModifierComponent.currentModifier.DeepCopy(), false);
				if (_defaultTowerGridMaterial != null)
				{
					if (_runeMaterials != null && _runeMaterials.Count > 0)
					{
						string matType = string.Empty;
						if (_runeModifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Health))
						{
							matType = "damage";
						}
						else
						{
							if (_runeModifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate))
							{
								matType = "speed";
							}
							else
							{
								if (_runeModifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
								{
									matType = "radius";
								}
							}
						}
						if (!string.IsNullOrEmpty(matType))
						{
							// TryGetValue leaves the material null for a missing key, which falls
							// back to the default material below.
							_runeMaterials.TryGetValue(matType, out _runeTowerGridMaterial);
						}

						if (_runeTowerGridMaterial != null)
						{
							_towerGrid.material = _runeTowerGridMaterial;
						}
						else
						{
							_towerGrid.material = _defaultTowerGridMaterial;
						}
						if (_towerGridAnimation != null)
						{
							_towerGridAnimation.Play();
						}
					}

				}
			}
		}
		// Applied through ApplyGameEntityModifier so both the tower and the shooter receive the
		// booster.
		if(fieldTile.BoosterModifier != null)
		{
			ApplyGameEntityModifier(fieldTile.BoosterModifier,false);
		}
		// Activate needs the tile assigned above for the spawn FX position. Without an animator,
		// the spawn end runs at once, so the shooter starts immediately.
		Activate();
		if ( null != animatorComponent )
		{
			animatorComponent.PlayAnimation(AnimationNames.Spawn);
		}
		else
		{
			GrowUpAnimationEnded();
		}

		return this;
	}

	/// <summary>
	/// Restarts the shoot animation, clears readiness so Update must confirm aim again, and spawns
	/// the shoot FX at the shooter.
	/// </summary>
	public void OnShoot()
	{
		_isReadyToShoot = false;
		if ( null != animatorComponent )
		{
			animatorComponent.StopAnimation( AnimationNames.TowerShoot );
			animatorComponent.PlayAnimation(AnimationNames.TowerShoot);
		}

		if (_shootFXSL == null)
		{
			if (_entityFXSL != null && _entityFXSL.shootFX != null)
			{
				_shootFXSL = _entityFXSL.shootFX;
			}
			else if ((shooter != null) && (shooter.entitySL.setting.fx != null))
			{
				_shootFXSL = shooter.entitySL.setting.fx.shootFX;
			}
		}

		if (_shootFXSL != null && _shooter != null && !string.IsNullOrEmpty(_shootFXSL.name))
		{
			shootFX = Library.instance.GetSessionFXObjectByName(_shootFXSL.name.ToLower());
			if(shootFX != null)
			{
				// Following FX are parented to the shooter at its origin; others are only placed
				// at its current position.
				if(_shootFXSL.follow )
				{
					shootFX.info.transform.parent = _shooter.info.transform;
					shootFX.info.transform.localPosition = Vector3.zero;
				}
				else
				{
					shootFX.info.transform.position = _shooter.info.transform.position;
				}

				if( _shooter is BallisticShooter )
				{
					// A ballistic shooter faces the FX along its arc's centerControlPoint used as
					// a direction; other shooters copy the shooter's rotation.
					shootFX.info.transform.rotation = Quaternion.LookRotation(((BallisticShooter)_shooter).centerControlPoint);
				}
				else
				{
					shootFX.info.transform.rotation = _shooter.info.transform.rotation;
				}

				// The FX gets a self-destroy delay set to the longest running time of its particle
				// sources, once for each kind of source it has.
				if (shootFX.particleSystemComponent != null && shootFX.particleSystemComponent.Count > 0)
				{
					AutoDestroyer destroyer = shootFX.AddAutoDestroyer();
					destroyer.InitWithGameManager();
					destroyer.SetDelay = shootFX.particleSystemComponent.MaxTime;
					destroyer.Run();
				}
				if (shootFX.particlesController != null && shootFX.particlesController.Count > 0)
				{
					AutoDestroyer destroyer = shootFX.AddAutoDestroyer();
					destroyer.InitWithGameManager();
					destroyer.SetDelay = shootFX.particlesController.MaxTime;
					destroyer.Run();
				}
			}			
		}
	}

	/// <summary>
	/// Called from remove tower command.
	/// In old version all upgrades removes after one given time... We remove item at once without any animation, bcs it's simple
	/// in remove tower command
	///		1.	fieldTile.occupiedBy = null;
	///		2.	fieldTile[x][y].occupied = false;
	///		3.	playerView.money += towerItem.prototype.cost;
	///		4.	playerView.SetModifyGold(towerItem.prototype.cost);
	///		5.	Mediator container = towerItem.mediatorContainer;
	///		6.	deactivate mediatorContainer
	/// I think we can deactivate TowerItem but not mediatorContainer... 
	/// </summary>
	public void RemoveTower(bool immediate)
	{		
		// Removal order: stop the grid animation, play the sell sound, remove enchants and
		// upgrades, free the tile, stop the shooter, release FX, refund, then despawn. Inactive
		// towers are ignored.
		if (!isActive)
		{
			return;
		}

		_runeModifierComponent = null;

		if (_towerGridAnimation != null)
		{
			_towerGridAnimation.Stop();
		}
		
		var sfxs = _geEntitySL.sfx;
		if ( sfxs != null )
		{
			for ( int i = 0; i < sfxs.Length; ++i )
			{
				if ( sfxs[i].eventName.Equals("sell") )
				{
					AudioManager.Instance.PlayEvent(sfxs[i], null);
					break;
				}
			}
		}

		// Enchant and upgrade cleanup only runs for towers that found an icons_point anchor in
		// Awake.
		if (_iconsContainer != null)
		{
			if (appliedEnchant != null)
				appliedEnchant.UnapplyEnchant(this);
			if ( null != _shooter && _shooter.appliedEnchant != null )
			{
				_shooter.appliedEnchant.UnapplyEnchant(_shooter);
			}
			foreach (BaseUpgradeEntity upg in _upgradesList)
			{
				upg.Deactivate();
			}

			if (_towerIcon != null)
			{
				_towerIcon.enabled = false;
			}
		}

		if (masterTileMediator != null)
		{
			masterTileMediator.occupiedBy = null;
			masterTileMediator.occupied = false;
		}
		if (_shooter != null)
		{
			_shooter.Deactivate();
		}
		if (shootFX != null)
		{
			shootFX.Release();
		}
		shootFX = null;
		_shootFXSL = null;
		if (lockFX != null)
		{
			lockFX.Release();
		}
		lockFX = null;

		// The refund is made by unapplying the value from GetSaleModifier from the player's global
		// modifier; it is skipped once the game is won or lost.
		if ( null != _modifierComponent && null != _modifierComponent.currentModifier &&
		     (GameManager.Instance.currentGameState != GameStates.Win) && (GameManager.Instance.currentGameState != GameStates.Lose) )
		{
			// unapply modifier for removed entity
			Modifier saleMod = GetSaleModifier();
			if ( null != saleMod )
			{
				GameManager.Instance.modifierComponent.UnapplyModifier(saleMod);
			}
		}
		
		// With a despawn animation, ResetEntity runs from its end callback; otherwise, or when
		// immediate is true, it runs now.
		if (animatorComponent != null && animatorComponent.HasAnimation(AnimationNames.Despawn) && !immediate)
		{
			animatorComponent.PlayAnimation(AnimationNames.Despawn);
		}
		else
		{
			ResetEntity();
		}
		SetActive( false );
	}	

	/// <summary>
	/// Starts from a copy of the tower's base modifier and subtracts a Gold percent field built
	/// from the "salePercent" preference and two talent adjustments. Each applied upgrade's
	/// modifier, reduced by the same field, is added on top. Example: level 1 adds upgrades 0 and
	/// 1; level -1 adds none.
	/// </summary>
	public Modifier GetSaleModifier()
	{
		Modifier saleMod = _modifierComponent.currentModifier.DeepCopy();
		Modifier gold = new Modifier();

		ModifierField goldField = new ModifierField();
		goldField.modType = ModifierFieldTypes.Gold;
		goldField.modValue = GlobalPreferences.Instance.GetValue("salePercent").ToFloat();
		//Use a TowerSoldPenalty TALENT modifier
		goldField.modValue = BaseTalent.Instance.ModFloatType(goldField.modValue, TalentsNameTypes.DecreaseTowerSoldPenalty, 0);
		//Use a CardAndTowerSellPenalty TALENT modifier
		goldField.modValue = BaseTalent.Instance.ModFloatType(goldField.modValue, TalentsNameTypes.DecreaseCardAndTowerSellPenalty, 1);
		goldField.valueType.type = ModifierValueTypes.isPercent;
		gold.AddField(goldField);
		saleMod -= gold;

		for (int i = 0; i <= _upgradeLevel; i++)
		{
			Modifier upgMod = _upgradesList[i].modifierComponent.Clone();
			upgMod -= gold;
			saleMod += upgMod;
		}
		return saleMod;
	}
	
	/// <summary>
	/// PlaceTower(upgrade?) :/
	/// 	6.1. deactivate old upgrade element
	///		6.2. switch modifier
	///		6.3. activate new upgrade element
	///	ATTENTION: Actain that Increment Upgrade Level as no flags. Not unckeck for some values.
	///	Upgrade only when called from PlaceEntityCommand, so here we can use mediator funcions.
	/// </summary>
	public bool UpgradeTower()
	{
		// Returns false when no upgrade is available, which GetNextUpgrade decides; otherwise the
		// upgrade entity is reset and activated at the tower.
		BaseUpgradeEntity upgrade = GetNextUpgrade();
		if(upgrade != null)
		{
			upgrade.ResetEntity();
			upgrade.info.transform.position = info.transform.position;
			upgrade.Activate();
			// An upgrade with a named shoot FX replaces the current source; otherwise the previous
			// one stays.
			if (!string.IsNullOrEmpty(upgrade.ShootFXSL.name))
			{
				_shootFXSL = upgrade.ShootFXSL;
			}

			if (shooter != null && shooter is BulletShooter && !string.IsNullOrEmpty(upgrade.BulletType))
			{
				(shooter as BulletShooter).bulletType = upgrade.BulletType;
			}

			if (upgrade.EntityFXSL != null && !string.IsNullOrEmpty(upgrade.EntityFXSL.name) )
			{
				shooter.SpawnEntityFX(upgrade.EntityFXSL);
			}

			// The level rises before the cost is charged and before the event and sprite read it.
			_upgradeLevel += 1;

			if(null != upgrade.modifierComponent && null != upgrade.modifierComponent.currentModifier
			   && upgrade.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Gold))
			{
				// Upgrades that carry Gold are charged by applying their modifier to the player's
				// global modifier.
				GameManager.Instance.modifierComponent.ApplyModifier(upgrade.modifierComponent.currentModifier, false);
			}
			if (shooter != null)
			{
				// The card's Params reshape a copy of the upgrade's modifier and each of its
				// abilities before the shooter is reinitialised from the upgrade.
				Modifier appliedModifier = upgrade.modifierComponent.currentModifier.DeepCopy();
				appliedModifier = CardItem.Params.GetModifier(appliedModifier);
				upgrade.modifierComponent.ApplyModifier(appliedModifier, true);
				List<IAbility> abilities = upgrade.abilityComponent.Clone();
				for (int i = 0; i < abilities.Count; i++)
				{
					abilities[i] = CardItem.Params.GetAffectedAbility(abilities[i]);
				}
				if (abilities.Count > 0)
				{
					upgrade.abilityComponent.AddAbilities(abilities, true);
				}
				
				shooter.InitWithEntity(upgrade);
				// After the shooter is reinitialised, the rune modifier is widened and applied
				// again, and the tile booster is re-applied to the tower and the shooter.
				if ( null != _runeModifierComponent && !_runeModifierComponent.isEmpty )
				{
					shooter.modifierComponent.EnlargeModifier(_runeModifierComponent.currentModifier);
					shooter.modifierComponent.ApplyModifier(_runeModifierComponent.currentModifier, false, false);
				}

				if ( null != masterTileMediator && null != masterTileMediator.BoosterModifier )
				{
					ApplyGameEntityModifier(masterTileMediator.BoosterModifier, false);
				}
			}
			GameEntity upgFX = Library.instance.GetSessionFXObjectByName("upgrade_apply_fx");
			if (upgFX )
			{
				upgFX.info.transform.position = info.transform.position;
				AutoDestroyer destroyer = upgFX.AddAutoDestroyer();
				destroyer.InitWithGameManager();
				destroyer.SetDelay = 3.0f;
				destroyer.Run();
			}

			var sfxs = _geEntitySL.sfx;
			if ( sfxs != null )
			{
				for ( int i = 0; i < sfxs.Length; ++i )
				{
					if ( sfxs[i].eventName.Equals("upgrade") )
					{
						AudioManager.Instance.PlayEvent(sfxs[i], gameObject.transform);
						break;
					}
				}
			}

			GameManager.Instance.SetPlayState(GamePlayStates.UpgradeTower, new UpgradeTowerEventArgs(_towerType,_upgradeLevel,this));

			if (_towerIcon != null && _upgradeSprite != null)
			{
				if (_towerIcon.enabled == false)
				{
					_towerIcon.enabled = true;
				}
				if (_upgradeSprite.enabled == false)
				{
					_upgradeSprite.enabled = true;
				}
				_upgradeSprite.spriteName = "Session_GUI_upgrade" + (_upgradeLevel + 1);
			}
			// Level 0 tints the grid yellow and level 1 orange; higher levels keep the last tint.
			if((_towerGrid != null)&& _towerGrid.material.HasProperty("_TintColor"))
			{
				if(_upgradeLevel == 0)
				{
					_towerGrid.material.SetColor("_TintColor",new Color(1,1,0,1));
				}
				else
				{
					if(_upgradeLevel == 1)
					{
						_towerGrid.material.SetColor("_TintColor",new Color(1,0.33f,0,1));
					}
				}
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// The next upgrade is the entry at _upgradeLevel + 1, but only while the card's EvolLevel - 1
	/// exceeds that index. Example: EvolLevel 3 allows indices 0 and 1 (two upgrades) and then
	/// returns null.
	/// </summary>
	public BaseUpgradeEntity GetNextUpgrade()
	{
		if (shooter == null)
		{
			return null;
		}
		if (_upgradesList == null)
		{
			return null;
		}
		if (_upgradesList.Count <= 0)
		{
			return null;
		}
		if ((_upgradeLevel + 1) >= _upgradesList.Count)
		{
			return null;
		}
		bool evolutionAbleToApply = (CardItem.EvolLevel - 1 > (_upgradeLevel + 1));
		if (!evolutionAbleToApply)
		{
			return null;
		}
		return _upgradesList[_upgradeLevel + 1];
	}
	
	#endregion

	// init hardcoded "placeholders" with game entity settings
	public void InitWithSetting(GameEntitySL setting)
	{
		// Applies the settings' base modifier (replacing), stacks the tower-price talent on top
		// and saves that as the default, then adds abilities, takes FX only if none are set yet,
		// and lets a nonzero rotation threshold replace the default 90.
		if (setting != null)
		{
			if (setting.type != null)
			{
				_shooterType = setting.type;
			}
			else
			{
				Logger.LogWarning("WARNING: No shooter type for tower " + _towerType);
			}

			if ( null != modifierComponent && null != _geEntitySL.setting && null != setting.setting.modifier )
				modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);
			ModifierSL talents_buildCost = new ModifierSL();
			talents_buildCost = BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.DecreaseTowerPrice, 0);
			if (talents_buildCost != null)
			{
				modifierComponent.ApplyModifier(new Modifier(talents_buildCost.CloneFields()), false);
			}
			modifierComponent.currentModifier.SaveToDefault();
			if (setting.setting != null && _geEntitySL.setting.abilities != null)
			{
				abilityComponent.AddAbilities(_geEntitySL.setting.abilities, true);
			}
			if(setting.fx != null && _entityFXSL == null)
			{
				_entityFXSL = setting.fx;
			}
			if (entitySL.waitForRotationAngle != 0.0f)
			{
				waitForRotationAngle = entitySL.waitForRotationAngle;
			}
		}
	}
	/// <summary>
	/// Replaces this tower's modifier with a deep copy of the entity's modifier and adds clones of
	/// the entity's abilities.
	/// </summary>
	public void InitWithEntity(GameEntity entity)
	{
		InitWithModifier(entity.modifierComponent.currentModifier.DeepCopy());
		if (null != entity && entity.abilityComponent.abilities.Count > 0)
		{
			_abilityComponent.AddAbilities(entity.abilityComponent.Clone(), true);
		}
	}

	/// <summary>
	/// A null modifier is ignored; otherwise it replaces the current one.
	/// </summary>
	public void InitWithModifier(Modifier modifier)
	{
		if (null != modifier)
		{
			_modifierComponent.ApplyModifier(modifier,true);
		}
	}
	#region animation

	/// <summary>
	/// The inverse of GetNextUpgrade: it checks the same conditions, and a missing list or missing
	/// shooter counts as maxed. Both must be changed together.
	/// </summary>
	public bool IsMaxUpgradeLevel()
	{
		if (_upgradesList == null)
		{
			return true;
		}
		
		if (shooter == null)
		{
			return true;
		}
		if (_upgradesList.Count <= 0)
		{
			return true;
		}
		if ((_upgradeLevel + 1) >= _upgradesList.Count)
		{
			return true;
		}
		bool evolutionAbleToApply = (CardItem.EvolLevel - 1 > (_upgradeLevel + 1));
		if (!evolutionAbleToApply)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Shooting only starts here, after the spawn animation; the spawn FX is released, and the lock
	/// marker appears on boss levels that block building.
	/// </summary>
	public void GrowUpAnimationEnded()
	{
		if ( null != _shooter )
		{
			_shooter.Activate();
		}
		
		if (spawnFX != null)
		{
			spawnFX.Release();
		}
		spawnFX = null;

		if (LevelManager.Instance.CurrentLevel.LevelSL.IsBossLevel && LevelManager.Instance.CurrentLevel.LevelSL.blockBuild)
		{
			lockFX = Library.instance.GetSessionFXObjectByName("towerlockfx");
			if (lockFX != null)
			{
				lockFX.info.transform.parent = info.transform;
				lockFX.info.transform.position = masterTileMediator.info.transform.position;
			}
		}
	}

	public void GrowDownAnimationEnded()
	{
		ResetEntity();
	}

	#endregion

	#region ResetEntity

	/// <summary>
	/// Re-runs InitWithSetting after the base reset, so a reused tower gets its base and
	/// talent-adjusted modifier and saved default back before ResetTower clears its placement.
	/// </summary>
	public override void ResetEntity()
	{
		base.ResetEntity();
		InitWithSetting(_geEntitySL);
		ResetTower();	
	}

	/// <summary>
	/// Resets the tile and drops it, restores the pitch bone, releases FX, sets the level back to
	/// -1 and clears the prebuilt flag. The upgrade entities stay in the list for reuse.
	/// </summary>
	public void ResetTower()
	{
		if (masterTileMediator != null)
		{
			masterTileMediator.ResetEntity();
			masterTileMediator = null;
		}
		if ( _bone_rotX != null )
		{
			_bone_rotX.localRotation = _bone_rotXDefault;
		}
		if (spawnFX != null)
		{
			spawnFX.Release();
		}
		spawnFX = null;
		if (shootFX != null)
		{
			shootFX.Release();
		}
		shootFX = null;

		_upgradeLevel = -1;
		_prebuiltTower = false;
		Deactivate();
	}
	#endregion

	/// <summary>
	/// Editor lines: blue from the yaw bone toward its up vector scaled by 100, grey from the pitch
	/// bone to the shooter's last target point.
	/// </summary>
	public virtual void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		if (_bone_rotY != null)
		{
			Gizmos.DrawLine(_bone_rotY.position, _bone_rotY.up*100);
		}

		Gizmos.color = Color.gray;
		if (_bone_rotX != null && _shooter != null && _shooter.currentEnemyToShoot != null)
		{
			Gizmos.DrawLine(_bone_rotX.position, _shooter.LastTargetPoint);
		}
	}

	#endregion

}
