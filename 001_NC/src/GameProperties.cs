/*
 * A ScriptableObject asset holding game-wide tuning in one place: timeline budgets and action
 * costs in blocks, links to the car, map, dialog, sound, UI, money and gas station property
 * assets, the main scenes, colors, camera and dialog speeds, timers, passengers and narrative
 * assets. Other code reaches it through Configurator.instance.game_props; the gas price code and
 * PersistentContent both read it that way. The only computed member is total_blocks, which is
 * rebuilt from its two parts on every read, so the asset stores just those parts.
 */
using UnityEngine;
using System.Collections.Generic;
using NC.Car;
using NC.Map;
using NC.Map.Visualizer;
using NC.Dialogs.Display;
using NC.Music;
using NC.Cutscenes;
using NC.UI;
using NC.Passengers;
using NC.Investigation;
using ELLEDEX.Utils;
using NC.Narrative;
using NC.Game.Flow;
using NC.GasStation;

[CreateAssetMenu(fileName = "GameProperties", menuName = "Night Call/Game Properties")]
public class GameProperties : ScriptableObject
{

    public float hours_per_block = 1.0f;
    [Header("Timeline")]
    public float taxi_max_blocks;
    public float room_max_blocks;
    /// <summary>
    /// Not serialized, so only the two budgets are set in the asset; for example taxi_max_blocks 6
    /// and room_max_blocks 2 give 8.
    /// </summary>
    public float total_blocks { get {
            return taxi_max_blocks + room_max_blocks;
        } }

    public float radio_blocks_cost = 0.5f;
    public float newspaper_blocks_cost = 0.5f;
    public float roaming_tick_delay;
    public float roaming_tick_value;

    public float timeline_ratio_room_trigger = 0.1f;

    [Header("Investigation")]
    public InvestigationProperties investigation;
    public float investigation_location_blocks_cost = 0.5f;
    public int encounter_count_before_gameclimax;

    /// <summary>
    /// money_props supplies the base gas price, the price bands and the difficulty-free numbers
    /// that GasStationObject uses to price fuel.
    /// </summary>
    public CarProperties car_props;
    public MapAgentProperties map_agent_props;
    public DialogStyleProperties dialog_style_props;
    public SoundProperties sound_props;
    public CutsceneHolderScript cutscene_holder;
    public UIConfigProperties ui_props;
    public MoneyProperties money_props;

    [Header("Game main scenes")]
    public SceneField scene_menu;
    public SceneField scene_car;
    public SceneField scene_room;

    [Header("Internationalization")]
    public eLanguage default_language;

    [Header("Color set")]
    public Color choice_highlight_left;
    public Color choice_highlight_right;
    public Color choice_appear_left;
    public Color choice_appear_right;
    public Color clue_highlight;
    public Color suspect_icon_color;
    public Color met_passenger_icon_color;


    /// <summary>
    /// Static fields are not serialized by Unity, so these two priorities never appear in the
    /// asset; a change at runtime affects every reader at once.
    /// </summary>
    public static int CAM_LOW_PRIO = 10;
    public static int CAM_HIG_PRIO = 100;

    [Header("Camera: blend time")]
    public float slow;
    public float normal;
    public float fast;


    [Header("Dialog display speed")]
    public float slow_dialog;
    public float normal_dialog;
    public float fast_dialog;
    public float dialog_fadein_factor;
    public float dialog_fadeout_factor;

    public float dialog_choice_appear_factor;

    [Header("Timers")]
    public float game_inactivity_delay;
    public float dialog_automode_delay;
    public float dialog_automode_line_delay;

    [Header("The Room")]
    public PoILocation room_location;

    [Header("Passengers")]
    public PassengerHolderScript passengers;

    public AnimationCurve appearance_curve;
    public float appearance_radius;
    public float forced_passenger_appearance_delay;

    public List<ForcedNarrativePassengerBehaviourScript> forced_narrative_passengers;

    public PassengerObjectScript cop_object;
  

    [Header("Narrative")]
    public GameIntroNarrativeContentScript narrative_intro;
    public GameWakeUpNarrativeContentScript narrative_wakeup;
    public RoamingNarratives narrative_texts;
    public EndingNarratives narrative_ending;

    [Header("Gas Station")]
    public GasStationProperties gas_station_props;

    [Header("Start Location")]
    public StartLocationProperties start_location_props;

    [Header("Airport Location")]
    public AirportLocationProperties airport_location_props;

    [Header("Reveals")]
    public RevealScript reveals;
}

/// <summary>
/// Pairs a string key with a 2D world position; used for room_location and for the gas station list
/// in GasStationProperties.
/// </summary>
[System.Serializable]
public class PoILocation
{
    public string key;
    public Vector2 world_position;
}
