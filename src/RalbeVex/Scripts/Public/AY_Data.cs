/*
 * Stores key/value data in named categories. Reads go through GetNode: the category's saved map,
 * loaded from its JSON file on first use, wins over the resource map loaded by
 * AddResourceCategory. Writes go only to the saved map and mark the category dirty. A dirty
 * category is written at once when saveNow is set, otherwise by a hidden saver object at the end
 * of the frame, on pause or on quit. A change of persistentDataPath flushes pending writes to the
 * old folder and drops the loaded saved maps.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SimpleJSON;

namespace RalbeVex.Public
{
    /// <summary>
    /// Key/value data by category: read-only categories from resource JSON, saved values in JSON files
    /// under persistentDataPath/ay_data (a saved value hides the resource value of the same key).
    /// </summary>
    public static class AY_Data
    {
        private const string saveDirName = "ay_data";

        /// <summary>
        /// Read-only maps by category; they are never written to disk.
        /// </summary>
        private static Dictionary<string, JSONNode> resourceCategories = new Dictionary<string, JSONNode>();
        private static Dictionary<string, JSONNode> savedCategories = new Dictionary<string, JSONNode>();
        /// <summary>
        /// Categories whose saved map changed since their last write.
        /// </summary>
        private static HashSet<string> dirtyCategories = new HashSet<string>();
        /// <summary>
        /// Folder the saved maps belong to; null until the first GetSaved call.
        /// </summary>
        private static string saveDir;
        private static AY_DataSaver saver;

        #region Api
        public static void AddResourceCategory(string category, string resourcePath)
        {
            // Keeps a category that was already added, so repeated init calls don't reload it.
            if (!resourceCategories.ContainsKey(category))
            {
                AddOrReplaceResourceCategory(category, resourcePath);
            }
        }

        public static void AddOrReplaceResourceCategory(string category, string resourcePath)
        {
            JSONNode node = JSONNode.Parse(AY_File.ReadFromResources(resourcePath));
            // A resource that doesn't parse to a node leaves an empty map, so lookups fall through
            // to defaults.
            resourceCategories[category] = node ?? new JSONClass();
        }

        public static JSONNode GetJsonNode(string category)
        {
            JSONNode saved = GetSaved(category);
            JSONNode resource;
            // With no saved values, the resource map itself is returned. The merged case below
            // builds a new node, so edits to it are not stored.
            if (saved.Count == 0 && resourceCategories.TryGetValue(category, out resource))
            {
                return resource;
            }
            if (resourceCategories.TryGetValue(category, out resource))
            {
                JSONNode node = new JSONClass();
                foreach (string key in resource.Keys)
                {
                    node[key] = resource[key];
                }
                foreach (string key in saved.Keys)
                {
                    // Saved values go in last and override resource values with the same key.
                    node[key] = saved[key];
                }
                return node;
            }
            return saved;
        }

        public static JSONNode GetJsonNode(string category, string key)
        {
            return GetNode(category, key);
        }

        public static void SetJsonNode(string category, JSONNode node, bool saveNow = false)
        {
            // Called first so the save folder is set, and any folder switch has cleared the old
            // maps, before the new node is stored; otherwise the next GetSaved could drop it.
            GetSaved(category);
            savedCategories[category] = node;
            SetDirty(category, saveNow);
        }

        public static string GetString(string category, string key, string defaultValue = "")
        {
            JSONNode node = GetNode(category, key);
            return node == null ? defaultValue : node.Value;
        }

        public static int GetInt(string category, string key, int defaultValue = 0)
        {
            int value;
            JSONNode node = GetNode(category, key);
            // Parsed with the invariant culture: "42" gives 42, while "4.2" or "abc" gives the
            // default.
            if (node != null && int.TryParse(node.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static float GetFloat(string category, string key, float defaultValue = 0)
        {
            float value;
            JSONNode node = GetNode(category, key);
            if (node != null && float.TryParse(node.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static bool GetBool(string category, string key, bool defaultValue = false)
        {
            bool value;
            int intValue;
            JSONNode node = GetNode(category, key);
            if (node == null)
            {
                return defaultValue;
            }
            // Accepts "true" or "false" in any case, then integers: "1" gives true, "0" gives
            // false, and "yes" gives the default.
            if (bool.TryParse(node.Value, out value))
            {
                return value;
            }
            if (int.TryParse(node.Value, out intValue))
            {
                return intValue != 0;
            }
            return defaultValue;
        }

        public static void SetString(string category, string key, string value, bool saveNow = false)
        {
            Set(category, key, new JSONData(value ?? string.Empty), saveNow);
        }

        public static void SetInt(string category, string key, int value, bool saveNow = false)
        {
            Set(category, key, new JSONData(value), saveNow);
        }

        public static void SetFloat(string category, string key, float value, bool saveNow = false)
        {
            Set(category, key, new JSONData(value), saveNow);
        }

        public static void SetBool(string category, string key, bool value, bool saveNow = false)
        {
            Set(category, key, new JSONData(value), saveNow);
        }
        #endregion

        #region Private
        private static JSONNode GetNode(string category, string key)
        {
            // A key missing from the saved map falls back to the resource map of the same
            // category.
            JSONNode node = GetSaved(category)[key];
            JSONNode resource;
            if (node == null && resourceCategories.TryGetValue(category, out resource))
            {
                node = resource[key];
            }
            return node;
        }

        private static void Set(string category, string key, JSONNode value, bool saveNow)
        {
            GetSaved(category)[key] = value;
            SetDirty(category, saveNow);
        }

        /// <summary>
        /// Saved values of a category, read from its file on first use.
        /// </summary>
        private static JSONNode GetSaved(string category)
        {
            string dir = Path.Combine(Application.persistentDataPath, saveDirName);
            // Always true on the first call, since saveDir starts null; Save then finds nothing
            // dirty, because every write path calls GetSaved before marking.
            if (dir != saveDir)
            {
                // Another data folder (a test's): keep what belongs to the old one there.
                Save();
                savedCategories.Clear();
                saveDir = dir;
            }

            JSONNode node;
            if (!savedCategories.TryGetValue(category, out node))
            {
                // Text that is not a JSON object gives an empty map, which becomes the category's
                // saved map.
                node = AY_Utils.GetJsonMap(AY_File.ReadFromFile(category + ".json", saveDir), true);
                savedCategories[category] = node;
            }
            return node;
        }

        private static void SetDirty(string category, bool saveNow)
        {
            if (saveNow)
            {
                // Writes now and drops the category from the dirty set, so the saver doesn't write
                // it again.
                SaveCategory(category);
                dirtyCategories.Remove(category);
                return;
            }

            dirtyCategories.Add(category);
            if (saver == null)
            {
                // The saver is created on the first deferred write and kept across scene loads.
                GameObject go = new GameObject("AY_DataSaver");
                Object.DontDestroyOnLoad(go);
                saver = go.AddComponent<AY_DataSaver>();
            }
        }

        private static void SaveCategory(string category)
        {
            // Writes the whole category map, not just the changed keys.
            AY_File.WriteToFile(category + ".json", saveDir, savedCategories[category].ToString(), false);
        }

        /// <summary>
        /// Write every category changed since the last save.
        /// </summary>
        internal static void Save()
        {
            if (dirtyCategories.Count == 0)
            {
                return;
            }
            foreach (string category in dirtyCategories)
            {
                SaveCategory(category);
            }
            // Clearing after the loop leaves the set unchanged while it is being iterated.
            dirtyCategories.Clear();
        }

        // Saves at the end of each frame with changes, on pause and on quit.
        private class AY_DataSaver : MonoBehaviour
        {
            private void LateUpdate()
            {
                // Runs every frame; Save returns at once when nothing is dirty.
                Save();
            }

            private void OnApplicationPause(bool pauseStatus)
            {
                // Saves only when the app goes to the background, not when it returns.
                if (pauseStatus)
                {
                    Save();
                }
            }

            private void OnApplicationQuit()
            {
                Save();
            }
        }
        #endregion
    }
}
