/*
 * HUD panel that shows gold, crystals, palace level, an experience bar and a mood bar. It also
 * shows side panels that slide in for a few seconds when the free-worker or stored-item counts
 * change. Awake subscribes it to Wallet and Palace streams, and window open and close events
 * switch Animator layout bools. Visualise events spawn pooled particles that fly from where a gain
 * happened to the matching HUD element. Side panels share vertical slots, searched from 0 to 9 and
 * tracked in two dictionaries keyed by slot index. ExpGained and CurrencyGained hold the data of
 * such a gain.
 */
using DG.Tweening;
using ExEvent;
using static ExEvent.ValuablesEvents;
using static ExEvent.WindowsEvents;
using LastHero.Network.Data;
using TMPro;
using UI.Valuables;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utility.Extensions;


namespace UI.Valuables
{
    public class ValuablesPanel : EventBehaviour
    {
        /// <summary>
        /// Hidden side panels sit this far left of their shown x of 0; ResetPanels parks them there
        /// and TriggerPanel slides them in and back out.
        /// </summary>
        private const float PanelAnimationXOffset = 120.0f;


        public bool IsVertical;
        public bool IsShort;
        public bool IsMiddle;
        [SerializeField] private TextMeshProUGUI _goldText;
        [SerializeField] private TextMeshProUGUI _crystalText;
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private Image _levelProgress;
        [SerializeField] private Image _moodProgress;
        [SerializeField] private GameObject _particlePrefab;
        [SerializeField] private TextMeshProUGUI _leftWorkersText;
        [SerializeField] private RectTransform _leftWorkersPanel;
        [SerializeField] private TextMeshProUGUI _leftStorageText;
        [SerializeField] private Image _leftStorageProgress;
        [SerializeField] private RectTransform _leftStoragePanel;
        [SerializeField] private TextMeshProUGUI _leftGoldText;
        [SerializeField] private RectTransform _leftGoldPanel;
        [SerializeField] private TextMeshProUGUI _leftCryText;
        [SerializeField] private RectTransform _leftCryPanel;
        [SerializeField] private Image _leftMoodProgress;
        [SerializeField] private RectTransform _leftMoodPanel;
        private Animator anim;
        private Camera _uiCamera;
        private Camera _worldCamera;
        /// <summary>
        /// Maps a slot index to the panel shown in it; _activePanelsSequences holds that panel's
        /// running sequence, and both entries are added and removed together.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, RectTransform> _activePanels = new System.Collections.Generic.Dictionary<int, RectTransform>();
        private readonly System.Collections.Generic.Dictionary<int, Sequence> _activePanelsSequences = new System.Collections.Generic.Dictionary<int, Sequence>();
        private RectTransform _rt;
        /// <summary>
        /// Disposed in OnDestroy, which ends the Wallet and Palace text subscriptions together with
        /// the panel.
        /// </summary>
        private UniRx.CompositeDisposable _disposeAtDestroy = new UniRx.CompositeDisposable();
        /// <summary>
        /// _lastExp and _lastMood hold the values currently shown by the bars; the tween setters
        /// update them, and each new tween starts from them.
        /// </summary>
        private long _lastExp;
        private Tweener _expTweener;
        private float _lastMood;
        private Tweener _moodTweener;

        protected override void Awake()
        {
            base.Awake();
            anim = GetComponent<Animator>();
            _rt = GetComponent<RectTransform>();

            // The cameras are found by tag; if either one is missing, every visualise handler logs
            // an error and returns.
            GameObject ui = GameObject.FindGameObjectWithTag("UICamera");
            if (ui) _uiCamera = ui.GetComponent<Camera>();

            GameObject world = GameObject.FindGameObjectWithTag("WorldCamera");
            if (world) _worldCamera = world.GetComponent<Camera>();

            Wallet.GoldUpdateStreamSmoothed.SubscribeToText(_goldText).AddTo(_disposeAtDestroy);
            Wallet.CrystalUpdateStreamSmoothed.SubscribeToText(_crystalText).AddTo(_disposeAtDestroy);

            // PalaceUpdated drives the experience and mood bars on each palace data change.
            Palace.Data.AddListener(this, PalaceUpdated);

            Palace.LevelStream.SubscribeToText(_levelText).AddTo(_disposeAtDestroy);

            // The free-workers panel is updated only in the palace scene and only when its text is
            // assigned.
            if (_leftWorkersText != null && GameManager.CurrentState == GameState.PalaceScene)
            {
                WorkbenchesStorage.FreeWorkersCount.AddListener(this, OnFreeWorkersCountChanged, false);
            }

            if (_leftStoragePanel != null)
            {
                Wallet.ItemsCount.AddListener(this, OnItemCountChanged, false);
            }

            // Parks every side panel off screen before anything can trigger one.
            ResetPanels();
        }

