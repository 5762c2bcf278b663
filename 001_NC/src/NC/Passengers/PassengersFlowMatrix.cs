/*
 * Picks the next passenger or passengers, and the encounter each should play, by a weighted random
 * draw. FetchNext (runtime) and Editor_FetchNext (editor preview) collect the save state, the time
 * slot and the night ratio, then hand them to DoFetchNext. DoFetchNext asks
 * FindNextValidEncounterIndex for each available passenger's next encounter. It drops passengers
 * that fail hard filters, queues night-rule breakers for a soft skip, and adds the priority scores
 * from the flow data. The surviving weights become running totals in a shared static list, and a
 * value is drawn within their range; each further pick removes the chosen slot's width and draws
 * again. The static buffers are refilled at the start of every call and are indexed in step with
 * the available passenger list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NC.Car;
using NC.Extensions;
using NC.Investigation;
using NC.Map;
using NC.Save;
using NC.Timeline;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NC.Passengers
{
    /// <summary>
    /// Holds no state apart from the four static scratch lists below, which every fetch rebuilds.
    /// All calls share those lists, so a fetch must finish before another one begins.
    /// </summary>
    public static class PassengersFlowMatrix
    {
        /// <summary>
        /// The outcome of one pick: a passenger and an index into its encounters list. The last two
        /// fields are filled only when storeExtraData is true, which is the editor path.
        /// </summary>
        public class FetchResult
        {
            public readonly bool end_night;
            public readonly PassengerObject passenger;
            public readonly int encounter_index;
            public readonly float max_weight;
            public readonly List<float> weights_by_available_passengers;

            /// <summary>
            /// In this form, passenger is null and encounter_index is 0, so a caller must check
            /// end_night before reading them.
            /// </summary>
            public FetchResult(bool end_night) { this.end_night = end_night; }

            /// <summary>
            /// max_weight receives the largest single passenger weight of the draw, not the total.
            /// weights_by_available_passengers holds one entry per available passenger, with -1 for
            /// those left out.
            /// </summary>
            public FetchResult(PassengerObject passenger,
                               int encounterIndex,
                               float maxWeight = 0.0f,
                               List<float> weightsByAvailablePassengers = null)
            {
                this.passenger = passenger;
                encounter_index = encounterIndex;
                max_weight = maxWeight;
                weights_by_available_passengers = weightsByAvailablePassengers;
            }

            public override string ToString()
            {
                // Prints NULL instead of a name for the end-night form, which has no passenger.
                return $"{"Fetch Result :: "} " +
                       $"end_night: {end_night}, passenger: {(passenger == null ? "NULL" : passenger.name)}, " +
                       $"encounter_index: {encounter_index}";
            }
        }

        /// <summary>
        /// Holds one entry per available passenger: first its raw weight, or -1 when filtered out,
        /// then overwritten in place with the running totals used for the draw.
        /// </summary>
        static readonly List<float> _passengers_weights = new List<float>();
        /// <summary>
        /// Holds the encounter index, or the negative code, from FindNextValidEncounterIndex at the
        /// same index as the passenger list; it is read when results are built.
        /// </summary>
        static readonly List<int> _passengers_encounter_index = new List<int>();
        /// <summary>
        /// Lists the indices of passengers that passed the hard filters but broke a night rule.
        /// They are removed only if some other candidate remains.
        /// </summary>
        static readonly List<int> _try_to_skip = new List<int>();
        /// <summary>
        /// Scratch list of the valid encounter indices for the passenger that
        /// FindNextValidEncounterIndex is currently examining.
        /// </summary>
        static readonly List<int> _tmp_encounters = new List<int>();

        /// <summary>
        /// Returns next list of passengers to use outside of editor
        /// </summary>
        public static List<FetchResult> FetchNext(int howManyToFetch = 1,
                                                  bool allow_already_seen = false,
                                                  bool verboseLog = false)
        {
            // Runtime entry point; everything comes from the live save and the scene managers.
            PassengersFlowData flowData = PassengersFlowData.Load();
            SaveSlot currentSaveData = SaveManager.instance.current_save;

            // Falls back to evening when there is no timeline manager.
            ePassengerTime currNightTime = ePassengerTime.evening;
            if (TimelineManager.instance != null) { currNightTime = TimelineManager.instance.GetCurrentPassengerTime(); }

            // Night progress as a fraction, e.g. night_id 3 gives 3/7 ≈ 0.43. Each passenger's
            // night_range is later tested against this value.
            float currNightRatio = ((float)SaveManager.instance.current_save.current_night.night_id) / 7f;
            // Runtime calls use the real driver position, keep no extra data and pass the caller's
            // allow_already_seen through; the final encounter-radius override is off.
            return DoFetchNext(false, howManyToFetch, verboseLog, false,
                               flowData,
                               PersistentContent.instance.GetAvailablePassengers(),
                               PassengerObject.ToPassengerObjects(currentSaveData.GetAllMetPassengerIDs()),
                               PassengerObject.ToPassengerObjects(currentSaveData.current_night.GetMetPassengerIDs()),
                               PassengerObject.ToPassengerObject(currentSaveData.current_night.GetLastPlayedPassengerID()),
                               currNightTime,
                               currNightRatio,
                               allow_already_seen,
                               false);
        }

        /// <summary>
        /// Returns next passengers to use only when in editor
        /// </summary>
        public static List<FetchResult> Editor_FetchNext(int howManyToFetch,
                                                         bool verboseLog,
                                                         PassengersFlowData flowData,
                                                         List<PassengerObject> availablePassengers,
                                                         List<PassengerObject> prevPlayedPassengers,
                                                         List<PassengerObject> prevMetPassengersThisNight,
                                                         PassengerObject lastPlayedPassengerThisNight,
                                                         ePassengerTime currNightTime,
                                                         float currNightRatio,
                                                         bool debug_ignoreEncounterRadius)
        {
            // At play time this returns null and logs an error, so runtime code must go through
            // FetchNext.
            if (Application.isPlaying)
            {
                Debug.LogError("This method should never be called by runtime code. Use FetchNext instead");
                return null;
            }

            // Editor calls use a zero driver position, store the per-passenger final weights in
            // each result, and always allow already-seen encounters.
            return DoFetchNext(true,
                               howManyToFetch,
                               verboseLog,
                               true,
                               flowData,
                               availablePassengers,
                               prevPlayedPassengers,
                               prevMetPassengersThisNight,
                               lastPlayedPassengerThisNight,
                               currNightTime,
                               currNightRatio,
                               true,
                               debug_ignoreEncounterRadius);
        }

        /// <summary>
        /// Returns null when the pool is empty or the kept weights sum to zero or less. Otherwise
        /// it returns up to howManyToFetch distinct passengers, fewer when the kept pool runs out
        /// first.
        /// </summary>
        static List<FetchResult> DoFetchNext(bool isEditorCall,
                                             int howManyToFetch,
                                             bool verboseLog,
                                             bool storeExtraData,
                                             PassengersFlowData flowData,
                                             List<PassengerObject> availablePassengers,
                                             List<PassengerObject> prevMetAndPlayedPassengersAlLNights,
                                             List<PassengerObject> prevMetPassengersThisNight,
                                             PassengerObject lastPlayedPassengerThisNight,
                                             ePassengerTime currNightTime,
                                             float currNightRatio,
                                             bool allow_already_seen,
                                             bool debug_ignoreEncounterRadius)
        {
            // Element 0 of the all-nights list is taken as the most recent passenger. Its presence
            // switches on the history branch below, and its tone is read into lastTone.
            PassengerObject lastPlayedPassenger = prevMetAndPlayedPassengersAlLNights == null ||
                                                  prevMetAndPlayedPassengersAlLNights.Count == 0 ?
                                                      null : prevMetAndPlayedPassengersAlLNights[0];
            if (verboseLog)
            {
                Debug.Log($"-- FetchNext begin --" +
                          $"\navailablePassengers: {(availablePassengers == null ? "null" : availablePassengers.Count.ToString())}, " +
                          $"prevPlayedPassengers: {(prevMetAndPlayedPassengersAlLNights == null ? "null" : prevMetAndPlayedPassengersAlLNights.Count.ToString())}, " +
                          $"prevMetPassengersThisNight: {(prevMetPassengersThisNight == null ? "null" : prevMetPassengersThisNight.Count.ToString())}, " +
                          $"lastPlayedPassenger: {(lastPlayedPassenger == null ? "null" : lastPlayedPassenger.ToString())}");
            }

            // A null or empty pool returns before any shared buffer is touched.
            int totAvailablePassengers = availablePassengers == null ? 0 : availablePassengers.Count;
            if (totAvailablePassengers == 0)
            {
                Debug.LogWarning("No available passengers");
                return null;
            }

            bool hasPlayedPreviousPassengers = lastPlayedPassenger != null;
            // The night rules in the loop apply only once someone has already been met tonight.
            bool isFirstNightPassenger = prevMetPassengersThisNight == null || prevMetPassengersThisNight.Count == 0;
            bool doesntHaveLastPassengerThisNight = lastPlayedPassengerThisNight == null;
            int currTimeInt = (int)currNightTime;
            // True if any passenger met tonight is a forced one; any further forced passenger is
            // then skipped.
            bool hasSeenForcedPassengerThisNight = prevMetPassengersThisNight != null && prevMetPassengersThisNight.Where(c => { return c.is_forced_passenger == true; }).FirstOrDefault() != null;

            // Encounter/forced passenger info
            ePassengerTone lastTone = ePassengerTone.dramatic;
            int lastDialogueLength = 0;
            // Number of passengers met across all nights; it selects the tone frame whose tones
            // are passed to every priority.
            int timesPlayed = 0;

            if (hasPlayedPreviousPassengers)
            {
                timesPlayed = prevMetAndPlayedPassengersAlLNights.Count;
                lastTone = lastPlayedPassenger.tone;
                lastDialogueLength = 0;
            }

            // Calculate weights
            _passengers_weights.Clear();
            // All three buffers are reset so that index i in each refers to availablePassengers[i]
            // for this call.
            _passengers_encounter_index.Clear();
            _try_to_skip.Clear();
            // Counts the storyline passengers already played this playthrough; the count is passed
            // to each priority's Evaluate.
            int totOpenStorylines = CalculateOpenStorylines(availablePassengers);
            PassengersFlowData.ToneFrame toneFrame = flowData.GetToneFrame(timesPlayed);

            if (verboseLog)
            {
                Debug.Log($"totAvailablePassengers: {totAvailablePassengers}, hasPlayedPrev: {hasPlayedPreviousPassengers}, isFirstNightPassenger: {isFirstNightPassenger}, " +
                          $"lastTone: {lastTone}, totOpenStorylines: {totOpenStorylines}");
            }

            // Calculate position of "driver" in world coordinates
            Vector2 driverWorldPosition = isEditorCall ?
                                              Vector2.zero :
                                              MapSettings.instance.settings.GameToWorldPosition(CarManager.instance.GetPosition());

            // Cycle all available passengers
            for (int i = 0; i < totAvailablePassengers; i++)
            {
                // Reset passenger weight
                float passengerWeight = 0;

                // Is this passenger valid?
                PassengerObject passenger = availablePassengers[i];
                // Negative values are failure codes: -1 for no encounters, -2 for none left after
                // filtering, -3 when a storyline passenger's count has run past its list or its
                // next encounter is a climax.
                int nextEncounterIndex = FindNextValidEncounterIndex(passenger, driverWorldPosition, allow_already_seen);
                // Added for every passenger, filtered or not, so this list stays aligned with
                // availablePassengers.
                _passengers_encounter_index.Add(nextEncounterIndex);

                if (nextEncounterIndex < 0)
                {
                    // Each skipped passenger still gets a -1 weight entry to keep the indices
                    // aligned; the passes below treat any negative value as excluded.
                    _passengers_weights.Add(-1);
                    if (verboseLog)
                    {
                        switch (nextEncounterIndex)
                        {
                            case -1:
                                Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because it has no encounters at all");
                                break;
                            case -2:
                                Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because it has no valid (not climax, not already played) encounters");
                                break;
                            case -3:
                                Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" PROBABLY because driver's position ({driverWorldPosition}) is outside of available pickup areas or no pickup areas are set");
                                break;
                            default:
                                Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because it has no valid encounters (return code {nextEncounterIndex})");
                                break;
                        }
                    }

                    continue;
                }

                // Should we include this passenger in the tolling?
                bool timeCheck = passenger.time_range.min <= currTimeInt && passenger.time_range.max >= currTimeInt;
                // The time range is inclusive at both ends: with min 1 and max 2, the passenger is
                // kept for time values 1 and 2.
                if (!timeCheck)
                {
                    _passengers_weights.Add(-1);
                    if (verboseLog)
                    {
                        Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because it has the wrong time_range");
                    }

                    continue;
                }

                // Tested against the night fraction computed by the caller.
                bool nightRangeCheck = passenger.night_range.Contains(currNightRatio);
                if (!nightRangeCheck)
                {
                    _passengers_weights.Add(-1);
                    if (verboseLog)
                    {
                        Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because it has the wrong night_range");
                    }
                    continue;
                }

                if (passenger.exclude_from_flow_matrix)
                {
                    _passengers_weights.Add(-1);
                    if (verboseLog)
                    {
                        Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because it is marked as excluded from flow matrix");
                    }
                    continue;
                }

                // Only one forced passenger is allowed per night.
                if (passenger.is_forced_passenger && hasSeenForcedPassengerThisNight)
                {
                    _passengers_weights.Add(-1);
                    if (verboseLog)
                    {
                        Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because another forced passenger has already been seen tonight");
                    }
                    continue;
                }

                if (passenger.required_passenger != null)
                {
                    bool passengerRequiredMet = false;
                    // With no save loaded, the requirement counts as unmet and the passenger is
                    // skipped.
                    if (SaveManager.IsLoaded)
                    {
                        passengerRequiredMet = SaveManager.instance.current_save.HasMetPassenger(passenger.required_passenger.id);
                    }

                    if (!passengerRequiredMet)
                    {
                        _passengers_weights.Add(-1);
                        if (verboseLog)
                        {
                            Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because it requires to met passenger \"{passenger.required_passenger.name}\" before.");
                        }
                        continue;
                    }
                }

                // Each night rule a passenger complies with adds 0.25. A passenger that breaks a
                // rule is either dropped now or queued for a soft skip, depending on the mode.
                if (!isFirstNightPassenger)
                {
                    if (flowData.night_rules.dont_repeat_passenger)
                    {
                        // True when the passenger is already in tonight's met list.
                        bool nonExistingIsVeryWeird = !IsNewPassenger(passenger, prevMetPassengersThisNight);
                        if (nonExistingIsVeryWeird)
                        {
                            switch (flowData.night_rules.dont_repeat_passenger_mode)
                            {
                                case PassengersFlowData.eSkipMode.force_skip:
                                    _passengers_weights.Add(-1);
                                    if (verboseLog)
                                    {
                                        Debug.Log($"<color=#ff0000>Force-skip</color> Passenger \"{passenger.name}\" because we already met him this night");
                                    }

                                    continue;
                                default:
                                    // Guarded against duplicates because both rules can queue the
                                    // same index.
                                    if (!_try_to_skip.Contains(i)) { _try_to_skip.Add(i); }

                                    if (verboseLog)
                                    {
                                        Debug.Log($"Will try to skip Passenger \"{passenger.name}\" because we already met him this night");
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // A passenger not yet met tonight who also passes the dialogue rule
                            // ends with 0.5 before priorities.
                            passengerWeight += 0.25f;
                        }
                    }

                    if (!doesntHaveLastPassengerThisNight)
                    {
                        if (flowData.night_rules.diversify_dialogues_length)
                        {
                            int otherPassengerLength = 0;
                            // A passenger identical to the last one played tonight is queued for a
                            // soft skip; both lengths passed to the helper are 0 here.
                            if (lastPlayedPassengerThisNight.id == passenger.id ||
                                DialogueLengthsAreDifferent(lastDialogueLength, otherPassengerLength))
                            {
                                if (!_try_to_skip.Contains(i)) { _try_to_skip.Add(i); }

                                if (verboseLog)
                                {
                                    Debug.Log($"Will try to skip Passenger \"{passenger.name}\" because non-compliant to night rules");
                                }
                            }
                            else
                            {
                                passengerWeight += 0.25f;
                            }
                        }
                    }
                }

                // Priorities score the passenger against this specific encounter.
                PassengerEncounter encounter = passenger.encounters[nextEncounterIndex];
                // Starts at 1, so with no enabled priorities a passenger still gets weight 1 plus
                // any night-rule bonus.
                float passengerPriorityWeight = 1f;
                // When verbose, this starts as null; C# string concatenation treats null as empty,
                // so the appends below still work.
                string debugInfo = verboseLog ? null : string.Empty;

                for (int priorityIndex = 0; priorityIndex < flowData.priorities.Count; priorityIndex++)
                {
                    PassengersFlowPriority priority = flowData.priorities[priorityIndex];
                    // Disabled rules and rules with zero priority add nothing.
                    if (!priority.enabled || priority.priority == 0) { continue; }

                    // Each rule's score is added, e.g. scores 0.5 and -0.2 make the priority
                    // weight 1.3. Scores can be negative, so the sum can drop below 1.
                    float newPriority = priority.Evaluate(flowData.priority_multiplier, passenger, prevMetAndPlayedPassengersAlLNights, prevMetPassengersThisNight,
                                                          lastPlayedPassengerThisNight, encounter, toneFrame.tones, driverWorldPosition, totOpenStorylines);
                    passengerPriorityWeight += newPriority;

                    // Scores close to 0.25 are left out of the detail log.
                    if (verboseLog && !Mathf.Approximately(newPriority, 0.25f))
                    {
                        debugInfo += $"\n   - {priority.type} ► {newPriority}";
                    }
                }

                passengerWeight += passengerPriorityWeight;
                if (verboseLog)
                {
                    Debug.Log($"Passenger \"{passenger.name}\" priority: {passengerPriorityWeight}{debugInfo}");
                }

                // A weight that ends below zero is excluded by the passes below just like a
                // filtered passenger; a weight of exactly zero stays in but covers no range of the
                // draw.
                _passengers_weights.Add(passengerWeight);
            }

            // Check if there's any passenger to skip or other passengers to pick and build final weights
            bool tryToSkipPass = false;
            // Soft skips are applied only when at least one passenger that no hard filter left out
            // is not on the try-to-skip list. Otherwise none of them is removed, so a night rule
            // alone never empties the pool.
            if (_passengers_weights.Where((weight, i) => weight >= 0f && !_try_to_skip.Contains(i)).Any())
            {
                tryToSkipPass = true;
                // kick previous 
                for (int i = 0; i < _try_to_skip.Count; i++)
                {
                    _passengers_weights[_try_to_skip[i]] = -1;
                }
            }

            // maxWeight becomes the sum of all kept weights, and maxPassengerWeight the largest
            // single one.
            float maxWeight = 0f;
            float maxPassengerWeight = 0;
            List<float> finalWeights = storeExtraData ? new List<float>() : null;
            for (int i = 0; i < _passengers_weights.Count; i++)
            {
                float currentWeight = _passengers_weights[i];
                // Excluded slots keep a negative value, so later passes can still tell them apart
                // from running totals.
                if (currentWeight < 0f || (tryToSkipPass && _try_to_skip.Contains(i)))
                {
                    if (storeExtraData) { finalWeights.Add(-1); }
                    continue;
                }

                if (maxPassengerWeight < currentWeight) { maxPassengerWeight = currentWeight; }
                // Turns the weights into running totals in place: raw [1.5, -1, 2.0, 1.25] becomes
                // [1.5, -1, 3.5, 4.75], with maxWeight 4.75 and maxPassengerWeight 2.0.
                _passengers_weights[i] = maxWeight += currentWeight;
                if (verboseLog) { Debug.Log($"Passenger \"{availablePassengers[i].name}\" final weight: {currentWeight}"); }

                if (storeExtraData)
                {
                    if (finalWeights == null) { finalWeights = new List<float>(); }
                    finalWeights.Add(currentWeight);
                }
            }

            // Reached when every passenger was filtered out, or when the kept weights sum to zero
            // or less.
            if (maxWeight <= 0)
            {
                Debug.LogWarning("All passengers have 0 weight and none is available");
                return null;
            }

            // Get random passenger from result list
            List<FetchResult> results = null;
            // The chosen passenger is the first slot whose running total reaches the drawn value.
            float startingRandomValue = Random.Range(0f, maxWeight);
            // The retrieve helper sets this to the chosen slot, and the removal step below needs
            // it.
            int foundIndex = -1;
            if (verboseLog)
            {
                Debug.Log($"Fetching between {_passengers_weights.Count} passengers ({_passengers_weights[0]} to {_passengers_weights[_passengers_weights.Count - 1]}) with starting random value of {startingRandomValue}");
            }

            // With the totals above, a draw of 2.7 passes 1.5 and -1 and stops at 3.5, choosing
            // the third passenger.
            FetchResult result = DOFetchNext_RetrieveRandomPassenger(ref foundIndex, startingRandomValue, availablePassengers, maxPassengerWeight, finalWeights, storeExtraData);
            if (result != null)
            {
                if (results == null) { results = new List<FetchResult>(); }
                results.Add(result);

                while (results.Count < howManyToFetch)
                {
                    // Recovers the chosen passenger's own weight: its running total minus the
                    // nearest earlier non-negative total, e.g. 3.5 - 1.5 = 2.0.
                    float lastWeight = _passengers_weights[foundIndex];
                    for (int i = foundIndex - 1; i >= 0; i--)
                    {
                        if (_passengers_weights[i] < 0) { continue; }
                        lastWeight -= _passengers_weights[i];
                        break;
                    }
                    // Removes the slot and shifts every later total down so the remaining ranges
                    // stay contiguous, giving [1.5, -1, -1, 2.75] with maxWeight 2.75. Negative
                    // entries after it only grow more negative, so they stay excluded.
                    _passengers_weights[foundIndex] = -1;
                    maxWeight -= lastWeight;
                    for (int i = foundIndex + 1; i < _passengers_weights.Count; i++)
                    {
                        _passengers_weights[i] -= lastWeight;
                    }

                    // calculate next one
                    startingRandomValue = Random.Range(0f, maxWeight);
                    // Each extra pick is drawn from the reduced total, and the removed slot is
                    // negative, so no passenger is returned twice.
                    result = DOFetchNext_RetrieveRandomPassenger(ref foundIndex, startingRandomValue, availablePassengers, maxPassengerWeight, finalWeights, storeExtraData);
                    // Stops as soon as no slot matches, so fewer than howManyToFetch results can
                    // come back.
                    if (result == null) { break; }
                    results.Add(result);
                }
            }

            // The encounter indices are not cleared here; the next call clears them before
            // refilling.
            _passengers_weights.Clear();
            _try_to_skip.Clear();
            if (results != null)
            {
                return results;
            }

            // Reached only when the first draw matched no slot even though the total was positive.
            Debug.LogError("No passenger could be fetched and that shouldn't have happened!");
            return null;
        }

        /// <summary>
        /// Scans for the first non-negative running total at or above randomValue. Totals rise with
        /// the index, so that is the slot whose range holds the value; null comes back when none
        /// qualifies. The maxWeight given here is the largest single weight and is stored only when
        /// storeExtraData is true.
        /// </summary>
        static FetchResult DOFetchNext_RetrieveRandomPassenger(ref int foundIndex,
                                                               float randomValue,
                                                               List<PassengerObject> availablePassengers,
                                                               float maxWeight,
                                                               List<float> finalWeights,
                                                               bool storeExtraData)
        {
            for (int i = 0; i < _passengers_weights.Count; i++)
            {
                float threshold = _passengers_weights[i];
                if (threshold < 0 || threshold < randomValue) { continue; }
                foundIndex = i;

                return storeExtraData ?
                           new FetchResult(availablePassengers[i], _passengers_encounter_index[i], maxWeight, finalWeights) :
                           new FetchResult(availablePassengers[i], _passengers_encounter_index[i]);
            }

            return null;
        }

        /// <summary>
        /// Counts storyline passengers played at least once this playthrough. It needs a non-null
        /// list and a current save.
        /// </summary>
        public static int CalculateOpenStorylines(List<PassengerObject> availablePassengers)
        {
            int toReturn = 0;
            for (int i = 0; i < availablePassengers.Count; i++)
            {
                if (HasAlreadyStartedStoryline(availablePassengers[i])) { toReturn++; }
            }

            return toReturn;
        }

        static bool DialogueLengthsAreDifferent(int a, int b)
        {
            return false;
        }

        /// <summary>
        /// Reads the current save directly, so it needs one to exist.
        /// </summary>
        static bool HasAlreadyStartedStoryline(PassengerObject passenger)
        {
            return passenger.has_storyline && SaveManager.instance.current_save.GetPassengerPlayCountInCurrentPlaythrough(passenger) != 0;
        }

        /// <summary>
        /// Compares by id, so a different instance of the same passenger still counts as met.
        /// </summary>
        static bool IsNewPassenger(PassengerObject passenger, List<PassengerObject> prevPassengers)
        {
            for (int i = 0; i < prevPassengers.Count; i++)
            {
                if (prevPassengers[i].id == passenger.id) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Returns an index into passenger.encounters, or a negative code. Encounters are first
        /// filtered into _tmp_encounters. For a storyline passenger, that filtered list only
        /// decides whether any candidate remains, and the index returned is its play count.
        /// </summary>
        static int FindNextValidEncounterIndex(PassengerObject passenger, Vector2 driverWorldPosition, bool allow_already_seen)
        {
            // Cycle all encounters
            _tmp_encounters.Clear();
            // Returns -1 when the passenger has no encounters at all.
            if (passenger.encounters.Count == 0) { return -1; }

            for (int i = 0; i < passenger.encounters.Count; i++)
            {
                bool isValid = true;
                PassengerEncounter encounter = passenger.encounters[i];

                // Climax and matrix-excluded encounters are never candidates.
                isValid &= !encounter.is_climax;
                isValid &= !encounter.is_excluded_from_matrix;

                if (isValid && SaveManager.IsLoaded)
                {
                    EKillerName investigation_killer = EKillerName.none;
                    string investigation_id = SaveManager.instance.current_save.investigation.investigation_id;
                    // Only the investigation whose id matches the save's is used; if none matches,
                    // no killer check is applied.
                    foreach (InvestigationScript investigation in Configurator.instance.game_props.investigation.investigations)
                    {
                        if (investigation.id != investigation_id)
                            continue;

                        investigation_killer = investigation.killer_identity;
                        // Killers are tested as flags. An encounter is kept if it is unrestricted
                        // or its mask contains every bit of the investigation's killer, e.g. a
                        // mask of A|B accepts killer B.
                        isValid &= encounter.appears_only_for_killer == EKillerName.none ||
                            (encounter.appears_only_for_killer & investigation_killer) == investigation_killer;
                    }
                }

                // Unless already-seen encounters are allowed, an encounter is ruled out if either
                // the save's played dialogs or the passidex record holds it.
                if (!allow_already_seen)
                {
                    if (isValid && SaveManager.IsLoaded)
                    {
                        isValid &= !SaveManager.instance.current_save.HasPlayedDialogForPassenger(passenger, encounter);
                    }

                    if (isValid && CommonDataManager.IsLoaded)
                    {
                        isValid &= !CommonDataManager.passidex_save.HasPlayedEncounter(passenger, encounter);
                    }
                }

                if (isValid) { _tmp_encounters.Add(i); }
            }

            // No possible encounter
            if (_tmp_encounters.Count == 0) { return -2; }

            // Passengers with no storyline get a random valid encounter
            bool ignoreArea = !passenger.has_storyline;

            // Takes the first filtered index, after shuffling, whose encounter is not a climax;
            // returns -3 if there is none.
            if (ignoreArea)
            {
                _tmp_encounters.Shuffle();
                for (int i = 0; i < _tmp_encounters.Count; i++)
                {
                    int encounterIndex = _tmp_encounters[i];

                    // prevent climax encounter to be random picked until he is on his own storyline
                    if (passenger.encounters[encounterIndex].is_climax) { continue; }

                    return encounterIndex;
                }

                return -3;
            }

            // If player has already started this passenger storyline, then return the encounter he should have next
            int timesPlayedThisPassengerInPlaythrough = SaveManager.instance.current_save.
                                                                    GetPassengerPlayCountInCurrentPlaythrough(passenger);

            // Storyline passengers play their encounters in list order, so after two plays the
            // next is encounter 2. Returns -3 once the count runs past the list or the next
            // encounter is a climax. The current save is read without an IsLoaded check.
            if (timesPlayedThisPassengerInPlaythrough >= passenger.encounters.Count ||
                passenger.encounters[timesPlayedThisPassengerInPlaythrough].is_climax)
            {
                return -3;
            }

            return timesPlayedThisPassengerInPlaythrough;
        }

        /// <summary>
        /// True when the encounter has no pickup location. Otherwise the distance check is
        /// inclusive, e.g. a pickup at (0,0) with radius 10 accepts a driver at (6,8), exactly 10
        /// away.
        /// </summary>
        static bool DriverIsWithinEncounterRadius(PassengerEncounter encounter, Vector2 driverWorldPosition)
        {
            if (!encounter.pickup_location.is_set) { return true; }
            return Vector2.Distance(encounter.pickup_location.position_world, driverWorldPosition) <= encounter.pickup_location.radius_world;
        }
    }
}
