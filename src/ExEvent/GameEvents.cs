/*
 * Game-wide events covering loading progress, character clicks and workbench clicks. The two click
 * events are raised through InternalCallAsync rather than InternalCall.
 */
using Characters;

namespace ExEvent
{
    public class GameEvents
    {
        public sealed class LoadingProgress : BaseEvent
        {
            public static void Call(float progress)
            {
                InternalCall(new LoadingProgress());
            }
        }

        public sealed class CharacterClicked : BaseEvent
        {
            /// <summary>
            /// The clicked character, set only by CallAsync because the setter is private.
            /// </summary>
            public BaseCharacter Character { get; private set; }

            public static void CallAsync(BaseCharacter character)
            {
                InternalCallAsync(new CharacterClicked { Character = character });
            }
        }

        /// <summary>
        /// WorkbenchClicked carries no fields, so handlers learn only that a workbench was clicked.
        /// </summary>
        public sealed class WorkbenchClicked : BaseEvent
        {
            public static void CallAsync(WorkbenchBehaviour workbench, ResourceItem resource, int index)
            {
                InternalCallAsync(new WorkbenchClicked());
            }
        }
    }
}
