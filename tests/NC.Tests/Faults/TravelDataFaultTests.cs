using NC.Map;
using NC.Map.Navigation;
using UnityEngine;
using Xunit;

namespace NC.Tests.Faults
{
    /// <summary>The copy of a ride's TravelData keeps its fare and tip.</summary>
    [Collection("engine")]
    public class TravelDataFaultTests : FaultTestBase
    {
        [Fact]
        public void Copy_KeepsTheTipPercentageAndTipMultiplier()
        {
            // 20 % of a fare of 10, doubled by the ride's tip multiplier: 4.
            TravelData ride = new TravelData(10f, 20f);
            ride.tip_mul = 2f;

            TravelData copy = new TravelData(ride);

            Assert.Equal(4f, ride.tip, 3);
            Assert.Equal(ride.tip, copy.tip, 3);
        }

        [Fact]
        public void Copy_KeepsTheFareRate()
        {
            Configure(p => { p.money_props = ScriptableObject.CreateInstance<MoneyProperties>(); p.money_props.fare_per_km = 2f; });
            // 10000 map units: 8.5 km at 2 per km.
            NavigationPath path = new NavigationPath(new Node[] { new TempNode(Vector2.zero, Vector2.zero, 1), new TempNode(Vector2.zero, new Vector2(10000f, 0f), -1) });
            TravelData ride = new TravelData(path);

            TravelData copy = new TravelData(ride);

            Assert.Equal(17f, ride.fare, 3);
            Assert.Equal(ride.fare, copy.fare, 3);
        }
    }
}
