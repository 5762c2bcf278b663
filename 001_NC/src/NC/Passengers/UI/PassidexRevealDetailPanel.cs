/*
 * Lists every configured reveal belonging to the focused passenger as one PassidexRevealDetail
 * row, showing which are unlocked. Passidex calls FillAndDisplay only for met profiles, so the
 * profile's save encounter is non-null here. Clear removes the rows and hides the panel, and
 * Passidex calls it on unfocus and when opening, so rows do not pile up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace NC.Passengers.UI {
    public class PassidexRevealDetailPanel : MonoBehaviour {
        
        // SERIALIZED -------------------------------

        [SerializeField]    private TextMeshProUGUI _passenger_name_text = default;
        [SerializeField]    private Transform _reveal_panel_root = default;
        [SerializeField]    private GameObject _reveal_prefab = default;

        // ---------------------------------------

        public void FillAndDisplay(PassidexProfile profile) {
            gameObject.SetActive(true);

            PassengerObjectScript passenger = profile.passenger;
            PassidexSaveEncounter passdex_encounter = profile.passidex_save;
            RevealScript reveals = Configurator.instance.game_props.reveals;

            _passenger_name_text.text = passenger.fullname;

            // All configured reveals are scanned, and only those whose passenger_id matches are
            // kept.
            for (int i = 0; i < reveals.reveals.Count; i++) {
                Reveal reveal = reveals.reveals[i];
                if (reveal.passenger_id == passenger.id) {
                    // The number after the first underscore in reveal_id is the index used to look
                    // up the saved reveal. For example, "p7_2" gives 2. A missing or non-numeric
                    // part throws.
                    int reveal_index = int.Parse(reveal.reveal_id.Split('_')[1]);
                    GameObject profile_ob = Instantiate(_reveal_prefab, _reveal_panel_root);
                    PassidexRevealDetail detail = profile_ob.GetComponent<PassidexRevealDetail>();
                    // A null result marks the reveal as still locked, and the row then shows its
                    // locked state.
                    PassidexSaveReveal save_reveal = passdex_encounter.GetReveal(reveal_index);
                    detail.Init(reveal, save_reveal);
                }
            }
        }

        public void Clear() {
            int child_count = _reveal_panel_root.childCount;
            for (int i = child_count - 1; i >= 0; i--) {
                Destroy(_reveal_panel_root.GetChild(i).gameObject);
            }
            gameObject.SetActive(false);
        }
 
    }

}
