using System;
using System.Linq;
using Magic.Game.Common.User;
using UnityEngine;
using Core;

public class StateGameInitApplication : StateInitApplication
{
    public override void OnChildRemoved(ControlNode node)
    {
        base.OnChildRemoved(node);

        // The edition's language list is read here, so the default language is only picked once
        // the edition chooser has finished and removed itself.
        if (node is StateGameEditionChooserBase)
        {
            this.selectDefaultLanguage();
        }
    }

    public override void OnActivate()
    {
        base.OnActivate();
        AddSingletonNode<StateGameEditionChooserBase>();
        AddSingletonNode<StateGameInitSplashAnimator>();
        ControlNode.GetRoot().AddChild(State.EnsureRoot<NativeToolsPluginManager>());
    }    

    /// <summary>
    /// If the language is empty, then determine it based on a couple of rules.
    /// </summary>
    private void selectDefaultLanguage()
    {
        // A stored language always wins; only an empty one gets filled in.
        var userConfig = State.EnsureRoot<UserConfigManager>().Config;
        // We already have a language
        if (!string.IsNullOrEmpty(userConfig.Language))
        {
            return;
        }

        // Language cannot be determined: fallback to the default language
        string defaultLanguage = LanguageCodes.GetDefaultLanguageCode();
        // Although we don't need to keep the edition's languages up to date,
        // we need the language list throughout the gameplay (for language switching), so it's handy to have it available here.
        string[] editionLanguages = State.EnsureRoot<GameArgumentsBase>().Edition.Languages;
        // There should be at least one language defined.
        if (editionLanguages.Length == 0)
        {
            // With no edition languages, the language is left empty.
            Globals.ReportError("UserConfigManager: no languages defined for edition " + State.EnsureRoot<GameArgumentsBase>().Edition, null);
            return;
        }

        // Find out the device language
        var language = Application.systemLanguage;
        string systemLanguageCode;
        // An unmapped system language leaves systemLanguageCode null, which also fails the edition
        // check below, so the default is used either way.
        userConfig.Language = LanguageCodes.GetLanguageCodes().TryGetValue(language, out systemLanguageCode) ?
            systemLanguageCode :
            defaultLanguage;

        // Check if this language is in our edition: if not revert to default language
        if (!editionLanguages.Any(lang => lang.Equals(systemLanguageCode)))
        {
            userConfig.Language = defaultLanguage;
        }
    }
}