        private void OnFreeWorkersCountChanged(int newCount)
        {
            // For example, 2 free workers out of 5 shows "2/5".
            string text = $"{newCount}/{Palace.WorkersCount.Value}";
            TriggerPanel(_leftWorkersPanel);
            _leftWorkersText.SetText(text);
        }

        private void OnItemCountChanged(int newCount)
        {
            int maxStorage = Palace.GetPalace().storage;
            // The float cast prevents integer division; for example, 30 items with a storage of
            // 120 gives a fill of 0.25 and the text "30 / 120".
            _leftStorageProgress.fillAmount = (float) newCount / maxStorage;
            _leftStorageText.text = newCount + " / " + maxStorage;

            TriggerPanel(_leftStoragePanel);
        }


        private void Start()
        {
            RefreshAnimation();

            // The visualise handlers spawn particles from this pool by the prefab's instance ID.
            RuntimePooler.RegisterRuntimePool(_particlePrefab.gameObject, 20, 20, false);
        }

        private void RefreshAnimation()
        {
            anim.SetBool("Short", IsShort);
            anim.SetBool("Middle", IsMiddle);
            anim.SetBool("Vertical", IsVertical);
        }

        [ExEventHandler(typeof(WindowIsOpening))]
        private void OnWindowOpening(WindowIsOpening e)
        {
            // Only these three window types change the layout flags; for any other type the
            // Animator is refreshed with unchanged values.
            switch (e.Type)
            {
                case WindowType.TrainingCamp:
                    IsVertical = true;
                    break;
                case WindowType.WorkbenchWindow:
                    IsShort = true;
                    break;
                case WindowType.MapMainWindow:
                    IsMiddle = true;
                    break;
            }

            RefreshAnimation();
        }

        [ExEventHandler(typeof(WindowIsClosed))]
        private void OnWindowClosed(WindowIsClosed e)
        {
            // Each flag follows its own window type, so closing one window leaves the flags set by
            // other open windows in place.
            switch (e.Type)
            {
                case WindowType.TrainingCamp:
                    IsVertical = false;
                    break;
                case WindowType.WorkbenchWindow:
                    IsShort = false;
                    break;
                case WindowType.MapMainWindow:
                    IsMiddle = false;
                    break;
            }

            RefreshAnimation();
        }

        [ExEventHandler(typeof(VisExp))]
        private void OnExpVisualize(VisExp e)
        {
            if (_uiCamera == null || _worldCamera == null)
            {
                Debug.LogError("UICamera tagged object not found");
                return;
            }

            SharedAudio.Exp();
            // Mathf.Lerp clamps its factor, so a gain of 80% of the experience to the next level
            // already yields the maximum. For example, a gain of 400 with 1000 to go gives a
            // factor of 0.5 and a count of 5.5; the loop runs for i from 0 to 5, spawning 6
            // particles.
            float ExpToTheNextLevel = Palace.GetPalace().expToTheNextLevel * 0.8f;
            float amountAsShortVis = Mathf.Lerp(1f, 10f, e.Gained.Amount / ExpToTheNextLevel);

            for (int i = 0; i < amountAsShortVis; i++)
            {
                Camera cam = e.Gained.CameraType == SourceCamtype.World ? _worldCamera : _uiCamera;

                // The start point is seen through the camera the gain came from, while the end
                // point is the level bar; both are converted into this panel's canvas space with
                // the UI camera.
                Vector2 startPos = _rt.WorldToCanvas(e.Gained.WorldPoint, _uiCamera, cam);
                Vector2 endPos = _rt.WorldToCanvas(_levelProgress.transform.position, _uiCamera, _uiCamera);

                ValuableParticle particle =
                    RuntimePooler.Spawn(_particlePrefab.GetInstanceID(), transform).GetComponent<ValuableParticle>();

                // A 0.07 s stagger per particle makes the particles arrive as a stream rather than
                // all at once.
                float timeOffset = 0.07f * i;

                particle.Setup(startPos, endPos, timeOffset).SetType(ValuableParticleType.Exp, null);
            }
        }

