/*
 * Debug setup menu that writes a chosen game state into a save slot and then starts the game from
 * it. Start fills the investigation and difficulty dropdowns from Configurator and binds each
 * slider to its value label. LaunchGame reads every control and runs a chain of callbacks: delete
 * the slot, load it, fill in money, gas, investigation and night history, save, then ask the main
 * menu panel to launch. Back, or the cancel input, hides this menu and shows the main menu again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NC;
using NC.Game;
using NC.Investigation;
using NC.Room;
using NC.Save;
using NC.UI;
using NC.UI.MainMenu;
using NC.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuTester : MonoBehaviour {

    [SerializeField] private MainMenuPanel _main;
    [SerializeField] private Slider _slot;
    [SerializeField] private TextMeshProUGUI _slot_value;
    [SerializeField] private TMP_Dropdown _investigation;
    [SerializeField] private TMP_Dropdown _difficulty;
    [SerializeField] private TMP_Dropdown _scenes;
    [SerializeField] private Toggle _watch_intro;
    [SerializeField] private Slider _nights;
    [SerializeField] private TextMeshProUGUI _nights_value;
    [SerializeField] private Slider _gas;
    [SerializeField] private TextMeshProUGUI _gas_value;
    [SerializeField] private Slider _money;
    [SerializeField] private TextMeshProUGUI _money_value;
    /// <summary>
    /// FMOD event played by ResetData.
    /// </summary>
    [SerializeField, FMODUnity.EventRef] private string _reset_sound;

    private void Start() {
        // Listeners are added before each value is set so the label follows the slider; the label
        // is also written directly because Unity's Slider does not fire onValueChanged when the
        // value is already 1.
        _slot.onValueChanged.AddListener((v) => {
            _slot_value.text = v.ToString("0");
        });
        _slot.value = 1;
        _slot_value.text = "1";
        _investigation.ClearOptions();
        // Option order matches the investigations list, because LaunchGame uses the dropdown index
        // straight into that list; the difficulties dropdown relies on the same rule.
        _investigation.AddOptions(Configurator.instance.game_props.investigation.investigations.Select(i => {
            return new TMP_Dropdown.OptionData(i.id, i.thumbnail);
        }).ToList());
        _investigation.value = 0;
        _difficulty.ClearOptions();
        _difficulty.AddOptions(Configurator.instance.game_props.investigation.difficulties.Select(i => {
            return new TMP_Dropdown.OptionData(i.value.ToString(), i.thumbnail);
        }).ToList());
        _difficulty.value = 0;
        _scenes.ClearOptions();
        // Index 0 is Taxi and index 1 is Room; LaunchGame treats any index above 0 as a room
        // start.
        _scenes.AddOptions(new List<string>() { "Taxi", "Room" });
        // The intro only applies to night 1, so moving to night 2 or later both disables and
        // unchecks the toggle.
        _nights.onValueChanged.AddListener((v) => {
            _nights_value.text = v.ToString("0");
            _watch_intro.interactable = (v == 1);
            _watch_intro.isOn = (v == 1);
        });
        _nights.value = 1;
        _nights_value.text = "1";
        // maxValue is set before value so the starting gas is not clamped to the slider's
        // inspector maximum.
        _gas.maxValue = Configurator.instance.game_props.gas_station_props.max_gas;
        _gas.onValueChanged.AddListener((v) => {
            _gas_value.text = v.ToString("00.00");
        });
        _gas.value = Configurator.instance.game_props.gas_station_props.starting_gas;
        _money.onValueChanged.AddListener((v) => {
            _money_value.text = v.ToString("000.00");
        });
        _money.value = Configurator.instance.game_props.money_props.starting_money_bank;
    }

    private void OnEnable() {
        CursorBehaviour.instance.HideCursor();
        // Set after the CursorBehaviour call, so the pointer is visible while this menu is open.
        Cursor.visible = true;
    }

    private void Update() {
        if (NC.Inputs.InputManager.instance.Actions.cancel.WasPressed) {
            Back();
        }
    }

    public void LaunchGame() {
        // The slider is 1-based and save slots are 0-based, so slider value 1 selects slot 0.
        var slot = (int)_slot.value - 1;
        var investigation = Configurator.instance.game_props.investigation.investigations[_investigation.value];
        var difficulty = Configurator.instance.game_props.investigation.difficulties[_difficulty.value].value;
        var room = _scenes.value > 0;
        var night = (int)_nights.value;
        var gas = _gas.value;
        var money = _money.value;
        var watch_intro = (night == 1 && _watch_intro.isOn);
        Debug.LogFormat("SETUP slot={0} investigation={1} difficulty={2} night={3} gas={4} money={5} intro={6} room={7}",
            slot,
            investigation.id,
            difficulty,
            night,
            gas,
            money,
            watch_intro,
            room
        );
        // The slot is deleted first so the following Load starts from a fresh save rather than an
        // existing one.
        SaveManager.instance.DeleteSlot(slot, () => {
            SaveManager.instance.Load(slot, (s) => {
                // Inverted flag: a requested intro gives intro_watched false, so the game still
                // plays it.
                s.intro_watched = !watch_intro;
                s.money = money;
                s.gas = gas;
                s.InitInvestigation(investigation, difficulty);
                // Runs after InitInvestigation has set the save's investigation.
                InvestigationManager.instance.RefreshCurrentInvestigation();
                if (night == 1) {
                    s.InitFirstNight();
                } else {
                    // Night 4 builds nights 1, 2 and 3; because each is inserted at index 0,
                    // passed_nights ends in the order 3, 2, 1.
                    for (int i = 1; i < night; ++i) {
                        var next_night = GenerateFakeNight(i, money, gas);
                        s.passed_nights.Insert(0, next_night);
                    }
                    s.current_night.night_id = night;
                    s.SetDialogVariableValue("_Found.Document.Today", 1);
                }
                if (room) {
                    // A room start fills the taxi block count to its maximum before moving the
                    // current night into the room.
                    s.current_night.taxi_block_count = Configurator.instance.game_props.taxi_max_blocks;
                    s.current_night.SetInRoom();
                }
                s.SanityChecks();
                // The menu is hidden before saving, and both launches wait in the save callback
                // until the save has finished.
                gameObject.SetActive(false);
                SaveManager.instance.Save(() => {
                    _main.LaunchTaxi();
                    _main.LaunchGame();
                });
            });
        });
    }

    /// <summary>
    /// Night 1 keeps the given money exactly; later nights draw between 50% and 115% of it, so 100
    /// gives 50 to 115. Newspapers, clerk clues and ticket are each a 50/50 draw, and both block
    /// counts are set to their maximums.
    /// </summary>
    private NightSave GenerateFakeNight(int id, float money, float gas) {
        var new_night = new NightSave(
            id == 1 ? money : UnityEngine.Random.Range(money * 0.5f, money * 1.15f),
            gas
        ) {
            night_id = id,
            gasstation_newspaper = UnityEngine.Random.Range(0f, 1f) > 0.5f ? ENewspaperState.COMPLETE : ENewspaperState.DROPPED,
            passenger_newspaper = UnityEngine.Random.Range(0f, 1f) > 0.5f ? ENewspaperState.COMPLETE : ENewspaperState.DROPPED,
            has_clerk_clues = UnityEngine.Random.Range(0f, 1f) > 0.5f,
            has_ticket = UnityEngine.Random.Range(0f, 1f) > 0.5f,
            shop_money_spent = 2f,
            taxi_block_count = Configurator.instance.game_props.taxi_max_blocks,
            room_block_count = Configurator.instance.game_props.room_max_blocks
        };
        // Random.Range(1, 5) with ints yields 1 to 4 and is drawn again at each loop check; each
        // pass adds one played encounter and 2–10 km, 0–15 tips and 15–42 fares.
        for (int z = 0; z < UnityEngine.Random.Range(1, 5); ++z) {
            // Needs at least one available passenger, and that passenger at least one encounter,
            // for these indexes to exist.
            var passenger = Configurator.instance.game_props.passengers.available_passengers[UnityEngine.Random.Range(0, Configurator.instance.game_props.passengers.available_passengers.Count)];
            var encounter = passenger.encounters[UnityEngine.Random.Range(0, passenger.encounters.Count)];
            new_night.encounters.Add(new EncounterSave(passenger.id, NC.Dialogs.eEncounterType.played, new Vector2(42f, 42f), encounter.dialog_container.name));
            new_night.kms += UnityEngine.Random.Range(2f, 10f);
            new_night.tips += UnityEngine.Random.Range(0f, 15f);
            new_night.fares += UnityEngine.Random.Range(15f, 42f);
        }
        // Runs once per generated night, so a night 4 setup makes each of these calls three times.
        RoomUtils.CheatUnlockClues(3);
        RoomUtils.CheatUnlockDocument(2);
        return new_night;
    }

    public void Back() {
        CursorBehaviour.instance.ShowCursor();
        Cursor.visible = false;
        gameObject.SetActive(false);
        _main.menu.SetActive(true);
    }

    public void LoadCharacterTester() {
        gameObject.SetActive(false);
        LoadingTransition.instance.LoadScene(NCScenes.eScenes.utils_character_integration);
    }

    public void ResetData() {
        NC.Music.MusicManager.instance.PlayEventRef(_reset_sound);
    }
}
