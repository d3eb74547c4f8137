/*
 * Records which prefab names belong at which location transforms and which spawned objects
 * currently sit at those locations, and prunes spawned objects that no longer match. AddLocation
 * and AddInstance fill parallel lists; reading PrefabLocations rebuilds a name-to-locations
 * dictionary and, during that rebuild, destroys instances whose location is gone or whose name
 * matches no prefab listed there. Done turns false whenever Id differs from the value last seen,
 * which also empties the cache.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelPrefabInstancing : MagicBehaviour {
    public bool Done
    {
        get
        {
            // A new Id from SetId takes effect only when Done is next read: DoneInternal is reset
            // and the cache emptied so the next PrefabLocations read rebuilds it.
            if (Id != LastId)
            {
                DoneInternal = false;
                _PrefabLocations_cache.Clear();
                LastId = Id;
            }
            return DoneInternal;
        }
    }
    public string Id;
    public bool DoneInternal = false;
    public string LastId;
    public List<GameObject> InstancedPrefabsGo = new List<GameObject>();
    public List<Transform> InstancedPrefabsT = new List<Transform>();
    /// <summary>
    /// LocationPrefabs[i] is the prefab name wanted at Locations[i]; one transform may appear
    /// several times with different names.
    /// </summary>
    public List<string> LocationPrefabs = new List<string>();
    public List<Transform> Locations = new List<Transform>();
    /// <summary>
    /// PrefabFound[i] belongs to Prefabs[i]; Prefabs holds each name once.
    /// </summary>
    public List<bool> PrefabFound = new List<bool>();
    public List<string> Prefabs = new List<string>();
    Dictionary<string, List<Transform>> _PrefabLocations_cache = new Dictionary<string, List<Transform>>();
    public Dictionary<string, List<Transform>> PrefabLocations
    {
        get
        {
            ConstructPrefabLocationsCache();
            return _PrefabLocations_cache;
        }
    }

    public void AddLocation(string prefab, Transform location)
    {
        // Clearing forces the next PrefabLocations read to rebuild and prune.
        _PrefabLocations_cache.Clear();
        if (!Prefabs.Contains(prefab))
        {
            Prefabs.Add(prefab);
            PrefabFound.Add(false);
        }
        LocationPrefabs.Add(prefab);
        Locations.Add(location);
    }

    public void AddInstance(Transform t, GameObject go)
    {
        // Keyed by GameObject: adding the same object again only replaces its transform.
        int i = InstancedPrefabsGo.IndexOf(go);
        if (i >= 0)
        {
            InstancedPrefabsT[i] = t;
        }
        else
        {
            InstancedPrefabsGo.Add(go);
            InstancedPrefabsT.Add(t);
        }
    }

    public void SetId(string s)
    {
        Id = s;
    }

    public void SetPrefabFound(string prefab, bool found)
    {
        for (int i = 0; i < Prefabs.Count; i++)
            if (Prefabs[i] == prefab)
                PrefabFound[i] = found;
    }

    void ConstructPrefabLocationsCache()
    {
        // The cache counts as current when it has one key per distinct prefab name. With no
        // prefabs registered both counts are zero, so nothing is built or pruned.
        if (_PrefabLocations_cache.Count == Prefabs.Count)
            return;
        _PrefabLocations_cache.Clear();
        for (int i = 0; i < Locations.Count && i < LocationPrefabs.Count; ++i)
        {
            var key = LocationPrefabs[i];
            if (!_PrefabLocations_cache.ContainsKey(key))
                _PrefabLocations_cache.Add(key, new List<Transform>());
            _PrefabLocations_cache[key].Add(Locations[i]);
        }

        // Working copies that lose an entry each time an instance claims it, so each location and
        // name pair matches at most one instance.
        var unusedLocations = new List<Transform>(Locations);
        var unusedPrefabNames = new List<string>(LocationPrefabs);
        for (int i = 0; i < InstancedPrefabsT.Count; ++i)
        {
            // Removing shrinks the lists, so i steps back to revisit the entry that moved into
            // this slot.
            if (InstancedPrefabsT[i] == null || InstancedPrefabsGo[i] == null)
            {
                // Instance and GO destroyed already 
                DestroyImmediate(InstancedPrefabsGo[i]);
                InstancedPrefabsT.RemoveAt(i);
                InstancedPrefabsGo.RemoveAt(i);
                --i;
                continue;
            }
            int j = unusedLocations.IndexOf(InstancedPrefabsT[i]);
            if (j < 0)
            {
                // Found an old prefab, destroy it
                DestroyImmediate(InstancedPrefabsGo[i]);
                InstancedPrefabsT.RemoveAt(i);
                InstancedPrefabsGo.RemoveAt(i);
                --i;
                continue;
            }
            // Check if the prefab type is the same as well, method: check all names at transform location
            // even if not first one!
            var prefabName = InstancedPrefabsGo[i].name;
            // A name like "Lamp_PREFAB" is cut to "Lamp" and compared as "Lamp.prefab"; a name
            // starting with "_PREFAB" (index 0) is kept whole.
            int ix = prefabName.LastIndexOf("_PREFAB");
            if (ix > 0)
                prefabName = prefabName.Substring(0, ix);
            // The cache cannot keep track of appended ".prefab" text, so we need to do it too
            prefabName = prefabName + ".prefab";
            bool found = false;
            // Checks every unused slot holding this transform: if it sits at indices 2 and 5 with
            // "Tree.prefab" and "Lamp.prefab", an instance named "Lamp_PREFAB" fails at 2, IndexOf
            // from 3 finds 5, and it matches there. After a match, continue ends the loop since
            // found is true.
            while (j >= 0 && j < unusedLocations.Count && !found)
            {
                if (unusedPrefabNames[j] == prefabName)
                {
                    found = true;

                    // Remove the location and name to allow only for 1 match, so we can keep track which
                    // locations are left unused at the end
                    unusedLocations.RemoveAt(j);
                    unusedPrefabNames.RemoveAt(j);
                    continue;
                }
                else
                {
                    // Find any next prefab
                    j++;
                    if(j < unusedLocations.Count)
                        j = unusedLocations.IndexOf(InstancedPrefabsT[i], j);
                }
            }
            if (!found)
            {
                // Found a different prefab on the location, destroy the instanced one
                DestroyImmediate(InstancedPrefabsGo[i]);
                InstancedPrefabsT.RemoveAt(i);
                InstancedPrefabsGo.RemoveAt(i);
                --i;
                continue;
            }
        }
    }
}
