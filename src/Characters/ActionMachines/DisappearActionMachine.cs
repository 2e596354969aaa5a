using Characters;
using Characters.Actions;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Characters.ActionMachines
{
	/// <summary>
	/// Он идет до двери, исчезает
	/// </summary>
	public class DisappearActionMachine : IActionMachine
	{
		public DisappearActionMachine(BaseCharacter character) : base(character) {
		}

		public override float Speed{
			get {
				return RUN_SPEED;
			}
		}

		public override bool CanSelect(){
			return false;
		}

		public override void Click(){
			// Ничего не делаем
		}

		public override void Select(bool cleanActionQueue)
		{
			// Ничего не делаем
		}

		public override void Deselect()
		{
			// Ничего не делаем
		}
		
		public override void Tick(float deltaTime)
		{
		InternalInfiniteTick(deltaTime);
		}	
		
		protected override void ThinkAboutNextAction()
		{
			// Waits for the path finder; the next think retries.
			if (!PathFinder.IsReady)
				return;

			FindDisappearPath();
		}
		
		/// <summary>
		/// Поле пустое, ищем куда идти
		/// </summary>
		private void FindDisappearPath()
		{
			Queue<PathNode> nodes = PathFinder.Instance.GetDisappearPath(_character);
			
			// With no path the character is removed on the spot instead of walking.
			if (nodes.Count == 0)
			{
				// Комната пуста, чувак просто пропал
				_character.DestroyCharacter();
				return;
			}
			_actionQueue.Add(new RunAction(this, _character, nodes));
		}
		
		protected override void Reset()
		{   
			// Resetting this machine ends the character rather than restarting the walk.
			_character.DestroyCharacter();
		}
	}
}
