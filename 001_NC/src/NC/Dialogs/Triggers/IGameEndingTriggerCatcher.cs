/*
 * Callback interface for objects that are notified when a game-ending trigger is caught.
 */
namespace NC.Dialogs.Triggers
{
    public interface IGameEndingTriggerCatcher
    {
        void OnGameEndingTriggerCatched();
    }
}
