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
    public abstract class RulesBase : IDisposable
    {
        protected GameProperties props;

        protected RulesBase()
        {
            EngineLoop.Reset();
            // The flow data is cached in a static by the game: drop it so each test reads the data file afresh.
            UnityEngine.Object.DestroyImmediate(PassengersFlowData.Load());
            Environment.SetEnvironmentVariable("NC_SAVE_PATH", Path.Combine(Path.GetTempPath(), "nc-rules-" + Guid.NewGuid().ToString("N")));
            props = (GameProperties)AssetStore.Load(typeof(GameProperties), "GameProperties");
            Make<Configurator>(c => c.game_props = props);
            CommonDataManager.Load(null, true);
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(PassengersFlowData.Load());
            EngineLoop.Reset();
        }

        /// <summary>A component on an inactive object: configure sets its fields as the scene would, then the object wakes.</summary>
        protected static T Make<T>(Action<T> configure = null) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            if (configure != null) configure(c);
            go.SetActive(true);
            return c;
        }

        protected static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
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
