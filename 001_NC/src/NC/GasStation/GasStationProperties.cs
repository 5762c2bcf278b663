/*
 * Defines the gas station shop actions and choices, predicates that classify a choice, the
 * per-item stats with a win rate and a difficulty-scaled price, and the asset that ties together
 * the station locations, the shop items, the narrative and the gas capacities. GetStats looks
 * items up by choice, and GetUsablePrice applies the loaded save's spending multiplier.
 */
using UnityEngine;
using System;
using FMODUnity;
using NC.Save;

namespace NC.GasStation
{
    public enum EGasStationShopAction
    {
        food,
        cigarette,
        ticket,
        tips,
        newspaper,
        upgrade
    }

    public enum EGasStationShopChoice
    {
        food,

        cigarette,

        ticket_cash_cash_cash,

        ticket_versailles,

        ticket_joyeux_sourire,

        tips,

        newspaper
    }

    public static class EGasStationShopChoiceEx
    {
        /// <summary>
        /// All three ticket kinds count as tickets; tips is the only choice that IsClue accepts.
        /// </summary>
        public static bool IsTicket(this EGasStationShopChoice c)
        {
            return c == EGasStationShopChoice.ticket_cash_cash_cash
                || c == EGasStationShopChoice.ticket_versailles
                || c == EGasStationShopChoice.ticket_joyeux_sourire;
        }

        public static bool IsNewspaper(this EGasStationShopChoice c)
        {
            return c == EGasStationShopChoice.newspaper;
        }

        public static bool IsClue(this EGasStationShopChoice c)
        {
            return c == EGasStationShopChoice.tips;
        }
    }

    [System.Serializable]
    public struct ShopItemStats
    {
        public string name;
        public EGasStationShopChoice type;
        public float price;

        [Tooltip("For tickets only!")]
        public ShopItemGainStats[] gains;

        /// <summary>
        /// Adds the probabilities of all gains, so 0.1 and 0.05 give 0.15; an empty array gives 0.
        /// </summary>
        public float GetWinRate()
        {
            float total = 0f;
            foreach (var gain in gains)
            {
                total += gain.probability;
            }
            return total;
        }

        /// <summary>
        /// With a save loaded the scaled price is rounded up to a whole unit, so 3 with a
        /// multiplier of 1.2 gives 3.6 and then 4; with no save the raw price is returned
        /// unrounded.
        /// </summary>
        public float GetUsablePrice()
        {
            if (SaveManager.IsLoaded)
                return Mathf.CeilToInt(price * SaveManager.instance.current_save.difficulty.money_spent_mul);
            else
                return price;
        }

    }


    [CreateAssetMenu(fileName = "GasStationProperties", menuName = "Night Call/Gas Station/Properties")]
    public class GasStationProperties : ScriptableObject
    {
        public GasStationNarrativeContentScript narrative;
        public PoILocation[] stations;
        
        public ShopItemStats[] items;
        /// <summary>
        /// The first item with the given type wins; with no match the default struct comes back,
        /// with a null name, a price of 0 and null gains.
        /// </summary>
        public ShopItemStats GetStats(EGasStationShopChoice type)
        {
            foreach (var s in items)
            {
                if (s.type == type)
                    return s;
            }
            return default(ShopItemStats);
        }

        /// <summary>
        /// Both default to 50, so the tank starts full unless the asset changes either value.
        /// </summary>
        public float starting_gas = 50.0f;
        public float max_gas = 50.0f;
    }
}
