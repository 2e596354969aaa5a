// Stand-in for UnityEngine (engine core): coroutines and what they wait for, stepped by the player loop as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Coroutine derives from YieldInstruction; this one has no base type and carries its
    /// own stepping state.
    /// </summary>
    public sealed class Coroutine
    {
        private enum Wait
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine,
            Operation
        }

        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly List<Coroutine> _waiters = new List<Coroutine>();
        private Wait _wait;
        private int _yieldFrame;
        private float _until;
        private AsyncOperation _operation;

        internal readonly MonoBehaviour Owner;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame
        {
            get { return !Done && _wait == Wait.EndOfFrame; }
        }

        // Whether the coroutine may resume in the update phase of this frame.
        internal bool IsReady
        {
            get
            {
                if (Done || Time.frameCount <= _yieldFrame)
                {
                    return false;
                }
                switch (_wait)
                {
                    case Wait.NextFrame:
                        return true;
                    case Wait.Seconds:
                        return Time.time >= _until;
                    case Wait.Operation:
                        return _operation.IsDone;
                    default:
                        return false;
                }
            }
        }

        internal void Stop()
        {
            Done = true;
            _stack.Clear();
            _waiters.Clear();
        }

        // Runs the routine until its next yield (or its end).
        internal void Step()
        {
            _wait = Wait.None;
            while (!Done)
            {
                if (_stack.Count == 0)
                {
                    Finish();
                    return;
                }
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (Done)
                {
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }
                if (SetWait(top.Current))
                {
                    return;
                }
            }
        }

        // Returns false when the routine goes on at once.
        private bool SetWait(object instruction)
        {
            _yieldFrame = Time.frameCount;
            switch (instruction)
            {
                case null:
                    _wait = Wait.NextFrame;
                    return true;
                case WaitForSeconds seconds:
                    _wait = Wait.Seconds;
                    _until = Time.time + seconds.Seconds;
                    return true;
                case WaitForEndOfFrame _:
                    _wait = Wait.EndOfFrame;
                    return true;
                case Coroutine routine:
                    if (routine.Done)
                    {
                        return false;
                    }
                    _wait = Wait.Routine;
                    routine._waiters.Add(this);
                    return true;
                case AsyncOperation operation:
                    _wait = Wait.Operation;
                    _operation = operation;
                    return true;
                case IEnumerator nested:
                    _stack.Push(nested);
                    return false;
                default:
                    _wait = Wait.NextFrame;
                    return true;
            }
        }

        private void Finish()
        {
            Done = true;
            var waiters = _waiters.ToArray();
            _waiters.Clear();
            foreach (var waiter in waiters)
            {
                if (!waiter.Done)
                {
                    waiter.Step();
                }
            }
        }
    }

    /// <summary>
    /// Unlike Unity, where it derives from YieldInstruction, this class has no base type.
    /// </summary>
    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public class AsyncOperation
    {
        /// <summary>
        /// Only an internal flag here: Unity's AsyncOperation gives game code isDone, progress and
        /// a completed event, none of which exist in this stub.
        /// </summary>
        internal bool IsDone;
    }
}
