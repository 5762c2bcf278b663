using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

using Prompter.Runtime;
using PrompterCompiler.Parser;

using NC.Car;
using NC.Cutscenes;
using NC.Dialogs.Triggers;
using NC.Inputs;
using NC.Investigation;
using NC.Map.Navigation;
using NC.Passengers;
using NC.Save;
using NC.Stories.Dialog.UI;
using NC.UI;

namespace NC.Dialogs.Display
{
    /// <summary>
    /// Plays a dialog through the text and choice animators. Each "$$action p1 p2$$" line goes to
    /// the trigger parsers; the game's dialog variables go in at the start and back to the save at
    /// the end. The player moves on with validate (or the automode toggle) and picks a choice in the
    /// choice animator.
    /// </summary>
    public class DialogDisplay : PrompterDisplay
    {
        // A line that is only «text» is the driver's; "name: «text»" is a passenger's; anything
        // else is a stage direction.
        static readonly Regex _driver_line = new Regex("^«(.+)»$");
        static readonly Regex _speaker_line = new Regex("^(.+):.+«(.+)»$");

        [SerializeField] private DialogTextAnimator _text_animator;
        [SerializeField] private DialogChoiceAnimator _choice_animator;
        [SerializeField] private Animator _camera_animator;
        /// <summary>
        /// A dialog the display plays as soon as it starts, when the scene gives it one (the Stories
        /// episode's display, switched on by IntroductionLogic once the intro is over).
        /// </summary>
        [SerializeField] private TextAsset _start_dialog;

        public Action OnIntroDialogCompleted;
        public Action OnNextLine;

        public PrompterStory story { get; private set; }
        public bool has_dialog { get { return story != null; } }

        List<IDialogTriggerParser> _triggers;
        List<IDialogTriggerParser> _encounter_triggers = new List<IDialogTriggerParser>();
        DialogEncounter _encounter;
        Dialog _next_dialog;
        Action _callback;
        Func<int> _lock;
        bool _swapped_ui;

        float _line_delay;
        bool _automode;
        float _wait;
        float _timer;
        bool _fetch;
        string _line;
        bool _choosing;

        protected void Start()
        {
            _choice_animator.OnChoiceSelected += ChooseAnswer;
            if (_triggers == null)
            {
                RegisterTriggers();
            }
            if (_start_dialog != null)
            {
                StartDialogExternal(_start_dialog, string.Empty, null);
            }
        }

        protected void Update()
        {
            if (story == null || PausePanel.is_active)
            {
                return;
            }

            InputActionSet actions = InputManager.instance != null ? InputManager.instance.Actions : null;
            if (actions != null && actions.dialog_automode.WasPressed)
            {
                _automode = !_automode;
            }

            if (_lock != null)
            {
                if (_lock() > 0)
                {
                    return;
                }
                _lock = null;
            }

            if (_text_animator.is_locked || _choosing)
            {
                return;
            }

            if (_line != null)
            {
                ShowLine();
                return;
            }

            _timer += Time.deltaTime;
            bool by_itself = (_line_delay > 0f || _automode) && _timer >= _wait;
            bool by_player = _line_delay <= 0f && actions != null && actions.validate.WasPressed;
            if (_fetch || by_itself || by_player)
            {
                _fetch = false;
                Advance();
            }
        }

        /// <summary>
        /// Plays a .prompt text from the passage knot (empty or null: its entry) and calls
        /// callback when it is over.
        /// </summary>
        public void StartDialogExternal(TextAsset text, string knot, Action callback)
        {
            StopStory();
            _swapped_ui = false;
            Play(Compile(text), knot, callback, 0f);
        }

        /// <summary>
        /// Plays a .prompt text whose lines move on by themselves, one every line_delay seconds
        /// (scaled by the text speed option); choices still wait for the player.
        /// </summary>
        public void StartDialogExternal(TextAsset text, float line_delay)
        {
            StopStory();
            _swapped_ui = false;
            Play(Compile(text), string.Empty, null, line_delay);
        }

