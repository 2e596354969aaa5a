/*
 * Shows a short toast message: Show places it above its siblings, tweens it in, holds it, tweens
 * it out and then deactivates the object. Only one message plays at a time; a new call kills the
 * running sequence and restarts from the starting pose.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows
{
    public class MessageWindow : MonoBehaviour
    {
        static MessageWindow _instance;
        public static MessageWindow Instance => _instance;

        [SerializeField] RectTransform _rt;
        [SerializeField] Image _background;
        [SerializeField] TextMeshProUGUI _message;

        /// <summary>
        /// The background alpha as authored; it is restored on every show because each hide fades
        /// it to 0.
        /// </summary>
        float _originalBGAlpha;
        static readonly Vector2 posFrom = new Vector2(0, 15);
        static readonly Vector2 posTo = new Vector2(0, -20);
        static readonly float showTime = 0.15f;
        static readonly float hideTime = 0.2f;

        Sequence _seq;

        void Awake()
        {
            _instance = this;
            _originalBGAlpha = _background.color.a;
            gameObject.SetActive(false);
        }

        public static void Show(string message)
        {
            _instance.InternalShow(message);
        }

        void InternalShow(string message)
        {
            // Killing the previous sequence stops its OnComplete from deactivating the window in
            // the middle of the new message.
            if(_seq != null)
            {
                _seq.Kill();
                _seq = null;
            }

            gameObject.SetActive(true);
            this.transform.SetAsLastSibling();
            _rt.anchoredPosition = posFrom;
            _rt.localScale = Vector3.one * 0.8f;
            _background.SetAlpha(0);
            _message.text = message;
            _message.SetAlpha(0);

            // Timeline: the move, scale and fades all run from 0 to 0.15 s, then a 1 s hold
            // follows, so hideStart is 1.15 s and the hide tweens end at 1.35 s.
            _seq = DOTween.Sequence();
            _seq.Append(_rt.DOAnchorPos(Vector2.zero, showTime));
            _seq.Insert(0, _rt.DOScale(1, showTime));
            _seq.Insert(0, _message.DOFade(1.0f, showTime));
            _seq.Insert(0, _background.DOFade(_originalBGAlpha, showTime));
            _seq.AppendInterval(1.0f);
            float hideStart = _seq.Duration();
            _seq.Append(_rt.DOAnchorPos(posTo, hideTime));
            _seq.Insert(hideStart, _message.DOFade(0, hideTime));
            _seq.Insert(hideStart, _background.DOFade(0, hideTime));
            _seq.Insert(hideStart, _rt.DOScale(0.8f, hideTime));

            _seq.OnComplete(Complete);
        }

        void Complete()
        {
            gameObject.SetActive(false);
        }
    }
}
