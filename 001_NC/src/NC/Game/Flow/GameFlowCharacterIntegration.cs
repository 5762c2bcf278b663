/*
 * Game-flow state whose Update finds the scene's CarLightsController each frame and drives its
 * passing lights with a value of 1. Enter and Exit do nothing, and Update never hands over to
 * another state.
 */
namespace NC.Game.Flow
{
    public class GameFlowCharacterIntegration : IGameFlowState
    {
        private NC.Dialogs.DialogEncounter _dialog_encounter;

        private bool _story_over;

        public GameFlowCharacterIntegration()
        {
        }

        public EGameFlowState GetStateType() { return EGameFlowState.utils_character_integration; }
        // END PROPERTIES

        public void Enter()
        {
        }
        private void OnStoryOver()
        {
            this._story_over = true;
            this.Exit();
        }

        public void Exit()
        {
        }

        public IGameFlowState Update()
        {
            CarLightsController light_controller = UnityEngine.Object.FindObjectOfType<CarLightsController>();
            light_controller.UpdatePassingLights(1f);
            // Returning null keeps this state current, because a flow only switches state when
            // Update returns a new one.
            return null;
        }

        public void DrawGizmos() { }

        public void OnStopAsked() { }
    }
}
