/*
 * Keeps one UIState per application state, each registered with the StateMachine and exposed as a
 * property for callers to pass to ToState. ToState sets the current state before calling
 * OnStateEnter, so CurrentState already reports the new state during that call. No exit step runs
 * for the state being left, and entering the current state again shows it again.
 */
namespace State
{
    /// <summary>
    /// The application's states; entering one shows it to the user.
    /// </summary>
    public class StateController
    {
        private StateMachine stateMachine = new StateMachine();

        public IState InitState { get; private set; }
        public IState WaitForPairingState { get; private set; }
        public IState NonCalibratedState { get; private set; }
        public IState CalibratingState { get; private set; }
        public IState CalibtatedState { get; private set; }
        public IState DeployingState { get; private set; }

        public IState CurrentState => stateMachine.currentState;

        public StateController(UIController uiController)
        {
            InitState = Add(new UIState("Init", uiController));
            WaitForPairingState = Add(new UIState("WaitForPairing", uiController));
            NonCalibratedState = Add(new UIState("NonCalibrated", uiController));
            CalibratingState = Add(new UIState("Calibrating", uiController));
            CalibtatedState = Add(new UIState("Calibrated", uiController));
            DeployingState = Add(new UIState("Deploying", uiController));
        }

        private IState Add(IState state)
        {
            stateMachine.AddState(state);
            return state;
        }

        public void ToState(IState state)
        {
            stateMachine.currentState = state;
            state.OnStateEnter();
        }

        private class UIState : IState
        {
            private string name;
            private UIController uiController;

            public UIState(string name, UIController uiController)
            {
                this.name = name;
                this.uiController = uiController;
            }

            public void OnStateEnter()
            {
                // The name given at construction is the only link between a state and what
                // ShowState displays.
                uiController.ShowState(name);
            }
        }
    }
}
