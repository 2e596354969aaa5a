/*
 * Base for negative-cell destroy effects: Setup starts the effect, which later raises OnFinish and
 * then OnRealFinish.
 */
using MiriZa.Match3.Scriptable;
using UnityEngine;

namespace MiriZa.Match3
{
    public abstract class INegativeDestroyEffect : MonoBehaviour
    {
        public delegate void OnFinishDelegate();

        public OnFinishDelegate OnFinish;
        public OnFinishDelegate OnRealFinish;
        public abstract void Setup(NegativeEffectItem data);
    }
}
