using System;

using UnityEngine;

using Magic.Game.Common.User;

/// <summary>
/// Determines the application edition to use (package).
/// </summary>
public class StateGameEditionChooserBase : State
{
    public override void OnActivate()
    {
        base.OnActivate();
        ApplyDefaultEdition();
        // The state is one-shot: it removes itself right after applying the edition.
        this.RemoveSelf();
    }

    public void ApplyDefaultEdition()
    {
        string editionId = string.Empty;
        // The cast throws InvalidCastException if GameSettings is not an XmlGameSettings.
        String[] supportedEditions = ((XmlGameSettings)State.EnsureRoot<GameArgumentsBase>().GameSettings).Editions;
        if (string.IsNullOrEmpty(editionId) && supportedEditions != null && supportedEditions.Length > 0)
        {
            // The first edition in the list is always the default
            editionId = supportedEditions[0];
        }
        // With no editions listed, an empty edition id is passed on.
        State.EnsureRoot<GameArgumentsBase>().SetEdition(editionId);
    }
}
