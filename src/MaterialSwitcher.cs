using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// This class is attached to every BodyPartInstance (Gem / Clothes / Parts / Brand).
///   It switches between GBuffer and Opaque material instantly and is controlled BodyPartInstance.
///   This is done because set is faster than replace material.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class MaterialSwitcher : MonoBehaviour {
    public Material[] Materials;
    public Material OriginalMaterial;
    private bool m_weaponsRendered;
    private readonly Dictionary<GameObject, int> m_originalLayers = new Dictionary<GameObject, int>();
    private readonly Dictionary<GameObject, Lod> m_lodScriptObjects = new Dictionary<GameObject, Lod>();
    /// <summary>
    /// -1 means no mode has been set yet. GetActiveMaterial then returns OriginalMaterial, and
    /// Start applies Opaque.
    /// </summary>
    private int m_targetMaterial = -1;

    /// <summary>
    /// Enumerates the various Materials we can apply to a BodyPart.
    /// </summary>
    [ObfuscatorSkipType]
    public enum EMaterial {
        /// <summary>
        /// The Opaque material renders a mesh in the normal way.  Meshes rendered in this way are used for gameplay.
        /// </summary>
        OPAQUE = 0,

        /// <summary>
        /// The Transparent material uses no Z-buffer reads or writes.  Meshes rendered in this way are currently unused.
        /// </summary>
        TRANSPARENT = 1,

        /// <summary>
        /// The Transparent Legacy material uses Z-buffer reads but no writes.  Meshes rendered in this way are used for disco mode.
        /// </summary>
        TRANSPARENT_LEGACY = 2,

        /// <summary>
        /// The Customizer material uses Z-buffer reads but no writes.  Meshes rendered in this way are used in the Customizer only, and are unused in gameplay.
        /// </summary>
        CUSTOMIZER = 3,

        /// <summary>
        /// The Invisible Shadow Caster material uses the GBuffer shader, but will render only shadows.  Meshes using this material are invisible, except to the camera.
        /// </summary>
        INVISIBLE_SHADOW_CASTER = 4
    }

    /// <summary>
    /// Clones the material list, so that we won't be modifying default assets.
    /// </summary>
    public void Awake() {
        // For all materials...
        for (int i = 0; i < Materials.Length; i++) {
            // If we had a material...
            if (Materials[i] != null) {
                // Clone the material, so we're not accessing the default asset.
                Materials[i] = new Material(Materials[i]);
            }
        }
    }

    /// <summary>
    /// Returns the current active Material.
    /// </summary>
    public Material GetActiveMaterial() {
        return m_targetMaterial < 0 ? OriginalMaterial : Materials[m_targetMaterial];
    }

    /// <summary>
    /// Destroys each of the materials we had previously cloned.
    /// </summary>
    public void OnDestroy() {
        // For all materials...
        for (int i = 0; i < Materials.Length; i++) {
            // If we had a material...
            if (Materials[i] != null) {
                // Destroy it.
                Destroy(Materials[i]);

                // Mark the slot as empty - this will get rid of broken/illegal references in Edit Mode.
                Materials[i] = null;
            }
        }
    }

    /// <summary>
    /// If no material has been set yet, it sets the Opaque material.
    /// </summary>
    public void Start() {
        if (m_targetMaterial != -1) {
            return;
        }
        SetMaterialMode(EMaterial.OPAQUE, true);
    }

    /// <summary>
    /// Sets the material for all Renderers in the hierarchy.
    /// </summary>
    public void SetMaterialMode(EMaterial type, bool weaponsRendered) {
        m_targetMaterial = (int)type;
        if (m_targetMaterial < 0 || m_targetMaterial >= Materials.Length) {
            Core.Globals.ReportError(name + " is missing Materials. Trying to access at index " + m_targetMaterial, gameObject);
            return;
        }
        // Nothing to do when both the material and the render flag already match the last applied
        // state.
        if (OriginalMaterial == Materials[m_targetMaterial] && m_weaponsRendered == weaponsRendered) {
            return;
        }

        m_weaponsRendered = weaponsRendered;

        // An iterative depth-first walk over the whole hierarchy, including this object.
        Stack<Transform> traverseObjectsStack = new Stack<Transform>();
        traverseObjectsStack.Push(transform);

        while (traverseObjectsStack.Count > 0) {
            Transform t = traverseObjectsStack.Pop();
            for (int i = 0; i < t.childCount; ++i) {
                traverseObjectsStack.Push(t.GetChild(i));
            }

            var gameObject = t.gameObject;
            if (gameObject == null)
                continue;

            if (gameObject.GetComponent<Renderer>()) {
                gameObject.GetComponent<Renderer>().enabled = weaponsRendered;
                // Only renderers still using the previously applied material are swapped;
                // renderers with other materials keep theirs.
                if (gameObject.GetComponent<Renderer>().sharedMaterial == OriginalMaterial) {
                    gameObject.GetComponent<Renderer>().sharedMaterial = Materials[m_targetMaterial];
                }

                // The layer is recorded on the first visit, before any change, so it can be
                // restored later.
                if (!m_originalLayers.ContainsKey(gameObject)) {
                    m_originalLayers.Add(gameObject, gameObject.layer);
                }

                // Opaque, Customizer and Invisible Shadow Caster restore the recorded layer; the
                // transparent modes move the object to layer 20.
                gameObject.layer = (type == EMaterial.OPAQUE || type == EMaterial.CUSTOMIZER || type == EMaterial.INVISIBLE_SHADOW_CASTER) ? m_originalLayers[gameObject] : 20;

                // Enable Lod script if one is associated with this melee weapon
                if (!m_lodScriptObjects.ContainsKey(gameObject)) {
                    Lod lodScript = null;
                    for (Transform parent = gameObject.transform; parent != null; parent = parent.parent) {
                        lodScript = parent.gameObject.GetComponent<Lod>();
                        if (lodScript != null) {
                            break;
                        }
                    }
                    m_lodScriptObjects.Add(gameObject, lodScript);
                }

                Lod currentLodScript = m_lodScriptObjects[gameObject];
                if (currentLodScript) {
                    // The renderer's enabled flag was just changed directly, so the Lod is marked
                    // dirty to resync its mirror before it toggles renderers again.
                    currentLodScript.enabled = weaponsRendered;
                    currentLodScript.MarkDirty();
                }
            }
        }

        // Becomes the material to match in the next call, which is how only this switcher's own
        // renderers get swapped.
        OriginalMaterial = Materials[m_targetMaterial];
    }
}
