/*
 * A MoveAction that plays the run animation instead of walk. It never produces inner emotion
 * actions, so a running character goes straight to its destination. Its speed still comes from the
 * owning machine.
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
    public class RunAction : MoveAction, IDisposable
    {
        public RunAction(IActionMachine machine, BaseCharacter character, Queue<PathNode> pathQueue) : base(machine, character, pathQueue)
        {

        }

        public override bool HaveInnerAction()
        {
            return false;
        }

        protected override void CheckAnimationByDistance(float frameDistance)
        {
			// Uses the same 0.001 threshold and facing rule as MoveAction; only the moving
			// animation differs.
			var move = Mathf.Abs( frameDistance ) > 0.001f;

			if (move)
			{
				_character.Skeleton.skeleton.flipX = frameDistance < 0;
				_character.SwitchAnimationToRun();
			}
			else
			{
				_character.SwitchAnimationToIdle();
			}
		}
    }
}
