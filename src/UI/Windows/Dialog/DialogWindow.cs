/*
 * Shows one line of dialogue with a speaking character. Show sets up the character, text and click
 * callback, and opens the window only if it is not already open. The next button runs the stored
 * callback only while the window is fully open. The button is disabled while opening and
 * re-enabled when the show animation ends or by a 2 s timer.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.Dialog
{
	public class DialogWindow : BaseWindow
	{
		public enum CharacterType
		{
			Svyatozar,
			Dobrinya,
			Ilya,
			Varvara
		}

		public enum EmotionType
		{
			Normal,
			Angry,
			Joyful
		}

		public static DialogWindow Instance;
		/// <summary>
		/// A negative X scale mirrors the character horizontally; only LookRight is applied below.
		/// </summary>
		private static readonly Vector3 LookRight = new Vector3(-1f, 1f, 1f);
		private static readonly Vector3 LookLeft = new Vector3(1f, 1f, 1f);

		[SerializeField] private Transform _characterRoot;
		[SerializeField] private DialogCharacter[] _characters;
		[SerializeField] private Button _nextButton;
		[SerializeField] private TextMeshProUGUI _dialogText;

		private Action _onClick;

		private DialogCharacter _lastCharacter;

		public static void Show(CharacterType character, EmotionType emotionType, string text, Action onClick)
		{
			Instance.InternalShow(character, emotionType, text, onClick);
		}

		public static void Close()
		{
			Instance.InternalClose();
		}

		private void InternalShow(CharacterType character, EmotionType emotionType, string text, Action onClick)
		{
			LoadCharacterPrefab(character, emotionType);
			_onClick = onClick;
			_dialogText.text = text;

			if (Stage != ShowStage.Opened)
			{
				_nextButton.interactable = false;
				ShowWindow(false);
			}
			// Enables the next button after 2 s whatever the animation state.
			Invoke(nameof(SafetyTimer), 2f);
		}

		private void LoadCharacterPrefab(CharacterType character, EmotionType emotionType)
		{
			// Compares the last character's object name with the enum name. When none exists or
			// they differ, every character under the root is destroyed and the prefab whose name
			// equals the enum name is instantiated; First throws if no prefab matches.
			if (_lastCharacter == null || _lastCharacter.name != character.ToString())
			{
				foreach (DialogCharacter cachedCharacter in _characterRoot.GetComponentsInChildren<DialogCharacter>())
				{
					Destroy(cachedCharacter.gameObject);
				}

				DialogCharacter characterPrefab = _characters.First(c => c.name == character.ToString());
				_lastCharacter = Instantiate(characterPrefab, _characterRoot.position, Quaternion.identity, _characterRoot);
			}

			_lastCharacter.transform.localScale = LookRight;
			_lastCharacter.SetEmotion(emotionType);
		}

		protected override void Awake()
		{
			base.Awake();
			Instance = this;
			_nextButton.onClick.AddListener(() =>
			{
				// Clicks are ignored unless the window is fully opened.
				if (Stage != ShowStage.Opened)
				{
					return;
				}
				SharedAudio.Click();
				_onClick();
			});
		}

		private void InternalClose()
		{
			if (Stage != ShowStage.Opened)
			{
				return;
			}
			CloseWindow();
			_nextButton.interactable = false;
		}

		void SafetyTimer()
		{
			_nextButton.interactable = true;
		}

		protected override void OnAnimationShowComplete()
		{
			base.OnAnimationShowComplete();
			_nextButton.interactable = true;
		}
	}
}
