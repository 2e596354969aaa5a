/*
 * A pooled board piece that tracks its grid cell and animates its own falls, swaps, hints and
 * destruction. It reports what happens through delegate fields that the board assigns. Falling
 * runs only while the owner calls ManualUpdate each frame after FallTo has set a target. Swaps run
 * as a DOTween sequence, and on the second stage they commit the cell that SetCell stored while
 * the state was Swapping. Blow and NearBlow first strip any negative overlay and count it toward
 * the shared goals, and only then act on the gem itself. Destruction ends in DoDestroy, which
 * clears every delegate and returns the object to the pool, so Setup must run again before reuse.
 */
using DG.Tweening;
using MiriZa.Match3.Scriptable;
using System;
using System.Collections;
using UnityEngine;

namespace MiriZa.Match3
{
	[ExecuteInEditMode]
	public class Gem : MonoBehaviour
	{
		/// <summary>
		/// Normal is the only state in which ManualUpdate moves the gem and SetCell commits at
		/// once; Blowing also blocks falls, hints and repeated blows.
		/// </summary>
		[Serializable]
		public enum GemState
		{
			Normal,
			Swapping,
			Blowing,
		}

		public delegate void GemDelegate(Gem gem);
		public delegate void GemFallStartDelegate(Gem gem, IVector2 from);
		public delegate bool GemFallEndDelegate(Gem gem);
		public delegate void UpdateCellDelegate(Gem gem, int oldx, int oldy, int x, int y);
		public delegate void MagicUsedDelegate(Gem gem);

		/// <summary>
		/// Added to Speed each ManualUpdate and clamped to MAX_SPEED, so a fall starting at 10
		/// reaches the cap of 20 after half a second.
		/// </summary>
		public const float GRAVITY = 20.0f;
		public const float STARTING_SPEED = 10.0f;

		public const float MAX_SPEED = 20.0f;
		/// <summary>
		/// Also reused as the stack shrink time and as the amplitude and Y delay of the magic
		/// pulse.
		/// </summary>
		public const float START_FALLING_CALLBACK = 0.05f;
		/// <summary>
		/// Both the wait and the inflate time of a stack initiator, and the travel time of gems
		/// pulled into a stack.
		/// </summary>
		public const float STACK_INFLATE_DELAY = 0.15f;


		/// <summary>
		/// The master gem grows by 0.3 and comes back, the other shrinks by 0.3 and comes back,
		/// each half taking SwapDuration / 2.
		/// </summary>
		private static readonly Vector3 SwapScaleUp = new Vector3(0.3f, 0.3f, 0.3f);
		private static readonly Vector3 SwapScaleDown = new Vector3(-0.3f, -0.3f, -0.3f);

		private const float SwapDuration = 0.25f;
		private const float SwapScaleBy = 0.3f;

		// Events:
		public UpdateCellDelegate OnCellUpdated;

		/// <summary>
		/// The return value becomes isFalling: true keeps the gem falling toward whatever new
		/// target the handler set, false makes it land and bounce.
		/// </summary>
		public GemFallEndDelegate OnFalledIntoCellEnd;
		public GemDelegate OnDestroyEnd;
		public GemFallStartDelegate OnBeginFall;

		public GemDelegate OnGemFreedFromEffect;
		public MagicUsedDelegate OnMagicUsed;

		/// <summary>
		/// Given to a magic gem when it explodes, from a static counter that is pre-incremented
		/// from 1, so the first value is 2; Setup resets it to 0.
		/// </summary>
		public int MagicBlowIndex { get; set; }
		private static int _magicBlowIndexCounter = 1;

		/// <summary>
		/// While true, the first falling frame skips OnBeginFall; Setup sets it from isFalling, and
		/// ManualUpdate clears it on that frame.
		/// </summary>
		public bool JustSpawned = true;
        public GemItem Data { get; private set; }
        public NegativeEffectItem NegativeData { get; private set; }

        [SerializeField]
		private SpriteRenderer _sr;

		[SerializeField]
		private SpriteRenderer _negativeSr;