        [ExEventHandler(typeof(VisCurrency))]
        private void OnCurrencyVisualize(VisCurrency e)
        {
            if (_uiCamera == null || _worldCamera == null)
            {
                Debug.LogError("UICamera tagged object not found");
                return;
            }

            SharedAudio.Gold();
            bool isGold = e.Gained.Currency.name == Currency.GOLD;
            // Gold scales against 1000 and other currencies against 100, and the count is
            // truncated. For example, 500 gold or 50 crystals gives Lerp(1, 20, 0.5) = 10.5, so 10
            // particles; 1000 gold or more gives the cap of 20.
            int amountAsShortVis = (int) Mathf.Lerp(1f, 20f, e.Gained.Currency.amount / (isGold ? 1000f : 100f));

            for (int i = 0; i < amountAsShortVis; i++)
            {
                Camera cam = e.Gained.CameraType == SourceCamtype.World ? _worldCamera : _uiCamera;

                Vector2 startPos = _rt.WorldToCanvas(e.Gained.WorldPoint, _uiCamera, cam);
                Vector2 endPos = _rt.WorldToCanvas((isGold ? _goldText.transform : _crystalText.transform).position,
                    _uiCamera, _uiCamera);

                ValuableParticle particle =
                    RuntimePooler.Spawn(_particlePrefab.GetInstanceID(), transform).GetComponent<ValuableParticle>();

                float timeOffset = 0.07f * i;

                particle.Setup(startPos, endPos, timeOffset).SetType(isGold ? ValuableParticleType.Gold : ValuableParticleType.Cry, null);
            }
        }

        [ExEventHandler(typeof(VisRes))]
        private void OnResVisualize(VisRes e)
        {
            if (_uiCamera == null || _worldCamera == null)
            {
                Debug.LogError("UICamera tagged object not found");
                return;
            }

            SharedAudio.Resource();

            // One particle is spawned per resource, each carrying that resource's icon and
            // staggered by 0.15 s.
            for (int i = 0; i < e.Resources.Count; i++)
            {
                Camera cam = e.CameraType == SourceCamtype.World ? _worldCamera : _uiCamera;

                Vector2 startPos = _rt.WorldToCanvas(e.WorldPoint, _uiCamera, cam);
                var localRect = GetComponent<RectTransform>().rect;
                // For example, a width of 800 gives an x of -375, which is 25 units inside the
                // left edge when the pivot is centred; the y is taken from the storage panel, so
                // that panel must be assigned.
                float localXCoord = -((localRect.width / 2.0f) - 25.0f);
                Vector2 endPos = new Vector2(localXCoord, _leftStoragePanel.localPosition.y);

                ValuableParticle particle =
                    RuntimePooler.Spawn(_particlePrefab.GetInstanceID(), transform).GetComponent<ValuableParticle>();

                float timeOffset = 0.15f * i;

                particle.Setup(startPos, endPos, timeOffset)
                    .SetType(ValuableParticleType.Resource, e.Resources[i].Icon);
            }
        }


        private void ResetPanels()
        {
            // The storage panel is optional; the workers, gold, crystal and mood panels must be
            // assigned.
            Vector2 offsetPosition = new Vector2(-PanelAnimationXOffset, 0);

            _leftWorkersPanel.anchoredPosition = offsetPosition;
            if (_leftStoragePanel != null)
            {
                _leftStoragePanel.anchoredPosition = offsetPosition;
            }
            _leftGoldPanel.anchoredPosition = offsetPosition;
            _leftCryPanel.anchoredPosition = offsetPosition;
            _leftMoodPanel.anchoredPosition = offsetPosition;

            // Runs from Awake, when no panel is showing, so the first triggered panel takes slot
            // 0.
            _activePanels.Clear();
        }

