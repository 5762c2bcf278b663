using System;

using NC.Save;

using UnityEngine;

/// <summary>
/// Class that holds the data for a travel, distance and tip.
/// </summary>
[Serializable]
public class TravelData
{
    /// <summary>
    /// Path of the travel.
    /// </summary>
    [SerializeField]
    private NC.Map.Navigation.NavigationPathPoint[] _path;
    
    /// <summary>
    /// Distance covered during the travel
    /// </summary>
    [SerializeField]
    private float _distance;

    /// <summary>
    /// Percentage of tip from the player
    /// </summary>
    [SerializeField]
    private float _tip;

    /// <summary>
    /// Extra money earned from the travel.
    /// </summary>
    [SerializeField]
    private float _extra_money;

    /// <summary>
    /// Multiplier applied to the tip on top of the tip percentage and the difficulty tip
    /// multiplier.
    /// </summary>
    [SerializeField]
    private float _tip_mul = 1.0f;

    [SerializeField]
    private float _fare_mul = 1.0f;

    public TravelData(NC.Map.Navigation.NavigationPath path = null)
    {
        // The fare multiplier starts as the configured fare per kilometre, so fare is distance in
        // kilometres times that rate.
        _fare_mul = NC.Configurator.instance.game_props.money_props.fare_per_km;
        _tip = 0;
        _distance = 0;

        if (path != null)
        {
            _path = path.path;
            // Path distance is in map units divided by 1000 and scaled by 0.85; a 10000 unit path
            // gives 8.5.
            _distance = 0.85f * path.distance / 1000;
        }
    }

    /// <summary>
    /// This overload leaves the fare multiplier at its 1.0 field default, so fare then equals
    /// distance.
    /// </summary>
    public TravelData(float distance, float tip)
    {
        _distance = distance;
        _tip = tip;
    }

    public TravelData(TravelData data)
    {
        _tip = data._tip;
        _distance = data._distance;
        _fare_mul = data._fare_mul;
        _tip_mul = data._tip_mul;
        _path = data._path;
    }

    public float fare
    {
        get
        {
            // Example: distance 8.5 with a fare multiplier of 2 gives a fare of 17.
            return _distance != 0 ? _distance * _fare_mul : 0;
        }
        
    }

    public float duration
    {
        get
        {
            // Duration in minutes at 45 units per hour, rounded; distance 8.5 gives 11.
            return Mathf.Round((_distance * 60) / 45);
        }
    }

    public float tip
    {
        get
        {
            // The stored tip is a percentage of the fare; 15 on a fare of 17 with both multipliers
            // at 1 gives 2.55. The difficulty multiplier is used only once a save is loaded.
            return (_tip / 100) * fare * _tip_mul * ( SaveManager.IsLoaded ? SaveManager.instance.current_save.difficulty.tips_mul : 1 );
        }
    }

    public float extra_money
    {
        get
        {
            return _extra_money;
        }
        set
        {
            _extra_money = value;
        }
    }

    public float distance
    {
        get
        {
            return _distance;
        }
    }

    public float tip_mul
    {
        get
        {
            return _tip_mul;
        }
        set
        {
            _tip_mul = value;
        }
    }

    public float fare_mul
    {
        get
        {
            return _fare_mul;
        }

        set
        {
            _fare_mul = value;
        }
    }

    public void SetTipPercentage(float tip_value)
    {
        _tip = tip_value;
    }
}
