/*
 * Drives the end of the credits scene. When the credit roller finishes, the credits panel is
 * destroyed, the epilogue ambiance and music start, and the ending narrative plays in the dialog
 * display. When that narrative ends, both sounds fade out, the cutscene stops and the menu scene
 * loads.
 */
using NC;
using NC.Cutscenes;
using NC.Dialogs.Display;
using NC.Music;
using NC.UI.MainMenu;
using NC.UI;
using NC.Utils;
using UnityEngine;

public class CreditSceneLogic : MonoBehaviour
{
    [SerializeField] private DialogDisplay _dialog_display = null;
    [SerializeField] private CreditRoller _credit_roller = null;
    [SerializeField] private MainMenuCreditsAnimator _animator = null;

    private void Start()
    {
        // The narrative can start only after the roller reports its end, whether the scroll timed
        // out or was skipped.
        _credit_roller.OnScrollOver += OnScrollOver;
    }

    void OnScrollOver()
    {
        // Destroying the panel also runs its OnDestroy, which fades out the credits sound event.
        Destroy(_animator.gameObject);
        MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.epilog_ambiance);
        MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.epilog_music);
        _dialog_display.StartDialogExternal(Configurator.instance.game_props.narrative_ending.GetEndingNarrative(), string.Empty, OnNarrativeOver);
    }

    void OnNarrativeOver()
    {
        MusicManager.instance.StopEventRef(Configurator.instance.game_props.sound_props.epilog_ambiance, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        MusicManager.instance.StopEventRef(Configurator.instance.game_props.sound_props.epilog_music, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        CutscenePlayer.instance.StopCutscene(true);
        // Without a loading transition the menu is never loaded and the scene stays as it is.
        if (LoadingTransition.instance != null)
        {
            LoadingTransition.instance.LoadScene(Configurator.instance.game_props.scene_menu);
        }
    }
}
