/*
 * End-of-day panel that reveals passenger facts one at a time. Show activates the UI, resolves the
 * reveal names through the game's reveal database, reverses the list and starts a coroutine. Each
 * pass takes the last entry, so reveals appear in the order given. For each reveal, ShowNextReveal
 * fills the profile from the matching saved encounter and fades in the localized text. The
 * coroutine holds it for 5 s and then hides it. Hide only deactivates the four UI elements.
 */
using MM;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NC.Save;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Passengers.UI
{
    public class PassidexRevealEndDayPanel : MonoBehaviour
    {
         #region Variables

          // serialized
            [SerializeField] TextMeshProUGUI _header_text;
            [SerializeField] TextMeshProUGUI _header_subtext;
            [SerializeField] TextMeshProUGUI _reveal_text;
            [SerializeField] GameObject _thumdnail_prefab;
            [SerializeField] PassidexProfile _profile;

          // members
            private List<Reveal> _reveal_list;

         #endregion
        
         #region Public Methods
                
            public void Show( List<string> new_reveal_list )
            {
                _header_text.gameObject.SetActive(true);
                _header_subtext.gameObject.SetActive(true);
                _reveal_text.gameObject.SetActive(true);
                _profile.gameObject.SetActive(true);


                // The profile is cleared even for a null or empty list. In that case no coroutine
                // starts and the headers keep their current color.
                _profile.Clear();

                if (new_reveal_list != null &&
                    new_reveal_list.Count > 0)
                {
                    _reveal_list = new List<Reveal>();

                    RevealScript database = Configurator.instance.game_props.reveals;

                    foreach (string reveal_name in new_reveal_list)
                    {
                        Reveal reveal = database.GetRevealByName(reveal_name);
                        // Names the database can't resolve are dropped without a message.
                        if (reveal != null)
                        {
                            _reveal_list.Add(reveal);
                        }
                    }

                    // Reversed because ShowNextReveal pops from the end: names [A, B, C] become
                    // [C, B, A], and A is shown first.
                    _reveal_list.Reverse();

                    StartCoroutine(ShowReveals());
                }
            }

            public void Hide()
            {
                _header_text.gameObject.SetActive(false);
                _header_subtext.gameObject.SetActive(false);
                _reveal_text.gameObject.SetActive(false);
                _profile.gameObject.SetActive(false);
            }
        
         #endregion

         #region Coroutines
         
            private IEnumerator ShowReveals()
            {
                // Copies the header color with alpha 0, so both headers start invisible and fade
                // in over 1.5 s.
                Color hidden = _header_text.color;
                hidden.a = 0.0f;
                _header_text.color = hidden;
                _header_subtext.color = hidden;

                _header_subtext.DOFade(1.0f, 1.5f);
                _header_text.DOFade(1.0f, 1.5f);
                _reveal_text.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

                while (_reveal_list != null &&
                    _reveal_list.Count > 0)
                {
                    ShowNextReveal();
                    // Each reveal takes 6.5 s: 5 s on screen, then 1.5 s while the profile and
                    // text fade out. Three reveals take about 19.5 s before the headers fade.
                    yield return new WaitForSeconds(5.0f);
                    _profile.HideEndDay();
                    _reveal_text.DOFade(0.0f, 0.3f);
                    yield return new WaitForSeconds(1.5f);
                }
                
                _header_subtext.DOFade(0.0f, 0.8f);
                _header_text.DOFade(0.0f, 0.8f);

                yield return null;
            }

         #endregion

         #region Private Methods

            private void ShowNextReveal()
            {
                if (_reveal_list != null &&
                    _reveal_list.Count > 0)
                {
                    List<PassidexSaveEncounter> passidex_list = CommonDataManager.GetEncounters();

                    // The reveal is removed even when no passenger or saved encounter matches, so
                    // the loop always ends. An unmatched reveal still takes up a 6.5 s slot with
                    // nothing new shown.
                    Reveal current_reveal = _reveal_list[_reveal_list.Count - 1];
                    _reveal_list.Remove(current_reveal);

                    PassengerHolderScript passenger_database = Configurator.instance.game_props.passengers;
                    PassengerObjectScript passenger = passenger_database.GetPassengerById( current_reveal.passenger_id );

                    if (passenger != null)
                    {
                        foreach (PassidexSaveEncounter found in passidex_list)
                        {
                            if (found.passenger_id == passenger.id)
                            {
                                _profile.Init(passenger, found);
                                _profile.AppearEndDay();

                                // The text array is indexed by the language enum's value, so it
                                // needs an entry for each language.
                                _reveal_text.text = current_reveal.text[(int)CommonDataManager.config.lang];
                                _reveal_text.DOFade(1.0f, 2.0f);
                                break;
                            }
                        }
                    }

                }
            }


         #endregion
    }
}
