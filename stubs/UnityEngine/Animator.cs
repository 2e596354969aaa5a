// Stand-in for UnityEngine (engine core): an Animator whose triggers enter states named like them; the host attaches StateMachineBehaviours to states.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    // A trigger enters the state of its name at once. A state is left (OnStateExit) when the animator is updated
    // on a later frame after the state's length has passed, or, when another trigger entered another state,
    // on the animator's first update of a later frame (as at the end of a transition).
    public class Animator : Behaviour
    {
        private sealed class State
        {
            public List<StateMachineBehaviour> Behaviours = new List<StateMachineBehaviour>();
            public float Length;
        }

        private Dictionary<string, State> _states = new Dictionary<string, State>();
        private Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private List<string> _leaving = new List<string>();
        private int _leavingFrame;
        private string _current;
        private int _enteredFrame;
        private float _timeInState;

        // Host side: a behaviour on the named state, and the state's length in seconds.
        public void AddStateBehaviour(string stateName, StateMachineBehaviour behaviour, float length = 0f)
        {
            if (!_states.TryGetValue(stateName, out var state))
            {
                state = new State();
                _states[stateName] = state;
            }
            state.Behaviours.Add(behaviour);
            state.Length = length;
        }

        public void SetTrigger(string name)
        {
            if (_current == name)
            {
                return;
            }
            if (_current != null)
            {
                _leaving.Add(_current);
                _leavingFrame = Time.frameCount;
            }
            _current = name;
            _enteredFrame = Time.frameCount;
            _timeInState = 0f;
        }

        // Triggers are taken at once, so there is none left to reset.
        public void ResetTrigger(string name)
        {
        }

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return _bools.TryGetValue(name, out var value) && value;
        }

        public void Update(float deltaTime)
        {
            Advance(deltaTime);
        }

        internal void Advance(float deltaTime)
        {
            int frame = Time.frameCount;
            if (_leaving.Count > 0 && frame > _leavingFrame)
            {
                var leaving = _leaving.ToArray();
                _leaving.Clear();
                foreach (var name in leaving)
                {
                    Exit(name);
                }
            }
            if (_current == null || frame <= _enteredFrame)
            {
                return;
            }
            _timeInState += deltaTime;
            if (_timeInState >= LengthOf(_current))
            {
                var name = _current;
                _current = null;
                Exit(name);
            }
        }

        private float LengthOf(string name)
        {
            return _states.TryGetValue(name, out var state) ? state.Length : 0f;
        }

        private void Exit(string name)
        {
            if (!_states.TryGetValue(name, out var state))
            {
                return;
            }
            foreach (var behaviour in state.Behaviours.ToArray())
            {
                try
                {
                    behaviour.OnStateExit(this, new AnimatorStateInfo(), 0);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Unity resets the state machine when the animator is disabled.
        private void OnDisable()
        {
            _leaving.Clear();
            _current = null;
        }
    }
}
