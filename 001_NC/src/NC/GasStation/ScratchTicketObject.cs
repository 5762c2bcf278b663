/*
 * Bundles a shop choice with a gain level, money, stats and a callback delegate, which can be
 * null.
 */
using System;

namespace NC.GasStation
{
    public struct ScratchTicketObject
    {
        public EGasStationShopChoice type;
        public int gain_level;
        public float money;
        public ShopItemStats stats;
        public System.Action callback;
    }
}
