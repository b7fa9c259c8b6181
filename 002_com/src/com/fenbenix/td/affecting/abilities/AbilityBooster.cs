/*
 * Lets a tower boost the field tiles around it. Start sizes a trigger collider from the shooter's
 * FireRange or the settings radius. Each tile entering the collider is recorded, subscribed to and
 * boosted with a modifier built from the booster settings. Tiles report boost changes through
 * onBoostEvent, and the handler re-applies this tower's boost when a tile says it is not boosted
 * by it. Upgrading the tower rebuilds the modifier, boosts every tile again and resizes the
 * collider, while Deactivate unboosts and unsubscribes every tile.
 */
namespace com.fenbenix.td.affecting.abilities
{
    using UnityEngine;
    using com.fenbenix.td.core;
    using com.fenbenix.td.affecting.modifiers;
    using System.Collections.Generic;
    using com.fenbenix.td.affecting.abilities;
    using com.fenbenix.td.gui;
    using System;
    using com.fenbenix.td.map;

    /// <summary>
    /// <c>AbilityBooster</c> class describes booster ability that
    /// can boost some parameteres (the only health supports currently)
    /// of the holder tower and its neighbour towers
    /// </summary>
    public class AbilityBooster : Ability
    {
        /// <summary>
        /// Tiles inside the collider; each one listed here stays subscribed to onBoostEvent until
        /// UnapplyBooster removes the handler.
        /// </summary>
        private List<FieldTileEntity> _tilesInRange;
        private BaseTowerEntity _parentTower = null;
        private AbilitySettingsSL _boosterSettings;
        private Modifier _boosterModifier;

        public AbilityBooster() { }

        public AbilityBooster(AbilitySettingsSL settings)
            : base(settings)
        {
            if (null == _tilesInRange)
            {
                _tilesInRange = new List<FieldTileEntity>();
            }
            else
            {
                _tilesInRange.Clear();
                _tilesInRange.TrimExcess();
            }
        }

        public override void Reset()
        {
            base.Reset();
            if (null == _tilesInRange)
            {
                _tilesInRange = new List<FieldTileEntity>();
            }
            else
            {
                _tilesInRange.Clear();
                _tilesInRange.TrimExcess();
            }
        }

        public override void Start()
        {
            base.Start();
            _tilesInRange.Clear();
            // Moves the affect's object to the towers layer before the collider is set up.
            parentComponent.parentAffect.info.gameObject.layer = LayerMask.NameToLayer(Constants.TOWERS_LAYER);

            _parentTower = parentComponent.parentAffect.Destination as BaseTowerEntity;

            // Settings and the modifier derived from them are held in fields, so the upgrade
            // handler can replace both.
            _boosterSettings = settings;
            _boosterModifier = _boosterSettings.boosterModifier.GetModifier();            
            float radius = _boosterSettings.radius;
            // A FireRange field on the shooter's current modifier overrides the settings radius;
            // for example, a FireRange of 3 replaces any settings radius.
            if (_parentTower.shooter.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
            {
                radius = _parentTower.shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
            }

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                /// init inner collider or if buff isn't targeted - init global collider
                if (parentComponent.parentAffect.info.gameObject && radius > 0)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(radius, this);
                }
            }

            GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
        }

        public void OnTriggerEnter(Collider collider)
        {
            FieldTileEntity tileInRange = collider.transform.GetComponent<FieldTileEntity>();

            // A tile is subscribed and boosted only on its first enter, so repeated enters add no
            // second handler.
            if (null != tileInRange && !_tilesInRange.Contains(tileInRange))
            {
                _tilesInRange.Add(tileInRange);
                tileInRange.onBoostEvent += OnBoostTileHandler;
                ApplyOnTile(tileInRange);
            }
        }

        public override void Deactivate()
        {
            if (null != _tilesInRange)
            {
                for (int i = 0; i < _tilesInRange.Count; i++)
                {
                    // Each tile is unboosted and unsubscribed before the list is cleared.
                    UnapplyBooster(_tilesInRange[i]);
                }
                _tilesInRange.Clear();
            }
            // Stops the upgrade notifications that Start subscribed.
            GameManager.Instance.onPlayStateChanged -= GamePlayStateHasChanged;
            base.Deactivate();
        }

        private void GamePlayStateHasChanged(object state, System.EventArgs e)
        {
            if (GamePlayStates.UpgradeTower == (GamePlayStates)state)
            {
                UpgradeTowerEventArgs args = e as UpgradeTowerEventArgs;
                if (null != args && null != args.UpgradedTower && null != args.UpgradedTower)
                {
                    if (_parentTower == args.UpgradedTower)
                    {
                        // After an upgrade, settings come from the tower shooter's Booster ability
                        // rather than this instance's settings field. Tiles already in range are
                        // then boosted again with the new modifier.
                        _boosterSettings = _parentTower.shooter.abilityComponent.GetAbilityWithType(AbilityTypes.Booster).settings;
                        _boosterModifier = _boosterSettings.boosterModifier.GetModifier();
                        if (null != _tilesInRange)
                        {
                            for (int i = 0; i < _tilesInRange.Count; i++)
                            {
                                ApplyOnTile(_tilesInRange[i]);
                            }
                        }

                        float radius = _boosterSettings.radius;
                        if (_parentTower.shooter.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
                        {
                            radius = _parentTower.shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
                        }
                        
                        if (null != parentComponent && null != parentComponent.parentAffect && radius > 0)
                        {
                            // Unlike Start, the existing collider is resized rather than
                            // initialized.
                            parentComponent.parentAffect.UpdateColliderWithRadius(radius);
                        }
                    }
                }
            }
        }

        private void OnBoostTileHandler(object sender, System.EventArgs e)
        {
            BoostedEventArgs args = e as BoostedEventArgs;
            // Boosts the tile again only when the event says it is not boosted and names another
            // tower as owner.
            if (null != args && !args.boosted && args.boosterOwner != _parentTower)
            {
                (sender as FieldTileEntity).BoostBy(_parentTower, _boosterModifier);
            }
        }

        private void ApplyOnTile(FieldTileEntity tile)
        {
            // Tiles not tracked in _tilesInRange are left alone.
            if (null != tile && _tilesInRange.Contains(tile))
            {
                tile.BoostBy(_parentTower, _boosterModifier);
            }
        }

        private void UnapplyBooster(FieldTileEntity tile)
        {
            if (null != tile)
            {
                tile.UnboostBy(_parentTower);
                tile.onBoostEvent -= OnBoostTileHandler;
            }
        }

        public override float GetAbilityFirstValue(Modifier modifier)
        {
            // Shows the Health value of a modifier built fresh from the booster settings.
            return settings.boosterModifier.GetModifier().GetFieldByType(ModifierFieldTypes.Health).modValue;
        }
    }
}
