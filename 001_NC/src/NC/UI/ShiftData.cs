using NC.Save;
using System.Collections.Generic;
using UnityEngine;

namespace NC.UI
{
    /// <summary>
    /// Totals for one shift. Profit is fare plus tips; total subtracts night costs; the end balance
    /// adds that to the start balance.
    /// </summary>
    public struct ShiftData
    {
        public int customers_count;
        public float kms;
        public float cigs;

        public float start_balance;
        public float profits { get { return fare + tips; } }
        /// <summary>
        /// Bonus and investigation cost are not part of the total or the end balance.
        /// </summary>
        public float total { get { return profits - costs.total; } }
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
