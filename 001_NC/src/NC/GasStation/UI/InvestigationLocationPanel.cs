/*
 * Plays a fade-to-black transition into a point of interest scene, runs its dialog, then saves and
 * fades back out. Show sets the background and fades the fader in over one second. At full black
 * it activates the panel, fades back over half a second and starts the dialog. If there is no
 * dialog it leaves at once. Leave is also reached when the dialog ends. It saves first, and only
 * in the save callback does it hide the panel and raise OnInvestigationCompleted.
 */
using NC.Investigation;
using NC.Save;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;
using NC.Dialogs.Display;

namespace NC.GasStation.UI
{
    public class InvestigationLocationPanel : MonoBehaviour
    {
        [SerializeField, Header("Bindings")] private Image _fader;

        [SerializeField] private DialogDisplay _dialog_display;

        [SerializeField] private GameObject _panel;

        [SerializeField] private Image _background;

        public Action OnInvestigationCompleted;

        public void Show(InvestigationPoI _data, InvestigationClue _clue)
        {
            _background.sprite = _data.background;

            // Forces the alpha to zero so the fade-in always starts from fully transparent,
            // whatever state an earlier transition left behind.
            _fader.color = new Color(0, 0, 0, 0);

            // Stops any tween still running on the fader, so this fade does not fight a Hide or
            // Show already in progress.
            _fader.DOKill();

            _fader.DOFade(1f, 1f).SetEase(Ease.InCubic).OnComplete(() => {

                _panel.SetActive(true);


                _fader.DOFade(0f, 0.5f).SetEase(Ease.OutCubic);

                TextAsset dialog = _data.GetDialog();
                if (dialog != null)
                {

                    _dialog_display.StartDialogExternal(dialog, null, DialogEnded);
                }
                else
                {
                    Debug.LogError("Missing data for PoI [" + _data.key + "]. Nothing to do.");
                    Leave();
                }
            });
        }

        private void Hide()

        {
            _fader.DOKill();

            // Same one-second fade to black as Show; the panel is turned off only while the screen
            // is fully covered.
            _fader.DOFade(1f, 1f).SetEase(Ease.InCubic).OnComplete(() => {

                _panel.SetActive(false);


                _fader.DOFade(0f, 0.5f).SetEase(Ease.OutCubic);

               
            });
        }



        private void DialogEnded()
        {
            Leave();
        }

        public void Leave()
        {
            SaveManager.instance.Save(() => {

            
                Hide();
                OnInvestigationCompleted?.Invoke();

            });
            
        }



    }
}
