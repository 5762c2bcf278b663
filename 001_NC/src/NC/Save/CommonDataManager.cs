/*
 * Keeps one CommonData in a static field and moves it between memory and a JSON file under the
 * persistent data path. Load must succeed before the other members work. Until then, the query and
 * save helpers log and return defaults, while the config and passidex_save getters throw.
 * Encounter and reveal changes are written to disk at once, while completed-investigation changes
 * wait for the next Save.
 */
using NC.Passengers;
using System;
using System.IO;
using UnityEngine;

namespace NC.Save
{
    public static class CommonDataManager
    {
        static CommonData _data;

        public static void Load(Action<bool> callback, bool force_reload = false)
        {
            // Data already loaded is reused and reported as success unless force_reload is set.
            if (IsLoaded && !force_reload)
            {
                callback?.Invoke(true);
                return;
            }

            CommonData data = new CommonData();

            Debug.Log($"CONFIG - Loading...");

            string path = GetFilepath();
            bool success = false;

            SaveLoadWidget.Show(3f);

            // A missing file is not an error: fresh data with an initialized config is used and
            // counted as success.
            if (File.Exists(path))
            {
                try
                {
                    string input = File.ReadAllText(path);
                    // JsonUtility can yield null for empty text; fresh data is used in that case.
                    data = JsonUtility.FromJson<CommonData>(input) ?? new CommonData();
                    success = true;
                    Debug.Log("CONFIG - Loading: success");
                }
                catch (Exception e)
                {
                    // On a read or parse failure, success stays false and _data is left as it was,
                    // which is null on a first load.
                    Debug.LogError($"CONFIG - File {path} couldn't be opened or deserialized. See exception below.");
                    Debug.LogException(e);
                }
            }
            else
            {
                Debug.Log($"CONFIG - Initializing new data");
                data = new CommonData();
                data.passidex = new PassidexSave();
                data.config = new GameConfig();
                data.config.Init();

                success = true;           
            }

            if (success)
            {
                // Only a successful load replaces _data. Any fields missing from the file are
                // filled in, then the config is applied.
                _data = data;

                if (_data.passidex == null)
                {
                    _data.passidex = new PassidexSave();
                    Debug.LogWarning($"PASSIDEX - Missing data: initializing ");
                }

                if (_data.config == null)
                {
                    _data.config = new GameConfig();
                    _data.config.Init();
                }
                
                _data.config.ApplyAll();

                // Each passidex step has its own try, so a failure in one still runs the other and
                // still reaches the callback.
                try
                {
                    _data.passidex.UpdateSystemReveals();
                }
                catch (Exception e)
                {
                    Debug.LogError($"PASSIDEX - Update System Reveals FAILED");
                    Debug.LogException(e);
                }

                try
                {
                    _data.passidex.RestoreAchievements();
                }
                catch (Exception e)
                {
                    Debug.LogError($"PASSIDEX - Restore Achievements FAILED");
                    Debug.LogException(e);
                }
            }

            // After the early return, every path reaches this single callback with the final
            // success flag.
            callback?.Invoke(success);
        }


        public static void Save(Action<bool> callback = null)
        {
            // With nothing loaded, the callback is never invoked.
            if (_data == null)
            {
                Debug.LogError("CONFIG - Nothing to save :(");
                return;
            }

            string path = GetFilepath();
            Debug.Log($"CONFIG - Saving... (path={path})");
            try
            {
                SaveLoadWidget.Show(3f);

                // The whole data object is serialized and overwrites the file. Failures are logged
                // and reported as false through the callback.
                string output = JsonUtility.ToJson(_data);
                File.WriteAllText(path, output);

                Debug.Log("CONFIG - Saving: success");

                callback?.Invoke(true);
            }
            catch (Exception e)
            {
                Debug.LogError($"CONFIG - File {path} couldn't be saved or serialized. See exception below.");
                Debug.LogException(e);
                callback?.Invoke(false);
            }
        }

