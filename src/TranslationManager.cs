/*
 * Loads key=value translation files from Resources for each supported language and answers lookups
 * for the current language, falling back to English and then to the key itself. The instance is
 * created lazily on first use, which also picks the starting language from the saved setting or
 * the device language. SetLanguageId saves the choice and tells every active TranslatorHelper to
 * redraw.
 */
using System.Collections.Generic;
using UnityEngine;

public class TranslationManager : ScriptableObject
{
	private static char[] separator = new char[] { '=' };

	private static TranslationManager instance;

	public Dictionary<int, SystemLanguage> languages = new Dictionary<int, SystemLanguage>()
	{
		{ 0, SystemLanguage.English },
		{ 1, SystemLanguage.Russian }
	};

	/// <summary>
	/// Path i is loaded for language key i in languages, so both must list the same order.
	/// </summary>
	public string[] languagesPaths = new string[]
	{
		"Languages/English",
		"Languages/Russian"
	};
	
	private int currentLanguageId;
	private Dictionary<SystemLanguage, Dictionary<string, string>> translations = new Dictionary<SystemLanguage, Dictionary<string, string>>();
	private SystemLanguage currentLanguage = SystemLanguage.English;

	public static TranslationManager GetInstance()
	{
		if (instance == null)
		{
			instance = ScriptableObject.CreateInstance<TranslationManager>();
			instance.Load();
		}

		return instance;
	}

	public static int CurrentLanguageId()
	{
		return GetInstance().currentLanguageId;
	}

	public static SystemLanguage CurrentLanguage()
	{
		return GetInstance().currentLanguage;
	}

	public static void SetLanguageId(int id)
	{
		if (!GetInstance().languages.ContainsKey(id))
		{
			// Unknown ids fall back to 0, English.
			id = 0;
		}

		GetInstance().currentLanguageId = id;
		GetInstance().currentLanguage = GetInstance().languages[id];
		SettingsManager.LanguageId = id;
		foreach (var toResolve in Object.FindObjectsOfType<TranslatorHelper>())
		{
			toResolve.Refresh();
		}
	}
	
	private SystemLanguage GetMergedSystemLanguage()
	{
		var lang = Application.systemLanguage;
		switch (lang)
		{
			case SystemLanguage.Belarusian:
			case SystemLanguage.Ukrainian:
				lang = SystemLanguage.Russian;
				break;
		}

		return lang;
	}

	private void Load()
	{
		int i = 0;

		foreach (string lang in languagesPaths)
		{
			var resource = Resources.Load(lang, typeof(TextAsset)) as TextAsset;
			AddLanguage(languages[i], resource);
			i++;
		}

		int setLanguage = SettingsManager.LanguageId;
		SystemLanguage systemLanguage = GetMergedSystemLanguage();

		// With no saved choice (-1) or an unknown id, the device language is used; a Ukrainian
		// device maps to Russian and id 1, while an unsupported language gives English and id 0.
		if (setLanguage == -1 || !languages.ContainsKey(setLanguage))
		{
			if (!languages.ContainsValue(systemLanguage))
			{
				systemLanguage = SystemLanguage.English;
				setLanguage = 0;
			}
			else
			{
				foreach (var key in languages.Keys)
				{
					if (languages[key] == systemLanguage)
					{
						setLanguage = key;
						break;
					}
				}
			}
		}
		else
		{
			systemLanguage = languages[setLanguage];
		}

		currentLanguageId = setLanguage;
		currentLanguage = systemLanguage;
	}

	private void AddTranslation(SystemLanguage lang, string key, string value)
	{
		// Keys are stored lower-case, so lookups ignore case and keys differing only by case count
		// as duplicates; the first one is kept.
		string k = key.ToLower();
		if (translations[lang].ContainsKey(k))
		{
			Debug.LogError("Language: " + lang + " duplicate key: " + key);
			return;
		}

		translations[lang].Add(k, value);
	}

	private void AddLanguage(SystemLanguage lang, TextAsset text)
	{
		translations.Add(lang, new Dictionary<string, string>());
		string[] lines = text.text.Split("\n".ToCharArray());
		foreach (string i in lines)
		{
			if (i.StartsWith("#") || i.StartsWith("//"))
			{
				continue;
			}

			// Lines under eight characters are skipped as blank or too short, before the '='
			// check.
			if (i.Length < 8)
			{
				continue;
			}

			// Splits at the first '=' only, so values may contain more '=' characters.
			string[] splitLine = i.Split(separator, 2);
			if (splitLine.Length != 2)
			{
				Debug.LogError("Language Parser error: wrong number of '=' line: " + i);
				continue;
			}

			// Quotes and whitespace are trimmed, so the line "title" = "Hello"; gives key title
			// and value Hello.
			string key = splitLine[0].TrimEnd(" \"\t\r".ToCharArray()).TrimStart('"');
			string value = splitLine[1].TrimStart(" \t\"".ToCharArray()).TrimEnd(" \t;\"\r".ToCharArray());
			AddTranslation(lang, key, value);
		}
	}

	public static string GetTranslation(string key)
	{
		return GetInstance()._getTranslation(key);
	}

	public string _getTranslation(string key)
	{
		if (!translations.TryGetValue(currentLanguage, out var t))
		{
			Debug.Log("Error, language: " + currentLanguage + " not found");
			return key;
		}

		if (!t.TryGetValue(key.ToLower(), out string translate))
		{
			Debug.Log("Error, value: " + key + " not found in lang: " + currentLanguage);
			if (currentLanguage == SystemLanguage.English || !translations.TryGetValue(SystemLanguage.English, out t) ||
			    !t.TryGetValue(key.ToLower(), out translate))
			{
				Debug.Log("Error, value: " + key + " not found in English lang");
				return key;
			}
			return translate;
		}

		return translate;
	}
}
