/*
 * Scores one passenger against one configurable rule and turns the stored priority into a
 * selection weight. Evaluate tests the condition chosen by type using the passenger, the history
 * lists, save data, investigation state and the driver position. It then maps priority through
 * ConvertPriorityToPercentage. A disabled rule, a failed condition or a zero priority all give the
 * neutral 0.25. Positive priorities lift the weight above 0.25 and negative ones pull it toward 0.
 * Every history list is read newest-first, so index 0 is the latest passenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NC.Investigation;
using NC.Save;
using ELLEDEX.Utils;
using UnityEngine;

namespace NC.Passengers {

[Serializable]
public class PassengersFlowPriority {
    public enum eType {
        investigation_required_for_judge,
        investigation_required_for_angel,
        investigation_required_for_sandman,
        investigation_has_intel_for_day,

        appearance_new_overall,
        appearance_new_in_playthrough,
        appearance_appeared_in_playthrough,
        appearance_has_clues,
        appearance_has_storyline,
        appearance_already_started_storyline,

        tone_different_from_previous,
        tone_same_as_previous,
        tone_new_tone_for_night,
        tone_active_in_tone_frame,

        gender_different_from_previous,
        gender_same_as_previous,

        age_different_from_previous,
        age_similar_to_previous,

        distance_close_to_taxi,

        fare_different_from_previous,
        fare_similar_to_previous,

        forced_unseen_in_playthrough,
        forced_unseen_in_last_N_encounters,

        completion_complete,
        completion_less_than,

        extra_within_max_concurrent_storylines,
    }

    /// <summary>
    /// Negative priorities are scaled against 200 (the size of min) and positive ones against 50
    /// (max), so the two sides have different resolutions.
    /// </summary>
    public static readonly IntRange priority_range = new IntRange(-200, 50);
    /// <summary>
    /// Neutral weight that Evaluate returns whenever the rule does not apply;
    /// ConvertPriorityToPercentage also uses it as the pivot between the negative and positive
    /// ranges.
    /// </summary>
    public const float priority_median_value = 0.25f;

    public static readonly eType[] editor_non_unique_priorities = new eType[3] {
        eType.investigation_has_intel_for_day,
        eType.forced_unseen_in_last_N_encounters,
        eType.completion_less_than,
    };

    public static readonly eType[] editor_non_implemented_priorities = new eType[0];

    /// <summary>
    /// When false, Evaluate skips the condition entirely and returns priority_median_value.
    /// </summary>
    public bool enabled = true;
    public eType type;
    /// <summary>
    /// Zero means neutral: Evaluate returns the median even when the condition matches.
    /// </summary>
    public int priority;
    /// <summary>
    /// Evaluate reads this only for completion_less_than, as a percent threshold, and for
    /// extra_within_max_concurrent_storylines, as the open-storyline limit.
    /// </summary>
    public int value_int;
    public IntRange editor_value_int_range;

    /// <summary>
    /// Priority is left at 0, so a newly built rule is neutral until a priority is assigned.
    /// </summary>
    public PassengersFlowPriority(eType type, IntRange editor_value_int_range, int value_int) {
        this.type = type;
        this.editor_value_int_range = editor_value_int_range;
        this.value_int = value_int;
    }

    /// <summary>
    /// With no previous passenger, the "different_from_previous" checks pass and the
    /// "same/similar_as_previous" checks fail. priorityMultiplier is passed straight into the final
    /// priority-to-weight conversion.
    /// </summary>
    public float Evaluate(float priorityMultiplier, PassengerObject passenger, List<PassengerObject> prevMetAndPlayedPassengersAllNights, List<PassengerObject> prevMetPassengersThisNight, PassengerObject lastPlayedPassengerThisNight, PassengerEncounter encounter, List<ePassengerTone> currFrameTones, Vector2 driverWorldPosition, int totOpenStorylines) {
        if (!enabled) {
            return priority_median_value;
        }

        var res = false;

        // Taken as the most recent passenger played across all nights.
        var lastPassenger = prevMetAndPlayedPassengersAllNights == null || prevMetAndPlayedPassengersAllNights.Count == 0 ? null : prevMetAndPlayedPassengersAllNights[0];

        var completion_percent = Passidex.GetCompletionPercent(passenger.id);

        switch (type) {
            case eType.investigation_required_for_judge:
                res = PassengerIsForKiller(passenger, EKillerName.judge);
                break;

            case eType.investigation_required_for_angel:
                res = PassengerIsForKiller(passenger, EKillerName.angel);
                break;

            case eType.investigation_required_for_sandman:
                res = PassengerIsForKiller(passenger, EKillerName.sandman);
                break;

            case eType.investigation_has_intel_for_day:
                // Falls back to night 1 when no save is loaded; night ids start at 1, so night 1
                // reads days_with_intel[0].
                var night_id = 1;
                if(SaveManager.IsLoaded) {
                    night_id = SaveManager.instance.current_save.current_night.night_id;
                }
                res = passenger.days_with_intel[night_id - 1];
                break;

            case eType.appearance_new_overall:
                // Counts as new overall only when common data is loaded and the passenger has no
                // saved encounters and no reveals.
                res = false;
                if(CommonDataManager.IsLoaded) {
                    var encounters_saved = CommonDataManager.GetEncounterCount(passenger.id);
                    var reveals_saved = CommonDataManager.GetReveals(passenger.id).Count;
                    res = encounters_saved <= 0 && !(reveals_saved > 0);
                }
                break;

            case eType.appearance_new_in_playthrough:
                res = lastPassenger == null || IsNewPassenger(passenger, prevMetAndPlayedPassengersAllNights);
                break;

            case eType.appearance_appeared_in_playthrough:
                res = lastPassenger != null && !IsNewPassenger(passenger, prevMetAndPlayedPassengersAllNights);
                break;

            case eType.appearance_has_clues:
                res = HasUnseenClues(passenger, GetCurrentKiller());
                break;

            case eType.appearance_has_storyline:
                res = passenger.has_storyline;
                break;

            case eType.appearance_already_started_storyline:
                // Requires a loaded save, because SaveManager.instance is read directly here.
                res = passenger.has_storyline &&
					SaveManager.instance.current_save.GetPassengerPlayCountInCurrentPlaythrough(passenger) > 0;
                break;

            case eType.tone_different_from_previous:
                res = lastPassenger == null || lastPassenger.tone != passenger.tone;
                break;

            case eType.tone_same_as_previous:
                res = lastPassenger != null && lastPassenger.tone == passenger.tone;
                break;

            case eType.tone_new_tone_for_night:
                res = HasNewToneForNight(passenger, prevMetPassengersThisNight);
                break;

            case eType.tone_active_in_tone_frame:
                res = currFrameTones.Contains(passenger.tone);
                break;

            case eType.gender_different_from_previous:
                res = lastPassenger == null || passenger.gender != lastPassenger.gender;
                break;

            case eType.gender_same_as_previous:
                res = lastPassenger != null && passenger.gender == lastPassenger.gender;
                break;

            case eType.age_different_from_previous:
                // The age threshold is 10 years: ages 30 and 38 differ by 8 and count as similar;
                // 30 and 40 count as different.
                res = lastPassenger == null || Mathf.Abs(passenger.age - lastPassenger.age) >= 10;
                break;

            case eType.age_similar_to_previous:
                res = lastPassenger != null && Mathf.Abs(passenger.age - lastPassenger.age) < 10;
                break;

            case eType.distance_close_to_taxi:
                res = DriverIsWithinEncounterRadius(encounter, driverWorldPosition);
                break;

            case eType.fare_different_from_previous:
                // Fare is compared by dialog line count rather than money, and both fare cases
                // leave res false when nobody has been played yet tonight. For example, previous
                // 50 lines and current 35 lines give 1 - 35/50 = 0.3, which is above 0.2, so the
                // fares count as different.
                if (lastPlayedPassengerThisNight != null && SaveManager.IsLoaded) {
                    var difference = GetDialogLengthDifferenceFromPrevious(lastPlayedPassengerThisNight, encounter);
                    res = Mathf.Abs(difference) > 0.2f;
                }
                break;

            case eType.fare_similar_to_previous:
                if (lastPlayedPassengerThisNight != null && SaveManager.IsLoaded) {
                    var difference = GetDialogLengthDifferenceFromPrevious(lastPlayedPassengerThisNight, encounter);
                    res = Mathf.Abs(difference) < 0.2f;
                }
                break;

            case eType.forced_unseen_in_playthrough:
                // res is true when any entry in the played history is a forced passenger.
                res = HasSeenForcedPassenger(prevMetAndPlayedPassengersAllNights);
                break;

            case eType.forced_unseen_in_last_N_encounters:
                // n = 5 makes the helper inspect indices 0 to 5, which are the six newest
                // passengers.
                res = HasSeenForcedPassengerInLastPassengers(prevMetAndPlayedPassengersAllNights, 5);
                break;

            case eType.completion_less_than:
                // Matches when completion is below value_int percent, for example 0.4 completion
                // and value_int 50 gives 40 < 50.
                res = completion_percent * 100 < (float)value_int;
                break;

            case eType.completion_complete:
                res = completion_percent >= 1;
                break;

            case eType.extra_within_max_concurrent_storylines:
                // Passengers without a storyline always pass; those with one pass only while fewer
                // than value_int storylines are open.
                res = !passenger.has_storyline || totOpenStorylines < value_int;
                break;
        }

        return res && priority != 0 ? ConvertPriorityToPercentage(priority, priorityMultiplier) : priority_median_value;
    }

    /// <summary>
    /// Finds the first played encounter in tonight's saved encounter list that belongs to
    /// last_passenger and has a dialog name. It then locates that dialog among the passenger's
    /// encounters by container name and returns 1 - current lines / previous lines. Any missing
    /// save, dialog, encounter or length data yields 0. A positive result means the new dialog is
    /// shorter than the previous one.
    /// </summary>
    static float GetDialogLengthDifferenceFromPrevious(PassengerObject last_passenger, PassengerEncounter encounter) {

        if (!SaveManager.IsLoaded || SaveManager.instance.current_save.current_night.encounters == null || SaveManager.instance.current_save.current_night.encounters.Count == 0) {
            return 0;
        }

        var last_dialog_id = string.Empty;
        // The loop stops at the first match in save-list order.
        foreach (var e in SaveManager.instance.current_save.current_night.encounters) {
            if (last_passenger.id == e.passenger_id && !string.IsNullOrEmpty(e.dialog_name) && e.type == Dialogs.eEncounterType.played) {
                last_dialog_id = e.dialog_name;
                break;
            }

        }
        if (string.IsNullOrEmpty(last_dialog_id)) {
            return 0;
        }

        var last_encounter = last_passenger.encounters.Where(e => e.dialog_container != null && e.dialog_container.name == last_dialog_id).FirstOrDefault();

        if (last_encounter == null) {
            return 0;
        }
        if (last_encounter.dialog_container != null && last_encounter.dialog_container.dialog_length != null &&
            encounter.dialog_container != null && encounter.dialog_container.dialog_length != null) {
            float l1 = last_encounter.dialog_container.dialog_length.lines;
            float l2 = encounter.dialog_container.dialog_length.lines;
            float percentage = 1 - l2 / l1;
            return percentage;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Negative example with multiplier 1: -100 gives (200 - 100) / 200 * 0.25 = 0.125, and -200
    /// gives 0. Positive example: 25 gives 0.25 + 25 / 50 * 0.75 = 0.625, and 50 gives 1.0. A
    /// larger multiplier raises positive weights and shrinks negative ones further: with multiplier
    /// 2, -100 gives 0.0625.
    /// </summary>
    static float ConvertPriorityToPercentage(int priority, float multiplier) {
        if (priority < 0) {
            return (float)(-priority_range.min + priority) / Mathf.Abs(priority_range.min) * (priority_median_value / multiplier);
        } else {
            return priority_median_value + (float)priority / priority_range.max * ((1 - priority_median_value) * multiplier);
        }
    }

    /// <summary>
    /// Maps priority onto -1..1 without the median offset: -100 gives -0.5 and 25 gives 0.5.
    /// </summary>
    public float ConvertPriorityToDirectionalPercentage() {
        if (priority >= 0)
        {
            return (float)priority / priority_range.max;
        }
        
        return (float)priority / -priority_range.min;
    }

    /// <summary>
    /// Compares passengers by id; a null history counts as new.
    /// </summary>
    static bool IsNewPassenger(PassengerObject passenger, List<PassengerObject> prevPlayedPassengers) {
        if (prevPlayedPassengers == null) {
            return true;
        }
        for (var i = 0; i < prevPlayedPassengers.Count; i++) {
            if (prevPlayedPassengers[i].id == passenger.id) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when no passenger met tonight shares this tone; a null list counts as a new tone.
    /// </summary>
    static bool HasNewToneForNight(PassengerObject passenger, List<PassengerObject> prevMetPassengersThisNight) {
        if (prevMetPassengersThisNight == null) {
            return true;
        }
        for (var i = 0; i < prevMetPassengersThisNight.Count; i++) {
            if (prevMetPassengersThisNight[i].tone == passenger.tone) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An encounter with no pickup location set always counts as close. Otherwise the driver must
    /// be within radius_world, with the boundary included.
    /// </summary>
    static bool DriverIsWithinEncounterRadius(PassengerEncounter encounter, Vector2 driverWorldPosition) {
        if (!encounter.pickup_location.is_set) {
            return true;
        }
        return Vector2.Distance(encounter.pickup_location.position_world, driverWorldPosition) <=
               encounter.pickup_location.radius_world;
    }

    /// <summary>
    /// Defaults to judge when no investigation is running.
    /// </summary>
    static EKillerName GetCurrentKiller() {
        EKillerName currentKiller = EKillerName.judge;
        if (InvestigationManager.instance != null && InvestigationManager.instance.investigation != null) {
            currentKiller = InvestigationManager.instance.investigation.killer_identity;
        }

        return currentKiller;
    }

    static bool PassengerIsForCurrentKiller(PassengerObject passenger) {
        return PassengerIsForKiller(passenger, GetCurrentKiller());
    }

    /// <summary>
    /// Bit-flag test: every bit of killer must be set in related_to_killers.
    /// </summary>
    static bool PassengerIsForKiller(PassengerObject passenger, EKillerName killer) {
        return (passenger.related_to_killers & killer) == killer;
    }

    /// <summary>
    /// Passing Count - 1 makes the helper scan the whole list; an empty list gives -1, so the loop
    /// never runs and the result is false.
    /// </summary>
    static bool HasSeenForcedPassenger(List<PassengerObject> prevPlayedPassengers) {
        if (prevPlayedPassengers == null) {
            return false;
        }
        return HasSeenForcedPassengerInLastPassengers(prevPlayedPassengers, prevPlayedPassengers.Count - 1);
    }

    /// <summary>
    /// n is inclusive: the loop checks indices 0 to n, capped at the last index.
    /// </summary>
    static bool HasSeenForcedPassengerInLastPassengers(List<PassengerObject> prevPlayedPassengers, int n) {
        if (prevPlayedPassengers == null) {
            return false;
        }

        // Walks the n + 1 newest entries (or the whole list): index 0 is the latest passenger.
        for (var i = 0; i <= Mathf.Min(n, prevPlayedPassengers.Count - 1); ++i) {
            if (prevPlayedPassengers[i].is_forced_passenger) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gathers the dialog names of this passenger's saved played encounters. It then returns true
    /// if any of the passenger's encounters whose dialog is in that set has clues for killer. With
    /// no loaded save or no played encounters the result is false.
    /// </summary>
    public static bool HasUnseenClues(PassengerObject passenger, EKillerName killer) {
        var encounters_saved = new List<string>();

        if (SaveManager.IsLoaded) {
            encounters_saved = SaveManager.instance.current_save.GetAllSavedEncounters(passenger.id, false).Where(e => e.type == Dialogs.eEncounterType.played && e.dialog_name != null).Select(e => e.dialog_name).ToList();
        }

        if(encounters_saved.Count > 0) {
            int saved = passenger.encounters.Where(e => e.dialog_container != null && encounters_saved.Contains(e.dialog_container.name) && e.HasCluesForKiller(killer)).Count();
            return saved > 0;
        }
        else {
            return false;
        }
    }
}

}
