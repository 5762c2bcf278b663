/*
 * Pickup offer panel for a dialog encounter, showing the passenger's name, face, fare, distance
 * and destination call. ShowSelectionProperties fills these fields, resets the answer state and
 * fades the panel in. Update maps controller validate and cancel to accept and refuse, once per
 * offer. Climax offers hide the refuse button and block refusing. Accepting or refusing blinks the
 * button, calls the encounter, then fades the panel out.
 */
using NC.Dialogs;
using DG.Tweening;
using NC.Music;
using NC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NC.Inputs;

namespace NC.Passengers.UI {

public class PassengerSelection : MonoBehaviour {
    [SerializeField]
    GameObject          _root_panel;

    [SerializeField]
    GameObject          _root_passenger;

    [SerializeField]
    TextMeshProUGUI     _passenger_name;

    [SerializeField]
    TextMeshProUGUI     _price_text;

    [SerializeField]
    TextMeshProUGUI     _distance_text;

    [SerializeField]
    TextMeshProUGUI     _passenger_intro;

    [SerializeField]
    Image               _passenger_face;

    [SerializeField]
    Image               _accept_button;

    [SerializeField]
    Image               _refuse_button;

    CanvasGroup         _canvas_group;

    DialogEncounter     _encounter;

    /// <summary>
    /// A climax offer cannot be refused; its refuse button is hidden and both refuse paths ignore
    /// it.
    /// </summary>
    bool                _climax;

    /// <summary>
    /// Set on the first answer so that held or repeated controller presses do not answer the same
    /// offer twice.
    /// </summary>
    bool                _answered;

    void Start() {
        _canvas_group = GetComponent<CanvasGroup>();
        _root_panel.SetActive(false);
        _root_passenger.SetActive(false);
    }

    void Update() {
        if (!_root_panel.activeInHierarchy) return;

        if(PausePanel.is_active) {
            return;
        }

        // Only controller input is handled here; other input reaches AcceptPassenger and
        // RefusePassenger through their public methods.
        if(InputManager.instance.Actions.IsController() && !_answered) {
            if(InputManager.instance.Actions.validate.IsPressed) {
                AcceptPassenger();
            }
            if(InputManager.instance.Actions.cancel.IsPressed && !_climax) {
                RefusePassenger();
            }
        }
    }

    public void ShowSelectionProperties(DialogEncounter encounter, bool climax = false) {
        Debug.Log("Show passenger selection");

        _encounter = encounter;
        _climax = climax;
        _answered = false;

        _price_text.text = string.Format("{0:0.##}", encounter.travel_data.fare) + " €";
        _distance_text.text = string.Format("{0:0.##}", encounter.travel_data.distance) + " km";

        // Setup passenger.
        _passenger_name.text = encounter.passenger.fullname;
        // Needs at least one thumbnail; the first one is used as the face.
        _passenger_face.sprite = encounter.passenger.thumbnails[0];
        _passenger_intro.text = encounter.GetPassengerDestinationCall();

        // Hide buttons by setting alpha to 0.
        _accept_button.color = new Color(_accept_button.color.r, _accept_button.color.g, _accept_button.color.b, 0);
        _refuse_button.color = new Color(_refuse_button.color.r, _refuse_button.color.g, _refuse_button.color.b, 0);

        _root_panel.SetActive(true);
        _root_passenger.SetActive(true);

        // The parent object is hidden so the refuse button and its container disappear together.
        _refuse_button.transform.parent.gameObject.SetActive(!climax);

        // Show container panels.
        _canvas_group.alpha = 0;
        _canvas_group.DOKill();
        _canvas_group.DOFade(1, 1).SetEase(Ease.InOutCubic);
    }

    public void AcceptPassenger() {
        Debug.Log("Accept passenger");
        _answered = true;
        UIAnimations.BlinkAction(_accept_button, () => {
            _encounter.AcceptEncounter();
            HideSelectionProperties();
        }, null);
    }

    public void RefusePassenger() {
        Debug.Log("Refuse passenger");
        // Guards direct calls as well as controller input, so a climax offer cannot be refused by
        // any route.
        if(!_climax) {
            _answered = true;
            UIAnimations.BlinkAction(_refuse_button, () => {
                _encounter.RefuseEncounter();
                HideSelectionProperties();
            }, null);
        }
    }

    public void FocusButton(Image button) {
        MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_over_sfx);
        UIAnimations.HighlightAction(button);
    }

    public void StopFocusButton(Image button) {
        UIAnimations.StopHighlightAction(button);
    }

    public void HideSelectionProperties() {
        Debug.Log("Hide passenger selection");

        // Hide container panels.
        _canvas_group.DOKill();
        _canvas_group.DOFade(0, 0.5f).SetEase(Ease.InOutCubic).OnComplete(() => {
            // Restores the refuse container after the fade, so a hidden climax state does not
            // carry over once the panel is closed.
            _refuse_button.transform.parent.gameObject.SetActive(true);
            _root_panel.SetActive(false);
            _root_passenger.SetActive(false);
        });
    }
}

}