        private void TriggerPanel(RectTransform panelRT)
        {
            // A panel that is already showing keeps its slot. Its running sequence is killed
            // without completing, so the old OnComplete cannot remove the slot the new sequence is
            // about to use.
            int slot = -1;
            foreach (var keyValuePair in _activePanels)
            {
                if (panelRT == keyValuePair.Value)
                {
                    slot = keyValuePair.Key;
                    _activePanelsSequences[slot].Kill(false);
                    break;
                }
            }

            if (slot == -1)
            {
                // Otherwise the panel takes the lowest free slot from 0 to 9.
                for (int i = 0; i < 10; i++)
                {
                    if (!_activePanels.ContainsKey(i))
                    {
                        slot = i;
                        break;
                    }
                }

            }

            // Each slot is 40 units lower than the one before: slot 0 sits at y -70, slot 1 at
            // -110 and slot 2 at -150.
            float yOffset = -(70 + slot * 40);
            panelRT.anchoredPosition = new Vector2(panelRT.anchoredPosition.x, yOffset);
            
            const float enterTime = 0.3f;
            const float leftTime = 0.5f;
            const float holdTime = 3.0f;

            // The panel slides in over 0.3 s, holds for 3 s and slides out over 0.5 s, freeing its
            // slot after 3.8 s. A retrigger starts from the panel's current x and gives it a fresh
            // hold.
            Sequence sequence = DOTween.Sequence();
            sequence
                .Append(panelRT.DOAnchorPosX(0.0f, enterTime))
                .AppendInterval(holdTime)
                .Append(panelRT.DOAnchorPosX(-PanelAnimationXOffset, leftTime))
                .OnComplete(() =>
                {
                    // The closure captures this call's slot, so only that slot is freed.
                    _activePanels.Remove(slot);
                    _activePanelsSequences.Remove(slot);
                });

            // Assigning through the indexer overwrites the entries of a reused slot.
            _activePanels[slot] = panelRT;
            _activePanelsSequences[slot] = sequence;
        }

        private void PalaceUpdated(PalaceData palace)
        {
            UpdateExp(palace.exp, palace.expToTheNextLevel);
            UpdateMood(palace.mood);
        }

        private void UpdateExp(long newExp, long ExpToTheNextLevel)
        {
            long deltaExp = newExp - _lastExp;
            // A drop in experience, for example from 900 to 100, makes the bar restart from 0 and
            // fill up to the new value. The negative factor clamps the duration to 0.5 s.
            if (deltaExp < 0)
            {
                _lastExp = 0;
            }

            // The duration grows with the gain relative to the level size; for example, a gain of
            // 500 out of 1000 takes 1.25 s, and a full level or more takes 2 s.
            float time = Mathf.Lerp(0.5f, 2f, (float) deltaExp / ExpToTheNextLevel);
            // Completing the previous tween snaps _lastExp to that tween's target, so the new
            // tween starts from the last requested value.
            _expTweener?.Complete();
            _expTweener = DOTween.To(() => _lastExp, exp =>
                {
                    // For example, 250 out of 1000 experience gives a fill of 0.25.
                    _levelProgress.fillAmount = (float) exp / ExpToTheNextLevel;
                    _lastExp = exp;
                }, newExp, time)
                .OnComplete(() => _expTweener = null);

        }

        private void UpdateMood(float newMood)
        {
            // Mood goes straight into fillAmount, so it is read as a 0 to 1 fraction; each change
            // tweens over a fixed 1 s, starting from the previous target.
            _moodTweener?.Complete();
            _moodTweener = DOTween.To(() => _lastMood, uMood =>
                {
                    _moodProgress.fillAmount = uMood;
                    _lastMood = uMood;
                }, newMood, 1f)
                .OnComplete(() => _moodTweener = null);
        }
        
        

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clear disposes every subscription added in Awake.
            _disposeAtDestroy.Clear();
        }
    }

    /// <summary>
    /// Describes an experience gain: the point it came from, read through the camera chosen by
    /// CameraType, and the amount.
    /// </summary>
    public class ExpGained
    {
        public Vector3 WorldPoint;
        public long Amount;
        public SourceCamtype CameraType;

        public ExpGained(Vector3 worldPoint, long amount, SourceCamtype cameraType)
        {
            WorldPoint = worldPoint;
            Amount = amount;
            CameraType = cameraType;
        }
    }

    /// <summary>
    /// Describes a currency gain: the point it came from, read through the camera chosen by
    /// CameraType, and the currency name and amount.
    /// </summary>
    public class CurrencyGained
    {
        public Vector3 WorldPoint;
        public CurrencyAmount Currency;
        public SourceCamtype CameraType;

        public CurrencyGained(Vector3 worldPoint, CurrencyAmount amount, SourceCamtype cameraType)
        {
            WorldPoint = worldPoint;
            Currency = amount;
            CameraType = cameraType;
        }
    }
}
