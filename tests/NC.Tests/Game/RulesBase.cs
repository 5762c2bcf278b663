using System;
using System.IO;
using NC.Passengers;
using NC.Save;
using UnityEngine;

namespace NC.Tests.Game
{
    /// <summary>
    /// Base of the rules tests: a fresh engine, fresh save folder and the game's own data
    /// (001_NC/data) for each test.
    /// </summary>
    public abstract class RulesBase : NC.Tests.Faults.FaultTestBase
    {
        protected GameProperties props;

        protected RulesBase()
        {
            // The flow data is cached in a static by the game: drop it so each test reads the data file afresh.
            UnityEngine.Object.DestroyImmediate(PassengersFlowData.Load());
            GameHarness.FreshSaves();
            props = (GameProperties)AssetStore.Load(typeof(GameProperties), "GameProperties");
            Make<Configurator>(c => c.game_props = props);
            CommonDataManager.Load(null, true);
        }

        public override void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(PassengersFlowData.Load());
            base.Dispose();
        }

        /// <summary>A story save in slot 0 (no file yet: a new slot, night 1), loaded as the game loads it.</summary>
        protected static SaveSlot LoadSave()
        {
            Make<SaveManager>().Load(0, null);
            return SaveManager.instance.current_save;
        }

        protected PassengerObjectScript Passenger(string name)
        {
            return (PassengerObjectScript)AssetStore.Load(typeof(PassengerObjectScript), "Passenger_" + name);
        }
    }
}
