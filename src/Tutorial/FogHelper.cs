/*
 * Drives the tutorial fog overlay by passing the positions of tracked UI elements to the fog
 * material. AddRectPoint registers a transform with a radius taken from its rect. Each frame,
 * Update packs every point's world x, world y and radius into a new 1×(3n) RGBA32 texture, three
 * pixels per point. It sets that texture as _Lights and the point count as _LightsSize, or only
 * sets _LightsSize to 0 when there are no points. Each float becomes one pixel: R holds the sign,
 * G the integer part, and B and A the next two pairs of decimal digits. Show fades the material in
 * to half alpha. ClearAndHide drops all points and fades the material out before deactivating the
 * object.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial {
    [RequireComponent(typeof(Image))]
    public class FogHelper : MonoBehaviour {
        Material _fogMaterial;
        Color _originalColor;
        /// <summary>
        /// Each entry holds its transform, so Update reads the transform's current position every
        /// frame, while the radius stays fixed from when the point was added.
        /// </summary>
        readonly List<TransformWithRadius> _points = new List<TransformWithRadius>();
        Camera _uiCamera;
        Texture2D _lightsTexture;

        public class TransformWithRadius {
            public Transform t;
            public float r;
        }

        public void AddRectPoint(RectTransform rt) {
            var radius = RectTransformToRadius(rt);
            _points.Add(new TransformWithRadius {
                t = rt.transform,
                r = radius
            });
        }

        void Awake() {
            _fogMaterial = GetComponent<Image>().material;
            _originalColor = _fogMaterial.color;
            _uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        }

        void Update() {
            var count = _points.Count;
            if (count > 0) {
                // The texture from the previous frame is destroyed before a new one is made, so
                // only one lights texture exists at a time.
                Destroy(_lightsTexture);
                var texture = _lightsTexture = new Texture2D(1, count * 3, TextureFormat.RGBA32, false);
                for (var i = 0; i < count; i++) {
                    texture.SetPixel(0, i * 3, EncodeToColor(_points[i].t.position.x));
                    texture.SetPixel(0, i * 3 + 1, EncodeToColor(_points[i].t.position.y));
                    texture.SetPixel(0, i * 3 + 2, EncodeToColor(_points[i].r));
                }

                texture.Apply();
                _fogMaterial.SetInt("_LightsSize", count);
                _fogMaterial.SetTexture("_Lights", texture);
            }
            else {
                _fogMaterial.SetInt("_LightsSize", 0);
            }
        }

        /// <summary>
        /// Uses the larger rect side scaled by lossyScale.x and 1.2; for example, a 100×40 rect at
        /// scale 0.01 gives 100 × 0.01 × 1.2 = 1.2.
        /// </summary>
        float RectTransformToRadius(RectTransform rt) {
            var radius = Mathf.Max(rt.rect.width, rt.rect.height);
            return radius * rt.transform.lossyScale.x * 1.2f;
        }

        /// <summary>
        /// Example: 2.75 gives R 0 (positive), G 2, B 75 and A 0, and -2.75 differs only in R =
        /// 255. Magnitudes above 255 throw, because G is a single byte.
        /// </summary>
        Color EncodeToColor(float f) {
            if (Mathf.Abs(f) > 255f) {
                throw new Exception("Encoded number > 255");
            }

            // R channel - is it positive, or negative
            var r = (byte)(Mathf.Sign(f) > 0 ? 0 : 255);
            // G channel - integer part of float
            var g = (byte)Math.Abs(f) ;
            // Encode fractional part and return result
            byte b, a;
            float outF;

            b = GetNextByte(f, out outF);
            a = GetNextByte(outF, out outF);

            return new Color32(
                r,
                g,
                b,
                a);
        }

        /// <summary>
        /// Takes the fractional part of the absolute value and reads two decimal digits into one
        /// byte (0.75 gives 75, 0.05 gives 5), returning the rest through floatOut for the next
        /// call.
        /// </summary>
        private static byte GetNextByte(float floatIn, out float floatOut) {
            floatIn = Mathf.Abs(floatIn);
            floatIn -= (int)floatIn;
            byte retval = 0;

            for (var i = 0; i < 2; ++i) {
                floatIn *= 10f;
                int digit = (int)floatIn;
                floatIn -= digit;
                if (retval != 0) {
                    retval *= 10;
                }

                retval += (byte)digit;
            }

            floatOut = floatIn;

            return retval;
        }

        /// <summary>
        /// DOKill stops a fade-out that is still running, so its completion callback cannot
        /// deactivate the object after it has been shown again.
        /// </summary>
        public void Show() {
            gameObject.SetActive(true);
            _fogMaterial.DOKill();
            _fogMaterial.DOFade(0.5f, 1f);
        }

        public void ClearAndHide() {
            _points.Clear();
            // An inactive fog only has its points cleared; an active one fades to zero alpha over
            // 1 s and then deactivates.
            if (!gameObject.activeSelf) return;
            _fogMaterial.DOFade(0f, 1f).OnComplete(() => { gameObject.SetActive(false); });
        }

        void OnDestroy() {
            _fogMaterial.DOKill();
            Destroy(_lightsTexture);
        }
    }
}
