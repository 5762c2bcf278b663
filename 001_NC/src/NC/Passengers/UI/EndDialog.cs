/*
 * End-of-ride panel showing the fare, the tip (plus any extra money) and the profit for a dialog
 * encounter. ShowEndDialog fills the texts and fades the panel in over one second. Input is
 * accepted only after that fade completes. Validate or cancel then closes the panel: the prompt
 * blinks, the encounter is marked finished, the caller's callback runs, and the panel fades out
 * and deactivates.
 */
using System;
using NC.Dialogs;
using DG.Tweening;
using NC.Inputs;
using ELLEDEX.Utils;
using NC.Music;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Passengers.UI {

public class EndDialog : MonoBehaviour {
    [SerializeField]
    GameObject          _root;

    [SerializeField]
    TextMeshProUGUI     _fares_text;

    [SerializeField]
    TextMeshProUGUI     _tip_text;

    [SerializeField]
    TextMeshProUGUI     _profits_text;

    [SerializeField]
    Image               _prompt;

    CanvasGroup         _canvas_group;

    DialogEncounter     _encounter;

    /// <summary>
    /// Set only when the fade-in completes, so key presses during the fade are ignored; _is_closing
    /// blocks repeated closes while the blink runs.
    /// </summary>
    bool                _is_displayed;
    bool                _is_closing;

    Action              _on_close;

    void Start() {
        _canvas_group = GetComponent<CanvasGroup>();
        _root.SetActive(false);
    }

    void Update() {
        if (!_root.activeInHierarchy) return;

        if (InputManager.instance.Actions.validate.IsPressed || InputManager.instance.Actions.cancel.IsPressed) {
            if (_is_displayed && !_is_closing) {
                CloseEndDialog();
            }
        }
    }

    public void ShowEndDialog(DialogEncounter encounter, Action on_close) {
        _encounter = encounter;
        _on_close = on_close;
        _is_closing = false;

        // The "0.##" format drops trailing zeros: 12.5 shows as "12.5 €" and 12 shows as "12 €".
        var fare = string.Format("{0:0.##}", _encounter.travel_data.fare) + " €";
        var tip = _encounter.travel_data.tip.ToString("0.##") + " €";
        if (_encounter.travel_data.extra_money != 0) {
            var extra = _encounter.travel_data.extra_money;
            // The sign is written explicitly: extra -3 becomes "(-3 €)".
            tip = tip + " (" + (extra > 0 ? "+" : "-") + Mathf.Abs(extra).ToString("0.##") + " €)";
        }
        // Profit is fare plus tip only; extra_money is shown beside the tip but is not added here.
        var profits = string.Format("{0:0.##}", _encounter.travel_data.fare + _encounter.travel_data.tip) + " €";

        Debug.Log("Show end dialog" +
                  " fare=" + fare +
                  " tip=" + tip +
                  " profit=" + profits);

        _fares_text.text = fare;
        _tip_text.text = tip;
        _profits_text.text = profits;

        _root.SetActive(true);

        // Stops any fade-out still running, whose completion would otherwise deactivate the root
        // after it has been shown again.
        _canvas_group.DOKill();
        _canvas_group.alpha = 0;
        _canvas_group.DOFade(1, 1).SetEase(Ease.InOutCubic).OnComplete(() => {
            _is_displayed = true;
        });
    }

    public void HighlightPrompt(bool enable) {
        if (enable) {
            UIAnimations.HighlightAction(_prompt);
            MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_over_sfx);
        } else {
            UIAnimations.StopHighlightAction(_prompt);
        }
    }

    public void CloseEndDialog() {
        Debug.Log("Close end dialog");
        MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.ui_validate_sfx);

        _is_closing = true;
        UIAnimations.BlinkAction(_prompt, () => {
            // The encounter is finished and the callback runs before the fade-out starts, so the
            // caller proceeds while the panel is still fading.
            _encounter.MarkAsFinished();
            _is_displayed = false;
            _on_close?.Invoke();

            // Hide container panels.
            _canvas_group.DOKill();
            _canvas_group.DOFade(0, 1).SetEase(Ease.InOutCubic).OnComplete(() => {
                _root.SetActive(false);
            });
        }, null);
    }
}

}
