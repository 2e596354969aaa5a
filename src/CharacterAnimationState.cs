/// <summary>
/// Animation a character plays now (a character starts idle)
/// </summary>
public enum CharacterAnimationState
{
    AnimationIdle,
    AnimationWalk,
    AnimationRun,
    AnimationEmotion
}
