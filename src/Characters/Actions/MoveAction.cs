/*
 * Walks a character along a queue of path nodes. It ticks the current node at the owning machine's
 * speed and takes the next node when that one reports done. Each tick compares the x position
 * before and after the move to set facing and choose walk or idle. With emotions on, a 5 to 15
 * second countdown makes HaveInnerAction true, so the machine pushes an EmotionAction ahead of
 * this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExEvent;
using Characters;
using Characters.Actions;
using Characters.ActionMachines;

namespace Characters.Actions
{
    public class MoveAction : IAction, IDisposable
    {
        private PathNode _node;
        private Queue<PathNode> _path;

        protected BaseCharacter _character;
        protected IActionMachine _parentMachine;
        private float _emotionActionTimer;
        private bool _produceEmotions;

        public MoveAction(IActionMachine machine, BaseCharacter character, Queue<PathNode> pathQueue, bool produceEmotions = false)
        {
            IsStarted = false;
            IsFinished = false;

            _character = character;
            _path = pathQueue;
            // The first node is taken at construction, so the path must hold at least one node;
            // Queue.Dequeue throws on an empty queue. The same queue object is kept and drained.
            _node = _path.Dequeue();
            _parentMachine = machine;
            _produceEmotions = produceEmotions;
            _emotionActionTimer = UnityEngine.Random.Range(5f, 15f);
        }

        public bool IsStarted { get; private set; }

        public bool IsFinished { get; protected set; }

        public void Start()
        {
            IsStarted = true;
        }

        public void Tick(float deltaTime)
        {
            if (IsFinished)
                return;
            
            TickEmotion(deltaTime);
            MoveInPath();
        }


        public virtual bool HaveInnerAction()
        {
            // Hidden characters get no emotions. The countdown keeps running down, so an emotion
            // comes as soon as the character is visible again.
            return ( _produceEmotions && _emotionActionTimer < 0 && !_character.IsHidden );
        }

        public IAction InnerAction()
        {
            if (!HaveInnerAction())
                return null;

            // Drawing a fresh 5 to 15 second delay here stops the machine from inserting an
            // emotion on every tick.
            _emotionActionTimer = UnityEngine.Random.Range(5f, 15f);

            return new EmotionAction(_character);
        }

        public void Dispose()
        {
            this.IsFinished = true;
            _path.Clear();
            _node = null;
        }

        protected virtual void CheckAnimationByDistance(float frameDistance)
        {
            // Movement under 0.001 units in a frame counts as standing still, so the character
            // idles instead of walking in place.
            var move = Mathf.Abs(frameDistance) > 0.001f;

            if (move)
            {
                _character.Skeleton.skeleton.flipX = frameDistance < 0;
                _character.SwitchAnimationToWalk();
            }
            else
            {
                _character.SwitchAnimationToIdle();
            }
        }

        private void TickEmotion(float deltaTime)
        {
            _emotionActionTimer -= deltaTime;
        }

        private void MoveInPath()
        {
            var characterPosition = _character.transform.position;

            // Once the path is used up, the action finishes and the character settles into idle.
            if (!TickPathNode())
            {
                IsFinished = true;
                _character.SwitchAnimationToIdle();
                return;
            }

            float diffX = (_character.transform.position - characterPosition).x;

            CheckAnimationByDistance(diffX);
        }

        private bool TickPathNode()
        {
            if (_node == null && _path.Count > 0)
            {
                _node = _path.Dequeue();
            }

            if (_node == null)
            {
                return false;
            }
            // A node's Tick returns false when the node is done. The next node is taken at once
            // but is first ticked on the next frame. The method returns true even when the last
            // node has just finished, so completion is only noticed on the following tick.
            if (!_node.Tick(_parentMachine.Speed, _character))
            {
                _node = null;
                if (_path.Count > 0)
                {
                    _node = _path.Dequeue();
                }
            }
            
            return true;
        }
    }
}
