/*
 * Base for static gem effects, each configured from a gem's data.
 */
using MiriZa.Match3.Scriptable;
using UnityEngine;

namespace MiriZa.Match3
{
    public abstract class IGemStaticEffect : MonoBehaviour
    {
        public abstract void Setup(GemItem effect);
    }
}
