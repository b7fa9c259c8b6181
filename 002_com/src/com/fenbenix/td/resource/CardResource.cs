/*
 * Bundles a card's settings with its shop setting and its entity and shooter entities. From these
 * it derives the current modifiers, and it takes the forge and rarity settings that
 * ResourceManager supplies for the card's category.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.resource
{
    public class CardResource
    {
        public CardResource(CardSL cardSL, ShopCardSettingSL shopSL, GameEntitySL entitySL, GameEntitySL shooterSL)
        {
            CardSL = cardSL;
            ShopSL = shopSL;
            EntitySL = entitySL;
            // Enchant cards get no entity modifier. For other cards, a modifier is built only when
            // the entity, its setting and its modifier are all present; otherwise the property
            // stays null.
            if (CardSL.category != CardCategories.Enchant && EntitySL != null && EntitySL.setting != null && EntitySL.setting.modifier != null)
            {
                CurrentEntityModifier = EntitySL.setting.modifier.GetModifier();
            }
            ShooterSL = shooterSL;
            if (ShooterSL != null && ShooterSL.setting != null && ShooterSL.setting.modifier != null)
            {
                CurrentShooterModifier = ShooterSL.setting.modifier.GetModifier();
            }

            // This reads the global ResourceManager instance, so that instance must be available
            // during construction. A null result here also leaves RaritySetting null.
            ForgeParams = ResourceManager.Instance.Cards.GetForgeParams(cardSL.category);
            if (ForgeParams != null)
            {
                RaritySetting = ForgeParams.GetSettingsByRarity(cardSL.rarity);
            } 
        }

        

        public CardSL CardSL { get; private set; }

        public ForgeParamsSL ForgeParams { get; private set; }

        public RaritySL RaritySetting { get; private set; }

        public GameEntitySL ShooterSL { get; private set; }

        public ShopCardSettingSL ShopSL { get; private set; }

        public GameEntitySL EntitySL { get; private set; }

        public Modifier CurrentEntityModifier { get; set; }

        public Modifier CurrentShooterModifier { get; set; }
    }
}
