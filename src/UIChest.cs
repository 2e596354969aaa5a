/*
 * Drives the chest's Spine animation for the chest window. Start subscribes to the skeleton's
 * completion and event callbacks and hides it. Popup plays the show animation, which then loops
 * the idle one and calls OnShow. Tap plays the open animation the first time and the tap animation
 * afterwards, and any animation event named "Prize!" calls OnEmitItem. IsAnimating is set by Popup
 * and Tap and cleared when those animations complete.
 */
using System;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Event = Spine.Event;
using Debug = UnityEngine.Debug;

public class UIChest : MonoBehaviour
{
	private const string _chestEvent = "Prize!";

	[SerializeField] private AudioClip _appearChestClip;
	[SerializeField] private AudioClip _openChestClip;
	[SerializeField] private AudioClip _tapChestClip;
	[SerializeField] private SkeletonGraphic _chestSkeleton;
	[SerializeField] private Image _chestShine;
	[SerializeField] private string _showAnimationName;
	[SerializeField] private string _idleAnimationName;
	[SerializeField] private string _openAnimationName;
	[SerializeField] private string _tapAnimationName;

	public Action OnShow = () => { };
	public Action OnEmitItem = () => { };

	private bool _isChestOpened;
	private bool _animating;

	public bool IsAnimating => _animating;

	public void Start()
	{
		_animating = false;
		_isChestOpened = false;
		_chestSkeleton.AnimationState.Complete += OnAnimationComplete;
		_chestSkeleton.AnimationState.Event += OnEvent;
		_chestSkeleton.gameObject.SetActive(false);
		// The shine starts transparent and is faded in by Popup after a 0.3 s delay.
		_chestShine.DOFade(0f, 0f);
	}

	public void Popup()
	{
		_animating = true;
		_chestSkeleton.gameObject.SetActive(true);
		_chestSkeleton.AnimationState.SetAnimation(0, _showAnimationName, false);
		// Advances the skeleton by zero time so the show animation's pose is applied before the
		// next frame.
		_chestSkeleton.Update(0f);
		_chestShine.DOFade(1f, 0.3f).SetDelay(0.3f);

		if (_appearChestClip != null)
		{
			SharedAudio.Play(_appearChestClip);
		}
	}

	public void Tap()
	{
		// The first tap plays the open animation and sound, and later taps play the tap animation
		// and sound.
		string anim = _isChestOpened ? _tapAnimationName : _openAnimationName;
		
		if (_isChestOpened)
		{
			if (_tapChestClip != null)
			{
				SharedAudio.Play(_tapChestClip);
			}
		}
		else if (_openChestClip != null)
		{
			SharedAudio.Play(_openChestClip);
		}

		_chestSkeleton.AnimationState.SetAnimation(0, anim, false);
		_isChestOpened = true;
		_animating = true;
	}

	private void OnEvent(TrackEntry entry, Event e)
	{
		if (e.Data.Name == _chestEvent)
		{
			OnEmitItem?.Invoke();
		}
	}

	private void OnAnimationComplete(TrackEntry entry)
	{
		// Only the completion of the show, tap and open animations clears _animating; the show one
		// also starts the looping idle animation.
		if (entry.animation.name == _showAnimationName)
		{
			_chestSkeleton.AnimationState.SetAnimation(0, _idleAnimationName, true);
			_animating = false;
			OnShow?.Invoke();
		}
		else if (entry.animation.name == _tapAnimationName || entry.animation.name == _openAnimationName)
		{
			_animating = false;
		}
	}
}
