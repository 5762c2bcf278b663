/*
 * Narrative moments at the gas station and its shop; intro is zero and so is the default.
 */
namespace NC.GasStation
{
    public enum EGasStationNarrative
    {
        intro,
        outro,
        shop_entrance,
        shop_exit,
        shop_clues_intro,
        shop_clues_outro,
        shop_ticket,
    }
}
