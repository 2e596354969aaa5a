/*
 * Runs the tutorial as an ordered list of stages whose progress is kept in PalaceParameters. Each
 * finished stage stores "tut_<StringId>", and finishing the tutorial replaces those keys with
 * "tutComplete". StartTutorial runs once, either from Start when the network is already loaded or
 * from the LoadedLate event. SelectAndStartNextStage then picks the first unfinished stage after
 * the current one. If that stage belongs to another scene, it switches scenes; otherwise it checks
 * the stage's conditions and starts it with callbacks that send analytics and chain to the next
 * stage. Stages highlight targets with a transparent button copy placed over a hole in the fog,
 * and block input with a panel.
 */
using System;
using ExEvent;
using Firebase.Analytics;
using LastHero.Network;
using Exceptions;
using UI.Windows.Dialog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Tutorial
{
  public class Tutorial : Singleton<Tutorial>
  {
    /// <summary>
    /// Input is blocked while this panel is active; LockInteractions and UnlockInteractions toggle
    /// it.
    /// </summary>
    [SerializeField] private GameObject _interactionsBlockerPanel;

    #region сервисные компоненты

    private bool _started;
    
    private FogHelper _fog;

    private Stages.ArrowHelper _arrow;

    private Camera _uiCamera;

    private Camera _worldCamera;

    #endregion

    #region Копия кнопки 

    private GameObject _buttonCopy;
    /// <summary>
    /// The copy follows this target in Update. FadeAndHintCollider sets it to null, so collider
    /// hints stay where they were placed.
    /// </summary>
    private Transform _hintTarget;

    #endregion

    #region боевка со стадиями

    /// <summary>
    /// Starts at -1, so the first search in SelectAndStartNextStage begins at index 0.
    /// </summary>
    private int _currentStage = -1;

    /// <summary>
    /// The array order is the order the stages run in. NumericId is used in analytics event names
    /// and StringId in the stored progress keys; finishing PlaceRoomStage, for example, stores
    /// "tut_placeroom".
    /// </summary>
    private Stages.BaseStage[] _stages = new Stages.BaseStage[]
    {
      new Stages.GreetingStage
      {
        NumericId = 1,
        StringId = "greeting"
      },
      new Stages.BuyDecorationStage
      {
        NumericId = 2,
        StringId = "buydecor"
      },
      new Stages.PlaceRoomStage
      {
        NumericId = 3,
        StringId = "placeroom"
      },
			new Stages.BuyWorkbenchStage
			{
				NumericId = 4,
				StringId = "buyworkbench"
			},
			new Stages.CraftStage
			{
				NumericId = 5,
				StringId = "craft"
			},
			new Stages.CraftDonateAndCollectStage
			{
				NumericId = 6,
				StringId = "craftdonate"
			},
			new Stages.GotomapFromPalaceStage
			{
				NumericId = 7,
				StringId = "gotomap"
			},
			new Stages.FirstMissionStage
			{
				NumericId = 8,
				StringId = "firstmission"
			},
			new Stages.WarcampStage
			{
				NumericId = 9,
				StringId = "warcamp"
			},
			new Stages.FirstMissionFinishStage
			{
				NumericId = 10,
				StringId = "firstmissionfinish"
			},
			new Stages.CollectWorkbenchRewardStage
			{
				NumericId = 11,
				StringId = "wbcollectgold"
			},
    };

    /// <summary>
    /// Stays None until the first stage completes in this object's lifetime.
    /// SelectAndStartNextStage uses it to decide whether to leave a scene switch to the scene's own
    /// start.
    /// </summary>
    private GameState _sceneOfLastCompletedStage = GameState.None;

    #endregion
    
    public bool IsComplete
    {
      // Completion survives restarts because it is read from the stored "tutComplete" key.
      get { return PalaceParameters.IsDefined("tutComplete"); }
      // Any assignment, true or false, removes every "tut_" key and writes "tutComplete".
      private set
      {
        PalaceParameters.DeleteWithPrefix("tut_");
        PalaceParameters.Set("tutComplete", "1");
      }
    }

    protected override void Awake()
    {
      base.Awake();
      _fog = GetComponentInChildren<FogHelper>(true);
      _arrow = GetComponentInChildren<Stages.ArrowHelper>(true);
      _uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
      _worldCamera = GameObject.FindGameObjectWithTag("WorldCamera").GetComponent<Camera>();
    }

    /// <summary>
    /// Трюк для того чтобы подождать инициализации
    /// сцены приложения (например пальцу нужны некоторые компоненты в PalaceScene) но не ждать
    /// показа окна логотипов, главный синглтон и так работает дольше показа этих окон, в 
    /// отличии от остальных.
    /// </summary>
    private void Start()
    {
      // When the network is not loaded yet, the tutorial waits for the LoadedLate event handled by
      // OnLoad.
      if (NetworkManager.IsLoaded)
      {
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        StartTutorial();
      }
    }

    private void StartTutorial()
    {
      // Both Start and OnLoad can reach this method; the flag makes the second call return at
      // once.
      if (_started)
      {
        return;
      }

      _started = true;

      // Runs before the completion check, so a finished tutorial still leaves the panel, fog and
      // arrow hidden before it deactivates itself.
      UnlockInteractions();

      if (IsComplete)
      {
        gameObject.SetActive(false);
        return;
      }

      SelectAndStartNextStage();
    }

    private void Update()
    {
      if (_buttonCopy != null && _hintTarget != null)
      {
        // Moves the copy onto the original every frame, so the clickable area stays over the
        // button if the button moves. After Destroy, the copy compares equal to null and the move
        // stops.
        _buttonCopy.transform.position = _hintTarget.transform.position;
      }
    }

    /// <summary>
    /// Копирует кнопку которая будет отображать стрелку-хинт, 
    /// в завершение отображаемая в данное время поверхность кнопки перемещается
    /// в слой с fog'ом.
    /// </summary>
    public void FadeAndHintButton(Button button, Action callback, string hintKey = null)
    {
      _hintTarget = button.transform;

      var buttonRect = button.GetComponent<RectTransform>();
      _buttonCopy = new GameObject("buttonCopy", typeof(RectTransform), typeof(Button), typeof(NonDrawingGraphics));
      _buttonCopy.transform.SetParent(transform);
      _buttonCopy.transform.localScale = Vector3.one;
      _buttonCopy.transform.position = button.transform.position;

      var copyRect = _buttonCopy.GetComponent<RectTransform>();
      // Only sizeDelta is copied. The position comes from the original's world position, here and
      // in Update.
      copyRect.sizeDelta = buttonRect.sizeDelta;

      _arrow.HintToRectTransform(copyRect, hintKey);

      _fog.Show();
      _fog.AddRectPoint(copyRect);

      // The order in this listener matters. _buttonCopy still refers to this copy when Destroy
      // runs, because callback comes last. If the callback started another hint first, the field
      // would point to the new copy and that copy would be destroyed instead.
      _buttonCopy.GetComponent<Button>().onClick.AddListener(() =>
      {
        _arrow.Hide();
        _fog.ClearAndHide();

        // Invoking the original's onClick runs the game's own handlers, as if the real button had
        // been pressed.
        button.onClick.Invoke();
        Destroy(_buttonCopy);

        callback();
      });
    }

    public void HideHint()
    {
      _arrow.Hide();
      _fog.ClearAndHide();

      if (_buttonCopy != null)
      {
        Destroy(_buttonCopy);
      }
    }
    
    public void FadeAndHintCollider(BoxCollider2D remoteCollider, Action<PointerEventData> clickHandler, Action callback, string hintKey = null)
    {
      _hintTarget = null;
      _buttonCopy = new GameObject("buttonCopy", typeof(RectTransform), typeof(Button), typeof(NonDrawingGraphics));
      _buttonCopy.transform.SetParent(transform);
      _buttonCopy.transform.localScale = Vector3.one;
      // The copy is centred on the collider's offset point, converted from world-camera space into
      // UI-camera space.
      _buttonCopy.transform.position = TranslateCoordinates(remoteCollider.transform.TransformPoint(remoteCollider.offset));
      
      // The two opposite corners come from ±size/2 in the collider's local space and are converted
      // into this object's local space. Their difference gives the copy's size; corners that land
      // at (-50,-25) and (50,25) give a sizeDelta of (100,50).
      var beginPoint = transform.InverseTransformPoint(TranslateCoordinates(remoteCollider.transform.TransformPoint(-remoteCollider.size / 2)));
      var endPoint = transform.InverseTransformPoint(TranslateCoordinates(remoteCollider.transform.TransformPoint(remoteCollider.size / 2)));
      
      var copyRect = _buttonCopy.GetComponent<RectTransform>();      
      copyRect.sizeDelta = new Vector2((endPoint - beginPoint).x, (endPoint - beginPoint).y);

      _arrow.HintToRectTransform(copyRect, hintKey);

      _fog.Show();
      _fog.AddRectPoint(copyRect);
      
      
      _buttonCopy.GetComponent<Button>().onClick.AddListener(() =>
      {
        _arrow.Hide();
        _fog.ClearAndHide();

        // The collider's handler receives a PointerEventData created without an EventSystem.
        clickHandler.Invoke(new PointerEventData(null));
        Destroy(_buttonCopy);
        callback();
      });
    }

    private Vector3 TranslateCoordinates(Vector3 worldPosition)
    {
      // Projects through the world camera to screen pixels, then back through the UI camera. The
      // screen point's z, its distance from the world camera, is reused as the depth for the UI
      // camera.
      var screenCameraPosition = _worldCamera.WorldToScreenPoint(worldPosition);
      var uiCameraPosition = _uiCamera.ScreenToWorldPoint(screenCameraPosition);
      return uiCameraPosition;
    }

    public void LockInteractions()
    {
      _interactionsBlockerPanel.SetActive(true);
    }

    public void UnlockInteractions()
    {
      _interactionsBlockerPanel.SetActive(false);
      _fog.ClearAndHide();
      _arrow.Hide();
    }

    private void CompleteTutorial()
    {
      Debug.LogWarning("Tutor complete");
      foreach (var stage in _stages)
      {
        stage.Dispose();
      }

      DialogWindow.Close();

      // Clearing the array keeps OnDestroy from disposing these stages again.
      _stages = null;
      // Assigning here runs the setter, which replaces the per-stage keys with the single
      // completion key.
      IsComplete = true;
      UnlockInteractions();

      gameObject.SetActive(false);
      FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialComplete);
    } 

    private void SelectAndStartNextStage()
    {
      var nextStageIndex = -1;
      var shouldSwitchCurrentSceneToStageScene = false;
      // The search starts after _currentStage, so earlier stages are never revisited. Unvisited
      // stages that are already stored as finished are skipped.
      for (var i = _currentStage + 1; i < _stages.Length; i++)
      {
        var stage = _stages[i];
        var isCompleted = IsStageCompleted(stage);
        if (isCompleted) continue;
        
        // A stage's conditions are checked only when its scene is the current one. A stage in
        // another scene is picked without checks.
        shouldSwitchCurrentSceneToStageScene = stage.Scene != GameManager.CurrentState;
        if (!shouldSwitchCurrentSceneToStageScene)
        {
          try
          {
            stage.ConditionsChecks();  
          }
          catch (ConditionAssetrionException e)
          {
            Debug.LogError("Wrong conditions for stage " + stage.StringId + " condition: " + e.Message);
            CompleteTutorial();
            return;
          }
          catch (Exception e)
          {
            Debug.LogError("Fatal error while checking conditions for stage " + stage.StringId);
            Debug.LogException(e);
            CompleteTutorial();
            return;
          }
        }
        nextStageIndex = i;
        break;
      }

      if (nextStageIndex == -1)
      {
        CompleteTutorial();
        return;
      }

      _currentStage = nextStageIndex;
      var nextStage = _stages[_currentStage];

      // True once any stage has finished in this object's lifetime.
      bool haveConditionsSatisfiedBefore = _sceneOfLastCompletedStage != GameState.None;

      if (!shouldSwitchCurrentSceneToStageScene)
      {
        // The begin event is sent only when index 0, the greeting stage, starts.
        if (_currentStage == 0)
        {
          FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialBegin);
        }
        nextStage.StartStage(
          (int actionId, string actionName) =>
          {
            // For example, WarcampStage, which has NumericId 9, reporting action 5
            // "openherowindow" sends the event "tut_9_5" with that name and the value 1.
            var fullname = "tut_" + nextStage.NumericId + "_" + actionId;
            FirebaseAnalytics.LogEvent(fullname, actionName, 1);
          },
          (bool successfulEnded) =>
          {
            // The stage is stored as finished before the next search, so the search moves past it.
            // A failed stage is stored too, and then the whole tutorial is completed.
            CompleteStage();
            if (successfulEnded)
            {
              FirebaseAnalytics.LogEvent("tut_" + nextStage.NumericId + "_completed");
              SelectAndStartNextStage();
            }
            else
            {
              FirebaseAnalytics.LogEvent("tut_" + nextStage.NumericId + "_failed");
              Debug.LogError("Failed to complete tutorial stage: " + nextStage.StringId + ", interrupted.");
              CompleteTutorial();
            }
          });
      }
      else
      {
        // если выполняем переключение сцен при завершении очередного стейджа
        // то позже при обработке этого события 
        // мы будем запущены стартом текущей сцены по тем же условиям
        if (haveConditionsSatisfiedBefore) return;
        // Reached only when no stage has finished yet in this object's lifetime, for example when
        // the game first loads in a scene other than the next stage's scene.
        CrossSceneSingleton<GameManager>.Instance.SwitchSceneShutter(nextStage.Scene);
      }
    }

    private void CompleteStage()
    {
      // Guards the array index in case _currentStage is past the last stage.
      if (_currentStage > _stages.Length - 1) return;

      var stage = _stages[_currentStage];
      PalaceParameters.Set("tut_" + stage.StringId, "1");
      stage.Dispose();
      // Remembered so that the next stage's scene switch is left to the scene start that follows.
      _sceneOfLastCompletedStage = stage.Scene;
    }

    private bool IsStageCompleted(Stages.BaseStage stage)
    {
      return PalaceParameters.IsDefined("tut_" + stage.StringId);
    }

    [ExEventHandler(typeof(NetworkManagerEvents.LoadedLate), OnlyIfEnabled = true)]
    private void OnLoad(BaseEvent e)
    {
      // Also reachable after Start has already started the tutorial; StartTutorial's _started flag
      // turns the repeat into a no-op.
      StartTutorial();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      // _stages is null after CompleteTutorial, which has already disposed the stages itself.
      if (_stages != null && _stages.Length > 0)
      {
        foreach (var stage in _stages)
        {
          stage.Dispose();
        }
      }
    }
  }
}