		#region Movement settings

		[Serializable]
		public class GemMovementSettings
		{
			/// <summary>
			/// The committed cell, -1 until first placed; FallTo treats x == -1 as "start at the
			/// target cell".
			/// </summary>
			public int x = -1;
			public int y = -1;

			/// <summary>
			/// Pending cell written by every SetCell and committed by StopSwap after a swap.
			/// </summary>
			public int xAfterSwap = -1;
			public int yAfterSwap = -1;

			public bool isFalling = false;
			public bool isMoving = false;

			/// <summary>
			/// Lets ManualUpdate run the fall-start step only once per FallTo.
			/// </summary>
			public bool isFallStartCallbackCalled = false;

			public float Speed;
			public Vector3 Direction;
			public Vector3 FallTo;

			public IVector2 fallFrom = new IVector2(-1, -1);
		}

        public int x
        {
            get { return _gemSettings.x; }
        }

        public int y
        {
            get { return _gemSettings.y; }
        }

        public bool IsFallingNow
        {
            // A fall counts only while Normal, because ManualUpdate does not move a swapping or
            // blowing gem.
            get { return _gemSettings.isFalling && _state == GemState.Normal; }
        }

        public bool IsMoving
        {
            get { return _gemSettings.isMoving; }
        }

        public bool IsMagic
        {
            get { return Data.MagicType != GemItemMagicType.None; }
        }

        public bool IsStable
        {
            get { return !_gemSettings.isFalling && !_gemSettings.isMoving && _state == GemState.Normal; }
        }

        public bool IsFallableNow
        {
            get { return _state != GemState.Blowing && (NegativeData == null || NegativeData.IsFallable); }
        }

        /// <summary>
        /// Unlike IsFallableNow, this ignores the state and asks only whether the overlay ever
        /// allows falling.
        /// </summary>
        public bool IsFallableSometimes
        {
            get { return NegativeData == null || NegativeData.IsFallable; }
        }

        public bool IsSwappable
        {
            get { return IsStable && Data.IsInteractable && (NegativeData == null || NegativeData.IsInteractable); }
        }

        public bool IsCombinable
        {
            get { return IsStable && Data.IsCombinable && (NegativeData == null || NegativeData.IsCombinable); }
        }

        public bool IsDestroybleByMagic
        {
            get { return IsStable && Data.IsDestroyableByMagic && (NegativeData == null || NegativeData.IsDestroyableByMagic); }
        }

        public bool IsDestroybleByNearBlow
        {
            // Unlike the other checks, an overlay can make this true even when the gem data does
            // not allow it.
            get { return IsStable && ( Data.IsDestroyableByNearBlow || (NegativeData != null && NegativeData.IsDestroyableByNearGem) ); }
        }

        // Tweens:
        private Sequence _hintSequence;

		private Tweener _bounceTween;

		/// <summary>
		/// GetSettings hands out this same instance, so changes the caller makes act on the gem
		/// directly.
		/// </summary>
		GemMovementSettings _gemSettings = new GemMovementSettings();

		private GemState _state;

		private Tweener _magicTweenX;

		private Tweener _magicTweenY;

		private Sequence _swapSequence;

		#endregion

		public bool IsBlowing()
		{
			return _state == GemState.Blowing;
		}

		#region Public methods

		/// <summary>
		/// Last positive index passed to NearBlow, used to ignore repeated hits carrying the same
		/// index.
		/// </summary>
		private int _nearBlowedWithIndex;

		/// <summary>
		/// Prepares a pooled gem for reuse: kills tweens, clears the overlay and magic pulse, and
		/// resets the settings so x and y return to -1. It then pops the sprite in from 0.1 scale
		/// over 0.12 s and starts the magic pulse when done.
		/// </summary>
		public void Setup(GemItem gemItem, bool isFalling)
		{
			StopAllAndResetTransform();

			SetNegative(null);
			DestroyStaticEffect();

			Data = gemItem;
			_state = GemState.Normal;
			_gemSettings = new GemMovementSettings();
			_sr.transform.localScale = Vector3.one * 0.1f;
			_sr.transform.localPosition = Vector3.zero;
			_sr.transform.DOScale(1f, 0.12f).OnComplete(PlayMagicLoopTween);

			JustSpawned = isFalling;
			_sr.sortingOrder = gemItem.SpriteSortingOrder;
			_sr.sprite = Data.Sprite;
			MagicBlowIndex = 0;
			_nearBlowedWithIndex = 0;
		}

