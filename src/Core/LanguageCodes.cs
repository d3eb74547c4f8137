/*
 * Turns a two-letter language folder code or an explicit culture name into a CultureInfo, falling
 * back to English, and maps Unity SystemLanguage values to those folder codes.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Core
{
    public class LanguageCodes
    {
        public class languageChange
        {}

		/// <summary>
		/// An override that is not empty wins outright and is passed straight to CultureInfo.
		/// Otherwise the folder code is looked up, and an unknown code falls back to the "en"
		/// entry. For example, (null, "no") gives nb-NO and (null, "xx") gives en-GB.
		/// </summary>
		public static CultureInfo GetCulture(string overrideCulture, string langFolder)
		{
			if(!string.IsNullOrEmpty(overrideCulture))
				return new CultureInfo(overrideCulture);

            string culture = string.Empty;

            if (languageFolders.TryGetValue(langFolder, out culture))
				return new CultureInfo(culture);

            return new CultureInfo(languageFolders[GetDefaultLanguageCode()]);
		}


        public static string GetDefaultLanguageCode() => "en";
        /// <summary>
        /// Keys are the folder codes that GetCulture accepts and the values are culture names. The
        /// fallback in GetCulture needs the key returned by GetDefaultLanguageCode to be present
        /// here.
        /// </summary>
        private static Dictionary<string, string> languageFolders = new Dictionary<string, string>()
        {
            { "en", "en-GB" },
            { "de", "de-DE" },
            { "fr", "fr-FR" },
            { "it", "it-IT" },
            { "cs", "cs-CZ" },
            { "hu", "hu-HU" },
            { "no", "nb-NO" },
            { "pl", "pl-PL" },
            { "ro", "ro-RO" },
            { "sl", "sl-SI" },
            { "sk", "sk-SK" },
            { "es", "es-ES" },
            { "sv", "sv-SE" },
            { "ru", "ru-RU" },
            { "hr", "hr-HR" },
        };

        /// <summary>
        /// Its values should be keys of languageFolders so that a detected system language resolves
        /// through GetCulture. SerboCroatian is mapped to "hr".
        /// </summary>
        private static Dictionary<SystemLanguage, string> systemLanguageLookup = new Dictionary<SystemLanguage, string>()
        {
            { SystemLanguage.English, "en" },
            { SystemLanguage.German, "de" },
            { SystemLanguage.French, "fr" },
            { SystemLanguage.Italian, "it" },
            { SystemLanguage.Czech, "cs" },
            { SystemLanguage.Hungarian, "hu" },
            { SystemLanguage.Norwegian, "no" },
            { SystemLanguage.Polish, "pl" },
            { SystemLanguage.Romanian, "ro" },
            { SystemLanguage.Slovenian, "sl" },
            { SystemLanguage.Slovak, "sk" },
            { SystemLanguage.Spanish, "es" },
            { SystemLanguage.Swedish, "sv" },
            { SystemLanguage.Russian, "ru" },
            { SystemLanguage.SerboCroatian, "hr" },
        };

        /// <summary>
        /// Returns the shared dictionary itself, not a copy, so a caller that changes it changes
        /// the lookup for everyone.
        /// </summary>
        public static Dictionary<SystemLanguage, string> GetLanguageCodes() => systemLanguageLookup;
    }
}
