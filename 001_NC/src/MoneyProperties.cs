/*
 * A ScriptableObject asset holding the economy numbers: tip multipliers, starting bank and game
 * over threshold, fixed and ratio cuts, bank fees, gas price bands and the fare per kilometre. The
 * Range attributes keep the ratio fields between 0 and 1 in the inspector.
 */
using UnityEngine;
using NC.Car;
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

[CreateAssetMenuAttribute(fileName = "MoneyProperties", menuName = "Night Call/Money Properties")]
public class MoneyProperties : ScriptableObject
{
    [Header("Tip multiplicator")]

    public float tip_high;
    public float tip_medium;

    public float tip_low;
    public float tip_none;

    [Header("Economy")]
    public float starting_money_bank;
    public float game_over_threshold;
    /// <summary>
    /// Unlike the other band bounds this one has no default, so it is 0 unless set in the asset.
    /// </summary>
    public float gas_reg_min_range;

    [Header("General Cuts")]
    [Range(0.0f, 1.0f)] public float company_fares_ratio = 0.25f;
    public float rent_food_cigs = 25.0f;

    [Header("Maintenance Cuts")]
    [Range(0.0f, 1.0f)] public float car_maintenance_ratio = 0.5f;
    public float car_maintenance_fixed = 35.0f;

    [Header("Bank Fees")]
    [Range(0.0f, 1.0f)] public float bank_fees_ratio = 0.12f;
    public float bank_fees_fixed = 1.0f;

    [Header("Gas Price")]
    public float gas_price_base = 1.5f;
    public float gas_low_min_range = -0.27f;
    public float gas_low_max_range = -0.17f;
    public float gas_reg_max_range = 0.05f;
    public float gas_hig_min_range = 0.2f; 
    public float gas_hig_max_range = 0.3f;
    public float gas_auto_refill_penalty = 1.25f;
    [Range(0.0f, 1.0f)] public float gas_auto_refill_ratio = 0.5f;

    [Header("Fare")]
    public float fare_per_km = 2.0f;
}
