/*
 * Contract for a state that runs its own code when it is entered.
 */
using UnityEngine;

namespace State
{
    public interface IState
    {
        void OnStateEnter();
    }
}