		/// <summary>
		/// Places the gem directly, with no tweens and no reset of state or of settings other than
		/// x and y.
		/// </summary>
		public void SetupEditor(GemItem gemItem, int x, int y)
		{
			SetNegative(null);
			DestroyStaticEffect();

			Data = gemItem;
			_sr.sortingOrder = gemItem.SpriteSortingOrder;
			_sr.sprite = Data.Sprite;
			_gemSettings.x = x;
			_gemSettings.y = y;
		}

		/// <summary>
		/// The magic pulse is killed first and restarted only if the new type is magic. With
		/// animation, the sprite is swapped midway through PlayTypeChangeTween instead of at once.
		/// </summary>
		public void SetType(GemItem gemItem, bool animated = false)
		{
			DestroyStaticEffect();

			Data = gemItem;
			if (!animated)
			{
				_sr.sprite = Data.Sprite;
				_sr.sortingOrder = gemItem.SpriteSortingOrder;
				PlayMagicLoopTween();
			}
			else
			{
				PlayTypeChangeTween();
			}

		}

		public void SetNegative(NegativeEffectItem negativeData)
		{
			NegativeData = negativeData;

			if (negativeData != null)
			{
				_negativeSr.gameObject.SetActive(true);
				_negativeSr.sprite = negativeData.Sprite;
			}
			else
			{
				_negativeSr.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The pending cell is always stored; while swapping or blowing, the committed x and y and
		/// OnCellUpdated wait for StopSwap.
		/// </summary>
		public void SetCell(int newX, int newY)
		{
			_gemSettings.xAfterSwap = newX;
			_gemSettings.yAfterSwap = newY;
			if (_state == GemState.Normal)
			{
				int oldx = _gemSettings.x;
				int oldy = _gemSettings.y;
				_gemSettings.x = newX;
				_gemSettings.y = newY;
				OnCellUpdated(this, oldx, oldy, newX, newY);
			}
		}

		/// <summary>
		/// Covers all eight neighbours, diagonals included: a gem at (3,4) is near (2,5) but not
		/// (5,4).
		/// </summary>
		public bool IsNear(Gem gem)
		{
			if (gem == null || gem == this)
				return false;

			if (gem.x >= x - 1 && gem.x <= x + 1 && gem.y >= y - 1 && gem.y <= y + 1)
				return true;

			return false;
		}

		/// <summary>
		/// The direction is straight down, plus x of ±1 when the column changes, so moving from
		/// column 2 to 3 gives (1,-1,0). fallFrom is captured before SetCell overwrites x and y.
		/// The landing bounce is killed with completion so its sprite offset does not carry into
		/// the new fall.
		/// </summary>
		public void FallTo(Cell cell)
		{
			if (IsFallableNow == false)
				return; 

            if (_gemSettings.x == -1)
			{
				_gemSettings.x = cell.x;
				_gemSettings.y = cell.y;
			}

			if (_bounceTween != null)
				_bounceTween.Kill(true);

			_gemSettings.Direction = new Vector3(0, -1, 0);

			if (cell.x != x)
			{
				_gemSettings.Direction.x = 1.0f * Mathf.Sign(cell.x - x);
			}

			_gemSettings.isFalling = true;
			_gemSettings.Speed = STARTING_SPEED;
			_gemSettings.isFallStartCallbackCalled = false;
			_gemSettings.fallFrom = new IVector2(x, y);

			SetCell(cell.x, cell.y);

			_gemSettings.FallTo = cell.transform.localPosition;
		}

		/// <summary>
		/// A running swap is completed first so its SwapEnd still runs. The master is raised two
		/// sorting orders so it draws above its partner, and SwapEnd restores the order. The
		/// duration is returned so the caller can wait for it.
		/// </summary>
		public float SwapTo(bool isMaster, Vector3 pos, bool secondStageOfSwap = false)
		{
			if (_swapSequence != null)
				_swapSequence.Complete();

			_isSecondStageOfSwap = secondStageOfSwap;

			_gemSettings.isMoving = true;

			if (isMaster)
			{
				_sr.sortingOrder += 2;
			}

			_swapSequence = DOTween.Sequence();
			_swapSequence.Append(
				_sr.transform.DOBlendableScaleBy(isMaster ? SwapScaleUp : SwapScaleDown, SwapDuration / 2.0f).SetEase(Ease.InOutSine));

			_swapSequence.Append(
				_sr.transform.DOBlendableScaleBy(isMaster ? SwapScaleDown : SwapScaleUp, SwapDuration / 2.0f).SetEase(Ease.InOutSine));

			_swapSequence.Insert(0.0f,
				transform.DOLocalMove(pos, SwapDuration).SetEase(Ease.InOutSine)).OnComplete(SwapEnd);

			return SwapDuration;
		}

		/// <summary>
		/// An index of 0 or less is never deduplicated. Without an overlay, a gem with NextGem is
		/// downgraded in place, with explosion, sound and new sprite, instead of blown. With an
		/// overlay, one layer is removed and counted.
		/// </summary>
		public void NearBlow(int index)
		{
			if (index > 0)
			{
				if (index == _nearBlowedWithIndex)
					return;
				_nearBlowedWithIndex = index;
			}

			if (NegativeData == null)
			{
				if (Data.IsDestroyableByNearBlow)
				{
					if (Data.NextGem == null)
					{
						Blow(null);
					}
					else
					{
						Data.SpawnExplosionPrefab(this);
						Match3SharedAudio.PlaySound(Data.ExplosionSound);
						Data = Data.NextGem;
						_sr.sprite = Data.Sprite;
					}
				}
			}
			else
			{
				if (NegativeData.IsDestroyableByNearGem)
				{
					var effect = NegativeData.SpawnExplosionPrefab(this);
					IBoard.Instance.Goals.DoCountNegative(NegativeData, 1);
					SetNegative(NegativeData.NextEffect);

					// NegativeData now holds the next layer, so null means the last layer is gone;
					// the gem is freed when the effect finishes.
					if (NegativeData == null && effect != null)
					{
						effect.OnFinish = FreeFromNegative;
					}
				}
			}

        }

        /// <summary>
        /// An overlay absorbs the blow and the method returns false. With an overlay, a gem marked
        /// IsDestroyableAtBottomLine also resists unless forced. A null or magic initiator gives a
        /// plain blow, the initiator itself inflates, and any other gem is pulled toward the
        /// initiator.
        /// </summary>
        public bool Blow(Gem stackInitiator, bool forced = false)
        {
            if (NegativeData != null)
			{
				if (NegativeData.IsCombinable == false)
					return false;

				if (Data.IsDestroyableAtBottomLine && forced == false)
				{
					return false;
				}

				var effect = NegativeData.SpawnExplosionPrefab(this);
                IBoard.Instance.Goals.DoCountNegative(NegativeData, 1);
                SetNegative(NegativeData.NextEffect);

				if(NegativeData == null && effect != null)
				{
					effect.OnFinish = FreeFromNegative;
				}
				return false;
			}


			if (_state == GemState.Blowing)
				return false;

			_state = GemState.Blowing;

			Match3SharedAudio.PlaySound(Data.ExplosionSound);

            StopAllAndResetTransform();

			if (stackInitiator == null || stackInitiator.IsMagic)//stop stack
			{
				PlayBlowTween(false);
			}
			else if (stackInitiator == this)
			{
				PlayBlowTween(true);
			}
			else
			{
				PlayStackTween(stackInitiator);
			}

			// Reached only with no overlay, so this returns true.
			return NegativeData == null;

		}

		/// <summary>
		/// The first part scales to 1.3 while rotating to 30 and then to -30, ending at t = 0.6 s.
		/// Rotation back to 0 and scale back to 1 both start at t, for 0.8 s in all.
		/// </summary>
		public void PlayHintTween()
		{
			if (_state == GemState.Normal && Data.MagicType == GemItemMagicType.None && !Data.IsDestroyableAtBottomLine)
			{
				StopAllAndResetTransform();

				if (_hintSequence != null)
					_hintSequence.Kill();

				_hintSequence = DOTween.Sequence()
					.Append(transform.DOScale(1.3f, 0.2f))
					.Insert(0.0f, transform.DOLocalRotate(new Vector3(0f, 0f, 30f), 0.2f).SetEase(Ease.InBack))
					.Insert(0.2f, transform.DOLocalRotate(new Vector3(0, 0, -30f), 0.4f).SetEase(Ease.InBack));

				float t = _hintSequence.Duration(true);
				_hintSequence
					.Append(transform.DOLocalRotate(Vector3.zero, 0.2f).SetEase(Ease.InBack))
					.Insert(t, transform.DOScale(1f, 0.2f))
					.OnComplete(delegate ()
					{
						_hintSequence = null;
					});

			}
		}

		/// <summary>
		/// Stopping coroutines drops a pending fall-start callback; only the sprite transform is
		/// reset, not the root.
		/// </summary>
		public void StopAllAndResetTransform()
		{
			StopAllCoroutines();

			if (_hintSequence != null)
			{
				_hintSequence.Kill();
				_hintSequence = null;
			}
			_sr.transform.DOKill();
			_sr.transform.localScale = Vector3.one;
			_sr.transform.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Example: at speed 20, a diagonal fall (coefficient 0.65) moves 13 units per second.
		/// Landing is judged on y alone.
		/// </summary>
		public void ManualUpdate(float t, float dt)
		{
			if (_gemSettings.isFalling == false || _state != GemState.Normal)
				return;

			// The fall-start step runs once per fall, and only gems not freshly spawned report
			// OnBeginFall.
			if (_gemSettings.isFallStartCallbackCalled == false)
			{
				_gemSettings.isFallStartCallbackCalled = true;
				if (JustSpawned == false)
					StartCoroutine(FallCallback());
				JustSpawned = false;
			}

			_gemSettings.Speed = Mathf.Clamp(_gemSettings.Speed + GRAVITY * dt, 0.0f, MAX_SPEED);

			// Care about coefficient




			var diagonalFalling = Mathf.Abs(_gemSettings.Direction.x) > 0.01f;
			var fallingSpeedCoefficient = 1.0f;
			if (diagonalFalling)
				fallingSpeedCoefficient = 0.65f;
			// End of coefficient care

			float realSpeed = _gemSettings.Speed * fallingSpeedCoefficient;

			Vector3 pos = transform.localPosition;
			pos += _gemSettings.Direction * realSpeed * dt;

			if (pos.y <= _gemSettings.FallTo.y)
			{
				_gemSettings.isFalling = false;

				float lastSpeed = _gemSettings.Speed;
				var lastDirection = _gemSettings.Direction;
				var fallTo = _gemSettings.FallTo;

				if (OnFalledIntoCellEnd != null)
					_gemSettings.isFalling = OnFalledIntoCellEnd(this);

				if (_gemSettings.isFalling)
				{
					// A new direction snaps the gem to the reached cell so the next leg starts
					// from its centre. A straight continuation keeps the overshoot and restores
					// lastSpeed, keeping momentum that FallTo would reset to 10.
					if (lastDirection != _gemSettings.Direction)
					{
						pos = fallTo;
					}
					else
					{
						if (!diagonalFalling)
							_gemSettings.Speed = lastSpeed;
					}

				}
				else
				{
					// Landing snaps to the cell, then nudges the sprite 0.1 along the fall
					// direction and back over 0.2 s.
					pos = fallTo;
					_bounceTween = _sr.transform.DOBlendableLocalMoveBy(lastDirection * 0.1f, 0.1f).SetEase(Ease.OutSine).SetLoops(2, LoopType.Yoyo);
				}

			}
			transform.localPosition = pos;
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Fires OnDestroyEnd at most once, because it clears it; blow sequences call it at 70% of
		/// their length, so the later call from DoDestroy does nothing.
		/// </summary>
		private void DestroyCallback()
		{
			if (OnDestroyEnd != null)
			{
				OnDestroyEnd(this);
				OnDestroyEnd = null;
			}
		}

		/// <summary>
		/// Delegates are cleared so a pooled gem never calls a previous owner's handlers.
		/// </summary>
		public void DoDestroy()
		{
			DestroyCallback();

			DestroyStaticEffect();

			OnDestroyEnd = null;
			OnBeginFall = null;
			OnFalledIntoCellEnd = null;
			OnCellUpdated = null;
			OnGemFreedFromEffect = null;
			OnMagicUsed = null;
			SetNegative(null);

			Match3Pooler.Return(gameObject);
		}

		public GemMovementSettings GetSettings()
		{
			return _gemSettings;
		}

		public void SetSettings(GemMovementSettings s)
		{
			_gemSettings = s;
		}

		public void StartSwap()
		{
			_state = GemState.Swapping;
		}

		/// <summary>
		/// Commits the pending cell and raises OnCellUpdated only if the cell actually changed.
		/// </summary>
		public void StopSwap()
		{
			_state = GemState.Normal;
			if (x != _gemSettings.xAfterSwap || y != _gemSettings.yAfterSwap)
			{
				int oldx = x;
				int oldy = y;

				_gemSettings.x = _gemSettings.xAfterSwap;
				_gemSettings.y = _gemSettings.yAfterSwap;
				OnCellUpdated(this, oldx, oldy, x, y);
			}
		}

		/// <summary>
		/// A non-initiator waits a random 0–0.1 s and inflates over 0.1 s. The initiator waits 0.15
		/// s and inflates over 0.15 s, exploding at 0.3 s, after stacked gems have arrived by at
		/// most 0.25 s. The initiator sequence lasts 0.71 s, so OnDestroyEnd fires near 0.5 s.
		/// </summary>
		private void PlayBlowTween(bool isStackInitiator)
		{
			DestroyStaticEffect();
			_sr.sortingOrder += 2;
			float duration = isStackInitiator ? STACK_INFLATE_DELAY : 0.10f;
			Sequence s = DOTween.Sequence();

            if (isStackInitiator == false)
				s.AppendInterval(UnityEngine.Random.Range(0f, 0.1f));
			else
				s.AppendInterval(STACK_INFLATE_DELAY);


			s.Append(_sr.transform.DOScale(1.2f, duration).SetEase(Ease.InSine));
			s.AppendCallback(delegate
			{
				Data.SpawnExplosionPrefab(this);
				if (IsMagic)
                {
                    MagicBlowIndex = ++_magicBlowIndexCounter;
                    OnMagicUsed(this);
                }
            });
            s.Append(_sr.transform.DOScale(0f, 0.01f));
			s.AppendInterval(0.4f);
			s.AppendCallback(DoDestroy);
			s.InsertCallback(s.Duration(true) * 0.7f, DestroyCallback);
		}

		/// <summary>
		/// Moves the root to the initiator's world position over 0.15 s, shrinks in 0.05 s, then
		/// waits 0.1 s before DoDestroy.
		/// </summary>
		private void PlayStackTween(Gem initiatorGem)
		{
			DestroyStaticEffect();
			_sr.sortingOrder += 1;
			Data.SpawnStackPrefab(this);

			Sequence s = DOTween.Sequence();
            s.AppendInterval(UnityEngine.Random.Range(0f, 0.1f));
            s.Append(transform.DOMove(initiatorGem.transform.position, STACK_INFLATE_DELAY).SetEase(Ease.InBack));
			s.Append(_sr.transform.DOScale(0f, START_FALLING_CALLBACK));
			s.AppendInterval(0.1f);

			s.AppendCallback(DoDestroy);
			s.InsertCallback(s.Duration(true) * 0.7f, DestroyCallback);
		}

		/// <summary>
		/// The sprite is swapped at the 1.4 peak, 0.3 s in, hiding the change; the magic pulse
		/// starts at the end.
		/// </summary>
		private void PlayTypeChangeTween()
		{
			_sr.sortingOrder = Data.SpriteSortingOrder;

			Sequence sequence = DOTween.Sequence()
				.AppendInterval(STACK_INFLATE_DELAY)
				.Append(_sr.transform.DOScale(1.4f, STACK_INFLATE_DELAY).SetEase(Ease.InSine))
				.AppendCallback(() => _sr.sprite = Data.Sprite)
				.Append(_sr.transform.DOScale(1.0f, 0.1f).SetEase(Ease.InBack))
				.OnComplete(PlayMagicLoopTween);
		}

		/// <summary>
		/// The guard stops loops from stacking. Two endless yoyo tweens each add 0.05 to one scale
		/// axis per 0.5 s, with Y lagging by 0.05 s to give a wobble.
		/// </summary>
		private void PlayMagicLoopTween()
		{
			if (_magicTweenX != null || !IsMagic)
				return;

			_sr.transform.localScale = Vector3.one;
			_magicTweenX = _sr.transform.DOBlendableScaleBy(new Vector3(START_FALLING_CALLBACK, 0, 0), 0.5f).SetEase(Ease.InOutSine)
				.SetLoops(-1, LoopType.Yoyo);

			_magicTweenY = _sr.transform.DOBlendableScaleBy(new Vector3(0, START_FALLING_CALLBACK, 0), 0.5f).SetDelay(START_FALLING_CALLBACK).SetEase(Ease.InOutSine)
				.SetLoops(-1, LoopType.Yoyo);
		}

		/// <summary>
		/// Blendable moves let this nudge overlap other sprite movement: out by direction over 0.1
		/// s, back over 0.2 s.
		/// </summary>
		public void PlayMagicSwing(Vector2 direction, float delay)
		{
			Sequence s = DOTween.Sequence();
			s.AppendInterval(delay);
			s.Append(_sr.transform.DOBlendableLocalMoveBy(direction, 0.1f).SetEase(Ease.OutQuad));
			s.Append(_sr.transform.DOBlendableLocalMoveBy(-direction, 0.2f).SetEase(Ease.InSine));
		}

		private void SwapEnd()
		{
			_swapSequence = null;
			_sr.sortingOrder = Data.SpriteSortingOrder;
			_gemSettings.isMoving = false;
			if (_isSecondStageOfSwap)
			{
				StopSwap();
				_isSecondStageOfSwap = false;
			}
		}

		/// <summary>
		/// StartCoroutine runs this body at once up to yield break, so OnBeginFall fires within the
		/// same ManualUpdate call.
		/// </summary>
		IEnumerator FallCallback()
		{
			if (OnBeginFall != null)
			{
				OnBeginFall(this, _gemSettings.fallFrom);
			}

			yield break;
		}

		private void OnValidate()
		{

		}

		/// <summary>
		/// Hooked to the overlay effect's OnFinish once the last layer is removed.
		/// </summary>
		private void FreeFromNegative()
		{
			_state = GemState.Normal;
			NegativeData = null;
			_negativeSr.gameObject.SetActive(false);

			if (OnGemFreedFromEffect != null)
				OnGemFreedFromEffect.Invoke(this);
		}

		private void DestroyStaticEffect()
		{
			// _magicTweenX marks whether both pulse tweens exist.
			if (_magicTweenX == null)
				return;
			_magicTweenX.Kill();
			_magicTweenY.Kill();
			_magicTweenX = null;
			_magicTweenY = null;
		}

		#endregion

		public override string ToString()
		{
			return string.Format("[Gem] " + x + ":" + y);
		}

		/// <summary>
		/// Set by SwapTo; only a second-stage swap commits the cell in SwapEnd.
		/// </summary>
		private bool _isSecondStageOfSwap = false;
    }
}
