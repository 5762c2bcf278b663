/*
 * Runs an investigation board in a room: it fills pre-placed suspect slots and spawned clue and
 * guess cards from the loaded investigation and the current save, and handles focus, selection and
 * dismissal input on them. Start subscribes PopulateItemsFromInvestigation to
 * InvestigationManager's load event; population calls AddSuspect for every suspect before AddClue
 * for each saved clue, and guesses need their suspect already on the board. Every item's focus
 * events are routed to ItemGotFocus and ItemLostFocus. These set the item Update acts on, show or
 * hide the clue popup and move the board camera in and out with delayed DOTween moves. State
 * changes go to InvestigationManager first and then to the board items, so the board and the
 * stored state stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Cinemachine;
using NC.Inputs;
using NC.Save;
using NC.Investigation;
using NC.I18N;
using NC.UI;
using UnityEngine;

namespace NC.Room
{
    public class RoomInvestigationBoard : RoomSpot
    {
        /// <summary>
        /// Delay in seconds before a focus zoom or unzoom starts; a new focus inside this window
        /// stops the pending zoom coroutine.
        /// </summary>
        private const float TIME_BETWEEN_ZOOM_ACTIONS = 0.42f;
        /// <summary>
        /// Z offset added to the camera's resting z when a suspect gets focus; items that get 0
        /// from GetZoomOnItem do not move the camera.
        /// </summary>
        private const float ZOOM_SUSPECT = 0.2f;

        [HeaderAttribute("Prefabs")]
        [SerializeField]
        private CluePrefab[] _clue_prefabs;
        [SerializeField]
        private GameObject _guess_prefab;
        [SerializeField]
        private Material _link_material;
        [HeaderAttribute("Suspects")]
        [SerializeField]
        private List<BoardItemSuspect> _suspects_items;
        [HeaderAttribute("Board")]
        [SerializeField]
        private BoardItemPopUpClue _popup_clue;
        [SerializeField]
        private BoardItemPopUpSuspect _popup_suspect;
        [SerializeField]
        private BoardItemPopUpConfirmSuspect _popup_accuse_suspect;
        [SerializeField]
        private Transform _item_root;
        [SerializeField]
        private Transform _arrows_root;
        [SerializeField]
        private BoxCollider _board;
        [SerializeField]
        private CinemachineVirtualCamera _board_cam;

        public event Action <BoardItemSuspect> OnSuspectFocus;
        public event Action <BoardItemSuspect> OnSuspectLostFocus;

        public List <BoardItemGuess> guesses_items { get; private set; }
        public List <BoardItemClue> clues_items { get; private set; }
        public List <BoardItemSuspect> suspects_items { get { return _suspects_items; } }
        public BoardItemPopUp popup_clue { get { return _popup_clue; } }
        public BoardItemPopUpSuspect popup_details_suspect { get { return _popup_suspect; } }
        public BoardItemPopUpConfirmSuspect popup_accuse_suspect { get { return _popup_accuse_suspect; } }
        public BoxCollider zone { get { return _board; } }

        /// <summary>
        /// Number of slots AddSuspect has used; it is also the index of the next free slot.
        /// </summary>
        private int _suspects_count;
        /// <summary>
        /// The focused item that Update reads for the special and validate actions; null when
        /// nothing has focus.
        /// </summary>
        private BoardItem _selected_item;
        private float _zoom_cooldown;
        private Tweener _camera_zoom_tween;
        private Coroutine _camera_zoom_routine;
        private Coroutine _camera_unzoom_routine;
        /// <summary>
        /// Camera resting z, captured on the first suspect zoom; -99 means not captured yet, and
        /// while it is -99 ItemLostFocus starts no unzoom.
        /// </summary>
        private float _camera_z;

        // Start is called before the first frame update
        private void Start()
        {
            clues_items = new List<BoardItemClue>();
            guesses_items = new List<BoardItemGuess>();
            // Every slot starts hidden, and only slots filled by AddSuspect are shown again, which
            // is what GetBoardItemSuspect relies on.
            foreach (BoardItemSuspect item in _suspects_items)
            {
                item.gameObject.SetActive(false);
            }

            InvestigationManager.instance.OnInvestigationLoaded += PopulateItemsFromInvestigation;
            if (InvestigationManager.instance.investigation != null)
            {
                PopulateItemsFromInvestigation();
            }

            _popup_clue.Hide();
            _popup_suspect.Hide();
            _popup_accuse_suspect.Hide();
            _camera_z = -99f;
        }

        // Update is called once per frame
        private void Update()
        {
            if (_selected_item != null)
            {
                // The special action toggles the focused suspect or clue between Normal and
                // DismissedByPlayer; any other state, such as DismissedByCop, is written back
                // unchanged.
                if (InputManager.instance.Actions.special.WasPressed)
                {
                    if (_selected_item is BoardItemSuspect)
                    {
                        BoardItemSuspect suspect_item = _selected_item as BoardItemSuspect;
                        EBoardItemState item_state = InvestigationManager.instance.GetSuspectState(suspect_item.suspect.id);

                        if (item_state == EBoardItemState.Normal)
                        {
                            item_state = EBoardItemState.DismissedByPlayer;
                        }
                        else if (item_state == EBoardItemState.DismissedByPlayer)
                        {
                            item_state = EBoardItemState.Normal;
                        }

                        SetSuspectState(suspect_item, item_state);
                    }
                    else if (_selected_item is BoardItemClue)
                    {
                        BoardItemClue clue_item = _selected_item as BoardItemClue;
                        EBoardItemState item_state = InvestigationManager.instance.GetClueState(clue_item.Clue.id);

                        if (item_state == EBoardItemState.Normal)
                        {
                            item_state = EBoardItemState.DismissedByPlayer;
                        }
                        else if (item_state == EBoardItemState.DismissedByPlayer)
                        {
                            item_state = EBoardItemState.Normal;
                        }
                        
                        SetClueState(clue_item, item_state);
                    }
                }
                else if (InputManager.instance.Actions.validate.WasPressed)
                {
                    // Validate forwards to the item's own Select.
                    _selected_item.Select();
                }
            }
        }

        private void OnDestroy()
        {
            InvestigationManager.instance.OnInvestigationLoaded -= PopulateItemsFromInvestigation;
        }

        private int GetItemCount()
        {
            // Counts only the suspect slots in use plus clue cards; guesses are not included.
            return _suspects_count + clues_items.Count;
        }

        private float GetZoomOnItem(BoardItem item)
        {
            if (item is BoardItemSuspect)
            {
                return ZOOM_SUSPECT;
            }

            return 0.0f;
        }

        public void ItemGotFocus(BoardItem item)
        {
            // Set even when item is null, so Update then stops acting on any item.
            _selected_item = item;
            if (item != null)
            {
                if (item is BoardItemSuspect)
                {
                    if (OnSuspectFocus != null)
                    {
                        OnSuspectFocus(item as BoardItemSuspect);
                    }
                }
                else if (item is BoardItemClue && item.show_popup_on_focus)
                {
                    // The clue popup is shown only while the cursor is visible, and only for clues
                    // flagged show_popup_on_focus.
                    if (CursorBehaviour.instance.IsVisible == true)
                    {
                        _popup_clue.SetContent(item);
                        _popup_clue.Show();
                    }
                }

                float zoom_factor = GetZoomOnItem(item);
                if (zoom_factor != 0.0f)
                {
                    // The resting z is captured once, before any zoom tween has moved the camera,
                    // so later zooms and unzooms always refer to the same base.
                    if (_camera_z == -99.0f)
                    {
                        _camera_z = _board_cam.transform.position.z;
                    }

                    if (_camera_zoom_routine != null)
                    {
                        StopCoroutine(_camera_zoom_routine);
                        _camera_zoom_routine = null;
                    }
                    if (_camera_unzoom_routine != null)
                    {
                        StopCoroutine(_camera_unzoom_routine);
                        _camera_unzoom_routine = null;
                    }

                    // Kill(false) stops a running tween where it is without snapping it to its
                    // end, so the next zoom starts from the camera's current z.
                    if (_camera_zoom_tween != null)
                    {
                        _camera_zoom_tween.Kill(false);
                        _camera_zoom_tween = null;
                    }
                    _camera_zoom_routine = StartCoroutine(WaitAndZoom(zoom_factor));
                }
            }
        }

        private IEnumerator WaitAndZoom(float zoom_factor)
        {
            yield return new WaitForSeconds(TIME_BETWEEN_ZOOM_ACTIONS);
            // Example: a resting z of -10 with the 0.2 suspect zoom moves the camera to -9.8 over
            // 0.75 s after the 0.42 s wait.
            _camera_zoom_tween = _board_cam.transform.DOMoveZ(_camera_z + zoom_factor, 0.75f).SetEase(Ease.OutSine);
        }

        public void ItemLostFocus(BoardItem item)
        {
            _selected_item = null;
            // Unlike ItemGotFocus, everything here, including the suspect event and the unzoom,
            // runs only for items with show_popup_on_focus set.
            if (item != null && item.show_popup_on_focus)
            {
                if (item is BoardItemSuspect)
                {
                    if (OnSuspectLostFocus != null)
                    {
                        OnSuspectLostFocus(item as BoardItemSuspect);
                    }
                }
                else if (item is BoardItemClue)
                {
                    _popup_clue.Hide();
                }

                // Stopping the pending zoom means a focus that ends within 0.42 s never moves the
                // camera forward.
                if (_camera_zoom_routine != null)
                {
                    StopCoroutine(_camera_zoom_routine);
                    _camera_zoom_routine = null;
                }

                if (_camera_z != -99.0f)
                {
                    _camera_unzoom_routine = StartCoroutine(WaitAndCancelZoom());
                }
            }
        }

        private IEnumerator WaitAndCancelZoom()
        {
            yield return new WaitForSeconds(TIME_BETWEEN_ZOOM_ACTIONS);
            // Stops a zoom still running so that the two tweens do not drive the camera z at once.
            if (_camera_zoom_tween != null)
            {
                _camera_zoom_tween.Kill(false);
            }

            // Moves back to the captured resting z over 0.5 s.
            _camera_zoom_tween = _board_cam.transform.DOMoveZ(_camera_z, 0.5f).SetEase(Ease.OutSine);
        }

        public override void OnSelectionComplete()
        {
        }

        public BoardItemSuspect AddSuspect(InvestigationSuspect suspect, EBoardItemState state)
        {
            // Takes the next unused slot in list order; with more suspects than slots the index
            // runs past the list and throws.
            BoardItemSuspect suspect_item = _suspects_items[_suspects_count++];
            GameObject suspect_obj = suspect_item.gameObject;
            suspect_obj.SetActive(true);
            suspect_item.OnGetFocus += ItemGotFocus;
            suspect_item.OnLostFocus += ItemLostFocus;
            suspect_item.SetSuspect(suspect);
            suspect_item.SetState(state);
            return suspect_item;
        }

        public BoardItem AddClue(InvestigationClue clue)
        {
            // Returns null for clues not allowed on the board, so callers must handle a null item.
            if (!clue.can_be_on_board)
            {
                return null;
            }

            // Guesses are a bit special
            if (clue.type == EClueType.Guess)
            {
                // AddGuess may return null; only a guess that was placed makes every clue redraw
                // its arrows.
                BoardItemGuess guess_item = AddGuess(clue);
                if (guess_item != null)
                {
                    // Update every other Clue arrows to print a link to the new Guess
                    foreach (BoardItemClue other_item in clues_items)
                    {
                        other_item.UpdateArrows();
                    }
                }
                return guess_item;
            }

            // Stack clues when possible
            foreach (BoardItemClue existing_item in clues_items)
            {
                // A clue that can stack with an existing card is merged into it and gets no card
                // of its own; the first matching card wins.
                if (existing_item.Clue.CanStackWith(clue))
                {
                    existing_item.StackClue(clue);
                    return existing_item;
                }
            }

            // Instantiate a new Clue
            string local = LocalizationManager.instance.GetLocalizedString(clue.id + ".title");
            int clue_size = string.IsNullOrEmpty(local) ? clue.title.Length : local.Length;
            GameObject prefab = _clue_prefabs.Length > 0 ? _clue_prefabs[_clue_prefabs.Length - 1].prefab : null;
            // Example with max_chars 20, 40, 80: a 30-character title fails 30 < 20, passes 30 <
            // 40 and gets the second prefab; a 20-character title also gets the second because the
            // test is strict; a 100-character title keeps the last prefab.
            foreach (CluePrefab choice in _clue_prefabs)
            {
                if (clue_size < choice.max_chars)
                {
                    prefab = choice.prefab;
                    break;
                }
            }

            GameObject clue_obj = Instantiate(prefab);
            clue_obj.transform.SetParent(_item_root, false);
            BoardItemClue clue_item = clue_obj.GetComponent<BoardItemClue>();
            // The board position, whether restored or new, is written back to InvestigationManager
            // as the card's world position, so a later call to GetCluePosition restores the same
            // spot.
            clue_item.SetBoardPosition(GetCluePosition(clue));
            InvestigationManager.instance.SetCluePosition(clue.id, clue_obj.transform.position);
            clues_items.Add(clue_item);
            clue_item.OnGetFocus += ItemGotFocus;
            clue_item.OnLostFocus += ItemLostFocus;
            clue_item.SetClue(this, clue);
            clue_item.SetState(InvestigationManager.instance.GetClueState(clue.id));
            // A random tilt of up to 3.5 degrees either way around z.
            clue_obj.transform.Rotate(0.0f, 0.0f, UnityEngine.Random.Range(-3.5f, 3.5f));
            return clue_item;
        }

        public BoardItemGuess AddGuess(InvestigationClue guess)
        {
            if (guess.suspects_links.Length == 0)
            {
                return null;
            }

            // Find its target
            InvestigationSuspectLink best = guess.suspects_links.Where(s => s.score > 0).FirstOrDefault();
            // Rejects a guess whose chosen link has no suspect id.
            if (string.IsNullOrEmpty(best.suspect_id))
            {
                return null;
            }

            BoardItemSuspect suspect = null;
            EBoardItemState suspect_state = EBoardItemState.Normal;
            GetBoardItemSuspect(best.suspect_id, out suspect, out suspect_state);
            // A guess is not placed when its suspect is not shown on the board or has been
            // dismissed by the cop.
            if (suspect == null || suspect_state == EBoardItemState.DismissedByCop)
            {
                return null;
            }

            GameObject guess_obj = Instantiate(_guess_prefab);
            // We put it in the same parent as the suspect so that it is displayed behind
            guess_obj.transform.SetParent(suspect.pin.transform.parent, false);
            // Then we move it on its layer
            suspect.pin.transform.SetAsLastSibling();

            BoardItemGuess guess_item = guess_obj.GetComponent<BoardItemGuess>();
            guess_item.OnGetFocus += ItemGotFocus;
            guess_item.OnLostFocus += ItemLostFocus;
            guess_item.SetGuess(this, guess);
            guesses_items.Add(guess_item);
            return guess_item;
        }

        private Vector2 GetCluePosition(InvestigationClue clue)
        {
            // A stored position of exactly Vector2.zero counts as no stored position, so the clue
            // is placed again.
            if (InvestigationManager.instance != null)
            {
                Vector2 existing_item = InvestigationManager.instance.GetCluePosition(clue.id);
                if (existing_item != Vector2.zero)
                {
                    return existing_item;
                }
            }

            // If it doesn't exist, place it close to the suspect it's linked to
            float x = 0.0f;
            // Picks one suspect at random among the links with a positive score; with none, x
            // stays 0.
            string suspect_id = clue.suspects_links.Where(l=>l.score > 0).OrderBy(l => UnityEngine.Random.Range(0.0f, 1.0f)).Select(l => l.suspect_id).FirstOrDefault();
            if (string.IsNullOrEmpty(suspect_id) == false)
            {
                BoardItemSuspect suspect = null;
                EBoardItemState suspect_state = EBoardItemState.Normal;
                GetBoardItemSuspect(suspect_id, out suspect, out suspect_state);
                if (suspect != null)
                {
                    x = suspect.transform.position.x;
                }
            }
            // Keeps the card at least x_random inside the board edges. Example: board x from -3 to
            // 3 and x_random = 1 give the range -2 to 2, so a suspect at x 2.5 places the card at
            // 2.
            float x_random = UnityEngine.Random.Range(-1.2f, 1.2f);
            return new Vector2(
                Mathf.Clamp(x, zone.bounds.min.x + x_random, zone.bounds.max.x - x_random),
                UnityEngine.Random.Range(zone.bounds.min.y, zone.bounds.min.y + zone.bounds.size.y* 0.75f));
        }

        private void PopulateItemsFromInvestigation()
        {
            if (InvestigationManager.instance == null)
            {
                Debug.LogError("Can't populate list from save: Investigation Manager does not exist.");
                return;
            }
            if (InvestigationManager.instance.investigation == null)
            {
                Debug.LogError("Current Investigation is not loaded yet.");
                return;
            }

            // Seeding with the save's seed gives the same suspect order, and so the same slot for
            // each suspect, every time that save is loaded.
            System.Random rand = new System.Random(SaveManager.instance.current_save.seed);
            List<InvestigationSuspect> suspects = InvestigationManager.instance.investigation.suspects.OrderBy(s =>  rand.NextDouble()).ToList();
            foreach (InvestigationSuspect suspect in suspects)
            {
                // Suspects go in first because AddGuess and GetCluePosition look up suspect slots
                // that are already shown.
                AddSuspect(suspect, InvestigationManager.instance.GetSuspectState(suspect.id));
            }

            // Check for other already-found clues
            foreach (InvestigationClueData clue_data in SaveManager.instance.current_save.investigation.clues)
            {
                // Saved clue keys that no longer match a clue in the investigation are skipped.
                InvestigationClue clue = InvestigationManager.instance.investigation.GetClue(clue_data.key);
                if (clue != null)
                {
                    AddClue(clue);
                }
            }
        }

        public LineRenderer CreateLink()
        {
            GameObject obj = new GameObject("Link");
            obj.transform.SetParent(_arrows_root, false);
            LineRenderer link = obj.AddComponent<LineRenderer>();
            link.material = _link_material;
            link.startWidth = 0.0035f;
            link.endWidth = 0.0035f;
            // Sorting order -1 places links below renderers that keep the default order of 0.
            link.sortingOrder = -1;
            return link;
        }

        /// <summary>
        /// Only shown slots are searched, since hidden ones hold no suspect; when no slot matches,
        /// item is null and state is Normal.
        /// </summary>
        public void GetBoardItemSuspect(string id, out BoardItemSuspect item, out EBoardItemState state)
        {
            item = null;
            state = EBoardItemState.Normal;
            foreach (BoardItemSuspect suspect_item in _suspects_items)
            {
                if (suspect_item.gameObject.activeInHierarchy)
                {
                    if (suspect_item.suspect.id == id)
                    {
                        item = suspect_item;
                        state = InvestigationManager.instance.GetSuspectState(id);
                        return;
                    }
                }
            }
        }

        public void RefreshSuspect(InvestigationSuspectData suspect_data)
        {
            // Searches every slot, hidden ones included; SingleOrDefault throws if two slots share
            // the id.
            BoardItemSuspect item = suspects_items.SingleOrDefault(s => s.suspect.id == suspect_data.id);
            if (item != null)
            {
                SetSuspectState(item, suspect_data.state);
            }
        }

        private void SetSuspectState(BoardItemSuspect suspect, EBoardItemState state)
        {
            string suspect_id = suspect.suspect.id;
            // The state is stored in InvestigationManager before the item shows it.
            InvestigationManager.instance.SetSuspectState(suspect_id, state);
            suspect.SetState(state);
            // When the cop dismisses a suspect, each clue whose only non-zero links point to that
            // suspect is dismissed with it. Example: links A:2 and B:0 dismiss the clue with A;
            // A:2 and B:1 keep it; a clue with only zero scores is kept. Non-zero counts here, so
            // negative scores also keep a clue.
            if (state == EBoardItemState.DismissedByCop)
            {
                for (int i = clues_items.Count - 1; i >= 0; --i)
                {
                    BoardItemClue clue_item = clues_items[i];
                    if (clue_item.Clue.suspects_links.Where(l => l.suspect_id != suspect_id && l.score != 0).Count() == 0)
                    {
                        if (clue_item.Clue.suspects_links.Where(l => l.score != 0).Count() > 0)
                        {
                            InvestigationManager.instance.SetClueState(clue_item.Clue.id, EBoardItemState.DismissedByCop);
                            clue_item.SetState(EBoardItemState.DismissedByCop);
                        }
                    }
                }
            }
            else
            {
                // Firing lost and then got focus runs the handlers added in AddSuspect, including
                // ItemLostFocus and ItemGotFocus, so the selection, camera zoom and suspect
                // listeners all see the new state.
                suspect.OnLostFocus(suspect);
                suspect.OnGetFocus(suspect);
                _popup_suspect.Refresh();

                // Clues and guesses linked to this suspect by any link are given their own data
                // again through SetClue and SetGuess.
                foreach (BoardItemClue clue_item in clues_items)
                {
                    if (clue_item.Clue.suspects_links.Where(clue => clue.suspect_id == suspect_id).Count() > 0)
                    {
                        clue_item.SetClue(this, clue_item.Clue);
                    }
                }
                foreach (BoardItemGuess item in guesses_items)
                {
                    if (item.Guess.suspects_links.Where(clue => clue.suspect_id == suspect_id).Count() > 0)
                    {
                        item.SetGuess(this, item.Guess);
                    }
                }
            }
        }

        private void SetClueState(BoardItemClue clue, EBoardItemState state)
        {
            string clue_id = clue.Clue.id;
            InvestigationManager.instance.SetClueState(clue_id, state);
            clue.SetState(state);

            // Update
            clue.OnLostFocus(clue);
            clue.OnGetFocus(clue);
            _popup_clue.Refresh();
        }

        public override void SetFocused(bool is_focused)
        {
        }

        /// <summary>
        /// Each flag sets the locked field of every item of that kind; suspect slots are set
        /// whether or not they are shown.
        /// </summary>
        public void LockItems(bool suspects, bool clues, bool guessses)
        {
            foreach (BoardItemSuspect item in suspects_items)
            {
                item.locked = suspects;
            }

            foreach (BoardItemClue item in clues_items)
            {
                item.locked = clues;
            }

            foreach (BoardItemGuess item in guesses_items)
            {
                item.locked = guessses;
            }
        }

        public override void OnLeave()
        {
            // All three popups are closed on leaving the spot, so none stays open.
            _popup_accuse_suspect.Hide();
            _popup_suspect.Hide();
            _popup_clue.Hide();
        }

        [Serializable]
        public struct CluePrefab
        {
            public GameObject prefab;
            public int max_chars;
        }
    }
}
