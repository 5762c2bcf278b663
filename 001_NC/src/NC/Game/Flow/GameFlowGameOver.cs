using NC.Save;
using NC.Utils;

namespace NC.Game.Flow {
    public class GameFlowGameOver : IGameFlowState {
        bool _ready_to_leave = false;

        /// <summary>
        /// With rollback_night, leaving waits for the save to finish writing; otherwise it is
        /// allowed on the first Update.
        /// </summary>
        public GameFlowGameOver(bool rollback_night) {
            _ready_to_leave = false;
            if (rollback_night) {
                // Rollback the current night into history night so we don't have to do a backup/restore of the save file.
                SaveManager.instance.current_save.RollbackNight();
                // save the file with the dying variable still there so we can show the game over screen when loading the hotel page
                SaveManager.instance.Save(() => { _ready_to_leave = true; });
            }
            else {
                _ready_to_leave = true;
            }
        }

        public virtual EGameFlowState GetStateType() {
            return EGameFlowState.game_over;
        }

        public virtual void Enter() {}

        public IGameFlowState Update() {
            if (_ready_to_leave) {
                // Cleared first so the scene load is asked for only once.
                _ready_to_leave = false;
                LoadingTransition.instance.LoadScene(NCScenes.eScenes.mainmenu);
            }
            return null;
        }

        public virtual void Exit() {}

        public virtual void DrawGizmos() {}

        public void OnStopAsked() {}
    }
}
