using System.Collections.Generic;
using System.Linq;
using NC.I18N;
using NC.Investigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Room
{
    /// <summary>
    /// Clue card on the corkboard. Clues with the same title stack on one card. The card draws a
    /// link from its pin to every suspect its clues point to with a positive score, or to the guess
    /// pinned on that suspect; suspects dismissed by the cop get no link.
    /// </summary>
    public class BoardItemClue : BoardItem
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Image _paper;
        [SerializeField] private Image _pin;
        [SerializeField] private GameObject _stack;

        private RoomInvestigationBoard _board;
        private readonly List<LineRenderer> _arrows = new List<LineRenderer>();

        public InvestigationClue Clue { get; private set; }
        public List<InvestigationClue> stacked_clues { get; } = new List<InvestigationClue>();

        public override Vector3 pin_position { get { return _pin.transform.position; } }

        public void SetClue(RoomInvestigationBoard board, InvestigationClue clue)
        {
            _board = board;
            Clue = clue;
            name = "Clue #" + clue.id;

            _text.text = clue.id + ".title";
            _text.GetComponent<LocalizedText>().UpdateKeyAndTextContent();

            UpdateArrows();
        }

        public void StackClue(InvestigationClue clue)
        {
            stacked_clues.Add(clue);
            if (_stack != null) _stack.SetActive(true);
            UpdateArrows();
        }

        /// <summary>
        /// The position is in world units on the board plane; the card keeps its depth.
        /// </summary>
        public void SetBoardPosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }

        public void SetState(EBoardItemState s)
        {
            state = s;

            // Same tints as the suspect cards.
            switch (state)
            {
                case EBoardItemState.Normal:
                    _paper.color = Color.white;
                    _pin.gameObject.SetActive(true);
                    break;

                case EBoardItemState.DismissedByCop:
                    _paper.color = Color.Lerp(Color.black, Color.white, 0.15f);
                    _pin.gameObject.SetActive(false);
                    break;

                case EBoardItemState.DismissedByPlayer:
                    _paper.color = Color.Lerp(Color.black, Color.white, 0.5f);
                    _pin.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the links; each suspect or guess is linked once, whatever the number of clues
        /// on the card pointing to it.
        /// </summary>
        public void UpdateArrows()
        {
            foreach (LineRenderer arrow in _arrows)
            {
                Destroy(arrow.gameObject);
            }
            _arrows.Clear();

            List<BoardItem> targets = new List<BoardItem>();
            foreach (InvestigationClue clue in stacked_clues.Prepend(Clue))
            {
                foreach (InvestigationSuspectLink link in clue.suspects_links.Where(l => l.score > 0))
                {
                    BoardItemSuspect suspect;
                    EBoardItemState suspect_state;
                    _board.GetBoardItemSuspect(link.suspect_id, out suspect, out suspect_state);
                    if (suspect == null || suspect_state == EBoardItemState.DismissedByCop) continue;

                    // A guess is pinned on the suspect its first positive link names (see AddGuess).
                    BoardItem target = _board.guesses_items.FirstOrDefault(g => g.Guess.suspects_links.FirstOrDefault(l => l.score > 0).suspect_id == link.suspect_id);
                    if (target == null) target = suspect;
                    if (targets.Contains(target)) continue;
                    targets.Add(target);

                    LineRenderer arrow = _board.CreateLink();
                    arrow.positionCount = 2;
                    arrow.SetPosition(0, pin_position);
                    arrow.SetPosition(1, target.pin_position);
                    _arrows.Add(arrow);
                }
            }
        }
    }
}
