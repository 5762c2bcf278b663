/*
 * Shows a passenger on the map: a silhouette until a passenger is assigned, then the passenger's
 * thumbnail fading in, with a tint based on investigation and encounter history. SetPassengerPoint
 * stores the passenger and encounter, resets the alphas and calls ShowPassenger. ShowPassenger
 * needs both values set and reads the current save. SetAlphas switches between the known and
 * unknown renderers, either at once or with a half-second fade.
 */
using DG.Tweening;
using NC.Passengers;
using NC.Save;
using System.Linq;
using UnityEngine;

namespace NC.Map.UI
{
    public class MapPassengerIcon : PointOfInterestIcon
    {
        [SerializeField] protected SpriteRenderer _passenger_renderer;
        [SerializeField] protected GameObject _passenger;
        [SerializeField] protected GameObject _unknow_passenger;
        [SerializeField] protected SpriteMask _mask;

        protected Sequence _current_sequence;
        protected SpriteRenderer[] _passenger_renderers;
        protected SpriteRenderer _unknow_renderer;

        private Sequence _suspect_sequence;


        public PassengerObject passenger { get; private set; }
        public PassengerEncounter encounter { get; private set; }



        protected override void Awake()
        {
            base.Awake();

            _passenger_renderers = _passenger.GetComponentsInChildren<SpriteRenderer>();
            _unknow_renderer = _unknow_passenger.GetComponentInChildren<SpriteRenderer>();
            // Starts hidden: the passenger renderers are transparent and the silhouette is opaque.
            SetAlphas(0, 1);
        }

        private void ShowPassenger()
        {
            // A suspect entry matches when its id equals the passenger's display name.
            var is_suspect = SaveManager.instance.current_save.investigation.suspects.FirstOrDefault(x => x.id == passenger.display_name) != null;

            var saved_encs = SaveManager.instance.current_save.GetAllSavedEncounters(passenger.id, true);

            // The passenger counts as met when a saved encounter uses this encounter's dialog
            // container, or when the passidex records the encounter as played.
            bool has_been_there = saved_encs.FirstOrDefault(x => x.dialog_name == encounter.dialog_container.name) != null;
            has_been_there |= CommonDataManager.passidex_save.HasPlayedEncounter(passenger.id, encounter.id);

            var alpha = 1.0f;

            // Suspect takes priority over met. A suspect's icon pulses to scale 1.1 and the
            // suspect colour and back, every 0.65 s, without end. A met passenger gets a fixed
            // tint and 70% opacity.
            if (is_suspect)
            {
                _icon_renderer.transform.DOScale(1.1f, 0.65f).SetLoops(-1, LoopType.Yoyo);
                _icon_renderer.DOColor(Configurator.instance.game_props.suspect_icon_color, 0.65f).SetLoops(-1, LoopType.Yoyo);
            }
            else if (has_been_there)
            {
                _icon_renderer.color = Configurator.instance.game_props.met_passenger_icon_color;
                alpha = 0.7f;
            }
            else
                _icon_renderer.color = Color.white;

            SetAlphas(alpha, 0, true);
        }

        private void SetAlphas(float passenger_alpha, float unknown_alpha, bool animate = false)
        {
            if (!animate)
            {
                foreach (var item in _passenger_renderers)
                {
                    item.color = new Color(item.color.r, item.color.g, item.color.b, passenger_alpha);
                }
                _unknow_renderer.color = new Color(_unknow_renderer.color.r, _unknow_renderer.color.g, _unknow_renderer.color.b, unknown_alpha);
            }
            else
            {
                foreach (var item in _passenger_renderers)
                {
                    // Killing running tweens first stops an earlier fade from competing with the
                    // new one.
                    item.DOKill();
                    item.DOFade(passenger_alpha, 0.5f);
                }
                _unknow_renderer.DOKill();
                _unknow_renderer.DOFade(unknown_alpha, 0.5f);
            }
        }

        public void SetPassengerPoint(PassengerObject passenger, PassengerEncounter encounter)
        {
            this.passenger = passenger;
            this.encounter = encounter;
            if (passenger.thumbnails == null || passenger.thumbnails.Length == 0 || passenger.thumbnails[0] == null)
            {
                Debug.LogError("Unable to find thumbnail texture fo passenger: " + passenger.display_name);
            }
            _passenger_renderer.sprite = passenger.thumbnails[0];

            // Resets to the hidden state so ShowPassenger always fades in from zero.
            SetAlphas(0, 1);

            ShowPassenger();
        }

        public void SetPassengerNumber(int n)
        {
            var list = GetComponentsInChildren<SpriteRenderer>();

            foreach (var item in list)
            {
                // Shifts each child sprite and the mask range by n * 100, so icon n draws in its
                // own band. The shift adds to the current order, so repeated calls stack. Example:
                // n = 2 moves order 5 to 205.
                item.sortingOrder += n * 100;
            }

            _mask.backSortingOrder += n * 100;
            _mask.frontSortingOrder += n * 100;
        }
    }
}
