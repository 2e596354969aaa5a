using System;

namespace Characters.Actions
{
    /// <summary>
    /// One step of a character's behaviour, run by an IActionMachine from its queue:
    /// started once, ticked every frame until finished; it can push an inner action before itself.
    /// </summary>
    public interface IAction : IDisposable
    {
        bool IsStarted { get; }

        bool IsFinished { get; }

        void Start();

        void Tick(float deltaTime);

        bool HaveInnerAction();

        IAction InnerAction();
    }
}
