/*
 * Keeps a war-camp hero idling in place. Whenever the queue empties, it queues an idle of a random
 * 2 to 15 seconds followed by an emotion, and this repeats without end. Selection and clicks are
 * ignored. It does not wait for the pathfinder, since it never moves.
 */
using UnityEngine;
using ExEvent;
using Characters;
using Characters.Actions;

namespace Characters.ActionMachines
{
    public class WarcampHeroActionMachine : IActionMachine
    {
        public WarcampHeroActionMachine(HeroBehaviour character) : base(character)
        {
        }

        public override float Speed
        {
            get
            {
                return WALK_SPEED;
            }
        }

        public override void Tick(float deltaTime)
        {
            InternalInfiniteTick(deltaTime);
        }

        public override bool CanSelect()
        {
            return false;
        }

        public override void Click()
        {

        }

        public override void Select(bool cleanActionQueue)
        {
        }

        public override void Deselect()
        {
        }

        protected override void ThinkAboutNextAction()
        {
            PlayAnimation();
        }

        private void PlayAnimation()
        {
            // The float Range includes both ends. The emotion ends on its animation or on its own
            // 6-second limit. The queue then empties and this runs again.
            _actionQueue.Add(new IdleAction(_character, Random.Range(2.0f, 15.0f)));
            _actionQueue.Add(new EmotionAction(_character));
        }

        protected override void Reset()
        {
        }
    }
}
