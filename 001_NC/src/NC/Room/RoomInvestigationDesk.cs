/*
 * Runs the desk room spot. It builds desk documents from the saved unanalyzed clues, shows them
 * three at a time in fixed slots, and pages through them with bumpers, the scroll wheel or arrow
 * keys. Focusing a document shows a popup and previews its time cost, and holding validate starts
 * a 1.5 second load. OnSelectionComplete then spends the time, marks the clue analyzed and unlocks
 * its listed sub-clues. Each clue goes to the board or back onto the desk as a new document.
 * _documents holds the desk order, and _documents_index is the first document shown.
 */
using DG.Tweening;
using NC.Investigation;
using NC.Music;
using NC.Save;
using NC.Timeline;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Room
{
    public class RoomInvestigationDesk : RoomSpot
    {
        /// <summary>
        /// _camera_point anchors focus and the off-screen entry and exit positions. The three slots
        /// take the page's documents in order.
        /// </summary>
        [SerializeField]
        Transform _camera_point;
        [SerializeField]
        Transform _doc1_slot;
        [SerializeField]
        Transform _doc2_slot;
        [SerializeField]
        Transform _doc3_slot;

        [SerializeField]
        DeskUI _desk_ui;
        [SerializeField]
        DeskItemPopUp _popup_document;

        [SerializeField]
        RoomInvestigationBoard _board;

        /// <summary>
        /// Documents currently placed in the three slots, or null where the page has fewer than
        /// three.
        /// </summary>
        DeskItem _doc1;
        DeskItem _doc2;
        DeskItem _doc3;

        /// <summary>
        /// Set by DocumentGotFocus and cleared on focus loss. Analysis acts only on this document.
        /// </summary>
        DeskItem _focused_document;

        List<DeskItem> _documents = new List<DeskItem>();
        int _documents_index;

        bool _is_analyzing;
        /// <summary>
        /// Set when a page step fires and cleared on the first frame with no paging input, so a
        /// held bumper or continuous scroll pages once.
        /// </summary>
        bool _block_scroll;

        /// <summary>
        /// Set by GoToBoard and reset by OnStart and OnLeave. Code outside this class reads it.
        /// </summary>
        public bool board_requested { get; private set; }

        public int desk_document_count => _documents.Count;

        // Start is called before the first frame update
        void Start()
        {
            // Documents can only be built once the save and the investigation exist, which may be
            // after Start.
            StartCoroutine(WaitAndCreateDocuments());

            _documents_index = 0;
            _desk_ui.gameObject.SetActive(false);
        }

        IEnumerator WaitAndCreateDocuments()
        {
            // Polls at each frame end. If any of these never becomes available, no documents are
            // created.
            while (!SaveManager.IsLoaded || InvestigationManager.instance == null || InvestigationManager.instance.investigation == null)
            {
                yield return new WaitForEndOfFrame();
            }


            CreateDocuments();
        }

        // Update is called once per frame
        void Update()
        {
            // While paused, a running analysis is dropped and all desk input is ignored.
            if (UI.PausePanel.is_active)
            {
                if (_is_analyzing)
                    CancelAnalysis();

                return;
            }

            if (_popup_document.is_analyzable)
            {
                // Pressing validate on a focused, affordable document starts the 1.5 s load.
                // Releasing before the load finishes cancels it.
                if (Inputs.InputManager.instance.Actions.validate.WasPressed && _focused_document != null)
                {
                    _popup_document.HighlightAction();
                    StartLoading(1.5f);
                    _is_analyzing = true;
                }
                else if (Inputs.InputManager.instance.Actions.validate.WasReleased)
                {
                    CancelAnalysis();
                }
            }

            if (!_is_analyzing)
            {
                // Right bumper, scrolling down or the right arrow pages forward, and the mirror
                // inputs page back. Neither works during an analysis.
                if (Inputs.InputManager.instance.Actions.ActiveDevice.RightBumper.IsPressed ||
                    Input.mouseScrollDelta.y < 0 || Input.GetKeyDown(KeyCode.RightArrow))
                {
                    if (!_block_scroll)
                    {
                        _block_scroll = true;
                        NextDocuments();
                    }
                }
                else if (Inputs.InputManager.instance.Actions.ActiveDevice.LeftBumper.IsPressed ||
                    Input.mouseScrollDelta.y > 0 || Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    if (!_block_scroll)
                    {
                        _block_scroll = true;
                        PreviousDocuments();
                    }
                }
                else
                {
                    _block_scroll = false;
                }
            }
        }

        void CancelAnalysis()
        {
            if (_focused_document != null)
            {
                _popup_document.StopHighlightAction();
            }
            ClearLoading();
            _is_analyzing = false;
        }

        public override void OnStart()
        {
            _desk_ui.gameObject.SetActive(true);

            board_requested = false;

            CanvasGroup desk_group = _desk_ui.GetComponent<CanvasGroup>();
            desk_group.alpha = 0;

            Sequence s = DOTween.Sequence();
            s.AppendInterval(.5f);
            s.Append(desk_group.DOFade(1, 1f).SetEase(Ease.OutQuart));

            if (_doc1 != null) _doc1.interactable = true;
            if (_doc2 != null) _doc2.interactable = true;
            if (_doc3 != null) _doc3.interactable = true;

            CheckArrows();

            base.OnStart();
        }

        public override void OnSelectionComplete()
        {
            if (_focused_document != null)
            {
                _popup_document.StopHighlightAction();
                _popup_document.Hide();
                AnalyzeDocument();
            }
        }

        void AnalyzeDocument()
        {
            _is_analyzing = false;
            if (MusicManager.instance != null)
            {
                MusicManager.instance.PlayOneShot("select_file");
            }


            InvestigationClue clue_to_analyze = _focused_document.clue;

            GameObject clue_object = _focused_document.gameObject;

            // Cost is scaled by the save's difficulty multiplier, or used as is without a loaded
            // save. For example, cost 20 with multiplier 1.5 consumes 30.
            float cost_multiplier = SaveManager.IsLoaded ? SaveManager.instance.current_save.difficulty.doc_analysis_mul : 1;

            // Register analyze, unlock and consume
            TimelineManager.instance.Consume(clue_to_analyze.cost * cost_multiplier, ENightScene.Room);
            InvestigationManager.instance.MarkClueAsAnalyzed(clue_to_analyze.id);


            // Find others to unlock
            List<InvestigationClue> clues_to_get = new List<InvestigationClue>();
            // The analyzed clue comes first, followed by each listed unlock the investigation
            // knows. Unknown ids are logged and skipped.
            clues_to_get.Add(clue_to_analyze);

            if (clue_to_analyze.unlock != null && clue_to_analyze.unlock.Length > 0)
            {
                foreach (string unlockable in clue_to_analyze.unlock)
                {
                    InvestigationClue sub_clue = InvestigationManager.instance.investigation.GetClue(unlockable);
                    if (sub_clue != null)
                    {
                        clues_to_get.Add(sub_clue);
                    }
                    else if (sub_clue == null)
                    {
                        Debug.LogError($"Unknow clue [{unlockable}].");
                    }
                }
            }

            // Process
            foreach (var clue in clues_to_get)
            {
                InvestigationManager.instance.UnlockClue(clue.id);

                // The analyzed clue was just marked analyzed, so it goes to the board. Sub-clues
                // already analyzed also go there, while new ones become desk documents or board
                // entries through UseClue.
                if (InvestigationManager.instance.IsClueAnalyzed(clue.id))
                {
                    SendToBoard(clue);
                }
                else
                {
                    UseClue(clue, true, true);
                }

                // The analyzed document's object is nudged up to 3.5 units in the local XY plane,
                // held for 2 seconds, raised to local y 15, then destroyed.
                Vector3 random_offset = clue_object.transform.localPosition + (Vector3)(Random.insideUnitCircle * 3.5f);
                DOTween.Sequence()
                    .Append(clue_object.transform.DOLocalMove(random_offset, .2f).SetEase(Ease.InOutQuad))
                    .AppendInterval(2)
                    .Append(clue_object.transform.DOLocalMoveY(15, .2f).SetEase(Ease.InOutQuad))
                    .OnComplete(() => DestroyClue(clue_object))
                    .Play();
            }

            // Clean doc
            _focused_document.Analyzed();
            // Removal shifts later documents down by one, so the current page refills from the
            // next one.
            _documents.Remove(_focused_document);

            // Reorganize
            if (GetDocument(_documents_index) == null)
            {
                _documents_index -= DOCUMENT_SIZE;
            }
            // Earlier documents are not hidden: the remaining ones keep their objects and only
            // move to new slots.
            ReorganizeDocuments(true, false, 1);
        }

        void ReorganizeDocuments(bool anim=true, bool hide_previous=true, int direction=1)
        {
            // With no documents, the counter shows zero and the slot fields keep their last
            // values.
            if (_documents.Count == 0)
            {
                _desk_ui.SetSpotData(0);
                return;
            }

            // Clamping keeps the index inside the list before the three slots are read.
            _documents_index = Mathf.Clamp(_documents_index, 0, _documents.Count - 1);
            
            // Disable
            if (hide_previous)
            {
                HideDocument(_doc1, direction);
                HideDocument(_doc2, direction);
                HideDocument(_doc3, direction);
            }

            // Retrieve
            _doc1 = GetDocument(_documents_index);
            _doc2 = GetDocument(_documents_index + 1);
            _doc3 = GetDocument(_documents_index + 2);

            // Position
            PlaceDocument(_doc1, _doc1_slot, anim, direction);
            PlaceDocument(_doc2, _doc2_slot, anim, direction);
            PlaceDocument(_doc3, _doc3_slot, anim, direction);

            // Arrows
            CheckArrows();

            // Refresh UI
            _desk_ui.SetSpotData(_documents.Count);
            _desk_ui.SetSpotSelection(_documents_index, DOCUMENT_SIZE);
        }

        void CheckArrows()
        {
            // Back is enabled past the first page; forward is enabled while more than three
            // documents remain from the index. With five documents, index 0 enables forward (0 <
            // 2) and index 3 does not.
            _desk_ui.EnableArrows(_documents_index > 0, _documents_index < _documents.Count - DOCUMENT_SIZE);
        }

        DeskItem GetDocument(int index)
        {
            if (index >= 0 && index < _documents.Count)
            {
                return _documents[index];
            }

            return null;
        }

        void PlaceDocument(DeskItem doc, Transform slot, bool anim=true, int direction=1)
        {
            if (doc == null) return;

            // When animated, only a document that is already visible and interactable moves from
            // where it is; others first jump to the entry point.
            bool was_active = doc.gameObject.activeInHierarchy && doc.interactable;
            doc.gameObject.SetActive(true);
            doc.transform.parent = slot;
            doc.interactable = true;
            doc.transform.localRotation = doc.base_rotation;

            if (anim)
            {
                if (!was_active)
                {
                    // The entry start is 0.5 units beside the camera point at slot-1 height: +0.5
                    // on x when paging back (direction 1) and -0.5 when paging forward.
                    float anim_offset = direction > 0 ? -.5f : .5f;
                    doc.transform.position = new Vector3(_camera_point.position.x - anim_offset, _doc1_slot.transform.position.y, _camera_point.position.z);
                }

                doc.MoveToDesk();
            }
            else
            {
                // Without animation the document snaps into its slot and stays non-interactable
                // until OnStart enables the slotted documents.
                doc.transform.localPosition = Vector3.zero;
                doc.interactable = false;
            }
        }

        void HideDocument(DeskItem doc, int direction=1)
        {
            if (doc == null) return;

            doc.interactable = false;

            // The exit target is 1.25 units beside and 0.5 beyond the camera point, on the side
            // opposite the entry: -1.25 on x for direction 1.
            float anim_offset = direction > 0 ? -1.25f : 1.25f;

            Vector3 target_position = new Vector3(_camera_point.position.x + anim_offset, _doc1_slot.transform.position.y, _camera_point.position.z + .5f);
            // Running tweens are killed so an earlier move does not fight the exit move.
            doc.transform.DOKill();
            doc.transform.DOMove(target_position, .85f)
                .SetEase(Ease.OutQuart)
                .OnComplete(() =>
                {
                    // Once off screen, the document returns under the desk and is hidden, ready to
                    // be placed again.
                    doc.transform.parent = transform;
                    doc.gameObject.SetActive(false);
                });
        }

        public void PreviousDocuments()
        {
            if (_documents_index > 0)
            {
                // Paging back uses direction 1 and paging forward uses -1; the direction picks the
                // sides of the exit and entry offsets.
                _documents_index -= DOCUMENT_SIZE;

                _desk_ui.ClickPrevious();
                ReorganizeDocuments(true, true, 1);
            }
        }

        public void NextDocuments()
        {
            // Advances only when another page exists. With six documents, index 3 cannot advance,
            // since 6 is not below 6.
            if ((_documents_index + DOCUMENT_SIZE) < _documents.Count)
            {
                _documents_index += DOCUMENT_SIZE;

                _desk_ui.ClickNext();
                ReorganizeDocuments(true, true, -1);
            }
        }

        TweenCallback DestroyClue(GameObject clue)
        {
            Destroy(clue);
            return null;
        }
        
        void CreateDocuments()
        {
            // Only unanalyzed saved clues are used. Documents are created hidden and laid out once
            // at the end without animation, while non-document clues go straight to the board.
            foreach (InvestigationClueData data in SaveManager.instance.current_save.investigation.clues)
            {
                if (!data.analyzed)
                {                    
                    InvestigationClue clue = InvestigationManager.instance.investigation.GetClue(data.key);
                    if (clue == null)
                    {
                        Debug.LogError($"Unknow clue [{data.key}].");
                        continue;
                    }
                    else
                    {
                        UseClue(clue, false);
                    }
                }
            }
            _documents_index = 0;
            ReorganizeDocuments(false);
        }

        /// <summary>
        /// Documents are parented to the desk and appended to the list. With reoragnize they are
        /// shown and laid out at once; otherwise they stay hidden for a later layout. Non-document
        /// clues go to the board only when can_send_to_board is set.
        /// </summary>
        internal void UseClue(InvestigationClue clue, bool reoragnize=true, bool can_send_to_board=true)
        {
            if (clue.is_document)
            {
                // CreateDocument returns null when the art has no prefab: no document is added.
                DeskItem doc = CreateDocument(clue);
                if (doc == null) return;

                doc.transform.parent = transform;
                doc.transform.localPosition = Vector3.zero;

                _documents.Add(doc);

                if (reoragnize)
                {
                    doc.gameObject.SetActive(true);
                    ReorganizeDocuments();
                }
                else
                {
                    doc.gameObject.SetActive(false);
                }
            }
            else if (can_send_to_board)
            {
                SendToBoard(clue);
            }
        }

        DeskItem CreateDocument(InvestigationClue clue)
        {
            // The prefab is chosen by the clue's art. Its stored rotation becomes the base
            // rotation that PlaceDocument restores.
            DeskItemPrefab prefab_item = Configurator.instance.game_props.investigation.GetPrefabForDeskItem(clue.art);

            if (prefab_item.prefab == null)
            {
                Debug.LogError($"No prefab found for clue [{clue.id}]. Check investigation SO.prefabs!");
                return null;
            }

            GameObject go = Instantiate(prefab_item.prefab);
            DeskItem doc = go.GetComponent<DeskItem>();

            // Prefabs without a DeskItem get one added, and their focus events are wired to this
            // desk.
            if (doc == null) doc = go.AddComponent<DeskItem>();
            doc.clue = clue;
            doc.base_rotation = Quaternion.Euler(prefab_item.rotation);

            doc.OnGetFocus += DocumentGotFocus;
            doc.OnFocusLost += DocumentLostFocus;            

            // A prefab with no collider of any kind gets a box collider, enlarged 1.42 times in x
            // and doubled in y and z.
            if (go.GetComponent<Collider>() == null)
            {
                BoxCollider col = go.AddComponent<BoxCollider>();
                col.size = new Vector3(col.size.x * 1.42f, col.size.y * 2, col.size.z * 2);
            }
            go.name = $"Document #{clue.id}";
            return doc;
        }

        void SendToBoard(InvestigationClue clue)
        {
            if (clue != null)
            {
                // Clues arriving through UseClue are marked analyzed here as well as those from
                // AnalyzeDocument.
                InvestigationManager.instance.MarkClueAsAnalyzed(clue.id);
                _board.AddClue(clue);
            }
        }

        public void DocumentLostFocus(DeskItem doc)
        {
            // Focus events are ignored unless the desk spot is the active one.
            if (!RoomFlow.instance.is_on_desk)
                return;

            _popup_document.Hide();
            // Losing focus hides the popup, cancels the time preview and clears any running load.
            TimelineManager.instance.CancelPreview();

            if (_focused_document != null)
            {
                _focused_document = null;
            }
            ClearLoading();
        }

        public void DocumentGotFocus(DeskItem doc)
        {
            if (!RoomFlow.instance.is_on_desk)
                return;

            // Analyzed documents never take focus, so they cannot be previewed or analyzed again.
            if (doc.is_analyzed)
                return;

            _focused_document = doc;
            _focused_document.SetFocused(_camera_point);

            _popup_document.SetContent(doc);
            _popup_document.Show();

            float cost_multiplier = SaveManager.IsLoaded ? SaveManager.instance.current_save.difficulty.doc_analysis_mul : 1;
            // Affordable documents get a cost preview and an analyzable popup. The others show the
            // not-enough-time notice and cannot be analyzed.
            if (TimelineManager.instance.CanConsume(doc.clue.cost * cost_multiplier, ENightScene.Room))
            {
                doc.analyzable = true;
                TimelineManager.instance.PreviewConsume(doc.clue.cost * cost_multiplier, ENightScene.Room);

                _popup_document.SetAnalyzable(true);
            }
            else
            {
                doc.analyzable = false;
                TimelineManager.instance.DisplayNotEnoughTime();

                _popup_document.SetAnalyzable(false);
            }
        }

        public override void SetFocused(bool is_focused)
        {
            // Losing the spot's focus only hides the popup; gaining it does nothing here.
            if (!is_focused)
            {
                _popup_document.Hide();
            }
        }

        public override void OnLeave()
        {
            _popup_document.Hide();

            CanvasGroup desk_group = _desk_ui.GetComponent<CanvasGroup>();
            // The UI object is disabled only after the one-second fade ends.
            desk_group.DOFade(0, 1f).SetEase(Ease.OutQuart).OnComplete(() =>
                _desk_ui.gameObject.SetActive(false)    
            );

            board_requested = false;
        }

        public void GoToBoard()
        {
            board_requested = true;
        }

        /// <summary>
        /// Documents per page, matching the three slots.
        /// </summary>
        const int DOCUMENT_SIZE = 3;
    }
}
