// Stand-in for the save mod (ProperSave): only what is called. Saves stay in memory; Gather and Load are the host's.
using System;
using System.Collections.Generic;

namespace ProperSave {
    public class SaveFile {
        public static event Action<Dictionary<string, object>> OnGatherSaveData;
        readonly Dictionary<string, object> data = new Dictionary<string, object>();
        public static SaveFile Gather() {
            SaveFile file = new SaveFile();
            OnGatherSaveData?.Invoke(file.data);
            return file;
        }
        public T TryGetModdedData<T>(string key) { return data.TryGetValue(key, out object value) && value is T typed ? typed : default(T); }
    }

    public static class Loading {
        public static bool IsLoading { get; private set; }
        public static SaveFile CurrentSave { get; private set; }
        public static event Action<SaveFile> OnLoadingEnded;
        // The run starts while the save is loading; loading ends after it.
        public static void Load(SaveFile file, Action startRun) {
            IsLoading = true;
            CurrentSave = file;
            startRun();
            IsLoading = false;
            OnLoadingEnded?.Invoke(file);
        }
    }
}
