/*
 * Runs the story select board as a step machine: step 0 shows investigation cards, step 1 takes
 * the chosen investigation and shows difficulty cards, and step 2 takes the difficulty, starts the
 * investigation and loads the car scene. Update reads validate and cancel input and, when
 * _change_step is set, runs the action for the current step once. CreatePolaroid places each card
 * in _polaroids and wires its focus callbacks, which set _focused_item and fill the popup. A
 * chosen card moves to _validated_polaroids and slides to a fixed slot. The flags _locked, _wait
 * and _displaying_polaroids block input while the popup blinks, while cards fade in, or after the
 * selection is finished.
 */
using DG.Tweening;
using NC.Game;
using NC.Inputs;
using NC.Investigation;
using NC.Music;
using NC.Save;
using NC.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using NC.Utils;
using InControl;

namespace NC.StorySelect
{
    public class StorySelect : MonoBehaviour
    {
        [Header("Bindings")]
        [SerializeField] private TextMeshProUGUI _title1;
        [SerializeField] private TextMeshProUGUI _title2;
        [SerializeField] private CinemachineVirtualCamera _start_camera;
        [SerializeField] private CinemachineVirtualCamera _board_camera;
        [SerializeField] private GameObject _polaroid_prefab;
        [SerializeField] private ActionDisplayPanel _actions;
        [SerializeField] private StoryItemPopUp _select_popup;
        [SerializeField] private Canvas _canvas_board;
        [SerializeField] private RectTransform _polaroids_root;
        [SerializeField] private RectTransform _validated_investigation_position;
        [SerializeField] private RectTransform _validated_difficulty_position;
        [SerializeField] private NC.Investigation.RoomCameraBehaviour _room_camera;

        [Header("Investigations")]
        [SerializeField] private Sprite _investigation_random_sprite;
        [SerializeField] private Sprite _investigation_full_sprite;
        
        /// <summary>
        /// Cards currently offered on the board; ClearPolaroids empties this list whenever a step
        /// changes.
        /// </summary>
        private List<StoryItem> _polaroids = new List<StoryItem>();
        /// <summary>
        /// Chosen cards, newest first, so index 0 is always the card that cancel takes back.
        /// </summary>
        private List<StoryItem> _validated_polaroids = new List<StoryItem>();

        /// <summary>
        /// 0 while choosing an investigation, 1 while choosing a difficulty, 2 once both are
        /// chosen.
        /// </summary>
        private int _step;

        private StoryItem _focused_item;

        private bool _locked;
        /// <summary>
        /// True while the popup's confirm blink plays, so validate and cancel cannot fire again
        /// until the blink callback runs.
        /// </summary>
        private bool _wait;
        /// <summary>
        /// A one-shot request, set by input or by MoveToBoard and cleared in Update before the step
        /// action runs.
        /// </summary>
        private bool _change_step;

        private bool _displaying_polaroids;

        private InvestigationScript _selected_investigation;
        private EDifficulty _selected_difficulty;

        private void Start()
        {
            _title1.gameObject.SetActive(false);
            _title2.gameObject.SetActive(false);

            // The start camera gets the higher priority so Cinemachine begins on the start view;
            // MoveToBoard and EndStorySelect swap the two priorities to move between views.
            _start_camera.Priority = 1;
            _board_camera.Priority = 0;
            _actions.Hide();
            _locked = false;
            StartSounds();

            StartCoroutine(MoveToBoard());
        }

        private IEnumerator MoveToBoard()
        {
            yield return new WaitForSeconds(0.5f);

            MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.room_zoom_in);
            _start_camera.Priority = 0;
            _board_camera.Priority = 1;

            yield return new WaitForSeconds(1.0f);

            CursorBehaviour.instance.UnlockCursor();
            CursorBehaviour.instance.ShowCursor();
            InputManager.instance.EnableInput();

            // With _step still 0, this makes the next Update start the investigation selection.
            _change_step = true;
        }

