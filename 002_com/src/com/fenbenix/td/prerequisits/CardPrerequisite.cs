/*
 * Condition on a player profile that checks whether a card key is in the deck or anywhere in the
 * current collection.
 */
using System;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.prerequisits
{
    public class CardPrerequisite : BasePrerequisite
    {
        public CardPrerequisite()
        {

        }

        #region Properties

        public Cards Key
        {
            get;
            set;
        }

        public Boolean InDeck
        {
            get;
            set;
        }

        #endregion

        public override Boolean Confirm(Object args)
        {
            // Any argument that is not a Profile fails the check.
            Profile p = args as Profile;
            if (p == null) return false;

            if (InDeck)
            {
                return p.InDeck(Key);
            }
            else
            {
                // Outside deck mode, one collection value whose key matches is enough.
                return p.CurrentCollection.Values.Any(c => c.Key == Key);
            }
        }
    }
}