        /// <summary>
        /// Plays a passenger's ride: its intro first when there is one, then its dialog (the story
        /// changes and OnIntroDialogCompleted is raised). Returns the story played first.
        /// </summary>
        public PrompterStory PlayEncounter(PassengerInstance passenger_instance, DialogEncounter encounter, eLanguage lang, Action story_end_callback, bool swapped_ui)
        {
            StopStory();

            Dialog dialog = encounter.dialog != null ? encounter.dialog.GetDialog(lang) : null;
            Dialog intro = encounter.intro != null ? encounter.intro.GetDialog(lang) : null;

            CarPassenger car = CarPassenger.instance;
            _encounter_triggers = new List<IDialogTriggerParser>
            {
                new DialogTriggerAnim(passenger_instance, this),
                new DialogTriggerMoney(encounter),
                new DialogTriggerFare(encounter),
                new DialogTriggerTip(encounter),
                new DialogTriggerMusic(encounter.passenger.name),
                new DialogTriggerPassengerDisplay(car.DisplayPassenger, car.HidePassenger),
                new DialogTriggerCutscene(CutscenePlayer.instance, source => car.DisplayPassenger(), source => car.HidePassenger()),
            };
            _encounter = encounter;
            _swapped_ui = swapped_ui;
            _next_dialog = intro != null ? dialog : null;

            Play(intro != null ? intro : dialog, string.Empty, story_end_callback, 0f);
            return story;
        }

        /// <summary>
        /// Stops the dialog without calling its callback; the variables still go to the save.
        /// </summary>
        public void ForceStop()
        {
            StopStory();
            HideDialog();
        }

        public void HideDialog()
        {
            _text_animator.Disappear();
            HideChoices();
        }

        /// <summary>
        /// The dialog does not move on while lock_function returns more than 0.
        /// </summary>
        public void Lock(Func<int> lock_function)
        {
            _lock = lock_function;
        }

        /// <summary>
        /// Drives the ride to the encounter's additional destination destination_id, or to a
        /// random one not used yet for -1.
        /// </summary>
        public void ChangeDestination(int destination_id)
        {
            PassengerEncounter encounter = _encounter != null ? _encounter.encounter : null;
            if (encounter == null || encounter.additional_destinations == null || CarManager.instance == null)
            {
                return;
            }

            List<PassengerLocationData> destinations = encounter.additional_destinations;
            if (destination_id < 0)
            {
                destinations = destinations.FindAll(d => !encounter.used_destinations.Contains(d));
                destination_id = destinations.Count > 0 ? UnityEngine.Random.Range(0, destinations.Count) : -1;
            }
            if (destination_id < 0 || destination_id >= destinations.Count)
            {
                Debug.LogWarning("Dialog: no destination " + destination_id + " for encounter " + encounter.id);
                return;
            }

            encounter.used_destinations.Add(destinations[destination_id]);
            CarManager.instance.OnPathFound += OnDestinationPathFound;
            CarManager.instance.FindPathToPoint(destinations[destination_id].GetPosition());
        }

        protected virtual void RegisterTriggers()
        {
            _triggers = new List<IDialogTriggerParser>
            {
                new DialogTriggerCamFocus(),
                new DialogTriggerClue(),
                new DialogTriggerCutscene(CutscenePlayer.instance, null, null),
                new DialogTriggerDestination(this),
                new DialogTriggerDisplaySpeed(_text_animator, _choice_animator),
                new DialogTriggerDriveCommand(),
                new DialogTriggerFontSize(),
                new DialogTriggerMoney(null),
                new DialogTriggerMusic(string.Empty),
                new DialogTriggerNewspaper(),
                new DialogTriggerPassengerDisplay(null, null),
                new DialogTriggerProgression(),
                new DialogTriggerReveal(),
                new DialogTriggerSFX(),
                new DialogTriggerSuspectRemove(),
                new DialogTriggerTime(),
            };

            StoriesDialogDisplay stories = this as StoriesDialogDisplay;
            if (stories != null)
            {
                _triggers.Add(new DialogTriggerStories(_camera_animator, stories));
            }
        }

