/*
 * Shows one save slot: its number, nights reached, investigation title, last-used date, play time
 * and a screenshot chosen by night, plus a highlight and an optional delete button. A caller fills
 * it with SetData and sets its state with SetState. It then calls Select and Unselect as focus
 * moves, and ShowDeleteButton and HideDeleteButton for deletion. Non-interactable slots are dimmed
 * to 0.62 alpha; Select on a slot with data and ShowDeleteButton raise the group to full opacity,
 * and the unselect and hide paths restore the dimmed value. The highlight and delete fades are
 * DOTween tweens that kill any running tween on the same target before starting.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using NC.Save;
using NC.I18N;
using NC.Investigation;

namespace NC.UI.MainMenu
{
    public class SlotSelection : MonoBehaviour
    {
        public Image base_background;
        public Image screenshot;
        public Image selected_background;
        public CanvasGroup canvas_group;
        [SerializeField] TextMeshProUGUI _slot_count;
        public GameObject infos;
        [SerializeField] TextMeshProUGUI _night, _nights_count, _killer, _date, _play_time;
        public GameObject delete_button;
        public Image delete_progress;
        public UIFriction friction;
        public Sprite[] images;

        /// <summary>
        /// Makes ShowDeleteButton and HideDeleteButton act only on a real change, so repeated calls
        /// don't restart the fades.
        /// </summary>
        bool is_delete_displayed = false;

        public System.Action<SlotSelection> OnSlotSelected;


        public int index { get; private set; }
        public SaveSlot slot { get; private set; }
        public bool interactable { get; private set; }
        /// <summary>
        /// A null slot means the slot is empty.
        /// </summary>
        public bool has_data { get { return slot != null; } }

        /// <summary>
        /// A slot can be deleted only when the prefab has a delete button and the slot holds data.
        /// </summary>
        public bool is_deletable { get { return (delete_button != null && slot != null); } }

        void OnEnable()
        {
            // Clears any highlight and delete button left over from the last time the object was
            // shown.
            selected_background.color = new Color(1, 1, 1, 0);
            if (delete_button != null)
                delete_button.SetActive(false);
        }
        public void SetData(int index, SaveSlot slot)
        {
            this.index = index;
            // The slot number is optional and one-based: index 2 shows "3".
            if (_slot_count != null)
                _slot_count.text = (index + 1).ToString();

            int night = 0;
            if (slot != null)
            {
                // The displayed night is one past the nights already passed, so 2 passed nights
                // shows night 3; the same count picks the screenshot below.
                night = slot.passed_nights.Count;
                _night.text = LocalizationManager.instance.GetLocalizedString("UI.NIGHT");
                _nights_count.text = (night + 1).ToString();
                _date.text = slot.last_used_date.ToString("dd/MM/yyyy HH:mm:ss");
                _play_time.text = slot.total_play_time_string;
                _killer.text = string.Empty;
                if (slot.investigation != null &&
                    !string.IsNullOrEmpty(slot.investigation.investigation_id))
                {
                    InvestigationScript script = Configurator.instance.game_props.investigation.GetInvestigation(slot.investigation.investigation_id);
                    // If no script matches the id, the killer field stays empty.
                    if (script != null)
                    {
                        _killer.text = script.title;
                        _killer.GetComponent<global::NC.I18N.LocalizedText>().UpdateKeyAndTextContent();
                    }
                }
            }
            else
            {
                // An empty slot shows night 1 and zero play time; the night label is not set on
                // this path.
                _nights_count.text = "1";
                _date.text = string.Empty;
                _play_time.text = "00:00:00";
                _killer.text = string.Empty;
            }
            // Screenshots are indexed by passed nights, so an empty slot uses images[0]; with 5
            // images, 5 passed nights logs an error and clears the sprite.
            if (night < images.Length)
                screenshot.sprite = images[night];
            else
            {
                Debug.LogError("Cannot set screenshot for night " + night, this);
                screenshot.sprite = null;
            }

            this.slot = slot;
        }

        public void SetState(bool interactable, bool display_infos)
        {
            this.interactable = interactable;
            friction.set_focus_pointer = interactable;
            // Non-interactable slots are dimmed to 0.62 alpha.
            canvas_group.alpha = interactable ? 1 : 0.62f;
            infos.gameObject.SetActive(display_infos);
        }

        public void Select()
        {
            if (interactable)
            {
                selected_background.DOKill();
                selected_background.DOFade(1, 0.5f).SetEase(Ease.OutQuart);
            }
            // A slot with data becomes fully opaque when selected, even when it is not
            // interactable.
            if (has_data)
            {
                canvas_group.alpha = 1;
            }
        }
        public void Unselect()
        {
            if (interactable)
            {
                selected_background.DOKill();
                selected_background.DOFade(0, 0.5f).SetEase(Ease.OutQuart);
            }
            else
                canvas_group.alpha = interactable ? 1 : 0.62f;
        }

        public void ShowDeleteButton()
        {
            if (!is_delete_displayed)
            {
                is_delete_displayed = true;
                canvas_group.alpha = 1;
                delete_button.SetActive(true);
                CanvasGroup cgroup = delete_button.GetComponent<CanvasGroup>();
                // The fade-in starts from transparent, even if a fade-out was halfway through.
                cgroup.alpha = 0;
                cgroup.DOKill();
                cgroup.DOFade(1, 0.25f).SetEase(Ease.OutQuart);
            }
        }

        public void HideDeleteButton()
        {
            if (is_delete_displayed)
            {
                is_delete_displayed = false;
                canvas_group.alpha = interactable ? 1 : 0.62f;
                CanvasGroup cgroup = delete_button.GetComponent<CanvasGroup>();
                cgroup.DOKill();
                // The button is deactivated only once the fade-out finishes; DOKill in
                // ShowDeleteButton stops this tween without completing it, so a quick re-show is
                // not deactivated.
                cgroup.DOFade(0, 0.25f).SetEase(Ease.OutQuart).OnComplete(() =>
                {
                    delete_button.SetActive(false);
                });
            }
        }
    }
}
