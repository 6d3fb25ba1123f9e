/*
 * Picks the game language, stores it in player prefs, applies it to the localization manager and
 * highlights the matching language button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LanguageController : MonoBehaviour
{
    [SerializeField]
    LanguageButton[] languageButtons;

    const string PP_SAVED_LANGUAGE = "PP_SAVED_LANGUAGE";

    string savedLanguage
    {
        get
        {
            // On first use, picks the device language if the localization source lists it under
            // the same name (for example "French"), otherwise English. It stores that choice
            // through the setter before reading it back.
            if (!PlayerPrefsExt.HasKey(PP_SAVED_LANGUAGE))
            {
                var OSLanguage = Application.systemLanguage.ToString();
                var availableLanguages = I2.Loc.LocalizationManager.GetAllLanguages();
                var finalLanguage = SystemLanguage.English.ToString();

                for (int i = 0; i < availableLanguages.Count; i++) 
                {
                    if (availableLanguages[i].Equals(OSLanguage))
                    {
                        finalLanguage = OSLanguage;
                        break;
                    }
                }

                savedLanguage = finalLanguage; 
            }

            return PlayerPrefsExt.GetString(PP_SAVED_LANGUAGE);
        } 

        set
        {
            SetLanguage(value);
        }
    }

    void Start()
    {
        // Refreshes the first localization source before the saved language is applied.
        I2.Loc.LocalizationManager.Sources[0].Import_Google(true);
        SetLanguage(savedLanguage);
    }

    public void SetLanguage(string language)
    {
        I2.Loc.LocalizationManager.CurrentLanguage = language;
        // Stores every choice, so it overrides the device language on later launches.
        PlayerPrefsExt.SetString(PP_SAVED_LANGUAGE, language);

        for (int i = 0; i < languageButtons.Length; i++)
        {
            languageButtons[i].Switch(language);
        }
    }

    [Serializable]
    class LanguageButton {
		public string   	language;
		public Shadow   		shadow;
		public Text       		text;

		public void Switch(string language)
		{
			// The selected button gets its shadow and white text; the others disable the shadow
			// and take its colour for their text.
			var isSelectedLanguage = this.language == language;
			shadow.enabled = isSelectedLanguage;
			text.color = isSelectedLanguage ? Color.white : shadow.effectColor;
		}
	}
}
