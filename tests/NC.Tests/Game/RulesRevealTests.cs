/*
 * Checks how the passidex records passenger reveals and encounters, and how UpdateSystemReveals
 * derives the system reveals, kept under passenger 0, from them. Tests reach the passidex through
 * the static CommonDataManager.passidex_save and extend the reveal catalogue through props when a
 * case needs entries beyond passengers 1-5. Most tests add reveals or encounters, call
 * UpdateSystemReveals, then read the result back with HasReveal or SystemReveals. The save tests
 * go through CommonDataManager instead, whose saves also rebuild the system reveals.
 */
using System.Collections.Generic;
using System.Linq;
using NC.Passengers;
using NC.Save;
using Xunit;

namespace NC.Tests.Game
{
    /// <summary>
    /// Reveals in the passidex, the system reveals and the common data file, with the game's reveal
    /// catalogue (system reveals 1-6, 11-13; one reveal for each of passengers 1-5).
    /// </summary>
    [Collection("engine")]
    public class RulesRevealTests : RulesBase
    {
        /// <summary>
        /// Read on each access, so it follows whatever object CommonDataManager holds at that
        /// moment.
        /// </summary>
        static PassidexSave Passidex { get { return CommonDataManager.passidex_save; } }

        static int[] SystemReveals()
        {
            // Passenger 0 holds the system reveals; the ids are sorted so a test can compare them
            // with an ascending array such as {1, 2}.
            return Passidex.GetReveals(0).Select(r => r.reveal_id).OrderBy(i => i).ToArray();
        }

        /// <summary>A catalogue entry the game's short catalogue lacks (the full game has them).</summary>
        void Catalogue(int passenger_id, int reveal_id)
        {
            // The id is the passenger as three digits and the reveal as two: passenger 997, reveal
            // 2 gives "997_02".
            props.reveals.reveals.Add(new Reveal { passenger_id = passenger_id, reveal_id = passenger_id.ToString("000") + "_" + reveal_id.ToString("00") });
        }

        [Fact]
        public void AddReveal_KeepsCatalogueRevealsOnly_Once()
        {
            Passidex.AddReveal(1, 1);
            // Kept so the assertions can show that adding the same reveal again leaves the first
            // entry and its timestamp in place.
            long unlocked = Passidex.GetReveals(1)[0].unlock_timestamp;
            Passidex.AddReveal(1, 1);
            // Reveal 7 of passenger 1 and any reveal of passenger 9 are outside the catalogue, so
            // these adds leave no entry, and passenger 9 does not even get an encounter record.
            Passidex.AddReveal(1, 7);
            Passidex.AddReveal(9, 2);

            PassidexSaveReveal reveal = Assert.Single(Passidex.GetReveals(1));
            Assert.Equal(unlocked, reveal.unlock_timestamp);
            Assert.Null(Passidex.GetEncounter(9));
        }

        [Theory]
        [InlineData(0, new int[0])]
        [InlineData(1, new[] { 1, 2 })]
        [InlineData(2, new[] { 1, 2, 3 })]
        [InlineData(3, new[] { 1, 2, 3, 4 })]
        [InlineData(4, new[] { 1, 2, 3, 4, 5 })]
        [InlineData(5, new[] { 1, 2, 3, 4, 5, 6 })]
        public void SystemReveals_FollowTheShareOfPassengerRevealsFound(int found, int[] granted)
        {
            // 5 possible passenger reveals: 1 is 20 %, 2 is 40 %... against thresholds 2/10/25/50/75/98 %.
            for (short p = 1; p <= found; p++) Passidex.AddReveal(p, 1);

            // With found = 2, the share is 2/5 = 40 %, which passes the 2, 10 and 25 % thresholds
            // and so grants system reveals 1, 2 and 3.
            Passidex.UpdateSystemReveals();

            Assert.Equal(granted, SystemReveals());
        }

        [Fact]
        public void SystemReveals_GrantedEarlier_DoNotRaiseTheShare()
        {
            // One passenger reveal of five (20 %), then two rides saved: each save rebuilds the
            // system reveals, and the ones it granted are not counted as found.
            CommonDataManager.SaveReveal(1, 1);
            // Each save rebuilds the system reveals; if reveals 1 and 2, granted by the first
            // save, counted as found, the share would rise past 20 % and grant more than {1, 2}.
            CommonDataManager.SaveEncounter(2, "002_bruno_01");
            CommonDataManager.SaveEncounter(3, "003_chloe_01");

            Assert.Equal(new[] { 1, 2 }, SystemReveals());
        }

