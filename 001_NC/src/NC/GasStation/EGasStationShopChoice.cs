/*
 * Choices the gas station shop offers; three of the members name kinds of ticket.
 */
namespace NC.GasStation
{
    public enum EGasStationShopChoice
    {
        newspaper,
        ticket_joyeux_sourire,
        ticket_cash_cash_cash,
        ticket_versailles,
        tips,
    }
}
