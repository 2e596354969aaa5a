/*
 * Drives a hero character whose Spine animations come from a serialized list of per-hero animation
 * sets. SetHero picks the set whose Hero matches the given item, resets the skeleton, applies
 * either a visitor outfit or that hero's outfit, and installs a fresh warcamp hero action machine.
 * The animation switch overrides then draw names from the chosen set, and draw order changes also
 * move the shadow one layer below the body.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Spine;
using Spine.Unity;
using UnityEngine;

[RequireComponent(typeof(CharacterOutfitApplier))]
public class HeroBehaviour : Characters.BaseCharacter
{
    /// <summary>
    /// Searched in order by SetHero; the first entry whose Hero equals the requested item wins.
    /// </summary>
    [SerializeField] 
    List<HeroAnimationInfo> _animations;
    
    [SerializeField]
    private SpriteRenderer _shadow;

    public override string SwitchAnimationToEmotion()
    {
        // Plays a random emotion once, not looping, and returns its name for the caller to match.
        var animation = _animInfo.AnimationsEmotion[UnityEngine.Random.Range(0, _animInfo.AnimationsEmotion.Length)];
        Skeleton.state.SetAnimation(0, animation, false);
        AnimationState = CharacterAnimationState.AnimationEmotion;
        return animation;
    }

    public override bool IsUnique { get { return false; } }
    public override bool IsBuyer { get { return false; } }

    private HeroAnimationInfo _animInfo;

    public string ResourceId {
        // Returns null when no animation set is chosen or the set has no hero.
        get { return _animInfo == null || _animInfo.Hero == null ? null : _animInfo.Hero.ResourceId; }
    }

    public override void SwitchAnimationToIdle()
    {
        // Returns early so an idle loop already playing keeps going; entering idle picks a new
        // random idle animation.
        if (AnimationState == CharacterAnimationState.AnimationIdle)
            return;

        AnimationState = CharacterAnimationState.AnimationIdle;

        var animation = _animInfo.AnimationsIdle[UnityEngine.Random.Range(0, _animInfo.AnimationsIdle.Length)];
        Skeleton.state.SetAnimation(0, animation, true);
    }

    public override void SwitchAnimationToWalk()
    {
        if (AnimationState == CharacterAnimationState.AnimationWalk)
            return;

        AnimationState = CharacterAnimationState.AnimationWalk;
        Skeleton.state.SetAnimation(0, _animInfo.AnimationWalk, true);
    }

    public override void SwitchAnimationToRun()
    {
        if (AnimationState == CharacterAnimationState.AnimationRun)
            return;

        AnimationState = CharacterAnimationState.AnimationRun;
        Skeleton.state.SetAnimation(0, _animInfo.AnimationRun, true);
    }
    
    /// <summary>
    /// A null resource matches the first entry whose Hero is unset and gets the plain visitor
    /// outfit; each call replaces the action machine.
    /// </summary>
    public void SetHero([CanBeNull] HeroItem resource)
    {
        _animInfo = null;
        foreach (var anim in _animations)
        {
            if (anim.Hero == resource)
            {
                _animInfo = anim;
                break;
            }
        }

        // The skeleton is reset before the outfit is applied, so the new outfit starts from a
        // clean skeleton.
        ResetSpine();
        if (resource == null)
        {
            GetComponent<CharacterOutfitApplier>().SetupVisitor(Skeleton);
        }
        else
        {
            GetComponent<CharacterOutfitApplier>().SetupHeroOutfit(Skeleton, resource);
        }
        
        SetActionMachine(new Characters.ActionMachines.WarcampHeroActionMachine(this));
    }

    public override void SetDrawOrder(int order)
    {
        base.SetDrawOrder(order);
        // Keeps the shadow one layer under the body for any order.
        _shadow.sortingOrder = order - 1;
    }
    
    
    /// <summary>
    /// Serializable so each hero's animation names can be filled in on the _animations list.
    /// </summary>
    [Serializable]
    public class HeroAnimationInfo
    {
        public HeroItem Hero;
        public String AnimationWalk;
        public String AnimationRun;
        public String[] AnimationsIdle;
        public String[] AnimationsEmotion;
    }
}
