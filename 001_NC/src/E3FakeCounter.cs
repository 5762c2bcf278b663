/*
 * Each frame, shows the car's remaining distance minus 1500, in thousands, to one decimal (3500
 * gives "2.0"), and a price that starts at 2.3 and rises by 1 every 42 seconds.
 */
using TMPro;
using UnityEngine;

public class E3FakeCounter : MonoBehaviour
{
    TextMeshPro _tmp;
    float _start_time;
    private void Start()
    {
        _tmp = GetComponent<TextMeshPro>();
        _start_time = Time.time;
    }

    private void Update()
    {
        float km = (NC.Car.CarManager.instance.remaining_distance - 1500f) / 1000f;
        float cost = 2.3f + ((Time.time - _start_time) / 42f);
        _tmp.text = km.ToString("0.0") + "km to rue du Moulinet\n" + cost.ToString("00.0") + "€";
    }
}
