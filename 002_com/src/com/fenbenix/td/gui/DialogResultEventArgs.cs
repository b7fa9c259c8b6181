/*
 * Carries a dialog's boolean result, its Card and its DialogStates value to event handlers; all
 * three are set once in the constructor.
 */
using System;
using com.fenbenix.td.model;

namespace com.fenbenix.td.gui
{
    public class DialogResultEventArgs: EventArgs
    {
        public DialogResultEventArgs(bool result, Card card, DialogStates state)
        {
            Result = result;
            Card = card;
            State = state;
        }

        public bool Result { get; private set; }
        public com.fenbenix.td.model.Card Card { get; private set; }
        public DialogStates State { get; private set; }
    }
}
