/*
 * Names every game flow state, which is the value IGameFlowState.GetStateType returns, and also
 * defines an enum of actions available while roaming.
 */
namespace NC.Game.Flow
{
    /// <summary>
    /// none is zero and so is the default; values follow declaration order, so inserting a member
    /// shifts the number of every member after it.
    /// </summary>
    public enum EGameFlowState
    {
        none,
        game_intro,
        game_outro,
        day_intro,
        day_outro,
        after_first_busset,
        roaming,
        dialog,
        passenger_selection,
        passenger_selection_climax,
        gas_station,
        investigation_location,

        roaming_radio,
        roaming_newspaper,
        roaming_cigarette,
        roaming_climax,

        out_of_gas,
        game_over,

        room_board,
        room_desk,
        room_intro,
        room_gotobed,
        room_copcall,
        room_picksuspect,
        room_ending,

        // utility
        utils_character_integration
    }

    public enum ERoamingAction
    {
        none,
        listen_to_radio,
        read_newspaper
    }
}
