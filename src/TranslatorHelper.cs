/*
 * Translates the Text or TextMeshPro label on the same object when it is enabled and on Refresh. A
 * label is translated when LocalizationKey is longer than two characters, which takes priority.
 * Otherwise it is translated when its current text starts with '@', and then the whole text, '@'
 * included, is the lookup key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TranslatorHelper : MonoBehaviour
{
	public Text TextLabel;
	public TextMeshProUGUI TextMesh;

	public string LocalizationKey;
	public bool replaceNewLine;

	public void Refresh()
	{
		if (TextLabel != null)
		{
			TranslateText();
		}

		if (TextMesh != null)
		{
			TranslateTextMesh();
		}
	}

	private void OnEnable()
	{
		if (TextLabel == null)
		{
			TextLabel = gameObject.GetComponent<Text>();
		}
		if (TextMesh == null)
		{
			TextMesh = gameObject.GetComponent<TextMeshProUGUI>();
		}

		if (TextLabel != null)
		{
			TranslateText();
		}
		
		if (TextMesh != null)
		{
			TranslateTextMesh();
		}
	}

	private void TranslateTextMesh()
	{
		// Once an '@' text is replaced by its translation, later refreshes retranslate it only if
		// LocalizationKey is set or the translation starts with '@'.
		if (!TextMesh.text.StartsWith("@"))
		{
			if (LocalizationKey == null || LocalizationKey.Length <= 2)
			{
				return;
			}
		}

		string res;
		if (LocalizationKey != null && LocalizationKey.Length > 2)
		{
			res = TranslationManager.GetTranslation(LocalizationKey);
		}
		else
		{
			res = TranslationManager.GetTranslation(TextMesh.text);
		}

		if (replaceNewLine)
		{
			// Turns the two-character sequence backslash-n from the file into a real line break.
			res = res.Replace("\\n", "\n");
		}

		TextMesh.text = res;
	}

	private void TranslateText()
	{
		if (!TextLabel.text.StartsWith("@"))
		{
			if (LocalizationKey == null || LocalizationKey.Length <= 2)
			{
				return;
			}
		}

		string res;
		if (LocalizationKey != null && LocalizationKey.Length > 2)
		{
			res = TranslationManager.GetTranslation(LocalizationKey);
		}
		else
		{
			res = TranslationManager.GetTranslation(TextLabel.text);
		}

		if (replaceNewLine)
		{
			res = res.Replace("\\n", "\n");
		}

		TextLabel.text = res;
	}
}
