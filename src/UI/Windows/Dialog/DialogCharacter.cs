/*
 * Swaps a dialog character's face sprite by emotion. The target is the first child Image not on
 * the character's own object, found in Awake and again on demand in SetEmotion, so whichever runs
 * first finds it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.Dialog
{
	public class DialogCharacter : MonoBehaviour
	{
		[SerializeField] private Sprite _angrySprite;
		[SerializeField] private Sprite _joyfulSprite;
		[SerializeField] private Sprite _normalSprite;

		private Image _emotion;

		private void Awake()
		{
			FindEmotionImage();
		}

		private void FindEmotionImage()
		{
			if (_emotion != null)
			{
				return;
			}

			foreach (Image image in GetComponentsInChildren<Image>())
			{
				if (image.gameObject != gameObject)
				{
					_emotion = image;
					break;
				}
			}
		}

		public void SetEmotion(DialogWindow.EmotionType emo)
		{
			FindEmotionImage();
			// Emotion values not listed leave the current sprite unchanged.
			switch (emo)
			{
				case DialogWindow.EmotionType.Angry:
					_emotion.sprite = _angrySprite;
					break;
				case DialogWindow.EmotionType.Normal:
					_emotion.sprite = _normalSprite;
					break;
				case DialogWindow.EmotionType.Joyful:
					_emotion.sprite = _joyfulSprite;
					break;
			}
		}
	}
}
