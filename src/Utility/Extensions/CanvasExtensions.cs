using System;
using TMPro;
using UniRx;
using UnityEngine;

namespace Utility.Extensions
{
    public static class CanvasExtensions
    {
        /// <summary>
        /// Point of the canvas (local to canvasRt) over a world point that sourceCam sees;
        /// uiCam is the canvas's camera
        /// </summary>
        public static Vector2 WorldToCanvas(this RectTransform canvasRt, Vector3 worldPos, Camera uiCam, Camera sourceCam)
        {
            Vector3 screenPoint = sourceCam.WorldToScreenPoint(worldPos);
            Vector3 canvasWorldPoint = uiCam.ScreenToWorldPoint(screenPoint);
            return canvasRt.InverseTransformPoint(canvasWorldPoint);
        }

        /// <summary>
        /// Writes every value of the stream into the text (UniRx's own does it for UI.Text)
        /// </summary>
        public static IDisposable SubscribeToText<T>(this IObservable<T> source, TMP_Text text)
        {
            return source.Subscribe(value => text.text = value.ToString());
        }
    }
}
