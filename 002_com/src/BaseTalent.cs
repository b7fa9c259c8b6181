/*
 * Applies player talents to game values. It keeps a record of the level at which each talent was
 * last applied. When it binds to a profile, and on each later level change of the tower-wide or
 * magic-wide stat talents, it scales the damage-over-time abilities of matching card resources up
 * or down by a percentage of a saved base value. The query methods read the current profile
 * through ProfileManager. They return the modifiers and abilities of talents above level 0, or
 * fold those talents' percentages or flat values into a float passed in. BindToProfileTalents must
 * run before any level change is handled, because the handler and the apply pass both index the
 * level record it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.resource;

public class BaseTalent
{

    /// <summary>
    /// Lazily created shared instance; the constructor is protected, so code outside subclasses
    /// reaches the object through Instance.
    /// </summary>
    private static BaseTalent _instance;
    /// <summary>
    /// Entries start at 0, so a talent already above level 0 at binding counts as changed and is
    /// applied once during the first pass.
    /// </summary>
    private Dictionary<string, int> lastTalentLevels;//talent key - lvl

    protected BaseTalent() { }

    public static BaseTalent Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BaseTalent();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Only the first call builds the level record, from this profile's talent keys. Every call
    /// subscribes the handler to the profile's talents again, then runs a full apply pass over all
    /// talents.
    /// </summary>
    public void BindToProfileTalents(Profile profile)
    {
        if (lastTalentLevels == null)
        {
            lastTalentLevels = new Dictionary<string, int>(profile.Talents.Count);
            foreach (var talent in profile.Talents.Values)
            {
                lastTalentLevels.Add(talent.Key, 0);
                talent.PropertiesChanged += new com.fenbenix.objectmodel.PropertiesChangedEventHandler(Talent_PropertiesChanged);
            }
        }
        else
        {
            foreach (var talent in profile.Talents.Values)
            {
                talent.PropertiesChanged += new com.fenbenix.objectmodel.PropertiesChangedEventHandler(Talent_PropertiesChanged);
            }
        }

        ApplayTalents(profile);
    }
    
    /// <summary>
    /// Reacts only to level changes of the two stat-wide talent types. Comparing against the record
    /// means a repeated notification carrying the same level does not apply the bonus a second
    /// time.
    /// </summary>
    private void Talent_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
    {
        if (e.Contains("Level"))
        {
            Talent tl = sender as Talent;
            if (tl.TalentSL.type == TalentsNameTypes.IncreaseAllTowerStat || tl.TalentSL.type == TalentsNameTypes.IncreaseAllMagicStat)
            {
                if (lastTalentLevels[tl.Key] != tl.Level)
                {
                    ApplayTalent(tl, true);
                    lastTalentLevels[tl.Key] = tl.Level;
                }
            }
        }
    }

    /// <summary>
    /// Talents whose level moved since the last record are applied with changed set, and the new
    /// level is recorded. The rest still go through ApplayTalent with changed false, which can save
    /// the base snapshot but leaves healthReal as it is.
    /// </summary>
    private void ApplayTalents(Profile profile)
    {
        foreach (KeyValuePair<string, Talent> pair in profile.Talents)
        {
            if (lastTalentLevels[pair.Key] != pair.Value.Level)
            {
                ApplayTalent(pair.Value, true);
                lastTalentLevels[pair.Key] = pair.Value.Level;
            }
            else
            {
                ApplayTalent(pair.Value, false);
            }
        }
    }

    /// <summary>
    /// Walks every card resource and looks at each non-null ability of shooters that have
    /// abilities. A damage-over-time ability on a Tower card is matched with IncreaseAllTowerStat,
    /// and one on a Magic card with IncreaseAllMagicStat. The percentage is the sum of healthReal
    /// over the talent's first description's talentAbilities.
    /// </summary>
    private void ApplayTalent(Talent talent, bool changed)
    {
        foreach (var pair in ResourceManager.Instance.CardResources)
        {
            AbilitySL ability = null;

            CardResource recource = pair.Value;

            if (recource.ShooterSL != null && recource.ShooterSL.setting != null && recource.ShooterSL.setting.abilities != null &&
                recource.ShooterSL.setting.abilities.Length > 0)//только у тех что имеют атаку, чтоб не ловить нуллы
            {
                SettingSL setting = recource.ShooterSL.setting;

                for (int i = 0; i < setting.abilities.Length; i++)
                {
                    ability = setting.abilities[i];

                    if (ability != null)
                    {
                        if (recource.CardSL.category == CardCategories.Tower && ability.settings.abilityType == AbilityTypes.Dot && talent.TalentSL.type == TalentsNameTypes.IncreaseAllTowerStat)
                        {
                            AbilitySL[] ar = talent.TalentSL.description[0].talentAbilities;
                            float modValue = 0f;

                            if (ar != null && ar.Length > 0)
                            {
                                // Level 1 adds and any other level subtracts the same amount,
                                // computed from the saved base rather than the current value, so
                                // an add followed by a subtract returns to the base. Example: base
                                // 40 and percentages summing to 25 give 40 + 40/100*25 = 50 at
                                // level 1, and a later level change gives 50 - 10 = 40.
                                if (talent.Level == 1)
                                {
                                    for (int j = 0; j < ar.Length; j++)
                                    {
                                        modValue += ar[j].settings.healthReal;
                                    }
                                    // The base is saved once per shooter in defaultAbilities[0],
                                    // taken from the ability being handled when nothing is saved
                                    // yet. Later abilities of the same shooter reuse that one
                                    // base.
                                    if (recource.ShooterSL.setting.defaultAbilities == null)
                                    {
                                        recource.ShooterSL.setting.defaultAbilities = new AbilitySL[1];
                                        recource.ShooterSL.setting.defaultAbilities[0] = new AbilitySL();
                                        recource.ShooterSL.setting.defaultAbilities[0].settings.healthReal = recource.ShooterSL.setting.abilities[i].settings.healthReal;

                                    }
                                    if (changed)
                                        ability.settings.healthReal += (recource.ShooterSL.setting.defaultAbilities[0].settings.healthReal / 100) * modValue;
                                }
                                else
                                {
                                    for (int j = 0; j < ar.Length; j++)
                                    {
                                        modValue += ar[j].settings.healthReal;
                                    }
                                    if (recource.ShooterSL.setting.defaultAbilities == null)
                                    {
                                        recource.ShooterSL.setting.defaultAbilities = new AbilitySL[1];
                                        recource.ShooterSL.setting.defaultAbilities[0] = new AbilitySL();
                                        recource.ShooterSL.setting.defaultAbilities[0].settings.healthReal = recource.ShooterSL.setting.abilities[i].settings.healthReal;

                                    }
                                    if (changed)
                                        ability.settings.healthReal -= (recource.ShooterSL.setting.defaultAbilities[0].settings.healthReal / 100) * modValue;
                                }
                            }
                        }
                        // Same steps as the tower branch, for Magic cards and the magic-wide
                        // talent.
                        if (recource.CardSL.category == CardCategories.Magic && ability.settings.abilityType == AbilityTypes.Dot && talent.TalentSL.type == TalentsNameTypes.IncreaseAllMagicStat)
                        {
                            AbilitySL[] ar = talent.TalentSL.description[0].talentAbilities;
                            float modValue = 0f;

                            if (ar != null && ar.Length > 0)
                            {
                                if (talent.Level == 1)
                                {
                                    for (int j = 0; j < ar.Length; j++)
                                    {
                                        modValue += ar[j].settings.healthReal;
                                    }
                                    if (recource.ShooterSL.setting.defaultAbilities == null)
                                    {
                                        recource.ShooterSL.setting.defaultAbilities = new AbilitySL[1];
                                        recource.ShooterSL.setting.defaultAbilities[0] = new AbilitySL();
                                        recource.ShooterSL.setting.defaultAbilities[0].settings.healthReal = recource.ShooterSL.setting.abilities[i].settings.healthReal;

                                    }
                                    if (changed)
                                        ability.settings.healthReal += (recource.ShooterSL.setting.defaultAbilities[0].settings.healthReal / 100) * modValue;
                                }
                                else
                                {
                                    for (int j = 0; j < ar.Length; j++)
                                    {
                                        modValue += ar[j].settings.healthReal;
                                    }
                                    if (recource.ShooterSL.setting.defaultAbilities == null)
                                    {
                                        recource.ShooterSL.setting.defaultAbilities = new AbilitySL[1];
                                        recource.ShooterSL.setting.defaultAbilities[0] = new AbilitySL();
                                        recource.ShooterSL.setting.defaultAbilities[0].settings.healthReal = recource.ShooterSL.setting.abilities[i].settings.healthReal;

                                    }
                                    if (changed)
                                        ability.settings.healthReal -= (recource.ShooterSL.setting.defaultAbilities[0].settings.healthReal / 100) * modValue;
                                }
                            }
                        }
                    }
                }
            }
        }
    }



    /// <summary>
    /// Returns the first modifier field of description[num] for the first talent of this type above
    /// level 0, in dictionary enumeration order. Returns null when no talent qualifies.
    /// </summary>
    public ModifierField GetStaticModField(TalentsNameTypes staticTalentType, int num = 0)
    {
        return (from t in ProfileManager.Instance.Profile.Talents.Values
                where t.TalentSL.type == staticTalentType && t.Level > 0
                select t.TalentSL.description[num].modifier.fields[0]).FirstOrDefault();
    }

    /// <summary>
    /// Collects description[0].modifier from every talent of this type above level 0; the array is
    /// empty when none qualifies.
    /// </summary>
    public ModifierSL[] GetMultiTalentsModifirrSL(TalentsNameTypes staticTalentType)
    {
        return (from t in ProfileManager.Instance.Profile.Talents.Values
                where t.TalentSL.type == staticTalentType && t.Level > 0
                select t.TalentSL.description[0].modifier).ToArray();
    }

    /// <summary>
    /// Works like GetStaticModField but returns the whole modifier of description[num] instead of
    /// its first field.
    /// </summary>
    public ModifierSL GetTalentModifierSL(TalentsNameTypes staticTalentType, int num = 0)
    {
        return (from t in ProfileManager.Instance.Profile.Talents.Values
                where t.TalentSL.type == staticTalentType && t.Level > 0
                select t.TalentSL.description[num].modifier).FirstOrDefault();
    }

    public ModifierSL[] getAllModificationTalentByEntity(GameEntity ge)
    {
        return null;
    }

    /// <summary>
    /// Flattens the modifiers of all descriptions of every talent above level 0 whose
    /// gameEntityTypes lists entityType.
    /// </summary>
    public ModifierSL[] GetAllModificationTalentByEntityByName(string entityType, string entityName)
    {
        return (from t in ProfileManager.Instance.Profile.Talents.Values
                where t.Level > 0 && t.TalentSL.gameEntityTypes != null && t.TalentSL.gameEntityTypes.Contains(entityType)
                from desc in t.TalentSL.description
                select desc.modifier).ToArray();
    }

    /// <summary>
    /// Takes talentAbilities[0] from every description of each talent of this type above level 0.
    /// </summary>
    public AbilitySL[] GetAllModificationTalentByAbility(TalentsNameTypes talentType)
    {
        return (from t in ProfileManager.Instance.Profile.Talents.Values
                where t.Level > 0 && t.TalentSL.type == talentType
                from desc in t.TalentSL.description
                select desc.talentAbilities[0]).ToArray();
    }

    /// <summary>
    /// Each talent of the given type above level 0 is applied in turn to the running value, so
    /// several talents compound: 200 with two 10 percent reductions gives 180, then 162. Types not
    /// listed in the branches below leave param unchanged.
    /// </summary>
    public float ModFloatType(float param, TalentsNameTypes staticTalentType, int num = 0)
    {
        foreach (Talent t in ProfileManager.Instance.Profile.Talents.Values)
        {
            if (t.TalentSL.type == staticTalentType && t.Level > 0)
            {
                // These two types read description[num], while the next group always reads
                // description[0]. Example: 200 with modValue 15 gives 200 - 30 = 170.
                if (staticTalentType == TalentsNameTypes.DecreaseCardAndTowerSellPenalty || staticTalentType == TalentsNameTypes.DecreaseFuseAndEvolveCost)
                {
                    param -= param / 100 * t.TalentSL.description[num].modifier.fields[0].modValue;
                }
                else if (staticTalentType == TalentsNameTypes.DecreaseTowerSoldPenalty || staticTalentType == TalentsNameTypes.DecreaseFuseCost || staticTalentType == TalentsNameTypes.DecreaseEvolveCost || staticTalentType == TalentsNameTypes.DecreaseCardSellPenalty)
                {
                    param -= param / 100 * t.TalentSL.description[0].modifier.fields[0].modValue;
                }
                else if (staticTalentType == TalentsNameTypes.IncreaseExpBonus || staticTalentType == TalentsNameTypes.IncreaseSilverBonus || staticTalentType == TalentsNameTypes.DecreaseMagicCooldown || staticTalentType == TalentsNameTypes.DecreaseTowerPrice)
                {
                    // This group raises param by the percentage, for example 80 with modValue 25
                    // gives 100.
                    param += param / 100 * t.TalentSL.description[0].modifier.fields[0].modValue;
                }
                else if (staticTalentType == TalentsNameTypes.ChangeCardLimit)//прибавка
                {
                    // Flat addition rather than a percentage: 5 with modValue 2 gives 7.
                    param += t.TalentSL.description[0].modifier.fields[0].modValue;
                }
                else if (staticTalentType == TalentsNameTypes.IncreaseNextWaveBonusMoney || staticTalentType == TalentsNameTypes.IncreaseNextWaveBonusAndPrimeSpeed)
                {
                    // A real-value field replaces param outright, so with several such talents the
                    // last one enumerated wins. A percent field adds to param, and any other value
                    // type leaves it unchanged.
                    if (t.TalentSL.description[num].modifier.fields[0].valueType.type == ModifierValueTypes.isRealValue)
                    {
                        param = t.TalentSL.description[num].modifier.fields[0].modValue;
                    }
                    else if (t.TalentSL.description[num].modifier.fields[0].valueType.type == ModifierValueTypes.isPercent)
                    {
                        param += param / 100 * t.TalentSL.description[num].modifier.fields[0].modValue;
                    }
                }
            }
        }
        return param;
    }

    /// <summary>
    /// For the stat-wide talents, raises param by the percentage in the first modifier field when
    /// its modType equals mft. Example: 50 with modValue 20 gives 60.
    /// </summary>
    public float ModFloatType(float param, TalentsNameTypes staticTalentType, ModifierFieldTypes mft)
    {
        foreach (Talent t in ProfileManager.Instance.Profile.Talents.Values)
        {
            if (t.Level > 0 && t.TalentSL.type == staticTalentType)
            {
                if (staticTalentType == TalentsNameTypes.IncreaseAllTowerStat || staticTalentType == TalentsNameTypes.IncreaseAllMagicStat)
                {
                    if (t.TalentSL.description[0].modifier.fields[0].modType == mft)//индекс 0 так как НЕТ талантов с несколькими зафектами за раз
                    {
                        param += param / 100 * t.TalentSL.description[0].modifier.fields[0].modValue;

                    }
                }
            }
        }
        return param;
    }

    /// <summary>
    /// Works like the overload above but matches the abilityType of talentAbilities[0] and uses its
    /// healthReal as the percentage. Example: 30 with 10 gives 33.
    /// </summary>
    public float AbilityFloatType(float param, TalentsNameTypes staticTalentType, AbilityTypes at)
    {
        foreach (Talent t in ProfileManager.Instance.Profile.Talents.Values)
        {
            if (t.Level > 0 && t.TalentSL.type == staticTalentType)
            {
                if (staticTalentType == TalentsNameTypes.IncreaseAllTowerStat || staticTalentType == TalentsNameTypes.IncreaseAllMagicStat)
                {
                    if (t.TalentSL.description[0].talentAbilities[0].settings.abilityType == at)//индекс 0 так как НЕТ талантов с несколькими зафектами за раз
                    {
                        param += param / 100 * t.TalentSL.description[0].talentAbilities[0].settings.healthReal;

                    }
                }
            }
        }
        return param;
    }
}
