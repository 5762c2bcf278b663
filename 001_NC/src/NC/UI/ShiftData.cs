using NC.Save;
using System.Collections.Generic;
using UnityEngine;

namespace NC.UI
{
    /// <summary>
    /// Totals for one shift. Profit is fare plus bonus plus tips; losses are the night costs plus the
    /// investigation cost; total subtracts the losses; the end balance adds that to the start balance.
    /// </summary>
    public struct ShiftData
    {
        public int customers_count;
        public float kms;
        public float cigs;

        public float start_balance;
        public float profits { get { return fare + bonus + tips; } }
        public float losses { get { return costs.total + investigation_cost; } }
        public float total { get { return profits - losses; } }
        public float end_balance { get { return start_balance + total; } }

        public float fare;
        public float tips;
        public float bonus;

        public float investigation_cost;
        public NightCosts costs;
        public List<string> reveals;

        public float saved_balance;
    }
}