        private void Update()
        {
            if (_locked)
                return;

            if (PausePanel.is_active)
                return;

            if (!_displaying_polaroids)
            {
                if (!_wait && _focused_item != null && !_focused_item.locked && InputManager.instance.Actions.validate.WasPressed)
                {
                    _wait = true;
                    // The item is captured because the blink may trigger PolaroidLostFocus, which
                    // sets _focused_item to null; the callback restores the captured item before
                    // advancing the step.
                    StoryItem confirmed_item = _focused_item;
                    _select_popup.BlinkAction(() =>
                    {
                        _wait = false;
                        _change_step = true;
                        _focused_item = confirmed_item;
                        _step++;
                    });
                }

                // Example: while difficulty cards are shown (step 1), cancel sets step 0, hides
                // the back action, removes the chosen investigation card, and the step change
                // rebuilds the investigation cards.
                if (!_wait && _step > 0 && InputManager.instance.Actions.cancel.WasPressed)
                {
                    _step--;
                    _change_step = true;

                    if (_step > 1)
                    {
                        _actions.Blink(1);
                    }
                    else
                    {
                        _actions.BlinkAndHide(1);
                    }

                    if (_validated_polaroids.Count > 0)
                    {
                        InvalidateItem(_validated_polaroids[0]);
                        _actions.PlayBackSfx();
                    }
                }
            }

            if (_change_step)
            {
                _change_step = false;

                if (_step == 0)
                {
                    StartCoroutine(StartKillerSelection());
                }
                else if (_step == 1)
                {
                    // The data comes from StartKillerSelection: an InvestigationScript for a
                    // concrete case, 1 for the Random card (unresolved cases only) or 2 for the
                    // Full card (any case).
                    if (_focused_item.data != null)
                    {
                        if (_focused_item.data is InvestigationScript)
                        {
                            _selected_investigation = (InvestigationScript) _focused_item.data;
                        }
                        else if(_focused_item.data is int)
                        {
                            int i = (int) _focused_item.data;
                            if(i == 1) //Random
                            {
                                _selected_investigation =
                                    PickRandomInvestigation(false);
                            }
                            else if(i == 2) //Full
                            {
                                _selected_investigation =
                                    PickRandomInvestigation(true);
                            }
                        }
                        Debug.Log("Selected investigation [" + _selected_investigation.id + "]");

                        // Only a resolved investigation validates the card and moves on to
                        // difficulty selection.
                        if (_selected_investigation != null)
                        {
                            ValidateItem(_focused_item);
                            _focused_item = null;

                            _select_popup.Hide();
                            StartCoroutine(StartDifficultySelection());
                        }
                    }
                }
                else if (_step == 2)
                {
                    // The data here is the value of a DifficultyScript, set when the difficulty
                    // cards were created.
                    if (_focused_item.data != null && _focused_item.data is EDifficulty)
                    {
                        _selected_difficulty = (EDifficulty)_focused_item.data;
                        ValidateItem(_focused_item);
                        _focused_item = null;

                        _select_popup.Hide();
                        StartCoroutine(EndStorySelect());
                    }
                }
            }
        }

        private InvestigationScript PickRandomInvestigation(bool includes_completed)
        {
            // Sorting by a random key from 0 to 99 shuffles the list; OrderBy computes one key per
            // element, and elements with equal keys keep their source order.
            IOrderedEnumerable<InvestigationScript> found 
                = Configurator
                    .instance
                    .game_props
                    .investigation
                    .investigations
                    .OrderBy(inv => UnityEngine.Random.Range(0, 100));

            // Completed cases are filtered out; if every case is completed, FirstOrDefault gives
            // null, which is why the Random card is only offered when an unresolved case exists.
            if (!includes_completed)
            {
                return found
                    .Where(i =>
                        !CommonDataManager.GetCompletedInvestigation().Contains(i.id))
                    .FirstOrDefault();
            }

            return found.FirstOrDefault();
        }

        private bool HasUnresolvedInvestigation()
        {
            return Configurator.instance.game_props.investigation.investigations
                .Where(i =>
                    !CommonDataManager.GetCompletedInvestigation().Contains(i.id)).Count() > 0;
        }

        private bool HasCompletedInvestigation(InvestigationScript i)
        {
            return CommonDataManager.GetCompletedInvestigation().Contains(i.id);
        }

        private void ValidateItem(StoryItem si)
        {
            PlaySelectSFX();

            _polaroids.Remove(si);
            // Inserting at the front keeps the most recent choice at index 0.
            _validated_polaroids.Insert(0, si);

            //Move to validated position then parent
            RectTransform new_position
                = _validated_polaroids.Count == 1 ?
                _validated_investigation_position : _validated_difficulty_position;

            // Right after the insert, a count of 1 means this is the investigation choice and it
            // goes to the investigation slot; the second choice goes to the difficulty slot.
            si.transform.DOMove(new_position.position, 0.35f)
                .SetEase(Ease.OutQuart)
                .OnComplete(() =>
                {
                    // The card is reparented only after the move ends, with world position kept,
                    // so it stays where the tween left it.
                    si.transform.SetParent(new_position.transform, true);
                });

            // Locking stops the validated card from zooming on focus and from being validated
            // again.
            si.locked = true;
        }

