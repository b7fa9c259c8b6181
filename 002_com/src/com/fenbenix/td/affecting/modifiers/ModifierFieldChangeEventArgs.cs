/*
 * Event data for a modifier field change, carrying the changed field and, optionally, the entity
 * that applied it.
 */
using System;

namespace com.fenbenix.td.affecting.modifiers {
	public class ModifierFieldChangeEventArgs : EventArgs {

		public ModifierField field;
        public GameEntity applierEntity;

        public ModifierFieldChangeEventArgs(ModifierField changedField) {
			this.field = changedField;
		}

        /// <summary>
        /// applierEntity stays null when the one-argument constructor is used.
        /// </summary>
        public ModifierFieldChangeEventArgs(ModifierField changedField, GameEntity initiatorEntity)
        {
            this.field = changedField;
            this.applierEntity = initiatorEntity; 
        }

	}//end of ModifierFieldChangeEventArgs
	
}//end of namespace
