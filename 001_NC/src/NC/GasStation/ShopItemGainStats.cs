/*
 * A serializable probability and gain pair for one shop item outcome.
 */
using System;

namespace NC.GasStation
{
    [Serializable]
    public struct ShopItemGainStats
    {
        public float probability;               // probability we'll agree
        public float gain;
    }
}