        private void InvalidateItem(StoryItem si)
        {
            _validated_polaroids.Remove(si);

            // The card is detached from its validated slot and returned to the board canvas before
            // it fades and is destroyed.
            si.transform.SetParent(_canvas_board.transform);
            si.FadeOut(() =>
            {
                GameObject.Destroy(si.gameObject);
            });
        }

        private void SetupInvestigation()
        {
            InvestigationManager.instance.InitInvestigation(
                _selected_investigation,
                _selected_difficulty);
        }

        /// <summary>
        /// Waits briefly, clears any existing cards with time for their 0.35 s fade, then shows the
        /// title for this step and waits out its 0.5 s fade; a title of 0 only hides both titles.
        /// </summary>
        private IEnumerator PrepareNewState(int title)
        {
            yield return new WaitForSeconds(0.1f);

            if (_polaroids.Count > 0)
            {
                ClearPolaroids();
                yield return new WaitForSeconds(0.5f);
            }

            SetTitle(title);
            yield return new WaitForSeconds(0.7f);
        }

        private IEnumerator StartKillerSelection()
        {
            Debug.Log("Story select: killer selection");
            // Blocks validate and cancel until every new card has been created and started fading
            // in.
            _displaying_polaroids = true;
            yield return PrepareNewState(1);

            foreach (InvestigationScript investigation in Configurator.instance.game_props.investigation.investigations)
            {
                StoryItem polaroid = CreatePolaroid(
                    investigation.thumbnail,
                    investigation.title,
                    investigation.description,
                    investigation);

                if (HasCompletedInvestigation(investigation))
                {
                    polaroid.SetCompleted();
                }
            }

            // The Random card (data 1) appears only if at least one case is unresolved; the Full
            // card (data 2) is always added.
            if (HasUnresolvedInvestigation())
            {
                CreatePolaroid(
                                _investigation_random_sprite,
                                "INVESTIGATION.RANDOM.TITLE",
                                "INVESTIGATION.RANDOM.DESCRIPTION",
                                1);              
            }
            CreatePolaroid(
                _investigation_full_sprite, 
                "INVESTIGATION.FULL.TITLE", 
                "INVESTIGATION.FULL.DESCRIPTION",
                2);

            // Cards fade in one after another, 0.15 s apart.
            foreach (StoryItem i in _polaroids)
            {
                i.FadeIn();

                yield return new WaitForSeconds(0.15f);
            }
            _displaying_polaroids = false;
        }

        private IEnumerator StartDifficultySelection()
        {
            Debug.Log("Story select: difficulty selection");
            _displaying_polaroids = true;
            yield return PrepareNewState(2);
            // Cancel is possible from this step, so the back action is shown.
            _actions.ShowBack();

            yield return new WaitForSeconds(0.15f);

            foreach (DifficultyScript difficulty in Configurator.instance.game_props.investigation.difficulties)
            {
                CreatePolaroid(
                      difficulty.thumbnail,
                      difficulty.title,
                      difficulty.description,
                      difficulty.value);
            }

            yield return new WaitForSeconds(0.15f);

            foreach (StoryItem si in _polaroids)
            {
                si.FadeIn();

                yield return new WaitForSeconds(0.15f);
            }
            _displaying_polaroids = false;
        }

        private IEnumerator EndStorySelect()
        {
            Debug.Log("Story select: end");
            // From here Update and both focus callbacks return at once, so no further input or
            // focus change affects the board.
            _locked = true;
            _actions.Hide();
            _room_camera.enabled = false;
            InputManager.instance.DisableInput();
            CursorBehaviour.instance.HideCursor();

            // The investigation is initialised with the chosen case and difficulty before the
            // scene changes.
            SetupInvestigation();

            // Both titles are hidden and the remaining difficulty cards are cleared; the validated
            // cards are in their slots and not in _polaroids, so they stay.
            SetTitle(0);
            yield return PrepareNewState(0);

            // The start camera takes priority again to zoom out; after a 1 s wait the ambience and
            // music stop immediately and the car scene loads.
            _start_camera.Priority = 1;
            _board_camera.Priority = 0;
            MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.room_zoom_in);
            yield return new WaitForSeconds(1.0f);

            StopSounds();