        public static void Reset()
        {
            if (_data != null)
            {
                // Only resets when data was loaded. The new object gets a fresh passidex and config.
                _data = new CommonData();
                _data.passidex = new PassidexSave();
                _data.config = new GameConfig();
                _data.config.Init();
                Save(null);
            }               
        }

        public static string GetFilepath()
        {
            string filename = "nightcall_config.sav";
            string filepath = Path.Combine(Application.persistentDataPath, filename);

            return filepath;
        }

        public static GameConfig config
        {
            // Throws NullReferenceException when nothing is loaded, unlike the guarded methods
            // below.
            get { return _data.config; }
        }

        public static string[] GetCompletedInvestigation()
        {
            if (!IsLoaded)
            {
                Debug.LogError("CONFIG - no data loaded!");
                return new string[0];
            }

            // Returns a copy, so callers cannot change the stored list through it.
            return _data.completed_investigation.ToArray();
        }

        public static void SetCompletedInvestigation(string id, bool completed=true)
        {
            if (!IsLoaded)
            {
                Debug.LogError("CONFIG - no data loaded!");
                return;
            }

            // Add does not check for duplicates, and Remove drops only the first match. Neither
            // writes to disk.
            if (completed)
            {
                _data.completed_investigation.Add(id);
            }
            else
            {
                _data.completed_investigation.Remove(id);
            }
        }

        public static PassidexSave passidex_save
        {
            get { return _data.passidex; }
        }

        public static void SaveEncounter(PassengerObject passenger, PassengerEncounter encounter) => SaveEncounter(passenger.id, encounter.id);
        public static void SaveEncounter(short passenger_id, string encounter_id)
        {
            if (!IsLoaded)
            {
                Debug.LogError("PASSIDEX - no data loaded!");
                return;
            }

            // A new encounter recomputes the system reveals and saves the file at once.
            _data.passidex.AddEncounter(passenger_id, encounter_id);
            _data.passidex.UpdateSystemReveals();

            Save(null);
        }

        public static bool HasEncounter(short passenger_id)
        {
            // True once the passenger has at least one recorded encounter; false while nothing is
            // loaded.
            return GetEncounterCount(passenger_id) > 0;
        }

        public static int GetEncounterCount(short passenger_id)
        {
            if (!IsLoaded)
            {
                Debug.LogError("PASSIDEX - no data loaded!");
                return 0;
            }

            PassidexSaveEncounter encounter = _data.passidex.GetEncounter(passenger_id);
            return encounter != null ? encounter.encounter_count : 0;
        }

        public static System.Collections.Generic.List<PassidexSaveEncounter> GetEncounters()
        {
            if (!IsLoaded)
            {
                Debug.LogError("PASSIDEX - no data loaded!");
                return new System.Collections.Generic.List<PassidexSaveEncounter>();
            }

            // Creates the list if the file lacked it. The stored list itself is returned, so edits
            // reach the save data.
            if (_data.passidex.encounters == null)
            {
                _data.passidex.encounters = new System.Collections.Generic.List<PassidexSaveEncounter>();
            }

            return _data.passidex.encounters;
        }

        public static void SaveReveal(short passenger_id, int reveal_id)
        {
            if (!IsLoaded)
            {
                Debug.LogError("PASSIDEX - no data loaded!");
                return;
            }

            _data.passidex.AddReveal(passenger_id, reveal_id);
            _data.passidex.UpdateSystemReveals();

            Save(null);
        }

        public static System.Collections.Generic.List<PassidexSaveReveal> GetReveals(short passenger_id)
        {
            if (!IsLoaded)
            {
                Debug.LogError("PASSIDEX - no data loaded!");
                return new System.Collections.Generic.List<PassidexSaveReveal>();
            }

            return _data.passidex.GetReveals(passenger_id);
        }


        public static bool IsLoaded
        {
            // Loaded means _data is set, so a failed first Load leaves this false.
            get { return _data != null; }
        }
    }
}
