/*
 * Displays one dialog line at a time. ChangeText parses the raw line as player speech, another
 * speaker's speech or an unquoted thought, stores the text to show, and fires triggers on the
 * panel and camera animators. UpdateTextContent is the only place the stored text is copied into
 * the Text component, so the visible text changes only when it is called. LockAnimation and
 * UnlockAnimation toggle the flag that can_continue reports.
 */
using NC.Inputs;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class DialogTextController : MonoBehaviour
{
    private enum eDialogSpeakerType { none, player, speaker }
    private enum eDialogLineType { dialog, choice }


    private eDialogSpeakerType _dialog_speaker_type;
    private eDialogLineType _dialog_line_type;
    private string _dialog_line;
    private string _displayable_text;
    private Animator _animator;
    [SerializeField] private Text _text;

    /// <summary>
    /// While true, can_continue is false; only LockAnimation and UnlockAnimation change it.
    /// </summary>
    private bool _lock = false;

    [SerializeField] private Animator _camera_animator;
    [SerializeField] private Animator _arrow_animator;
    [SerializeField] private Animator _dots_animator;

    [SerializeField, FMODUnity.EventRef] private string _sfx_ref = null;
    /// <summary>
    /// Created once in Start when a sound reference is set; ChangeText replays it for every line
    /// only if it is valid.
    /// </summary>
    private FMOD.Studio.EventInstance _sfx_instance;

    public bool can_continue { get { return !_lock; } }

    private void Start()
    {
        if (!string.IsNullOrEmpty(_sfx_ref))
        {
            _sfx_instance = FMODUnity.RuntimeManager.CreateInstance(_sfx_ref);
        }
    }

    #region ANIMATOR

    public void ChangeText(string dialog_line, bool is_choice)
    {
        if (_sfx_instance.isValid())
        {
            _sfx_instance.start();
        }

        // Speaker lines need text before a colon, at least one character after it, and the speech
        // inside « »; for example "Driver: «Hello»" gives group 2 = "Hello".
        Regex reg_speaker = new Regex("^(.+):.+«(.+)»$");
        // Player lines are wholly wrapped in « », so "«Hi»" shows "Hi". This pattern is tested
        // first, so a fully quoted line is never treated as speaker speech.
        Regex reg_player = new Regex("^«(.+)»$");
        // The animator is fetched lazily here, so Hide and the Animate helpers do nothing until
        // the first ChangeText.
        if (_animator == null) 
        {
            _animator = GetComponent<Animator>();
        }
        _dialog_line = dialog_line;
        _dialog_line_type = is_choice == true ? eDialogLineType.choice : eDialogLineType.dialog;

        if (reg_player.IsMatch(_dialog_line))
        {
            System.Text.RegularExpressions.Match match = reg_player.Match(_dialog_line);
            _displayable_text = match.Groups[1].ToString().Trim();
            AnimateToRegular();
            _dialog_speaker_type = eDialogSpeakerType.player;
            if (_camera_animator != null)
            {
                _camera_animator.SetTrigger("ToPlayer");
            }
        } else if (reg_speaker.IsMatch(_dialog_line))
        {
            System.Text.RegularExpressions.Match match = reg_speaker.Match(_dialog_line);
            _displayable_text = match.Groups[2].ToString().Trim();
            AnimateToRegular();
            _dialog_speaker_type = eDialogSpeakerType.speaker;
            if (_camera_animator != null)
            {
                _camera_animator.SetTrigger("ToSpeaker");
            }
        }
        else 
        {
            // A line matching neither pattern is shown verbatim as a thought and leaves the camera
            // where it is.
            _displayable_text = _dialog_line;
            AnimateToThoughts();
            _dialog_speaker_type = eDialogSpeakerType.none;
        }
    }

    public void AnimateArrows()
    {
    }

    public void Hide()
    {
        if (_animator != null)
        {
            _animator.SetTrigger("Disappear");
        }
        HideDots();
        _dialog_speaker_type = eDialogSpeakerType.none;
        
    }

    public void OnChoiceAppear()
    {
        HideDots();
    }

    public void HideDots()
    {
        // Clearing any pending Transition trigger first stops a queued transition from bringing
        // the dots back after Hide.
        _dots_animator.ResetTrigger("Transition");
        _dots_animator.SetTrigger("Hide");
    }

    void AnimateToRegular()
    {
        if (_animator != null)
        {
            _animator.SetTrigger("ToRegular");
        }
    }

    void AnimateToThoughts()
    {
        if (_animator != null)
        {
            _animator.SetTrigger("ToThoughts");
        }
    }
    #endregion

    public void UpdateTextContent()
    {
        _text.text = _displayable_text;
    }

    #region KEY_ANIM

    public void LockAnimation()
    {
        _lock = true;
    }

    public void UnlockAnimation()
    {
        _lock = false;
    }
    #endregion

    #region CAMERAS
    public void ToIngameCamera()
    {
        if (_camera_animator != null)
        {
            _camera_animator.SetTrigger("IntroCam");
            // The pending ToPlayer trigger is cleared so a queued player shot cannot override the
            // intro camera.
            _camera_animator.ResetTrigger("ToPlayer");
        }
    }

    public void ToOutroCamera()
    {
        if (_camera_animator != null)
        {
            _camera_animator.SetTrigger("OutroCam");
        }
    }
    #endregion
}
