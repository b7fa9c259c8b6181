using com.fenbenix.td.affecting.abilities;

namespace com.fenbenix.td.logic
{
    /// <summary>
    /// One candidate of a random wave: the creep, with an ability or an included (escort) creep,
    /// or neither.
    /// </summary>
    public class RollEntity
    {
        public GameEntitySL creep;
        public AbilitySL ability;
        public GameEntitySL included_creep;

        public RollEntity(GameEntitySL creep, AbilitySL ability, GameEntitySL included_creep)
        {
            this.creep = creep;
            this.ability = ability;
            this.included_creep = included_creep;
        }
    }
}
