/*
 * Contract for one game flow state; Update returns the next state to run, and GetStateType names
 * the current one.
 */
namespace NC.Game.Flow
{
    public interface IGameFlowState
    {
        void Enter();
        void Exit();

        IGameFlowState Update();

        void DrawGizmos();

        EGameFlowState GetStateType();

        void OnStopAsked();
    }
}
