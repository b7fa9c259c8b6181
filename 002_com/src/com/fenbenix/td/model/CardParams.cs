/*
 * Wraps one Card together with the CardResource found under its key, and derives the values the
 * game shows and charges for that card: entity type, fuse level, power and progress, evolution
 * flags, sprite keys, shop and in-game prices, localized title and description, and per-upgrade
 * damage, range, fire rate and cost. Many members compute once and cache in a field, using -1 or
 * null to mean "not yet computed", so those keep the card's state as of their first read. Forge
 * scaling goes through CalculateAffectedValue, which combines evolution, flux and fuse-level
 * bonuses weighted by the distribution percent in the card's forge settings. GetModifier,
 * GetModifierValue and GetAffectedAbility apply that scaling to modifier fields and, through
 * reflection, to ability settings. Talent adjustments from BaseTalent.Instance are then applied to
 * prices, cooldown and stats.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

using com.fenbenix.td.resource;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;


namespace com.fenbenix.td.model
{
	public class CardParams
	{
		/// <summary>
		/// Card whose changing state (FuseLevel, EvolLevel, EvolBonus) is read; set only in the
		/// constructor.
		/// </summary>
		protected Card TargetCard { get; private set; }
		/// <summary>
		/// Static data for the card's key, resolved once in the constructor; every pass-through
		/// property below reads from it on each access.
		/// </summary>
		protected CardResource CardResource { get; private set; }

		public GameEntitySL EntitySL { get { return CardResource.EntitySL; } }
		public CardSL CardSL { get { return CardResource.CardSL; } }
		public ShopCardSettingSL ShopSL { get { return CardResource.ShopSL; } }
		public GameEntitySL ShooterSL { get { return CardResource.ShooterSL; } }
		public RaritySL RaritySetting { get { return CardResource.RaritySetting; } }
		public Modifier CurrentEntityModifier { get { return CardResource.CurrentEntityModifier; } }
		public Modifier CurrentShooterModifier { get { return CardResource.CurrentShooterModifier; } }
		public ForgeParamsSL ForgeParams { get { return CardResource.ForgeParams; } }

		public CardCategories Category { get { return CardResource.CardSL.category; } }
		public CardRarity Rarity { get { return CardResource.CardSL.rarity; } }
		public float Param { get { return CardResource.CardSL.param; } }

		/// <summary>
		/// Cache sentinels: a negative value means the member has not been computed yet, so the
		/// first read computes and stores it.
		/// </summary>
		private int _fuseLevelInt = -1;
		private float _fusePower = -1.0f;
		private float _fuseProgress = -1.0f;
		private int _sellPriceInShop = -1;
		private float _cooldown = -1.0f;

		private string _entityType;
		/// <summary>
		/// Decided once: with a ShooterSL, Magic gives Magic_Shooter and Tower gives Shooter;
		/// without one, Creeps gives Creep and Enchant gives Enchant; every other combination (e.g.
		/// a Creeps card that has a shooter) stays Unknown.
		/// </summary>
		public string EntityType
		{
			get
			{
				if (_entityType == null)
				{
					_entityType = GameEntityTypes.Unknown;

					if (ShooterSL != null)
					{
						if (Category == CardCategories.Magic)
						{
							_entityType = GameEntityTypes.Magic_Shooter;
						}
						else if (Category == CardCategories.Tower)
						{
							_entityType = GameEntityTypes.Shooter;
						}
					}
					else if (Category == CardCategories.Creeps)
					{
						_entityType = GameEntityTypes.Creep;
					}
					else if (Category == CardCategories.Enchant)
					{
						_entityType = GameEntityTypes.Enchant;
					}
				}

				return _entityType;
			}
		}

		private EvolSL _evolutionSetting;
		/// <summary>
		/// Looked up by EvolLevel on first read and then cached; FusePower, CalculateAffectedValue,
		/// GetCapacityByFuseLevel and GetEvolPrice all depend on it.
		/// </summary>
		public EvolSL EvolutionSetting
		{
			get
			{
				if (_evolutionSetting == null)
					_evolutionSetting = ForgeParams.GetSettingsByEvolLevel(TargetCard.EvolLevel);
				return _evolutionSetting;
			}
		}

		/// <summary>
		/// FuseLevel is fractional, with the whole part being the completed level, e.g. 3.4 gives
		/// 3.
		/// </summary>
		public int FuseLevelInt
		{
			get
			{
				if (_fuseLevelInt < 0)
					_fuseLevelInt = Mathf.FloorToInt(TargetCard.FuseLevel);

				return _fuseLevelInt;
			}
		}

		/// <summary>
		/// Normal rarity has no fuse power. Evolved cards use pwr * (powerMod + fuseLevelBonus *
		/// (level - 1)) * fuseMod, e.g. pwr 10, powerMod 1.5, bonus 0.1, level 3, fuseMod 1 gives
		/// 10 * 1.7 = 17; unevolved cards ignore the fuse level and use pwr * fuseMod.
		/// </summary>
		public float FusePower
		{
			get
			{
				if (_fusePower < 0.0f)
				{
					if (Rarity != CardRarity.Normal)
					{
						if (TargetCard.EvolLevel > 0)
						{
							_fusePower = CardResource.RaritySetting.pwr * (EvolutionSetting.powerMod + ForgeParams.fuseLevelBonus * (FuseLevelInt - 1)) * GetFuseModPercent();
						}
						else
						{
							_fusePower = CardResource.RaritySetting.pwr * GetFuseModPercent();
						}
					}
					else
					{
						_fusePower = 0.0f;
					}
				}
				return _fusePower;
			}
		}

		private bool? _canBeFused;
		/// <summary>
		/// True only for Tower or Magic cards of non-Normal rarity still below the rarity's
		/// levelLimit; cached, whereas IsMaxFuse below is recomputed on every read.
		/// </summary>
		public bool CanBeFused
		{
			get
			{
				if (_canBeFused == null)
					_canBeFused = (Category == CardCategories.Tower || Category == CardCategories.Magic) && Rarity != CardRarity.Normal && TargetCard.FuseLevel < CardResource.RaritySetting.levelLimit;
				return _canBeFused.Value;
			}
		}

		public bool IsMaxFuse
		{
			get
			{
				return (Category == CardCategories.Tower || Category == CardCategories.Magic) && Rarity != CardRarity.Normal && TargetCard.FuseLevel >= CardResource.RaritySetting.levelLimit;
			}
		}

		/// <summary>
		/// Fractional part of FuseLevel (3.4 gives about 0.4); at the level limit it reports 1 so a
		/// progress display reads full. Categories other than Tower and Magic get 0.
		/// </summary>
		public float FuseProgress
		{
			get
			{
				if (_fuseProgress < 0.0f)
				{
					if (Category == CardCategories.Tower || Category == CardCategories.Magic)
					{
						_fuseProgress = TargetCard.FuseLevel - FuseLevelInt;
						if (FuseLevelInt == CardResource.RaritySetting.levelLimit)
						{
							_fuseProgress = 1.0f;
						}
						else
						{
							_fuseProgress = (_fuseProgress >= 0.0f || _fuseProgress <= 1.0f) ? _fuseProgress : 0.0f;
						}
					}
					else
					{
						_fuseProgress = 0.0f;
					}
				}
				return _fuseProgress;
			}
		}

		private string _fuseProgressString = null;
		/// <summary>
		/// Full form from GetFuseLevelString, with the localized level prefix and the limit.
		/// </summary>
		public string FuseProgressString
		{
			get
			{
				if (_fuseProgressString == null)
					_fuseProgressString = GetFuseLevelString(true);
				return _fuseProgressString;
			}
		}

		private string _fuseLevelString = null;
		/// <summary>
		/// Short form from GetFuseLevelString: only the integer level, or the Enchant multiplier.
		/// </summary>
		public string FuseLevelString
		{
			get
			{
				if (_fuseLevelString == null)
					_fuseLevelString = GetFuseLevelString(false);
				return _fuseLevelString;
			}
		}


		private bool? _canBeEvol;
		/// <summary>
		/// Only Tower cards qualify, and only when EvolLevel is neither 0 nor 3; level 3 is the
		/// same value IsMaxEvol treats as the maximum.
		/// </summary>
		public bool CanBeEvol
		{
			get
			{
				if (_canBeEvol == null)
					_canBeEvol = Category == CardCategories.Tower && TargetCard.EvolLevel != 0 && TargetCard.EvolLevel != 3;
				return _canBeEvol.Value;
			}
		}

		public bool IsMaxEvol { get { return Category == CardCategories.Tower && TargetCard.EvolLevel == 3; } }

		private string _spriteKey;
		public string SpriteKey
		{
			get
			{
				if (_spriteKey == null)
					_spriteKey = GetSpriteKey(CardSL);
				return _spriteKey;
			}
		}

		/// <summary>
		/// Not cached; appends the evolution level to the base key, e.g. "tower" at level 2 gives
		/// "tower_evo2", and level 0 returns the base key.
		/// </summary>
		public string SpriteKeyWithEvol
		{
			get
			{
				if (TargetCard.EvolLevel > 0)
					return SpriteKey + "_evo" + TargetCard.EvolLevel;
				else
					return SpriteKey;
			}
		}

		/// <summary>
		/// An explicit spriteKey wins; otherwise the card key's string form is used.
		/// </summary>
		public static string GetSpriteKey(CardSL cardSL)
		{
			if (!string.IsNullOrEmpty(cardSL.spriteKey))
				return cardSL.spriteKey;
			else
				return cardSL.key.ToString();
		}

		private string _categorySpriteKey;
		/// <summary>
		/// Chest, Booster, Gold, Silver and Exp all map to the same booster icon; Creeps uses the
		/// entity's default icon, so EntitySL must be set for them; categories not listed fall back
		/// to the upgrade icon.
		/// </summary>
		public string CategorySpriteKey
		{
			get
			{
				if (_categorySpriteKey == null)
				{
					switch (Category)
					{
						case CardCategories.Chest:
						case CardCategories.Booster:
							_categorySpriteKey = "icon_booster";
							break;
						case CardCategories.Gold:
						case CardCategories.Silver:
						case CardCategories.Exp:
							_categorySpriteKey = "icon_booster";
							break;
						case CardCategories.Tower:
							_categorySpriteKey = "icon_tower";
							break;
						case CardCategories.Enchant:
							_categorySpriteKey = "icon_enchant";
							break;
						case CardCategories.Magic:
							_categorySpriteKey = "icon_magic";
							break;
						case CardCategories.Creeps:
							_categorySpriteKey = EntitySL.defaultIcon;
							break;
						default:
							_categorySpriteKey = "ico_upgrade";
							break;
					}
				}
				return _categorySpriteKey;
			}
		}

		/// <summary>
		/// Without a shop setting the price is 0 and the currency None.
		/// </summary>
		public int PriceInShop { get { return ShopSL != null ? ShopSL.price : 0; } }
		public Currency CurrencyInShop { get { return ShopSL != null ? ShopSL.currency : Currency.None; } }
		/// <summary>
		/// Sell value is the rarity base price, plus one evolution cost for each step reached
		/// beyond level 1 (level 2 adds the level-2 cost, level 3 adds the level-3 cost as well)
		/// scaled by priceEvolMod, plus fuse cost for each level above 1, minus the sale penalty.
		/// Example: base 100, no evolution, level 3, baseFusePrice 20, priceFuseMod 1 gives 140; a
		/// 50 percent penalty leaves 70.
		/// </summary>
		public int SellPriceInShop
		{
			get
			{
				if (_sellPriceInShop < 0)
				{
					//цена карты
					if (Rarity != CardRarity.Normal)
					{
						float price = CardResource.RaritySetting.basePrice;

						if (TargetCard.EvolLevel > 1)
							price += CardResource.ForgeParams.GetSettingsByEvolLevel(2).baseEvolPrice * CardResource.RaritySetting.priceEvolMod;
						if (TargetCard.EvolLevel > 2)
							price += CardResource.ForgeParams.GetSettingsByEvolLevel(3).baseEvolPrice * CardResource.RaritySetting.priceEvolMod;

						price += CardResource.ForgeParams.baseFusePrice * CardResource.RaritySetting.priceFuseMod * (FuseLevelInt - 1);

						// The preference holds a percentage, turned into a fraction here; both
						// talents then adjust that fraction before it is used.
						float salePercent = GlobalPreferences.Instance.GetValue("salePercent").ToFloat() / 100.0f;
						salePercent = BaseTalent.Instance.ModFloatType(salePercent, TalentsNameTypes.DecreaseCardSellPenalty);
						salePercent = BaseTalent.Instance.ModFloatType(salePercent, TalentsNameTypes.DecreaseCardAndTowerSellPenalty);

						// The int cast drops the fractional part, e.g. 70.9 becomes 70.
						_sellPriceInShop = (int)(price * (1f - salePercent));
					}
					else
					{
						_sellPriceInShop = 0;
					}
				}

				return _sellPriceInShop;
			}
		}

		/// <summary>
		/// Towers are paid for in Prime and Magic cards in cooldown time; PriceInGame and
		/// PriceInGameString follow the same split.
		/// </summary>
		public Currency CurrencyInGame
		{
			get
			{
				if (Category == CardCategories.Tower)
					return Currency.Prime;
				else if (Category == CardCategories.Magic)
					return Currency.TimeCooldown;
				else
					return Currency.None;
			}
		}

		/// <summary>
		/// Tower price is the level-0 entry of PrimeCosts, i.e. the talent-adjusted purchase price.
		/// </summary>
		public float PriceInGame
		{
			get
			{
				if (Category == CardCategories.Tower)
					return PrimeCosts(0);
				else if (Category == CardCategories.Magic)
					return Cooldown;
				else
					return 0f;
			}
		}

		public string PriceInGameString
		{
			get
			{
				if (Category == CardCategories.Tower)
					return PrimeCostsString(0);
				else if (Category == CardCategories.Magic)
					return CooldownString;
				else
					return string.Empty;
			}
		}

		private string _title;
		/// <summary>
		/// Card's own title key takes priority over the entity's; without either the title is
		/// empty. The cache keeps the untrimmed text and trims on each read.
		/// </summary>
		public string Title
		{
			get
			{
				if (_title == null)
				{
					if (!string.IsNullOrEmpty(CardResource.CardSL.titleLocalKey))
						_title = Localization.instance.Get(CardResource.CardSL.titleLocalKey);
					else if (CardResource.EntitySL != null)
						_title = (Localization.instance.Get(CardResource.EntitySL.titleLocKey));
					else
						_title = string.Empty;
				}
				return _title.Trim();
			}
		}

		private string _baseDescription;
		/// <summary>
		/// Raw text that may contain {0} to {4} placeholders; GetDescription fills them in.
		/// </summary>
		public string BaseDescription
		{
			get
			{
				if (_baseDescription == null)
				{
					if (!string.IsNullOrEmpty(CardResource.CardSL.descritionLocalKey))
						_baseDescription = Localization.instance.Get(CardResource.CardSL.descritionLocalKey);
					else if (CardResource.EntitySL != null)
						_baseDescription = Localization.instance.Get(CardResource.EntitySL.descriptionLocKey);
					else
						_baseDescription = string.Empty;
				}
				return _baseDescription;
			}
		}

		public string Description { get { return Descriptions(0); } }

		public string DamageString { get { return DamageStrings(0); } }
		public string FireRangeString { get { return FireRangeStrings(0); } }
		/// <summary>
		/// Rounded up, e.g. 4.2 seconds shows as "5".
		/// </summary>
		public string CooldownString { get { return Mathf.CeilToInt(Cooldown).ToString(); } }

		/// <summary>
		/// Cached after the first read; non-Magic cards get 0.
		/// </summary>
		public float Cooldown
		{
			get
			{
				if (_cooldown < 0f)
					_cooldown = GetCooldown();
				return _cooldown;
			}
		}

		private string[] _descriptions;
		/// <summary>
		/// Caches one description per upgrade level in an array of 3, so upLevel must be 0, 1 or 2
		/// or the indexing throws; the same range applies to Damage, FireRange, FireRate and
		/// PrimeCosts.
		/// </summary>
		public string Descriptions(int upLevel)
		{
			if (_descriptions == null)
				_descriptions = new string[3];

			if (_descriptions[upLevel] == null)
				_descriptions[upLevel] = GetDescription(upLevel);

			return _descriptions[upLevel];
		}

		private float[] _damages;
		public float Damage(int upLevel)
		{
			if (_damages == null)
				_damages = new float[] { -1.0f, -1.0f, -1.0f };

			if (_damages[upLevel] < 0.0f)
				_damages[upLevel] = GetDamage(upLevel);

			return _damages[upLevel];
		}

		/// <summary>
		/// Shown as ten times the damage, rounded, e.g. 2.37 gives "24".
		/// </summary>
		public string DamageStrings(int upLevel) { return Mathf.RoundToInt(Damage(upLevel) * 10.0f).ToString(); }

		private float[] _fireRanges;
		public float FireRange(int upLevel)
		{
			if (_fireRanges == null)
				_fireRanges = new float[] { -1.0f, -1.0f, -1.0f };

			if (_fireRanges[upLevel] < 0.0f)
				_fireRanges[upLevel] = GetFireRange(upLevel);

			return _fireRanges[upLevel];
		}

		public string FireRangeStrings(int upLevel) { return Mathf.RoundToInt(FireRange(upLevel)).ToString(); }

		private float[] _fireRates;
		public float FireRate(int upLevel)
		{
			if (_fireRates == null)
				_fireRates = new float[] { -1.0f, -1.0f, -1.0f };

			if (_fireRates[upLevel] < 0.0f)
				_fireRates[upLevel] = GetFireRate(upLevel);

			return _fireRates[upLevel];
		}

		/// <summary>
		/// Up to two decimals without trailing zeros, e.g. 1.5 gives "1.5" and 2.0 gives "2".
		/// </summary>
		public string FireRateStrings(int upLevel) { return FireRate(upLevel).ToString("0.##"); }

		private float[] _primeCosts;
		/// <summary>
		/// Level 0 is the tower's purchase price; levels 1 and 2 are the gold cost of the matching
		/// shooter upgrade (see GetUpgradePrice).
		/// </summary>
		public float PrimeCosts(int upLevel)
		{
			if (_primeCosts == null)
				_primeCosts = new float[] { -1.0f, -1.0f, -1.0f };

			if (_primeCosts[upLevel] < 0.0f)
				_primeCosts[upLevel] = GetUpgradePrice(upLevel);

			return _primeCosts[upLevel];
		}

		public string PrimeCostsString(int upLevel) { return Mathf.CeilToInt(PrimeCosts(upLevel)).ToString(); }

		private string _hpString;
		/// <summary>
		/// A localized text set in the entity properties takes priority over a number; otherwise
		/// the absolute Health field of the entity modifier is shown, else empty. EntitySL must be
		/// non-null here because properties is read directly.
		/// </summary>
		public string HPString
		{
			get
			{
				if (_hpString == null)
				{
					_hpString = string.Empty;
					if (CardResource.EntitySL.properties != null && !string.IsNullOrEmpty(CardResource.EntitySL.properties.health))
						_hpString = Localization.instance.Get(CardResource.EntitySL.properties.health);
					else if (CardResource.CurrentEntityModifier != null && 
							 CardResource.CurrentEntityModifier.HasModifierField(ModifierFieldTypes.Health))
					{
						_hpString = Mathf.Abs(CardResource.CurrentEntityModifier.GetFieldByType(ModifierFieldTypes.Health).modValue).ToString();
					}
				}
				return _hpString;
			}
		} 

		private string _speedString;
		public string SpeedString
		{
			get
			{
				if (_speedString == null)
				{
					_speedString = string.Empty;
					if (CardResource.EntitySL.properties != null && !string.IsNullOrEmpty(CardResource.EntitySL.properties.speed))
						_speedString = Localization.instance.Get(CardResource.EntitySL.properties.speed);
					else if (CardResource.CurrentEntityModifier != null && 
							 CardResource.CurrentEntityModifier.HasModifierField(ModifierFieldTypes.Speed))
					{
						_speedString = Mathf.Abs(CardResource.CurrentEntityModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue).ToString();
					}
				}
				return _speedString;
			}
		}

		private float _prime = -1.0f;
		/// <summary>
		/// Absolute value of the entity modifier's Prime field, or 0 when the modifier or the field
		/// is missing.
		/// </summary>
		public float Prime
		{
			get
			{
				if (_prime < 0.0f)
				{
					if (CardResource.CurrentEntityModifier != null && CardResource.CurrentEntityModifier.HasModifierField(ModifierFieldTypes.Prime))
						_prime = Mathf.Abs(CardResource.CurrentEntityModifier.GetFieldByType(ModifierFieldTypes.Prime).modValue);
					else
						_prime = 0.0f;
				}
				return _prime;
			}
		}

		private float _cost = -1.0f;
		/// <summary>
		/// Absolute value of the entity modifier's Gold field, or 0 when missing.
		/// </summary>
		public float Cost
		{
			get
			{
				if (_cost < 0.0f)
				{
					if (CardResource.CurrentEntityModifier != null && CardResource.CurrentEntityModifier.HasModifierField(ModifierFieldTypes.Gold))
						_cost = Mathf.Abs(CardResource.CurrentEntityModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
					else
						_cost = 0.0f;
				}
				return _cost;
			}
		}

		/// <summary>
		/// Empty when there is no cost; otherwise rounded to a whole number.
		/// </summary>
		public string CostString { get { return Cost == 0.0f ? string.Empty : Cost.ToString("0"); } }

		/// <summary>
		/// The resource is resolved here once from the card key; every other member reads from it.
		/// </summary>
		public CardParams(Card targetCard)
		{
			TargetCard = targetCard;
			CardResource = ResourceManager.Instance.CardResources[targetCard.Key];
		}

		/// <summary>
		/// Only Magic descriptions, and Tower descriptions containing "{", are treated as format
		/// templates; all others are returned unchanged, so their braces show literally. Ability
		/// values fill the placeholders in the order GetAbilityValues returns them.
		/// </summary>
		protected string GetDescription (int upLevel)
		{
			string msg = BaseDescription;
			if (Category == CardCategories.Magic ||
			   (Category == CardCategories.Tower && msg.Contains("{")))
			{
				float[] abilityValues = GetAbilityValues(upLevel);
				if (abilityValues.Length == 0)
					return GetMessage(msg);
				else
					return GetMessage(msg, abilityValues);
			}
			else
			{
				return msg;
			}
		}

		/// <summary>
		/// Always passes five arguments, with missing ones as 0, e.g. values [12, 3] fill {0}=12,
		/// {1}=3 and {2}..{4}=0; a placeholder beyond {4} makes String.Format throw.
		/// </summary>
		private string GetMessage (string Message, params float[] otherValues)
		{
			return String.Format(Message,
			                     GetOrDefault(otherValues, 0),
			                     GetOrDefault(otherValues, 1),
			                     GetOrDefault(otherValues, 2),
			                     GetOrDefault(otherValues, 3),
			                     GetOrDefault(otherValues, 4));
		}

		/// <summary>
		/// A null array, an empty array or an index past the end all give 0.
		/// </summary>
		private float GetOrDefault(float[] otherValues, int index)
		{
			if (otherValues == null)
				return 0;

			if (otherValues.Length == 0)
				return 0;

			if (index < otherValues.Length)
				return otherValues[index];
			else
				return 0;
		}

		/// <summary>
		/// Non-tower cards always use base level 0. Entity abilities are collected first, then
		/// shooter abilities for the chosen level. Each ability is forge-scaled, and its first and
		/// second values are taken as absolute values against the scaled modifier. Zeros are
		/// dropped, so a zero value shifts every later placeholder position.
		/// </summary>
		public float[] GetAbilityValues (int upLevel)
		{
			if (Category != CardCategories.Tower)
				upLevel = 0;
			AbilitySL ability = null;
			Modifier ent_mod = null;
			List<float> _abilityValues = new List<float>();
			
			if (CardResource.EntitySL != null && CardResource.EntitySL.setting != null && CardResource.EntitySL.setting.abilities != null && CardResource.EntitySL.setting.abilities.Length > 0) {
				// Forge-scaled copy of the current entity modifier, used for every entity ability.
				ent_mod = GetModifier (CardResource.CurrentEntityModifier);
				for(int i = 0; i < CardResource.EntitySL.setting.abilities.Length; i++)
				{
					ability = CardResource.EntitySL.setting.abilities[i];
					if (ability != null)
					{
						// GetAffectedAbility writes into the settings of the ability it receives,
						// which here is built from CloneSettings().
						IAbility changedValuesAbility = GetAffectedAbility(Ability.CreateAbility(ability.settings.CloneSettings()));
						float value1 = Mathf.Abs(changedValuesAbility != null ? changedValuesAbility.GetAbilityFirstValue(ent_mod != null ? ent_mod : null) : 0.0f);
						float value2 = Mathf.Abs(changedValuesAbility != null ? changedValuesAbility.GetAbilitySecondValue(ent_mod != null ? ent_mod : null) : 0.0f);
						if (value1 != 0)
							_abilityValues.Add(value1);
						if (value2 != 0)
							_abilityValues.Add(value2);
					}
				}
			}
			
			if (CardResource.ShooterSL != null && CardResource.ShooterSL.setting != null && CardResource.ShooterSL.setting.abilities != null && CardResource.ShooterSL.setting.abilities.Length > 0) {
				
				SettingSL curShooterSetting;
				// Upgrade entries are zero-based, so level 1 reads upgrades[0].
				if (upLevel > 0 && CardResource.ShooterSL.upgrades != null) {
					curShooterSetting = CardResource.ShooterSL.upgrades [upLevel - 1];
				} else {
					curShooterSetting = CardResource.ShooterSL.setting;
				}
				
				if (curShooterSetting != null && curShooterSetting.modifier != null) {
					ent_mod = curShooterSetting.modifier.GetModifier ();
				}
				// The modifier is copied and forge-scaled before talents are merged, so the talent
				// loop changes only this copy.
				ent_mod = GetModifier (ent_mod.DeepCopy ());
				
				// Talents registered for this entity type and shooter name; each one is applied to
				// the modifier with both EnlargeBy and +=.
				ModifierSL[] shooter_tal = BaseTalent.Instance.GetAllModificationTalentByEntityByName(EntityType, CardResource.ShooterSL.name);
				if (shooter_tal != null && shooter_tal.Length > 0) {
					for(int i = 0; i < shooter_tal.Length; i++)
					{
						Modifier t = shooter_tal[i].GetModifier();
						ent_mod.EnlargeBy (t);
						ent_mod += t;
					}
				}
				
				for(int i = 0; i < curShooterSetting.abilities.Length; i++)
				{
					ability = curShooterSetting.abilities[i];
					if (ability != null)
					{
						IAbility changedValuesAbility = GetAffectedAbility(Ability.CreateAbility(ability.settings.CloneSettings()));
						float value1 = Mathf.Abs(changedValuesAbility != null ? changedValuesAbility.GetAbilityFirstValue(ent_mod != null ? ent_mod : null) : 0.0f);
						float value2 = Mathf.Abs(changedValuesAbility != null ? changedValuesAbility.GetAbilitySecondValue(ent_mod != null ? ent_mod : null) : 0.0f);
						if (value1 != 0)
							_abilityValues.Add(value1);
						if (value2 != 0)
							_abilityValues.Add(value2);
					}
				}
			}
			
			return _abilityValues.ToArray();
		}

		/// <summary>
		/// Follows the same walk as GetAbilityValues, but keeps only abilities whose type has a
		/// forge localization key, grouped under that key. Returns an empty dictionary when the
		/// card's forge settings list no abilities, which requires forgeSettings itself to be set.
		/// Two abilities mapping to the same key would make Add throw.
		/// </summary>
		public Dictionary<string, List<float>> GetForgeAbilities(int upLevel)
		{
			if (Category != CardCategories.Tower)
				upLevel = 0;
			AbilitySL ability = null;
			Modifier ent_mod = null;

			Dictionary<string, List<float>> dict = new Dictionary<string, List<float>>();
			if (CardSL.forgeSettings.abilities == null || CardSL.forgeSettings.abilities.Length == 0)
				return dict;

			if (CardResource.EntitySL != null && CardResource.EntitySL.setting != null && CardResource.EntitySL.setting.abilities != null && CardResource.EntitySL.setting.abilities.Length > 0)
			{
				ent_mod = GetModifier(CardResource.CurrentEntityModifier);
				for (int i = 0; i < CardResource.EntitySL.setting.abilities.Length; i++)
				{
					ability = CardResource.EntitySL.setting.abilities[i];
					if (ability != null)
					{
						string forgeLocKey;
						if (!string.IsNullOrEmpty(forgeLocKey = CardSL.forgeSettings.GetAbilityDiffLocKey(ability.settings.abilityType)))
						{
							List<float> _abilityValues = new List<float>();
							IAbility changedValuesAbility = GetAffectedAbility(Ability.CreateAbility(ability.settings.CloneSettings()));
							float value1 = Mathf.Abs(changedValuesAbility != null ? changedValuesAbility.GetAbilityFirstValue(ent_mod != null ? ent_mod : null) : 0.0f);
							float value2 = Mathf.Abs(changedValuesAbility != null ? changedValuesAbility.GetAbilitySecondValue(ent_mod != null ? ent_mod : null) : 0.0f);
							if (value1 != 0)
								_abilityValues.Add(value1);
							if (value2 != 0)
								_abilityValues.Add(value2);

							dict.Add(forgeLocKey, _abilityValues);
						}
					}
				}
			}

			if (CardResource.ShooterSL != null && CardResource.ShooterSL.setting != null && CardResource.ShooterSL.setting.abilities != null && CardResource.ShooterSL.setting.abilities.Length > 0)
			{
				
				SettingSL curShooterSetting;
				if (upLevel > 0 && CardResource.ShooterSL.upgrades != null)
				{
					curShooterSetting = CardResource.ShooterSL.upgrades[upLevel - 1];
				}
				else
				{
					curShooterSetting = CardResource.ShooterSL.setting;
				}

				if (curShooterSetting != null && curShooterSetting.modifier != null)
				{
					ent_mod = curShooterSetting.modifier.GetModifier();
				}

				ent_mod = GetModifier(ent_mod.DeepCopy());

				ModifierSL[] shooter_tal = BaseTalent.Instance.GetAllModificationTalentByEntityByName(EntityType, CardResource.ShooterSL.name);
				if (shooter_tal != null && shooter_tal.Length > 0)
				{
					for (int i = 0; i < shooter_tal.Length; i++)
					{
						Modifier t = shooter_tal[i].GetModifier();
						ent_mod.EnlargeBy(t);
						ent_mod += t;
					}
				}

				for (int i = 0; i < curShooterSetting.abilities.Length; i++)
				{
					ability = curShooterSetting.abilities[i];
					if (ability != null)
					{
						string forgeLocKey;
						if (!string.IsNullOrEmpty(forgeLocKey = CardSL.forgeSettings.GetAbilityDiffLocKey(ability.settings.abilityType)))
						{
							List<float> _abilityValues = new List<float>();
							IAbility changedValuesAbility = GetAffectedAbility(Ability.CreateAbility(ability.settings.CloneSettings()));
							float value1 = Mathf.Abs(changedValuesAbility != null ? changedValuesAbility.GetAbilityFirstValue(ent_mod != null ? ent_mod : null) : 0.0f);
							float value2 = Mathf.Abs(changedValuesAbility != null ? changedValuesAbility.GetAbilitySecondValue(ent_mod != null ? ent_mod : null) : 0.0f);
							if (value1 != 0)
								_abilityValues.Add(value1);
							if (value2 != 0)
								_abilityValues.Add(value2);

							dict.Add(forgeLocKey, _abilityValues);
						}
					}
				}
			}
			return dict;
		}

		/// <summary>
		/// Scales a value by evolution and fuse bonuses, weighted by distributionPercent, keeping
		/// its sign. Example: in -10, distribution 50, increasePercent 20 (1.2), no flux bonus,
		/// fuse level 3 with fuseIncreasePercent 10 (1.2) gives a combined 1.44, so 10 + 10 * 0.5 *
		/// 0.44 = 12.2, returned as -12.2.
		/// </summary>
		private float CalculateAffectedValue(float inValue, float distributionPercent)
		{
			float value = inValue;

			// A zero distribution means this field does not scale with forging.
			if (distributionPercent == 0.0f)
				return inValue;

			// Negative inputs get -1; zero and positive inputs get 1.
			int valueSign = (((-1 * inValue > 0.0f) ? -1 : 1));

			//Берем положительное значение
			inValue = Mathf.Abs(inValue);

			float bonusesModifiers = 0;
			float distributionFactor = distributionPercent * 0.01f;

			//Считаем + за эволюцию
			float forEvolBonuses = 0.0f;
			forEvolBonuses = EvolutionSetting.increasePercent * 0.01f; //Бонус за евол
			if (forEvolBonuses != 0)
				++forEvolBonuses;


			//Бонус за бонусный эволюшн от флукса
			float fluxBonusPower = TargetCard.EvolBonus * 0.01f;
			forEvolBonuses += fluxBonusPower;

			//Считаем бонус за улучшение по уровням
			float forLevelBonuses = 0.0f;
			// Level 1 adds nothing; each further level adds fuseIncreasePercent, e.g. level 3 at
			// 10 percent gives 0.2 and then 1.2.
			forLevelBonuses = (FuseLevelInt - 1) * CardResource.ForgeParams.fuseIncreasePercent * 0.01f;
			if (forLevelBonuses != 0)
				++forLevelBonuses;

			// With no positive bonus the input comes back unchanged; a zero bonus counts as a
			// neutral factor of 1 in the product.
			if (forEvolBonuses > 0 || forLevelBonuses > 0)
			{
				//Считаем общий бонус
				bonusesModifiers = (forEvolBonuses != 0 ? forEvolBonuses : 1) * (forLevelBonuses != 0 ? forLevelBonuses : 1);
				value = inValue + inValue * distributionFactor * (bonusesModifiers - 1);

				return valueSign * value;
			}

			value = inValue;
			return valueSign * value;
		}
		
		/// <summary>
		/// Null when the card has no forge settings.
		/// </summary>
		public ForgeAbilityPatternSL[] GetForgeAbilitiesDistribution()
		{
			if (CardResource.CardSL.forgeSettings != null)
			{
				return CardResource.CardSL.forgeSettings.abilities;
			}
			return null;
		}

		/// <summary>
		/// Mutates and returns the same ability. For each forge pattern of the ability's type,
		/// every field distribution with a non-zero percent rescales the settings member named by
		/// mod through reflection. It also rescales matching booster modifier fields, starting from
		/// their defaultValue rather than the current value.
		/// </summary>
		public IAbility GetAffectedAbility(IAbility abilityToAffect)
		{
			ForgeAbilityPatternSL[] forgeAbilities = GetForgeAbilitiesDistribution();
			if (forgeAbilities != null && forgeAbilities.Length > 0)
			{
				foreach(ForgeAbilityPatternSL somefab in forgeAbilities)
				{
					if (abilityToAffect.AbilityType == somefab.abilityType)
					{
						foreach(ForgeAbilityDistributePatternSL somefdp in somefab.fieldsDistribution)
						{
							if (somefdp.percent == 0.0f)
								continue;							

							MemberInfo member_info = ReflectionCache.GetMemberInfo (abilityToAffect.settings.GetType (), somefdp.mod);
							if (member_info != null) {
								// The unboxing cast requires the reflected member to be a float.
								float memberValue = (float)(member_info.MemberType == MemberTypes.Field ? ((FieldInfo)member_info).GetValue(abilityToAffect.settings) : ((PropertyInfo)member_info).GetValue(abilityToAffect.settings, null));
								if (member_info.MemberType == MemberTypes.Field) {
									((FieldInfo)member_info).SetValue (abilityToAffect.settings, CalculateAffectedValue (memberValue, somefdp.percent));
								} else {
									((PropertyInfo)member_info).SetValue (abilityToAffect.settings, CalculateAffectedValue (memberValue, somefdp.percent), null);
								}
							}

							if (abilityToAffect.settings.boosterModifier != null) {
								Modifier mod = abilityToAffect.settings.boosterModifier.GetModifier ();
								// The mod name must also be a ModifierFieldTypes name, or
								// Enum.Parse throws.
								ModifierFieldTypes needMetFieldType = (ModifierFieldTypes)(Enum.Parse (typeof(ModifierFieldTypes), somefdp.mod));
								if (mod.HasModifierField (needMetFieldType)) {
									for (int i = 0; i < abilityToAffect.settings.boosterModifier.fields.Length; i++) {
										if (abilityToAffect.settings.boosterModifier.fields [i].modType == needMetFieldType)
											abilityToAffect.settings.boosterModifier.fields [i].modValue = CalculateAffectedValue (abilityToAffect.settings.boosterModifier.fields [i].defaultValue, somefdp.percent);
									}
								}
							}

						}
					}
				}
			}
			return abilityToAffect;
		}
		
		/// <summary>
		/// 0 without forge settings, which makes CalculateAffectedValue return its input unchanged.
		/// </summary>
		public int GetForgeDistribPercentByType(string mod, ModifierFieldTypes type)
		{
			if (CardResource.CardSL.forgeSettings != null)
			{
				return CardResource.CardSL.forgeSettings.GetPercentByType(mod, type);
			}
			return 0;
		}

		/// <summary>
		/// Modifier fields use the "base" distribution entry for their type.
		/// </summary>
		private float GetModifierFieldValue(ModifierField modField)
		{
			return CalculateAffectedValue (modField.modValue, GetForgeDistribPercentByType("base", modField.modType));
		}
		
		/// <summary>
		/// Works on a deep copy so the passed modifier stays untouched; a field whose scaled result
		/// is 0 keeps its original value. The argument must be non-null.
		/// </summary>
		public Modifier GetModifier(Modifier modifier)
		{
			Modifier resultMod = modifier.DeepCopy();
			foreach(ModifierField modField in resultMod.fields.Values)
			{
				float modifiedValue = GetModifierFieldValue(modField);
				if (modifiedValue != 0)
				{
					modField.modValue = modifiedValue;
				}
			}
			return resultMod;
		}

		/// <summary>
		/// Returns 0 without a shooter, without forge settings, or when the chosen modifier lacks
		/// the field; otherwise returns the forge-scaled field. Level 0 uses the current shooter
		/// modifier and higher levels use upgrades[upLevel - 1].
		/// </summary>
		public float GetModifierValue(ModifierFieldTypes type, int upLevel)
		{
			float value = 0.0f;
			if (Category != CardCategories.Tower)
				upLevel = 0;
			
			if (CardResource.ShooterSL != null)
			{
				Modifier mod;
				if (CardResource.ShooterSL.upgrades != null && upLevel > 0)
				{
					mod = CardResource.ShooterSL.upgrades[upLevel - 1].modifier.GetModifier();
				}
				else
				{
					mod = CardResource.CurrentShooterModifier;
				}
				
				if (CardResource.CardSL.forgeSettings != null && mod.HasModifierField(type))
				{
					value = CalculateAffectedValue(mod.GetFieldByType(type).modValue, GetForgeDistribPercentByType("base", type));
				}
			}
			return value;
		}

		/// <summary>
		/// base * priceFuseMod * ((level - 1) * priceFuseLevelMod + 1), plus addFusePrice for each
		/// card after the first, then talents, rounded up. Example: base 10, mod 2, level 3,
		/// levelMod 0.5 gives 40; three cards with addFusePrice 5 gives 50.
		/// </summary>
		public int GetFusePrice(int cardCount)
		{
			float price = ForgeParams.baseFusePrice * RaritySetting.priceFuseMod * ((FuseLevelInt - 1) * RaritySetting.priceFuseLevelMod + 1);
			if (cardCount > 1)
			{
				price += (cardCount - 1) * RaritySetting.addFusePrice;
			}
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseFuseCost);
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseFuseAndEvolveCost);
			return Mathf.CeilToInt(price);
		}

		/// <summary>
		/// Uses the price of the card's current evolution setting, scaled by rarity, then both
		/// evolve talents, rounded up.
		/// </summary>
		public int GetEvolPrice()
		{
			float price = EvolutionSetting.baseEvolPrice * RaritySetting.priceEvolMod;
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseEvolveCost);
			price = BaseTalent.Instance.ModFloatType(price, TalentsNameTypes.DecreaseFuseAndEvolveCost, 1);
			return Mathf.CeilToInt(price);
		}

		/// <summary>
		/// Falls back to a neutral 1 when the card has no forge settings.
		/// </summary>
		public float GetFuseModPercent()
		{
			if (CardSL != null && CardSL.forgeSettings != null)
			{
				return CardSL.forgeSettings.fuseMod;
			}
			return 1.0f;
		}

		/// <summary>
		/// Tower and Magic cards of non-Normal rarity give the level, in full form the localized
		/// #LEVEL text plus "level/limit", with the "/limit" omitted at the limit. Enchant cards
		/// give their power relative to Normal rarity, e.g. pwr 30 with fuseMod 1 against Normal
		/// pwr 10 gives "x3". Anything else gives an empty string.
		/// </summary>
		public string GetFuseLevelString(bool full)
		{
			if (Rarity != CardRarity.Normal)
			{
				if (Category == CardCategories.Magic || Category == CardCategories.Tower)
				{
					if (FuseLevelInt >= CardResource.RaritySetting.levelLimit)
						return full ? Localization.instance.Get("#LEVEL") + " " + FuseLevelInt : FuseLevelInt.ToString();
					else
						return full ? Localization.instance.Get("#LEVEL") + " " + FuseLevelInt + "/" + CardResource.RaritySetting.levelLimit : FuseLevelInt.ToString();
				}
			}

			if (Category == CardCategories.Enchant)
			{
				return string.Format("x{0}", CardResource.RaritySetting.pwr * CardResource.CardSL.forgeSettings.fuseMod / CardResource.ForgeParams.GetSettingsByRarity(CardRarity.Normal).pwr);
			}

			return string.Empty;
		}

		/// <summary>
		/// Same as GetLevelByAddFusePower but clamped to the rarity's levelLimit.
		/// </summary>
		public float GetForecastFuseLevel(float power)
		{
			float fuseLevel = GetLevelByAddFusePower(power);
			return (fuseLevel > CardResource.RaritySetting.levelLimit) ? CardResource.RaritySetting.levelLimit : fuseLevel;
		}

		/// <summary>
		/// Spends power on whole levels while it covers the capacity of the current level, then
		/// adds the remainder as a fraction of the next capacity. Example: from 2.0 with capacities
		/// 10 then 15, power 20 gives 3.0 with 10 left, then 3 + 10/15, rounded to 3.67. The loop
		/// ends only when capacities are positive.
		/// </summary>
		public float GetLevelByAddFusePower(float power)
		{
			float level = TargetCard.FuseLevel;
			bool isTheEnd = false;
			
			while (!isTheEnd)
			{
				float capacity = GetCapacityByFuseLevel(Mathf.FloorToInt(level));
				if (power >= capacity)
				{
					level += 1.0f;
					power -= capacity;
				}
				else
				{
					level += power / capacity;
					isTheEnd = true;
				}
			}
			return (float)Math.Round(level, 2);
		}
		
		/// <summary>
		/// rarity capacity * evolution capacityMod * ((level - 1) * capacityFuseLevelMod + 1), e.g.
		/// 10 * 1 * (2 * 0.5 + 1) = 20 at level 3; Normal rarity always uses 1.
		/// </summary>
		public float GetCapacityByFuseLevel(int fLevel)
		{
			if (Rarity != CardRarity.Normal)
				return CardResource.RaritySetting.capacity * EvolutionSetting.capacityMod * ((fLevel - 1) * CardResource.RaritySetting.capacityFuseLevelMod + 1.0f);
			else
				return 1.0f;
		}

		/// <summary>
		/// The Health modifier field serves as damage; Tower and Magic each apply their own
		/// all-stat talent.
		/// </summary>
		private float GetDamage(int upLevel)
		{
			float damage = Mathf.Abs(GetModifierValue(ModifierFieldTypes.Health, upLevel));
			if (Category == CardCategories.Tower)
				damage = BaseTalent.Instance.ModFloatType(damage, TalentsNameTypes.IncreaseAllTowerStat, ModifierFieldTypes.Health);
			else if (Category == CardCategories.Magic)
				damage = BaseTalent.Instance.ModFloatType(damage, TalentsNameTypes.IncreaseAllMagicStat, ModifierFieldTypes.Health);
			return damage;
		}

		private float GetFireRate(int upLevel)
		{
			float fireRate = Mathf.Abs(GetModifierValue(ModifierFieldTypes.FireRate, upLevel));
			if (Category == CardCategories.Tower)
				fireRate = BaseTalent.Instance.ModFloatType(fireRate, TalentsNameTypes.IncreaseAllTowerStat, ModifierFieldTypes.FireRate);
			return fireRate;
		}

		/// <summary>
		/// When the modifier has no range, a shooter's MagicSplash radius is used instead.
		/// </summary>
		private float GetFireRange(int upLevel)
		{
			float fireRange = Mathf.Abs(GetModifierValue(ModifierFieldTypes.FireRange, upLevel));
			if (fireRange == 0.0f && CardResource.ShooterSL != null)
			{
				AbilitySL magicSplash = CardResource.ShooterSL.setting.GetAbilityByType(AbilityTypes.MagicSplash);
				if (magicSplash != null) 
				{
					fireRange = magicSplash.settings.radius;
				}
			}
			return fireRange;
		}

		/// <summary>
		/// Only Magic cards with a Cooldown field have a cooldown; it is taken as an absolute value
		/// and reduced by the cooldown talent.
		/// </summary>
		private float GetCooldown()
		{
			if (Category == CardCategories.Magic && CardResource.CurrentEntityModifier != null && CardResource.CurrentEntityModifier.HasModifierField(ModifierFieldTypes.Cooldown))
			{
				float cooldown = Mathf.Abs(CardResource.CurrentEntityModifier.GetFieldByType(ModifierFieldTypes.Cooldown).modValue);
				float resultCooldown = BaseTalent.Instance.ModFloatType(cooldown, TalentsNameTypes.DecreaseMagicCooldown);
				return resultCooldown;
			}
			return 0.0f;
		}
		
		/// <summary>
		/// Tower purchase price from the entity modifier's Gold field, adjusted by the tower price
		/// talent; 0 for other cards.
		/// </summary>
		private float GetPrimePrice()
		{
			if (Category == CardCategories.Tower && CardResource.CurrentEntityModifier != null && CardResource.CurrentEntityModifier.HasModifierField(ModifierFieldTypes.Gold))
			{
				float primePrice = Mathf.Abs(CardResource.CurrentEntityModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
				primePrice = BaseTalent.Instance.ModFloatType(primePrice, TalentsNameTypes.DecreaseTowerPrice);
				return primePrice;
			}
			return 0.0f;
		}

		/// <summary>
		/// Level 0 is the purchase price; higher levels read the gold value of upgrades[upLevel -
		/// 1] without any talent adjustment.
		/// </summary>
		private float GetUpgradePrice(int upLevel)
		{
			if (upLevel == 0)
			{
				return GetPrimePrice();
			}
			else
			{
				if (Category == CardCategories.Tower && CardResource.ShooterSL != null && CardResource.ShooterSL.upgrades != null)
				{
					return Mathf.Abs(CardResource.ShooterSL.upgrades[upLevel - 1].modifier.GetValueByType(ModifierFieldTypes.Gold));
				}
			}
			return 0.0f;
		}
	}
}
