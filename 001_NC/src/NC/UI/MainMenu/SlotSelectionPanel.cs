/*
 * Shows five save slots for either starting a new game or loading one, and handles moving between
 * them, choosing one and hold-to-delete. Start clones a hidden template for each slot and asks
 * SaveManager for its preview. Each preview callback fills its slot and recomputes every slot's
 * state. Show sets the mode, and ChooseSlot raises OnSlotSelected only for a slot that fits that
 * mode: empty for new, filled for load. Holding delete runs _delete_cooldown down from two
 * seconds; at zero the slot is cleared and SaveManager deletes it. _locked blocks all input for
 * 0.3 s after each enable and each deletion.
 */
using System;
using System.Linq;
using NC.I18N;
using NC.Inputs;
using NC.Music;
using NC.Save;
using FMODUnity;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace NC.UI.MainMenu {
	public class SlotSelectionPanel : MonoBehaviour {
		/// <summary>
		/// Seconds the delete input must be held before a slot is deleted.
		/// </summary>
		private const float DELETE_COOLDOWN = 2f;

		[SerializeField]
		private GameObject	_slot_prefab = null;
		[SerializeField]
		private Text		_title_text = null;
		[SerializeField]
		[EventRef]
		private string		_sfx_hover = null;

		private bool				_new_mode;
		private bool				_locked = true;
		public Action<int, bool>	OnSlotSelected;
		public Action				OnSlotSelectionCanceled;
		private SlotSelection[]		_slots;
		private SlotSelection		_selected_slot;
		private VerticalLayoutGroup _vertical_layout_group;
		/// <summary>
		/// Set once a deletion fires, so a held button cannot start a second countdown.
		/// CancelDeletion clears it when the input is released or the selection changes.
		/// </summary>
		private bool				_block_deletion;
		private float				_delete_cooldown;
		/// <summary>
		/// Makes each stick tilt move the selection by exactly one slot; it resets only when the
		/// stick returns inside ±0.25.
		/// </summary>
		private bool				_gamepad_moved;

		public SlotSelection FirstSlot { get { return _slots.FirstOrDefault(); } }

		//==============================================================================================
		//		Monobehaviour
		//==============================================================================================

		private void OnEnable() {
			Lock();
		}

		private void Lock() {
			_locked = true;

			// An empty sequence with a 0.3 s delay works as a timer that calls Unlock when it
			// completes.
			DOTween.Sequence().SetDelay(0.3f).OnComplete(() => {
				Unlock();
			});
		}

		private void Unlock() {
			_locked = false;
		}

		private void OnRectTransformDimensionsChange() {
			if (_vertical_layout_group == null) {
				_vertical_layout_group = GetComponentInChildren<VerticalLayoutGroup>();
			}

			// A 720-pixel-high screen gets 28 px of top padding and 28 px spacing; any other
			// height gets no padding and 5 px spacing. Start likewise sizes slots to 64 or 82 px
			// high.
			if (Screen.height == 720) {
				_vertical_layout_group.padding = new RectOffset(0, 0, 28, 0);
				_vertical_layout_group.spacing = 28f;
			} else {
				_vertical_layout_group.padding = new RectOffset(0, 0, 0, 0);
				_vertical_layout_group.spacing = 5f;
			}
		}

		private void Start() {
			//start by hiding the example slot
			_slot_prefab.SetActive(false);

			if (_vertical_layout_group == null) {
				_vertical_layout_group = GetComponentInChildren<VerticalLayoutGroup>();
			}

			//create 5 slots
			_slots = new SlotSelection[5];
			for (int i = 0; i < 5; i++) {
				//get instance of prefab
				GameObject slot_go = GameObject.Instantiate(_slot_prefab) as GameObject;
				//set active
				slot_go.transform.SetParent(_slot_prefab.transform.parent);
				// string.Format fills a {0} in the template's name with the 1-based slot number,
				// and the Unity "(Clone)" suffix is removed. For example, a template named "Slot
				// {0}" gives "Slot 1".
				slot_go.name = string.Format(slot_go.name, i + 1).Replace("(Clone)", string.Empty);
				slot_go.SetActive(true);
				slot_go.transform.localScale = Vector3.one;

				//set behavior
				int index = i;
				SlotSelection slot_behavior = slot_go.GetComponent<SlotSelection>();
				slot_behavior.SetData(index, null);
				slot_behavior.SetState(true, true);
				slot_behavior.OnSlotSelected += ChooseSlot;
				_slots[i] = slot_behavior;

				//load data for slot
				SaveManager.instance.LoadPreview(index, (SaveSlot s) => {
					slot_behavior.SetData(index, s);
					UpdateSlotState();
				});
			}

			if (_slots != null) {
				for (int i = 0; i < 5; i++) {
					if (Screen.height == 720) {
						_slots[i].GetComponent<RectTransform>().sizeDelta = new Vector2(_slots[i].GetComponent<RectTransform>().rect.width, 64f);
					} else {
						_slots[i].GetComponent<RectTransform>().sizeDelta = new Vector2(_slots[i].GetComponent<RectTransform>().rect.width, 82f);
					}
				}
			}

			_delete_cooldown = DELETE_COOLDOWN;
		}

		private void Update() {

			// While locked, even cancel is ignored.
			if (_locked) {
				return;
			}

			InputActionSet inputs = InputManager.instance.Actions;
			if (inputs.IsController()) {
				//using controller
				bool up = inputs.move.Y > 0.25f;
				bool down = inputs.move.Y < -0.25f;
				//no selection yet: move to the first slot
				if (_selected_slot == null) {
					down = true;
				}

				if (up || down) {
					if (!_gamepad_moved) {
						_gamepad_moved = true;

						int index = 0;
						if (_selected_slot != null) {
							index = Array.FindIndex(_slots, (SlotSelection w) => { return w == _selected_slot; });
							UnselectSlot(_selected_slot);
						}
						int steps = 0;
						if (up) {
							do {
								index--;
								index = index < 0 ? _slots.Length - 1 : index;
							} while (!_new_mode && !_slots[index].has_data && ++steps < _slots.Length);
							SelectSlot(_slots[index]);
						} else if (down) {
							do {
								index++;
								index = index >= _slots.Length ? 0 : index;
							} while (!_new_mode && !_slots[index].has_data && ++steps < _slots.Length);
							SelectSlot(_slots[index]);
						}
					}
				}
				if (_selected_slot != null) {
					if (_selected_slot.slot != null) {
						// Only a slot with save data can be deleted; holding the special input
						// counts down and shows the delete button.
						if (inputs.special.IsPressed) {

							if (!_block_deletion) {
								_delete_cooldown -= Time.deltaTime;
								_selected_slot.ShowDeleteButton();
							}
						} else {
							//cancel deletion
							CancelDeletion();
						}
					}
				}
				if (inputs.cancel.WasPressed) {
					Cancel();
				}

				if (!up && !down) {
					_gamepad_moved = false;
				}
			} else {
				//using mouse
				if (inputs.special.IsPressed || Input.GetKey(KeyCode.Delete) || Input.GetKey(KeyCode.Backspace)) {
					if (!_block_deletion && _selected_slot != null && _selected_slot.slot != null) {
						_delete_cooldown -= Time.deltaTime;
						_selected_slot.ShowDeleteButton();
					}
				} else {
					//cancel deletion
					CancelDeletion();
				}
				if (inputs.cancel.WasPressed) {
					Cancel();
				}
			}

			//delete cooldown
			if (_selected_slot != null) {
				// The fill shows the elapsed share of the hold: after 0.5 s, the cooldown is 1.5
				// and the fill is 1 - 1.5 / 2 = 0.25.
				_selected_slot.delete_progress.fillAmount = Mathf.Max(0f, 1f - (_delete_cooldown / DELETE_COOLDOWN));
				if (_delete_cooldown <= 0f) {
					//deletion triggered
					Lock();
					_block_deletion = true;
					_delete_cooldown = DELETE_COOLDOWN;
					int slot_to_delete = _selected_slot.index;
					_selected_slot.HideDeleteButton();
					_selected_slot.Unselect();
					_selected_slot.SetData(slot_to_delete, null);
					// An emptied slot is selectable only in new-game mode.
					_selected_slot.SetState(_new_mode, false);

					DeleteSlot(slot_to_delete, () => {
						//reset to full
						_selected_slot.delete_progress.fillAmount = 0f;

						//set selection on the button
						if (_new_mode) {
							// SelectSlot returns early while _locked, so this reselection takes
							// effect only if the callback arrives after the 0.3 s lock has ended.
							SelectSlot(_selected_slot);
						}
					});
				} else if (inputs.validate.IsPressed) {
					// Holding validate chooses the slot; ChooseSlot itself checks that the slot
					// fits the mode.
					ChooseSlot(_selected_slot);
				}
			}
		}

		//cancel deletion progress (to call again after triggering deletion once)
		private void CancelDeletion() {
			//cancel deletion
			_delete_cooldown = DELETE_COOLDOWN;
			// Clearing the block re-arms deletion once the input has been released.
			_block_deletion = false;
			if (_selected_slot != null) {
				_selected_slot.delete_progress.fillAmount = 0f;
				_selected_slot.HideDeleteButton();
			}
		}

		//==============================================================================================
		//		Public methods
		//==============================================================================================

		public void PointerEnter(SlotSelection s) {
			// Hovering selects a slot; leaving it clears the selection only if it is still the
			// current one.
			SelectSlot(s);
		}

		public void PointerExit(SlotSelection s) {
			UnselectSlot(s);
		}

		public void Show(bool new_mode, ActionDisplayPanel actions_display) {
			_new_mode = new_mode;

			_title_text.text = _new_mode ? "UI.MENU.NEW" : "UI.MENU.LOAD";
			
			//set appropriate button for the right save menu
			UpdateSlotState();

			this.gameObject.SetActive(true);

			// Maps Action1 to select, Action4 to delete and Action2 to back; the fourth pair is
			// left unused.
			actions_display.Show(InputControlType.Action1, "UI.SELECT",
								 InputControlType.Action4, "UI.DELETE",
								 InputControlType.Action2, "UI.BACK",
								 InputControlType.None, null, false);
		}

		private void UpdateSlotState() {
			if (_slots == null) {
				return;
			}
			foreach (SlotSelection s in _slots) {
				// Stops at an unfilled entry in case a preview callback runs while Start is still
				// filling the array.
				if (s == null) {
					break;
				}

				// In new mode an empty slot gets (true, false) and a filled one (false, true); in
				// load mode an empty slot gets (false, false) and a filled one (true, true).
				bool state = s.slot == null ? _new_mode : !_new_mode;
				if (_new_mode) {
					s.SetState(state, !state);
				} else {
					s.SetState(state, s.slot != null);
				}
			}
		}

		public void Hide() {
			this.gameObject.SetActive(false);
		}

		public void Cancel( ) {
			Hide();
			// UnselectSlot returns early while _locked, so a cancel during the lock leaves the
			// selection set.
			UnselectSlot(_selected_slot);
			if (OnSlotSelectionCanceled != null) {
				OnSlotSelectionCanceled.Invoke();
			}
		}

		public void ChooseSlot(SlotSelection slot) {
			// The slot must belong to this panel and fit the current mode; listeners are notified
			// before the panel hides.
			if (_slots.Contains(slot) && IsSelectable(slot)) {
				if (OnSlotSelected != null) {
					OnSlotSelected.Invoke(slot.index, _new_mode);
				}
				Hide();
			}
		}

		public void DeleteSlot(int slot_idx, Action callback) {
			// A negative index is ignored and its callback never runs.
			if (slot_idx >= 0) {
				SaveManager.instance.DeleteSlot(slot_idx, () => {
					if (callback != null) {
						callback.Invoke();
					}
				});
			}
		}

		private bool IsSelectable(int i) {
			return ((_slots[i].slot == null && _new_mode) || (_slots[i].slot != null && !_new_mode));
		}

		private bool IsSelectable(SlotSelection slot) {
			return slot != null && ((slot.slot == null && _new_mode) || (slot.slot != null && !_new_mode));
		}

		public void SelectSlot(SlotSelection slot) {

			// While locked, hovering or stick movement cannot change the selection.
			if (_locked) {
				return;
			}

			//new selection, cancel any deletion
			CancelDeletion();

			// An ineligible slot is still highlighted but plays no hover sound.
			_selected_slot = slot;
			if (_selected_slot != null) {
				if (IsSelectable(_selected_slot)) {
					if (!string.IsNullOrEmpty(_sfx_hover)) {
						MusicManager.instance.PlayEventRef(_sfx_hover);
					}
				}
				_selected_slot.Select();
			}
		}

		public void UnselectSlot(SlotSelection slot) {

			if (_locked) {
				return;
			}

			// Only the current selection is cleared; leaving any other slot changes nothing.
			if (_selected_slot == slot) {
				//hide slot in any case
				CancelDeletion();

				if (_selected_slot != null) {
					_selected_slot.Unselect();
				}
				_selected_slot = null;
			}
		}
	}
}
