/*
 * Wraps the credits panel. Enabling it starts the credits sound event, and disabling or destroying
 * it stops that event with a fade. Open fades the panel in over a second and hides any
 * ActionDisplayPanel; Close fades it out and then deactivates it. While the roller reports it is
 * over, OnCloseRequested is raised.
 */
using NC.Music;
using System;
using DG.Tweening;
using UnityEngine;

namespace NC.UI.MainMenu
{
    public class MainMenuCreditsAnimator : MonoBehaviour
    {
        [SerializeField] private CreditRoller _credits = null;
        [SerializeField] private CanvasGroup canvas_group = null;

        public Action OnCloseRequested;

        public void OnEnable()
        {
            MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.credits);
        }


        public void OnDisable()
        {
            MusicManager.instance.StopEventRef(Configurator.instance.game_props.sound_props.credits, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public void OnDestroy()
        {
            MusicManager.instance.StopEventRef(Configurator.instance.game_props.sound_props.credits, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        public void Update()
        {
            // Raised again every frame until this object is disabled or the roller restarts and
            // clears is_over.
            if (_credits.is_over && OnCloseRequested != null)
            {
                OnCloseRequested();
            }
        }

        public void Close()
        {
            // Killing earlier tweens stops a running fade-in from fighting this fade-out.
            canvas_group.DOKill();
            canvas_group.DOFade(0f, 1f).SetEase(Ease.OutQuart).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }

        public void Open()
        {
            gameObject.SetActive(true);
            canvas_group.alpha = 0f;
            canvas_group.DOFade(1f, 1f).SetEase(Ease.OutQuart);
            ActionDisplayPanel display = FindObjectOfType<ActionDisplayPanel>();
            if (display != null)
            {
                display.Hide();
            }
        }
    }
}
