/*
 * Copies this object's renderer lightmap index and tiling offset onto every renderer under a list
 * of target transforms. SetTargetLightmaps records the enabled state of each target renderer,
 * hides them and shows the source renderer; RestoreRenderers puts those states back, optionally
 * copies the lightmap settings across, and restores the source renderer's own state. ShowSource,
 * ApplyTransfer and RefreshTransfer run these two steps in pairs, sharing the saved state held in
 * two dictionaries keyed by target. OnValidate keeps full hierarchy paths beside Targets so
 * references can be found again by name.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;

public class LightmapTransporter : MonoBehaviour
{
    public bool Enabled = true;
    public List<Transform> Targets = new List<Transform>();
    /// <summary>
    /// Hierarchy paths of Targets in the same order, such as "/Level/Props/Lamp", built by
    /// ResolveName(Transform).
    /// </summary>
    public List<string> TargetsBackup = new List<string>();

    /// <summary>
    /// Per target, the enabled state of each renderer, index-aligned with the renderer list stored
    /// under the same key in _newLightmapRenderers.
    /// </summary>
    Dictionary<Transform, List<bool>> _savedRendererEnabledStates = new Dictionary<Transform, List<bool>>();
    Dictionary<Transform, List<Renderer>> _newLightmapRenderers = new Dictionary<Transform, List<Renderer>>();
    /// <summary>
    /// The source renderer's enabled state before SetTargetLightmaps forced it on.
    /// </summary>
    bool _rendererWasEnabled;
    bool _ShowSource;

    public bool ShowSource
    {
        set
        {
            // Setting the same value does nothing, so save and restore are not run twice; hiding
            // restores without copying lightmaps.
            if (value == _ShowSource)
                return;
            _ShowSource = value;
            if (_ShowSource) SetTargetLightmaps();
            else RestoreRenderers(false);
        }
        get { return _ShowSource; }
    } 

    /// <summary>
    /// Should resolve backup names
    /// </summary>
    public void OnValidate()
    {
        if (transform == null || transform.gameObject == null || !transform.gameObject.activeInHierarchy)
            return;
        // More targets than backups means targets were added, so all paths are rebuilt from
        // Targets.
        if (Targets.Count > TargetsBackup.Count)
        {
            // store backups
            TargetsBackup.Clear();
            foreach (var tr in Targets)
                TargetsBackup.Add(ResolveName(tr));
        }else if (TargetsBackup.Count > 0)
        {
            // Backups are used when more paths than targets exist or the first reference is null;
            // paths that resolve to nothing become null entries.
            if (TargetsBackup.Count > Targets.Count || (Targets.Count > 0 && Targets[0] == null))
            {
                // use backups
                Targets.Clear();
                foreach (var str in TargetsBackup)
                    Targets.Add(ResolveName(str));
            }
        }
    }

    public void RestoreRenderers(bool restoreLightmap = true)
    {
        var renderer = GetComponent<Renderer>();
        // Without a source renderer, or when disabled, saved state is dropped and no target is
        // touched.
        if (!Enabled || renderer == null)
        {
            _newLightmapRenderers.Clear();
            _savedRendererEnabledStates.Clear();
            return;
        }
        foreach (var kvp in _newLightmapRenderers)
        {
            var target = kvp.Key;
            var targetRenderers = kvp.Value;
            for (var i = 0; i < targetRenderers.Count; i++)
            {
                if (targetRenderers[i] == null)
                    continue;
                // Indexes line up because both lists were filled in the same loop in
                // SetTargetLightmaps.
                targetRenderers[i].enabled = _savedRendererEnabledStates[target][i];
                if (restoreLightmap)
                {
                    Globals.TraceMessage("Transfer lightmap from " + name + " -> " + targetRenderers[i].name,
                        this);
                    targetRenderers[i].lightmapIndex = renderer.lightmapIndex;
                    targetRenderers[i].lightmapTilingOffset = renderer.lightmapTilingOffset;
                }
            }
        }
        _newLightmapRenderers.Clear();
        _savedRendererEnabledStates.Clear();
        renderer.enabled = _rendererWasEnabled;
        // The field is set directly so the ShowSource setter is not re-entered.
        _ShowSource = false;
    }

    /// <summary>
    /// Snapshots and immediately restores with copying, so targets keep their original enabled
    /// states but take the source's lightmap settings.
    /// </summary>
    public void ApplyTransfer()
    {
        SetTargetLightmaps();
        RestoreRenderers(true);
    }

    public void RefreshTransfer()
    {
        // If the source was shown, the pending snapshot is restored with copying first; then a new
        // snapshot is taken and the source stays shown.
        if(_ShowSource)
            RestoreRenderers(true);
        SetTargetLightmaps();
        _ShowSource = true;
    }

    /// <summary>
    /// Looks up a full path; failing that, tries the last segment alone, so "/Level/Props/Lamp"
    /// falls back to "Lamp" with a warning naming the object found. Returns null when neither
    /// matches.
    /// </summary>
    Transform ResolveName(string name)
    {
        var newTarget = GameObject.Find(name);
        if (newTarget == null)
        {
            var nameSplit = name.LastIndexOf("/");
            if (nameSplit >= 0 && name.Length > 1)
            {
                newTarget = GameObject.Find(name.Substring(nameSplit + 1));
                if (newTarget != null)
                    Globals.WarnMessage("Could not find " + name + ". Using fallback obj: " + ResolveName(newTarget.transform), null);
            }
        }
        return newTarget == null ? null : newTarget.transform;
    }

    /// <summary>
    /// Builds an absolute path by walking up to the root: Lamp under Props under Level gives
    /// "/Level/Props/Lamp".
    /// </summary>
    string ResolveName(Transform target)
    {
        if (target.parent == null)
            return "/" + target.name;
        return ResolveName(target.parent) + "/" + target.name;
    }

    void SetTargetLightmaps()
    {
        // Any snapshot not yet restored is discarded here.
        _newLightmapRenderers.Clear();
        _savedRendererEnabledStates.Clear();
        if (!Enabled || GetComponent<Renderer>() == null)
            return;
        _rendererWasEnabled = GetComponent<Renderer>().enabled;
        GetComponent<Renderer>().enabled = true;

        foreach (var target in Targets)
        {
            if (target == null)
                continue;
            var renderers = target.GetComponentsInChildren<Renderer>().ToList();
            var enabledStates = new List<bool>();
            foreach (var r in renderers)
            {
                enabledStates.Add(r.enabled);
                r.enabled = false;
            }
            // A target listed twice makes Dictionary.Add throw.
            _newLightmapRenderers.Add(target, renderers);
            _savedRendererEnabledStates.Add(target, enabledStates);
        }
    }
}
