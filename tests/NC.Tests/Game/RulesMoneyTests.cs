/*
 * Checks the money rules against the game's MoneyProperties: fares, tips, gas prices, end-of-shift
 * costs and the low-balance dialog variable. Most tests load an easy-difficulty save in slot 0 and
 * build a ride for Ada over a two-node path. Fare and tip triggers are parsed from NCActionTrigger
 * objects built by hand, and each changes that ride's travel data. One test instead boots the car
 * scene, drives to a gas station to end the shift, and reads the balance once the room loads.
 */
using System.Collections.Generic;
using NC.Dialogs;
using NC.Dialogs.Triggers;
using NC.GasStation;
using NC.Map;
using NC.Map.Navigation;
using NC.Passengers;
using NC.Save;
using Prompter.Runtime;
using UnityEngine;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>
    /// Money rules with the game's MoneyProperties (2 per km; tips high 2, medium 1, low 0.5, none 0;
    /// gas base 1.5, bands low -20..-10 %, regular -5..+5 %, high +20..+30 %; company cut 25 %, rent 25,
    /// car 35 + 0.5 per km) and the easy difficulty (tips x1.25, spending x0.8).
    /// </summary>
    [Collection("engine")]
    public class RulesMoneyTests : RulesBase
    {
        /// <summary>
        /// The save's easy difficulty is what gives the x1.25 tip and x0.8 gas factors traced in
        /// the tests below.
        /// </summary>
        SaveSlot EasySave()
        {
            SaveSlot save = LoadSave();
            save.InitInvestigation(props.investigation.investigations[0], NC.Game.EDifficulty.Easy);
            return save;
        }

        /// <summary>Ada's first ride (15 % tip) over 10000 map units: 8.5 km.</summary>
        static DialogEncounter AdaRide()
        {
            PassengerObject ada = new PassengerObject((PassengerObjectScript)AssetStore.Load(typeof(PassengerObjectScript), "Passenger_Ada"));
            // Two nodes 10000 units apart on x: a 10000-unit path, which the summary gives as 8.5
            // km.
            NavigationPath path = new NavigationPath(new Node[] { new TempNode(Vector2.zero, Vector2.zero, 1), new TempNode(Vector2.zero, new Vector2(10000f, 0f), -1) });
            return new DialogEncounter(ada, ada.encounters[0], false, path);
        }

        static NCActionTrigger Trigger(string action, string parameter)
        {
            // Builds a trigger as already parsed, with its raw text "action parameter" and that
            // one parameter, so no dialog text has to be parsed.
            return new NCActionTrigger { raw = action + " " + parameter, action = action, parameters = new[] { parameter } };
        }

        [Fact]
        public void Fare_DistanceAtTheDataRate_ThenTheFareTriggerReplacesTheRate()
        {
            EasySave();
            DialogEncounter ride = AdaRide();
            // 8.5 km at 2 per km gives 17.
            Assert.Equal(17f, ride.travel_data.fare, 3);
            Assert.Equal(11f, ride.travel_data.duration);

            // The parameter "1,5" is read as 1.5 per km and replaces the data rate: 8.5 x 1.5 =
            // 12.75.
            Assert.True(new DialogTriggerFare(ride).Parse(Trigger("fare", "1,5")));

            Assert.Equal(12.75f, ride.travel_data.fare, 3);
        }

        [Theory]
        [InlineData("high", 6.375f)]
        [InlineData("none", 0f)]
        [InlineData("unknown", 3.1875f)]
        public void Tip_PercentOfTheFare_TimesTheDialogLevel_AndTheDifficulty(string level, float tip)
        {
            EasySave();
            DialogEncounter ride = AdaRide();

            // High: 2.55 x 2 x 1.25 = 6.375; none: multiplier 0, so 0; unknown: 2.55 x 1 x 1.25 =
            // 3.1875.
            new DialogTriggerTip(ride).Parse(Trigger("tip", level));

            // 15 % of 17 = 2.55, x level multiplier (unknown level: 1), x 1.25 (easy).
            Assert.Equal(tip, ride.travel_data.tip, 3);
        }

        [Fact]
        public void GasPrice_InItsBand_TimesDifficulty_SameAllNight_NewOnTheNextNight()
        {
            SaveSlot save = EasySave();
            Dictionary<EGasStationPrices, float> tonight = new Dictionary<EGasStationPrices, float>();
            foreach (var band in new[] { (EGasStationPrices.Low, -0.2f, -0.1f), (EGasStationPrices.Regular, -0.05f, 0.05f), (EGasStationPrices.High, 0.2f, 0.3f) })
            {
                float price = new GasStationObject(band.Item1, Vector2.zero).GetGasPriceForCurrentNight();
                // For Regular the price must lie between 1.5 x 0.95 x 0.8 = 1.14 and 1.5 x 1.05 x
                // 0.8 = 1.26.
                Assert.InRange(price, 1.5f * (1 + band.Item2) * 0.8f, 1.5f * (1 + band.Item3) * 0.8f);
                // A second station of the same band at another place gets the same price, so the
                // price is one per band for the night.
                Assert.Equal(price, new GasStationObject(band.Item1, new Vector2(50f, 50f)).GetGasPriceForCurrentNight());
                tonight[band.Item1] = price;
            }

            save.InitNextNight();

            // After InitNextNight the Regular price is drawn again and differs from tonight's.
            Assert.NotEqual(tonight[EGasStationPrices.Regular], new GasStationObject(EGasStationPrices.Regular, Vector2.zero).GetGasPriceForCurrentNight());
        }

        [Fact]
        public void EndOfShiftCosts_CompanyCutCarAndSpending()
        {
            NightSave night = EasySave().current_night;
            night.fares = 33.333f;
            night.kms = 20.5f;
            night.gas_money_spent = 12.5f;
            night.shop_money_spent = 4f;

            NightCosts costs = night.GetCosts();

            // 25 % of 33.333 is 8.333; the expected 8.33 is that amount to the cent.
            Assert.Equal(8.33f, costs.cut, 3);
            // 35 + 0.5 x 20.5 km = 45.25; the easy x0.8 spending factor does not show in this
            // figure.
            Assert.Equal(45.25f, costs.car, 3);
            // Rent 25 + gas 12.5 + shop 4 = 41.5.
            Assert.Equal(41.5f, costs.rent_food_cigs_shop, 3);
            // 8.33 + 45.25 + 41.5 = 95.08.
            Assert.Equal(95.08f, costs.total, 3);
        }

        [Fact]
        public void EndOfShiftBalance_TakesTheBonusAndTheInvestigationCostsTheSheetShows()
        {
            // The last minutes of a night from 300 €: fares and tips, a 5 € bonus and 20 € paid in
            // dialogs; a drive ends the shift, and its sheet is read on to the room.
            NightPlay.BootCar(2, s =>
            {
                s.EarnMoney(10.2f, NC.EMoneyCategory.Fare);
                s.EarnMoney(1.02f, NC.EMoneyCategory.Tips);
                s.EarnMoney(5f, NC.EMoneyCategory.Investigation);
                s.SpendMoney(20f, NC.EMoneyCategory.Investigation);
                // 0.02 short of the block limit, so the one drive below ends the shift.
                s.current_night.taxi_block_count = Configurator.instance.game_props.taxi_max_blocks - 0.02f;
            });
            NightPlay.DriveTo(NightPlay.Icon<NC.Map.UI.GasStationIcon>());
            // The costs are read once the drive has ended and before the sheet is validated, the
            // moment the balance takes them.
            float costs = SaveManager.instance.current_save.current_night.GetCosts().total;
            string room = NC.Utils.NCScenes.GetSceneName(NC.Utils.NCScenes.eScenes.room);
            for (int i = 0; i < 20 && !UnityEngine.SceneManagement.SceneManager.GetSceneByName(room).isLoaded; i++)
                GameHarness.Press("validate");

            Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName(room).isLoaded);
            // The bonus counts as earned and the 20 paid in dialogs as spent, next to fares, tips
            // and the shift costs.
            Assert.Equal(300f + 10.2f + 1.02f + 5f - 20f - costs, SaveManager.instance.current_save.money, 2);
        }

        [Fact]
        public void BankLowVariable_FollowsTheBalance()
        {
            SaveSlot save = EasySave();

            // 300 at the start: 200 below zero is under every difficulty's threshold.
            save.SpendMoney(500f, NC.EMoneyCategory.Shop);
            // 300 - 500 = -200 puts the bank-low variable at 2.
            Assert.Equal(2, save.GetDialogVariableValue("Money.Bank.Low"));

            save.EarnMoney(200f, NC.EMoneyCategory.Fare);
            // Back to 0 after earning 200, so the variable follows the balance both ways.
            Assert.Equal(0, save.GetDialogVariableValue("Money.Bank.Low"));
        }
    }
}
