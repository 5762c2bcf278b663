using System;
using NC.Save;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NC.GasStation
{
#if false // a second copy of EGasStationPrices.cs, left out of the build (see the README)
    public enum EGasStationPrices
    {
        Low,
        Regular,
        High
    }
#endif

    /// <summary>
    /// A value type, so every assignment copies it.
    /// </summary>
    public struct GasStationObject
    {
        public EGasStationPrices price_range;
        public Vector2 game_position;
        public GasStationObject(EGasStationPrices p, Vector2 position)
        {
            price_range = p;
            game_position = position;
        }

        /// <summary>
        /// Seeded by night_id, so prices repeat for the whole night and across reloads. With no
        /// save loaded the seed is 0. Stations share the same random draw, so all stations in one
        /// band show the same price.
        /// </summary>
        public float GetGasPriceForCurrentNight()
        {
            var money_props = Configurator.instance.game_props.money_props;
            var base_price = money_props.gas_price_base;
            var price_min_range = 0f;
            var price_max_range = 0f;
            // A value outside the three bands leaves both bounds at 0, which yields the plain base
            // price.
            switch (price_range)
            {
                case EGasStationPrices.Low:
                    price_min_range = money_props.gas_low_min_range;
                    price_max_range = money_props.gas_low_max_range;
                    break;
                case EGasStationPrices.Regular:
                    price_min_range = money_props.gas_reg_min_range;
                    price_max_range = money_props.gas_reg_max_range;
                    break;
                case EGasStationPrices.High:
                    price_min_range = money_props.gas_hig_min_range;
                    price_max_range = money_props.gas_hig_max_range;
                    break;
            }

            var seed = 0;
            if (SaveManager.IsLoaded)
            {
                seed = SaveManager.instance.current_save.current_night.night_id;
            }

            var rng = new System.Random(seed);
            // With base 1.5, high band 0.2 to 0.3 and a draw of 0.5, the price is 1.5 + 0.25 × 1.5
            // = 1.875.
            var multiplier = base_price + (price_min_range + (float) rng.NextDouble() * (price_max_range - price_min_range)) * base_price;

            if (SaveManager.IsLoaded)
                multiplier *= SaveManager.instance.current_save.difficulty.money_spent_mul;

            return multiplier;
        }
    }
}