        [Fact]
        public void SystemReveal11_OnceEveryPassengerOfTheRosterWasDriven()
        {
            // The roster is passengers 1-5; only the first four are driven before the first check.
            string[] encounters = { "001_ada_01", "002_bruno_01", "003_chloe_01", "004_dimitri_01", "005_cop_01" };
            for (short p = 1; p <= 4; p++) Passidex.AddEncounter(p, encounters[p - 1]);

            Passidex.UpdateSystemReveals();
            Assert.False(Passidex.HasReveal(0, 11));

            Passidex.AddEncounter(5, encounters[4]);
            Passidex.UpdateSystemReveals();
            Assert.True(Passidex.HasReveal(0, 11));
        }

        [Fact]
        public void SystemReveal12_NeedsTheSecondRevealOfTheThreeSpecialPassengers()
        {
            // Passengers 997-999 are not in the short catalogue, so their second reveals must be
            // added before they can be granted.
            foreach (short p in new short[] { 997, 998, 999 }) Catalogue(p, 2);
            Passidex.AddReveal(997, 2);
            Passidex.AddReveal(998, 2);

            Passidex.UpdateSystemReveals();
            Assert.False(Passidex.HasReveal(0, 12));

            Passidex.AddReveal(999, 2);
            Passidex.UpdateSystemReveals();
            Assert.True(Passidex.HasReveal(0, 12));
        }

        [Theory]
        [InlineData(9, 2, "009_ludwig", 9)]
        [InlineData(13, 1, "013_leia", 8)]
        [InlineData(14, 1, "014_fragonard", 7)]
        [InlineData(18, 1, "018_francois", 8)]
        [InlineData(64, 3, "064_janet", 5)]
        [InlineData(76, 1, "076_angelique", 4)]
        public void StorylineReveal_OnceEveryEpisodeWasPlayed(short passenger, int reveal, string storyline, int episodes)
        {
            // Episode names end in two digits: passenger 9 with 9 episodes runs from 009_ludwig_01
            // to 009_ludwig_09. All but the last are played first, so the reveal must wait for the
            // final episode.
            Catalogue(passenger, reveal);
            for (int i = 1; i < episodes; i++) Passidex.AddEncounter(passenger, storyline + "_" + i.ToString("00"));

            Passidex.UpdateSystemReveals();
            Assert.False(Passidex.HasReveal(passenger, reveal));

            Passidex.AddEncounter(passenger, storyline + "_" + episodes.ToString("00"));
            Passidex.UpdateSystemReveals();
            Assert.True(Passidex.HasReveal(passenger, reveal));
        }

        [Fact]
        public void DialogVariables_OneForEachStoredReveal_ThreeDigitIds()
        {
            Passidex.AddReveal(1, 1);
            Passidex.AddSystemReveal(13);

            // Turning the variables into name-to-value pairs makes the comparison ignore their
            // order.
            Dictionary<string, int> vars = Passidex.dialog_variables.ToDictionary(v => v.name, v => v.value);

            // Both numbers are three digits: passenger 1, reveal 1 gives _Passidex.001_001, and
            // system reveal 13 sits under passenger 000.
            Assert.Equal(new Dictionary<string, int> { { "_Passidex.001_001", 1 }, { "_Passidex.000_013", 1 } }, vars);
        }

        [Fact]
        public void SavedEncountersRevealsAndCompletedInvestigations_AreReadBackFromTheFile()
        {
            CommonDataManager.SaveEncounter(2, "002_bruno_01");
            CommonDataManager.SaveReveal(2, 1);
            CommonDataManager.SetCompletedInvestigation("docks");
            CommonDataManager.Save();

            // Reloads from the file Save wrote, so the assertions below read what came back from
            // disk rather than what was set in memory.
            CommonDataManager.Load(null, true);

            Assert.Equal(new[] { "002_bruno_01" }, Passidex.GetEncounter(2).encounters_ids);
            Assert.True(Passidex.HasReveal(2, 1));
            // Saving the reveal also granted the system reveals of a 20 % share.
            Assert.True(Passidex.HasReveal(0, 1) && Passidex.HasReveal(0, 2));
            Assert.Equal(new[] { "docks" }, CommonDataManager.GetCompletedInvestigation());
        }
    }
}
