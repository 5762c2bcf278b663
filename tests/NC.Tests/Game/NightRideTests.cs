using System.Linq;
using NC.Game.Flow;
using NC.Map.UI;
using NC.Save;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>D3, D5, D7: a passenger pointed on the map, driven to, offered, and ridden.</summary>
    [Collection("engine")]
    public class NightRideTests
    {
        [Fact]
        public void A_passenger_pointed_on_the_map_is_driven_to_then_the_accepted_ride_pays_fare_and_tip()
        {
            NightPlay.StartNight();
            SaveSlot save = SaveManager.instance.current_save;
            float money = save.money, gas = save.gas, time = NC.Timeline.TimelineManager.instance.GetFreeBlocksPercent(ENightScene.Taxi);
            MapPassengerIcon icon = NightPlay.Icon<MapPassengerIcon>();
            string passenger = icon.passenger.display_name;

            NightPlay.DriveTo(icon);
            Assert.Equal(EGameFlowState.passenger_selection, NightPlay.State());
            Assert.True(save.gas < gas);
            Assert.True(NC.Timeline.TimelineManager.instance.GetFreeBlocksPercent(ENightScene.Taxi) < time);
            NightPlay.Answer(true);
            GameHarness.Until(() => NightPlay.State() == EGameFlowState.dialog, 10, "ride");
            NightPlay.Ride();

            Assert.Equal(1, save.current_night.encounter_played_count);
            Assert.True(save.money > money);
        }
    }
}