        protected override void ShowChoices(List<ChoiceSection> choices)
        {
            _choice_animator.Show(choices.ConvertAll(c => c.GetText()));
        }

        protected override void HideChoices()
        {
            _choice_animator.Hide();
        }

        protected override void ChooseAnswer(ChoiceSection choice)
        {
            if (story == null || choice == null)
            {
                return;
            }
            _choosing = false;
            base.ChooseAnswer(choice);
            _fetch = true;
        }

        /// <summary>
        /// The story is over: the variables go to the save, the display hides, then the callback
        /// runs.
        /// </summary>
        protected virtual void EndDialog()
        {
            Action callback = _callback;
            StopStory();
            HideDialog();
            if (callback != null)
            {
                callback();
            }
        }

        protected override void DisplayNewLine(string line, bool can_continue)
        {
            Match match = _driver_line.Match(line);
            if (match.Success)
            {
                _text_animator.OnDriverTalk(match.Groups[1].Value.Trim(), _swapped_ui);
                return;
            }

            match = _speaker_line.Match(line);
            if (match.Success)
            {
                _text_animator.OnPassengerTalk(match.Groups[2].Value.Trim(), match.Groups[1].Value.Trim(), _swapped_ui);
                return;
            }

            _text_animator.OnStageDirection(line);
        }

        protected override void OnInit()
        {
        }

        static Dialog Compile(TextAsset text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text", "No dialog text to play.");
            }
            return new PrompterParser().Compile(Regex.Split(text.text, "\r\n|\n|\r"), true);
        }

        static float SpeedFactor()
        {
            return CommonDataManager.IsLoaded ? CommonDataManager.config.text_speed.GetFactor() : 1f;
        }

        void Play(Dialog dialog, string knot, Action callback, float line_delay)
        {
            if (dialog == null)
            {
                throw new ArgumentException("No dialog to play.");
            }
            if (_triggers == null)
            {
                RegisterTriggers();
            }

            _callback = callback;
            _line_delay = line_delay;
            float speed = Configurator.instance.game_props.normal_dialog * SpeedFactor();
            _text_animator.SetSpeed(speed);
            _choice_animator.SetSpeed(speed);

            Begin(dialog, knot);
        }

        /// <summary>
        /// Starts dialog with the game's variables, which win over the defaults its VARs declare.
        /// </summary>
        void Begin(Dialog dialog, string knot)
        {
            List<DialogVariable> variables = GameVariables();
            Dialog run = new Dialog();
            run.passages.AddRange(dialog.passages);
            run.user_datas.AddRange(dialog.user_datas);
            run.variables.AddRange(dialog.variables.FindAll(v => !variables.Exists(g => g.name == v.name)));

            PrompterStory new_story = new PrompterStory(run);
            new_story.OnActionTriggered += OnTrigger;
            new_story.StartDialog(variables, knot);

            foreach (IDialogTriggerParser parser in Parsers())
            {
                parser.ParseUserData(run.user_datas);
            }

            story = new_story;
            Init(story);
            _line = null;
            _lock = null;
            _choosing = false;
            _fetch = true;
        }

        /// <summary>
        /// The investigation's defaults, then the save's variables, the save's system variables
        /// and the passidex reveals; a later one wins over an earlier one of the same name.
        /// </summary>
        static List<DialogVariable> GameVariables()
        {
            List<DialogVariable> sources = new List<DialogVariable>();
            InvestigationManager investigation = InvestigationManager.instance;
            if (investigation != null && investigation.investigation != null && investigation.investigation.dialog_variables != null)
            {
                sources.AddRange(investigation.investigation.dialog_variables);
            }
            if (SaveManager.IsLoaded)
            {
                sources.AddRange(SaveManager.instance.current_save.dialog_variables);
                sources.AddRange(SaveManager.instance.current_save.GetGameSystemVariables());
            }
            if (CommonDataManager.IsLoaded)
            {
                sources.AddRange(CommonDataManager.passidex_save.dialog_variables);
            }

            List<DialogVariable> variables = new List<DialogVariable>();
            foreach (DialogVariable v in sources)
            {
                variables.RemoveAll(x => x.name == v.name);
                variables.Add(new DialogVariable(v));
            }
            return variables;
        }

