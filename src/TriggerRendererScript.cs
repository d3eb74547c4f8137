/*
 * Ties the renderers of the listed targets to this component's enabled state: they are hidden on
 * Awake and OnDisable and shown on OnEnable.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerRendererScript : MagicBehaviour
{
    public List<GameObject> Targets = new List<GameObject>();

    /// <summary>
    /// Awake runs before OnEnable, so an enabled component hides the targets and then shows them at
    /// once; a disabled one leaves them hidden.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        foreach (var t in Targets)
        {
            // Entries that are null or have no Renderer are skipped.
            if (t != null && t.GetComponent<Renderer>() != null)
                t.GetComponent<Renderer>().enabled = false;
        }
    }

    public override void OnDisable()
    {
        foreach (var t in Targets)
        {
            if (t != null && t.GetComponent<Renderer>() != null)
                t.GetComponent<Renderer>().enabled = false;
        }

        base.OnDisable();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        foreach (var t in Targets)
        {
            if (t != null && t.GetComponent<Renderer>() != null)
                t.GetComponent<Renderer>().enabled = true;
        }
    }
}
