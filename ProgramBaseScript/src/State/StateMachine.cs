/*
 * Keeps a list of states and a current-state field, and nothing shown here sets that field.
 */
using System.Collections.Generic;

namespace State
{
    public class StateMachine
    {
        public IState currentState;

        public List<IState> states;
        public StateMachine ()
        {
            states = new List<IState>();
        }

        public void AddState(IState state)
        {
            // The same state can be added twice.
            states.Add(state);
        }
    }
}
