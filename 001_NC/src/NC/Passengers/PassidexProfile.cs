/*
 * Drives a single passenger card in the Passidex grid. Init picks one of four thumbnail layouts
 * from the number of thumbnails the passenger has, shows either a coloured card with reveal
 * markers (met) or a darkened silhouette (unmet), and gives the card a random tilt. The Appear and
 * Hide methods animate the card in and out with DOTween sequences. A raycast flag set by those
 * animations decides whether pointer enter and exit are forwarded to the owning Passidex. Reveal
 * markers are created in Init and destroyed in OnDisable, so each time the grid is shown it
 * rebuilds them without duplicates.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DG;
using DG.Tweening;

using NC.Inputs;


namespace NC.Passengers {
    public class PassidexProfile : MonoBehaviour {

        /// <summary>
        /// ProfileLayout is a struct, so assigning it to _layout copies it. Because its fields are
        /// references, changes made through the copy still act on the same GameObject and Images.
        /// </summary>
        [System.Serializable]
        public struct ProfileLayout {
            public GameObject _root;
            public Image[] _thumbnail_renderer;

            public void SetPassenger(PassengerObjectScript passenger) {
                // Sprites are assigned by index. Null thumbnails and thumbnails beyond the number
                // of renderers are skipped, and those renderers keep their current sprite.
                for (int i = 0; i < passenger.thumbnails.Length; i++) {
                    Sprite thumbnail = passenger.thumbnails[i];
                    if (thumbnail != null && i < _thumbnail_renderer.Length) {
                        _thumbnail_renderer[i].sprite = thumbnail;
                    }
                }
            }

            // Proxies ---------------------
            public bool enabled {
                get { return _root.activeInHierarchy; }
                set { _root.SetActive(value); }
            }

            public Color color {
                // Only the first renderer's colour is read, and it is assumed to match the others
                // because the setter gives them all the same colour.
                get { return _thumbnail_renderer[0].color; }
                set { foreach (Image im in _thumbnail_renderer) { if (im != null) im.color = value; } }
            }

            public Tween DOFade(float alpha, float duration) {
                Tween tween = null;
                // Every non-null image gets its own fade, but only the last one created is
                // returned. A sequence that joins the result therefore tracks that tween while the
                // others run alongside for the same duration. If every image is null, the result
                // is null.
                foreach (Image im in _thumbnail_renderer) {
                    if (im != null) tween = im.DOFade(alpha, duration).SetEase(Ease.OutCubic);
                }
                return tween;
            }
        }

        // SERIALIZED -------------------------------

        [SerializeField]    private Image _polaroid_renderer = default;

        /// <summary>
        /// There is one layout per thumbnail count, from 1 to 4. Clear hides all four, and later
        /// code shows only the one chosen into _layout.
        /// </summary>
        [SerializeField]    private ProfileLayout _layout1 = default;
        [SerializeField]    private ProfileLayout _layout2 = default;
        [SerializeField]    private ProfileLayout _layout3 = default;
        [SerializeField]    private ProfileLayout _layout4 = default;

        [SerializeField]    private TextMeshProUGUI _profile_name = default;
        [SerializeField]    private Transform _reveal_root = default;
        [SerializeField]    private GameObject _reveal_check_prefab = default;
        [SerializeField]    private GameObject _reveal_dot_prefab = default;

        [SerializeField]    private float _max_random_angle = default;

        // PRIVATE -------------------------------

        ProfileLayout _layout;
        Passidex _passidex;

        PassidexSaveEncounter _save_encounter;
        PassengerObjectScript _passenger_script;

        /// <summary>
        /// This flag gates pointer callbacks. AppearGrid sets it, and HideGrid, HideEndDay and
        /// AppearEndDay clear it.
        /// </summary>
        bool _raycast_active = default;

        // PROPERTIES -------------------------

        public string passenger_name {
            get {
                return _passenger_script.display_name;
            }
        }

        public bool has_been_met {
            get {
                // A card counts as met exactly when Init received a save encounter, and
                // OnProfileFocused in Passidex relies on this.
                return _save_encounter != null;
            }
        }

        public PassidexSaveEncounter passidex_save {
            get {
                return _save_encounter;
            }
        }

        public PassengerObjectScript passenger {
            get {
                return _passenger_script;
            }
        }
        
        // ---------------------------------------

        void Update() {
        }

        /// <summary>
        /// Reveal markers are destroyed whenever the card is disabled, which happens when Passidex
        /// deactivates the grid root, so the next Init starts from an empty root. Iterating
        /// backwards keeps the child indices valid.
        /// </summary>
        void OnDisable() {
            int child_count = _reveal_root.childCount;
            for (int i = child_count - 1; i >= 0; i--) {
                Destroy(_reveal_root.GetChild(i).gameObject);
            }
        }

        public void SetPassidex(Passidex passidex) {
            _passidex = passidex;
        }

        ProfileLayout GetLayout(PassengerObjectScript passenger_script) {
            // A passenger that is not multiple always uses one thumbnail. A multiple passenger
            // counts its non-null thumbnails. Counts of 0, 1 or more than 4 fall through to the
            // default layout.
            int thumbnail_count = ((!passenger_script.is_multiple)? 1 : passenger_script.thumbnails.Where((Sprite t) => { return t != null; }).Count());
            switch (thumbnail_count) {
                case 2:     return _layout2;
                case 3:     return _layout3;
                case 4:     return _layout4;
                default:    return _layout1;
            }
        }

        public void Clear() {
            _polaroid_renderer.enabled = false;
            _layout1.enabled = false;
            _layout2.enabled = false;
            _layout3.enabled = false;
            _layout4.enabled = false;
        }

        public void Init(PassengerObjectScript passenger_script, PassidexSaveEncounter passidex_encounter) {
            // Every layout is hidden first, so a card reused for a different layout does not keep
            // the old one visible.
            Clear();

            _layout = GetLayout(passenger_script);

            _profile_name.enabled = false;
            _reveal_root.gameObject.SetActive(false);
            // The card gets a random tilt within plus or minus _max_random_angle degrees on every
            // Init, so the tilt changes each time the grid is opened.
            transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-_max_random_angle, _max_random_angle));

            _passenger_script = passenger_script;
            _save_encounter = passidex_encounter;

            if (_save_encounter != null) {
                _profile_name.text = _passenger_script.fullname;
                _polaroid_renderer.color = Color.white;
                _layout.color = Color.white;
                _layout.SetPassenger(_passenger_script);

                // One marker is created per listed reveal: a check if the save contains that
                // reveal, otherwise a dot.
                for (int i = 0; i < passenger_script.reveal_ids.Count; i++) {
                    int reveal_id = passenger_script.reveal_ids[i];
                    GameObject reveal_prefab = _save_encounter.ContainsReveal(reveal_id)? _reveal_check_prefab : _reveal_dot_prefab;
                    Instantiate(reveal_prefab, _reveal_root);
                }
            } else {
                _profile_name.text = string.Empty;
                // Color.grey halved is (0.25, 0.25, 0.25, 0.5), so an unmet card is darker and
                // half transparent. Its thumbnails are tinted black as a silhouette, and their
                // sprites are left unchanged.
                _polaroid_renderer.color = Color.grey/2f;
                _layout.color = Color.black;
            }
        }

        public void HideGrid() {
            // The card stops reacting to the pointer straight away, and its parts are disabled
            // only after the 0.5 s shrink.
            _raycast_active = false;
            RectTransform rect = GetComponent<RectTransform>();
            Sequence sequence = DOTween.Sequence();
            sequence.Append(
            rect.DOScale(0.1f, 0.5f).SetEase(Ease.OutCirc));
            sequence.AppendCallback(() => {
                _polaroid_renderer.enabled = false;
            });
            sequence.AppendCallback(() => {
                _layout.enabled = false;
            });
            sequence.AppendCallback(() => {
                _profile_name.enabled = false;
            });
            sequence.AppendCallback(() => {
                _reveal_root.gameObject.SetActive(false);
            });
        }

        public void HideEndDay() {
            // This skips cards whose chosen layout has no renderer array, because the fades below
            // go through _layout.
            if (_layout._thumbnail_renderer == null) return;

            _raycast_active = false;
            // The starting colours force full alpha so the 0.6 s fade always runs from opaque,
            // even if an earlier fade was left partway.
            Color start_polacolor = _polaroid_renderer.color;
            start_polacolor.a = 1f;
            Color start_imagecolor = _layout.color;
            start_imagecolor.a = 1f;
            Color start_namecolor = _profile_name.color;
            start_namecolor.a = 1f;
            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(() => {
                _polaroid_renderer.color = start_polacolor;
            });
            sequence.AppendCallback(() => {
                _profile_name.color = start_namecolor;
            });
            sequence.Append(
            _profile_name.DOFade(0, 0.6f).SetEase(Ease.OutCubic));
            sequence.Join(
            _polaroid_renderer.DOFade(0, 0.6f).SetEase(Ease.OutCubic));
            sequence.Join(
            _layout.DOFade(0, 0.6f));
            sequence.AppendCallback(() => {
                _polaroid_renderer.enabled = false;
            });
            sequence.AppendCallback(() => {
                _layout.enabled = false;
            });
            sequence.AppendCallback(() => {
                _profile_name.enabled = false;
            });
        }

        public void AppearGrid(float delay) {
            // Pointer input is enabled immediately, before the delay finishes, while the card is
            // still hidden at scale 0.2.
            _raycast_active = true;
            RectTransform rect = GetComponent<RectTransform>();
            rect.localScale = Vector3.one * 0.2f;
            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(delay);
            sequence.AppendCallback(() => {
                _polaroid_renderer.enabled = true;
            });
            sequence.AppendCallback(() => {
                _layout.enabled = true;
            });
            sequence.AppendCallback(() => {
                _profile_name.enabled = true;
            });
            sequence.AppendCallback(() => {
                _reveal_root.gameObject.SetActive(true);
            });
            sequence.Append(
            rect.DOScale(1f, 0.6f).SetEase(Ease.OutCubic));
        }

        public void AppearEndDay() {
            _raycast_active = false;
            RectTransform rect = GetComponent<RectTransform>();
            Vector3 start_pos = rect.localPosition;
            
            Color start_polacolor = _polaroid_renderer.color;
            start_polacolor.a = 0f;
            Color start_imagecolor = _layout.color;
            start_imagecolor.a = 0f;
            Color start_namecolor = _profile_name.color;
            start_namecolor.a = 0f;

            // The card starts 80 units left of its position and transparent. It fades in over 0.4
            // s while sliding back over 0.7 s, so the whole sequence lasts 0.7 s.
            rect.localPosition = start_pos + (Vector3.left * 80);
            _polaroid_renderer.color = start_polacolor;
            _polaroid_renderer.enabled = true;
            _layout.color = start_imagecolor;
            _layout.enabled = true;
            _profile_name.color = start_namecolor;
            _profile_name.enabled = true;
            Sequence sequence = DOTween.Sequence();
            
            // Name
            sequence.Append(
            _profile_name.DOFade(1f, 0.4f).SetEase(Ease.OutCubic));
            sequence.Join(
            _polaroid_renderer.DOFade(1, 0.4f).SetEase(Ease.OutCubic));
            sequence.Join(
            _layout.DOFade(1, 0.4f));
            sequence.Join(
            rect.DOLocalMoveX(start_pos.x, 0.7f));
        }

        public void Focus() {
            RectTransform rect = GetComponent<RectTransform>();
            // Focus and Unfocus tween only the scale, between 1.5 and 1 over 0.2 s. Passidex calls
            // Focus only for met cards.
            rect.DOScale(1.5f, 0.2f);
        }

        public void Unfocus() {
            RectTransform rect = GetComponent<RectTransform>();
            rect.DOScale(1f, 0.2f);
        }

        // CALLBACKS --------------------------------------------

        public void OnPointerEnter() {
            // Events are forwarded only while the card is active. _passidex must have been set
            // through SetPassidex, which FillGrid does when it creates the card.
            if (_raycast_active) _passidex.OnProfileFocused(this);
        }

        public void OnPointerExit() {
            if (_raycast_active) _passidex.OnProfileUnfocused(this);
        }
    }

}