        void StopStory()
        {
            if (story == null)
            {
                return;
            }

            if (SaveManager.IsLoaded)
            {
                SaveManager.instance.current_save.UpdateDialogVariables(story.variables);
            }
            story.OnActionTriggered -= OnTrigger;
            story = null;

            foreach (IDialogTriggerParser parser in Parsers())
            {
                parser.Clear();
            }
            _encounter_triggers = new List<IDialogTriggerParser>();
            _encounter = null;
            _next_dialog = null;
            _callback = null;
            _lock = null;
            _line = null;
            _choosing = false;
        }

        /// <summary>
        /// Fetches the next text line (its triggers fire now; it shows once any lock is over), or
        /// shows the choices, or goes from the intro to the dialog, or ends.
        /// </summary>
        void Advance()
        {
            string line = null;
            while (story != null && string.IsNullOrEmpty(line) && story.can_continue)
            {
                line = story.GetNextLine();
            }

            if (story == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(line))
            {
                _line = line;
            }
            else if (!story.is_over)
            {
                ShowStoryChoices();
            }
            else if (_next_dialog != null)
            {
                Dialog next = _next_dialog;
                _next_dialog = null;
                if (SaveManager.IsLoaded)
                {
                    SaveManager.instance.current_save.UpdateDialogVariables(story.variables);
                }
                story.OnActionTriggered -= OnTrigger;
                Begin(next, string.Empty);
                if (OnIntroDialogCompleted != null)
                {
                    OnIntroDialogCompleted();
                }
            }
            else
            {
                EndDialog();
            }
        }

        void ShowLine()
        {
            string line = _line;
            _line = null;
            SetDialogLine(line);

            GameProperties props = Configurator.instance.game_props;
            float wait = _line_delay > 0f ? _line_delay : props.dialog_automode_delay + props.dialog_automode_line_delay * line.Split(' ').Length;
            _wait = wait * SpeedFactor();
            _timer = 0f;

            if (OnNextLine != null)
            {
                OnNextLine();
            }
            if (story != null && !story.can_continue && !story.is_over)
            {
                ShowStoryChoices();
            }
        }

        void ShowStoryChoices()
        {
            _choosing = true;
            SetDialogLine(null);
        }

        /// <summary>
        /// "$$action p1 p2$$" becomes {raw: "action p1 p2", action: "action", parameters: [p1, p2]}
        /// for the first parser that takes it, the ride's parsers before the others.
        /// </summary>
        void OnTrigger(ActionTrigger action_trigger)
        {
            string[] words = action_trigger.action.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            NCActionTrigger trigger = new NCActionTrigger();
            trigger.raw = action_trigger.action;
            trigger.action = words[0];
            trigger.parameters = new string[words.Length - 1];
            Array.Copy(words, 1, trigger.parameters, 0, trigger.parameters.Length);

            foreach (IDialogTriggerParser parser in Parsers())
            {
                try
                {
                    if (parser.Parse(trigger))
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return;
                }
            }
            Debug.LogWarning("Dialog trigger not handled: " + trigger.raw);
        }

        List<IDialogTriggerParser> Parsers()
        {
            List<IDialogTriggerParser> parsers = new List<IDialogTriggerParser>(_encounter_triggers);
            if (_triggers != null)
            {
                parsers.AddRange(_triggers);
            }
            return parsers;
        }

        void OnDestinationPathFound(NavigationPath path)
        {
            CarManager.instance.OnPathFound -= OnDestinationPathFound;
            CarManager.instance.PlanTravel(path);
        }
    }
}