            LoadingTransition.instance.LoadScene(NCScenes.GetSceneName(NCScenes.eScenes.car));
        }

        private void PolaroidGotFocus(StoryItem polaroid)
        {
            if (_locked)
                return;

            _select_popup.SetContent(polaroid.title, polaroid.desc, polaroid.locked);
            _select_popup.Show();

            PlayHoverSFX();

            _focused_item = polaroid;
        }

        private void PolaroidLostFocus(StoryItem polaroid)
        {
            if (_locked)
                return;

            _select_popup.Hide();
            // Clearing the focus here is why Update keeps its own reference to the confirmed card.
            _focused_item = null;
        }

        private void StartSounds()
        {
            SoundProperties sounds = Configurator.instance.game_props.sound_props;

            // Each sound reference is optional; an unset one is skipped. StopSounds checks the
            // same fields, so it stops only what StartSounds played.
            if (!string.IsNullOrEmpty(sounds.story_select_ambiant))
            {
                MusicManager.instance.PlayEventRef(sounds.story_select_ambiant);
            }

            if (!string.IsNullOrEmpty(sounds.story_select_music))
            {
                MusicManager.instance.PlayEventRef(sounds.story_select_music);
            }
        }

        private void StopSounds()
        {
            SoundProperties sounds = Configurator.instance.game_props.sound_props;

            if (!string.IsNullOrEmpty(sounds.story_select_ambiant))
            {
                MusicManager.instance.StopEventRef(sounds.story_select_ambiant, FMOD.Studio.STOP_MODE.IMMEDIATE);
            }

            if (!string.IsNullOrEmpty(sounds.story_select_music))
            {
                MusicManager.instance.StopEventRef(sounds.story_select_music, FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
        }

        private void PlayHoverSFX()
        {
            SoundProperties sounds = Configurator.instance.game_props.sound_props;

            if (!string.IsNullOrEmpty(sounds.story_select_hover_sfx))
            {
                MusicManager.instance.PlayEventRef(sounds.story_select_hover_sfx);
            }
        }

        private void PlaySelectSFX()
        {
            SoundProperties sounds = Configurator.instance.game_props.sound_props;

            if (!string.IsNullOrEmpty(sounds.story_select_select_sfx))
            {
                MusicManager.instance.PlayEventRef(sounds.story_select_select_sfx);
            }
        }

        private void SetTitle(int number)
        {
            _title1.gameObject.SetActive(false);
            _title2.gameObject.SetActive(false);

            if (number == 0)
                return;

            // 1 selects the first title; any other non-zero number selects the second.
            TextMeshProUGUI title = number == 1 ? _title1 : _title2;

            title.gameObject.SetActive(true);
            // The title becomes fully transparent first, so it fades from alpha 0 to 1 over 0.5 s.
            title.color = new Color(1, 1, 1, 0);
            title.DOFade(1, 0.5f)
                .SetEase(Ease.InOutQuart);
        }

        public StoryItem CreatePolaroid(Sprite image, string text, string desc, object data)
        {
            GameObject go = GameObject.Instantiate(_polaroid_prefab);
            go.gameObject.SetActive(true);
            StoryItem item = go.GetComponent<StoryItem>();
            item.SetData(image, text, desc, data);
            // Parenting without keeping world position places the card in the root's local space,
            // starting at its origin.
            item.transform.SetParent(_polaroids_root, false);
            item.transform.localPosition = Vector3.zero;

            item.OnGetFocus = new Action<StoryItem>(PolaroidGotFocus);
            item.OnLostFocus = new Action<StoryItem>(PolaroidLostFocus);

            // Each card gets a random tilt of up to 2 degrees either way.
            item.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-2f, 2f));

            _polaroids.Add(item);

            return item;
        }

        /// <summary>
        /// Remove all polaroids from the board
        /// </summary>
        private void ClearPolaroids()
        {
            foreach (StoryItem polaroid in _polaroids)
            {
                if (polaroid != null)
                {
                    StoryItem local_ref = polaroid;
                    // Focus callbacks are removed so that a card that is fading out cannot reopen
                    // the popup or become _focused_item.
                    local_ref.OnGetFocus = null;
                    local_ref.OnLostFocus = null;
                    local_ref.FadeOut(() =>
                    {
                        GameObject.Destroy(local_ref.gameObject);
                    });
                }
            }
            // The list is emptied at once, while each GameObject is destroyed only when its fade
            // ends.
            _polaroids.Clear();
        }
    }    
}
