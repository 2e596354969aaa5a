// Replacement for DOTween doing the real work: the shortcut tweens on engine objects (each tween remembers its target for DOKill).
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static readonly System.Random ShakeRandom = new System.Random();

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return To(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return To(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return To(target, () => target.localScale.x, x =>
            {
                Vector3 s = target.localScale;
                s.x = x;
                target.localScale = s;
            }, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return To(target, () => target.localScale.y, y =>
            {
                Vector3 s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration);
        }

        // Fast turns each axis the short way; FastBeyond360 turns by the whole difference (0 to 360 is a full turn).
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = Vector3.zero;
            Vector3 change = Vector3.zero;
            // Every mode other than Fast, LocalAxisAdd and WorldAxisAdd included, turns by
            // endValue minus the start, so the end angles stay absolute, while DOTween's AxisAdd
            // modes add them to the current rotation; isRelative is not read either, so
            // SetRelative does not make them relative here as it does in DOTween.
            return TweenManager.Create(target, duration,
                () =>
                {
                    start = target.localEulerAngles;
                    change = endValue - start;
                    if (mode == RotateMode.Fast)
                    {
                        change = new Vector3(ShortAngle(change.x), ShortAngle(change.y), ShortAngle(change.z));
                    }
                },
                e => target.localRotation = Quaternion.Euler(start + change * e));
        }

        // Moves the world position from where it is through the points, at even speed (straight segments).
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            Vector3[] points = null;
            float[] lengths = null;
            float total = 0f;
            // pathType is never read, so every path is straight lines between the points, whereas
            // DOTween's PathType.CatmullRom curves through them; isRelative is not read here
            // either.
            return TweenManager.Create(target, duration,
                () =>
                {
                    points = new Vector3[path.Length + 1];
                    points[0] = target.position;
                    Array.Copy(path, 0, points, 1, path.Length);
                    lengths = new float[path.Length];
                    total = 0f;
                    for (int i = 0; i < lengths.Length; i++)
                    {
                        Vector3 d = points[i + 1] - points[i];
                        lengths[i] = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
                        total += lengths[i];
                    }
                },
                e =>
                {
                    float distance = e * total;
                    int i = 0;
                    while (i < lengths.Length - 1 && distance > lengths[i])
                    {
                        distance -= lengths[i];
                        i++;
                    }
                    if (lengths.Length == 0 || lengths[i] <= 0f)
                    {
                        target.position = points[Math.Min(i + 1, points.Length - 1)];
                        return;
                    }
                    target.position = points[i] + (points[i + 1] - points[i]) * Math.Min(distance / lengths[i], 1f);
                });
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            return target.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);
        }

        // Shakes the local position around where it starts and ends there. randomness and snapping are not modelled.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            return Shake(target, () => target.localPosition, v => target.localPosition = v, duration, strength, vibrato, fadeOut);
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength, int vibrato)
        {
            return Shake(target, () => target.localScale, v => target.localScale = v, duration, new Vector3(strength, strength, 0f), vibrato, true);
        }

        // Adds its change to whatever the scale is, so several can run together.
        public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration)
        {
            return Blend(target, () => target.localScale, v => target.localScale = v, byValue, duration);
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            return Blend(target, () => target.localPosition, v => target.localPosition = v, byValue, duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 start = Vector2.zero;
            Vector2 change = Vector2.zero;
            Tweener tweener = null;
            tweener = TweenManager.Create(target, duration,
                () =>
                {
                    start = target.anchoredPosition;
                    change = tweener.isRelative ? endValue : endValue - start;
                },
                e => target.anchoredPosition = e == 1f ? start + change : start + change * e);
            return tweener;
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return To(target, () => target.anchoredPosition.x, x =>
            {
                Vector2 p = target.anchoredPosition;
                p.x = x;
                target.anchoredPosition = p;
            }, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        // Kills the tweens started on this object (those inside sequences are left to their sequence).
        public static void DOKill(this Component target, bool complete = false)
        {
            // Returns nothing in this stub; DOTween's DOKill and DOComplete return how many tweens
            // they acted on.
            foreach (Tween t in TweenManager.WithTarget(target))
            {
                t.Kill(complete);
            }
        }

        public static void DOKill(this Material target)
        {
            // Always kills without completing: this stub takes no complete flag, unlike DOTween's
            // Material.DOKill.
            foreach (Tween t in TweenManager.WithTarget(target))
            {
                t.Kill();
            }
        }

        public static void DOComplete(this Component target, bool withCallbacks)
        {
            foreach (Tween t in TweenManager.WithTarget(target))
            {
                t.Complete(withCallbacks);
            }
        }

        internal static Tweener To(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            float change = 0f;
            Tweener tweener = null;
            tweener = TweenManager.Create(target, duration,
                () =>
                {
                    start = getter();
                    change = tweener.isRelative ? endValue : endValue - start;
                },
                e => setter(e == 1f ? start + change : start + change * e));
            return tweener;
        }

        private static Tweener To(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            Vector3 change = Vector3.zero;
            Tweener tweener = null;
            tweener = TweenManager.Create(target, duration,
                () =>
                {
                    start = getter();
                    change = tweener.isRelative ? endValue : endValue - start;
                },
                e => setter(e == 1f ? start + change : start + change * e));
            return tweener;
        }

        private static Tweener Blend(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 byValue, float duration)
        {
            Vector3 applied = Vector3.zero;
            return TweenManager.Create(target, duration,
                () => applied = Vector3.zero,
                e =>
                {
                    Vector3 now = byValue * e;
                    setter(getter() + now - applied);
                    applied = now;
                });
        }

        private static Tweener Fade(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            float start = 0f;
            Tweener tweener = null;
            tweener = TweenManager.Create(target, duration,
                () => start = getter().a,
                e =>
                {
                    float end = tweener.isRelative ? start + endValue : endValue;
                    Color c = getter();
                    c.a = e == 1f ? end : start + (end - start) * e;
                    setter(c);
                });
            return tweener;
        }

        private static Tweener Shake(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, bool fadeOut)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            Vector3[] offsets = new Vector3[count + 1];
            for (int i = 1; i < count; i++)
            {
                float fade = fadeOut ? 1f - (float)i / count : 1f;
                offsets[i] = new Vector3(strength.x * RandomSigned(), strength.y * RandomSigned(), strength.z * RandomSigned()) * fade;
            }
            Vector3 start = Vector3.zero;
            return TweenManager.Create(target, duration,
                () => start = getter(),
                e =>
                {
                    float position = Math.Max(0f, Math.Min(e, 1f)) * count;
                    int i = Math.Min((int)position, count - 1);
                    setter(start + offsets[i] + (offsets[i + 1] - offsets[i]) * (position - i));
                });
        }

        private static float RandomSigned()
        {
            return (float)(ShakeRandom.NextDouble() * 2.0 - 1.0);
        }

        private static float ShortAngle(float degrees)
        {
            degrees %= 360f;
            if (degrees > 180f)
            {
                degrees -= 360f;
            }
            else if (degrees < -180f)
            {
                degrees += 360f;
            }
            return degrees;
        }
    }
}
