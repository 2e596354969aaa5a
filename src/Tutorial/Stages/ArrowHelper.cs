/*
 * Shows a bobbing arrow beside a target RectTransform, with an optional translated hint label.
 * HintToRectTransform activates the helper and remembers the target. It picks a side from the sign
 * of the target's local x, places and mirrors the arrow on that side, and starts an endless yoyo
 * nudge. Update keeps the helper on the target's position every frame. Hide deactivates it,
 * forgets the target and stops the arrow tween.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial.Stages {
    public class ArrowHelper : MonoBehaviour {

        Image _arrow;
        RectTransform _hintRect;
        TextMeshProUGUI _hintText;

        void Awake() {
            _arrow = GetComponentInChildren<Image>();
            _hintText = GetComponentInChildren<TextMeshProUGUI>();
        }

        public void HintToRectTransform(RectTransform rt, String hintKey) {
            _hintRect = rt;
            gameObject.SetActive(true);
            transform.position = rt.transform.position;

            // A target with negative local x gets the arrow on its right, mirrored to point back
            // left.
            var isRight = rt.localPosition.x < 0f;
            // The offset is in the target's local space: a rect 180 wide puts the arrow 100 units
            // from its center.
            var offset = new Vector3(rt.rect.width / 1.8f, 0f, 0f);

            // Earlier tweens are killed first, so repeated calls do not stack several looping
            // nudges on the arrow.
            _arrow.rectTransform.DOKill();
            _arrow.transform.position = rt.transform.TransformPoint(isRight ? offset : -offset);
            _arrow.transform.localScale = isRight ? new Vector3(-1f, 1f, 1f) : Vector3.one;
            // A null hintKey hides the label; otherwise the label sits 90 units past the arrow on
            // the same side, aligned toward the arrow.
            _hintText.gameObject.SetActive(hintKey != null);
            if (_hintText.gameObject.activeSelf) {
                _hintText.text = TranslationManager.GetTranslation(hintKey);
                _hintText.rectTransform.anchoredPosition =
                    _arrow.rectTransform.anchoredPosition + new Vector2(isRight ? 90 : -90, 0f);
                _hintText.alignment = isRight
                    ? TextAlignmentOptions.Left
                    : TextAlignmentOptions.Right;
            }

            // Moves the arrow 10 units further out over 0.8 s and back, looping forever until Hide
            // or the next call kills it.
            _arrow.rectTransform.DOBlendableLocalMoveBy(isRight ? new Vector3(10, 0) : new Vector3(-10, 0), 0.8f).SetLoops(-1, LoopType.Yoyo);
        }

        void Update() {
            if (_hintRect != null) {
                transform.position = _hintRect.transform.position;
            }
        }

        public void Hide() {
            gameObject.SetActive(false);
            _hintRect = null;
            if (_arrow != null) {
                _arrow.rectTransform.DOKill();
            }
        }
    }
}
