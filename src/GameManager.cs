/*
 * Holds the game's cross-scene managers and drives startup, network activation and scene changes.
 * Start initialises audio and network config, whose callback ActivateNetwork either moves from the
 * Begin scene straight to the palace or initialises networking, quests, database sync and
 * purchases once. Scene changes go through a shutter or run instantly into the ChangeScene
 * coroutine, which sets the state, may pass through a transition scene on low-memory devices,
 * loads the scene, re-runs ActivateNetwork and hands control to the scene's single
 * BaseSceneManager. InitiateRestart reloads Begin and re-arms activation.
 */
using System.Collections;
using IAP;
using LastHero.Network;
using Managers;
using UnityEngine;
using UnityEngine.SceneManagement;

#pragma warning disable 0168
#pragma warning disable 0219

public class GameManager : CrossSceneSingleton<GameManager>
{
	/// <summary>
	/// Set by InitializeScene to the only BaseSceneManager in the loaded scene; the previous one is
	/// destroyed first.
	/// </summary>
	public static BaseSceneManager CurrentSceneManager;

	[SerializeField]
	NetworkConfigManager _networkConfigManager;

	[SerializeField]
	NetworkManager _networkManager;

	[SerializeField]
	MyIAPManager _myIapManager;

	[SerializeField]
	AccountManager _myAccountManager;

	[SerializeField]
	SharedAudio _sharedAudio;

	[SerializeField]
	private UniformItemDatabase _itemDatabase;

	[SerializeField]
	private QuestsManager _questsManager;

	[SerializeField]
	private DatabaseSyncManager _dbSyncManager;

	[SerializeField]
	private ADSManager _adsManager;

	private GameState _currentState;

	/// <summary>
	/// Makes ActivateNetwork initialise networking once; cleared by InitiateRestart.
	/// </summary>
	private bool _networkActivated;
	/// <summary>
	/// True from the start of ChangeScene until the new scene is initialised; every scene-change
	/// method returns early while it is set.
	/// </summary>
	private bool _isLoadingScene;
	private AsyncOperation _sceneInProgress;

	/// <summary>
	/// Counts restarts for the life of this object; the sixth call requests a quit.
	/// </summary>
	int restartCount = 0;

	#region State

	public static GameState CurrentState
	{
		get { return Instance._currentState; }
	}

	#endregion

	#region Network

	public static NetworkManager NetworkManager
	{
		get { return _instance._networkManager; }
	}

	#endregion

	#region Quests

	public static QuestsManager QuestsManager
	{
		get { return _instance._questsManager; }
	}

	#endregion

	#region Database

	public static UniformItemDatabase UniformItemDatabase
	{
		get { return _instance._itemDatabase; }
	}

    #endregion

    protected override void Awake()
	{
		base.Awake();
        Application.targetFrameRate = 45;
    }

	private void Start()
	{
		_sharedAudio.Init();
		_networkConfigManager.Init(ActivateNetwork);
	}

	private void Update()
	{
		// The network manager is advanced from here once per frame.
		_networkManager.ManualUpdate();
    }

	void ActivateNetwork()
	{
		if (_networkActivated)
		{
			return;
		}

		// From Begin, activation only starts the move to the palace; networking is initialised
		// after that load, when ChangeScene calls ActivateNetwork again.
		if (SceneManager.GetActiveScene().name == GameState.Begin.ToString())
		{
			Instance.PalaceSceneInstant();
			return;
		}

		// Set before Init so repeated config callbacks cannot initialise twice.
		_networkActivated = true;
		// Quests and database sync start only once the network manager invokes this completion
		// callback.
		_networkManager.Init(_networkConfigManager, _myAccountManager, _questsManager, _adsManager, () =>
		{
			_questsManager.Init();
			_dbSyncManager.Init();
		});
		_myIapManager.Init();
	}

    #region Scene Changer

    /// <summary>
    /// Only map, warcamp and palace states are routed here; Match3 has its own method and any other
    /// state just logs an error.
    /// </summary>
    public void SwitchSceneShutter(GameState newState)
    {
	    switch (newState)
	    {
		    case GameState.MapScene:
			    MapSceneShutter();
			    break;
		    case GameState.WarcampScene:
			    WarcampSceneShutter();
			    break;
		    case GameState.PalaceScene:
			    PalaceSceneShutter();
			    break;
		    default:
			    Debug.LogError("Cant autoSwitch scene to state: " + newState);
			    break;
	    }
    }

    public void PalaceSceneShutter()
	{
		if (_isLoadingScene)
		{
			return;
		}

		// The flag is checked before the shutter shows, so two quick calls can both queue
		// ChangeScene; the coroutine checks the flag again.
		ShutterInterstitial.ShowShutter(
			() =>
			{
				Debug.Log("PalaceScene()");
				StartCoroutine(ChangeScene(GameState.PalaceScene));
			});
	}

    public void PalaceSceneInstant()
    {
        if (_isLoadingScene)
        {
            return;
        }

        Debug.Log("PalaceScene()");
        StartCoroutine(ChangeScene(GameState.PalaceScene));
    }

    public void MapSceneShutter()
    {
	    if (_isLoadingScene)
	    {
		    return;
	    }

        ShutterInterstitial.ShowShutter(
            () =>
            {
                Debug.Log("MapScene()");
                StartCoroutine(ChangeScene(GameState.MapScene));
            });
    }

	public void Match3SceneShutter()
	{
		if (_isLoadingScene)
		{
			return;
		}

        ShutterInterstitial.ShowShutter(
            () =>
            {
                Debug.Log("Match3Scene()");
                StartCoroutine(ChangeScene(GameState.Match3Scene));
            });
    }

    public void WarcampSceneShutter()
    {
        if (_isLoadingScene)
        {
            return;
        }

        ShutterInterstitial.ShowShutter(
            () =>
            {
                Debug.Log("WarcampScene()");
                StartCoroutine(ChangeScene(GameState.WarcampScene));
            });
	}

    #endregion

	IEnumerator ChangeScene(GameState newState)
	{
		// Catches changes queued through shutter callbacks while another load was already running.
		if (_isLoadingScene)
		{
			yield break;
		}

		Debug.Log("Trying to change scene to: " + newState);

		_isLoadingScene = true;
		// State changes before loading, so CurrentState already reports the target during the
		// transition.
		_currentState = newState;
		yield return StartCoroutine(MemoryOptimisation());

		var scene = SceneManager.LoadSceneAsync(newState.ToString());
		_sceneInProgress = scene;
		yield return scene;

		// Runs after every load: it returns at once if already activated, otherwise it initialises
		// networking now that Begin is no longer active.
		ActivateNetwork();
	    InitializeScene();
		_isLoadingScene = false;
	}

	IEnumerator MemoryOptimisation()
	{
		// Check memory size and use optimisation for low memory devices
		bool doOptimisation = false;
		int memSize = SystemInfo.systemMemorySize; //size in Mb
		Debug.Log("Device memory: " + memSize);
		// doOptimisation is always false here, so memory alone decides: 1024 MB takes the
		// transition path, 2048 MB and 50 MB do not.
		if (doOptimisation || (memSize > 50 && memSize < 1600))
		{
			Debug.LogWarning("Low memory device found (" + memSize + "), using transition scene");
			// Replacing the current scene with TransitionScene releases its objects so the unload
			// and GC below can free their assets before the target loads.
			var operation = SceneManager.LoadSceneAsync("TransitionScene");
			yield return operation;

			operation = Resources.UnloadUnusedAssets();
			yield return operation;
			System.GC.Collect();
		}
	}

    void InitializeScene()
    {
	    Object[] objects = FindObjectsOfType (typeof(BaseSceneManager));
	    // Zero or several managers abort without touching CurrentSceneManager.
	    if (objects.Length != 1)
	    {
		    Debug.LogError("There should be exactly one BaseSceneManager but found " + objects.Length + " of them");
		    return;
	    }

        if (CurrentSceneManager != null)
	    {
		    CurrentSceneManager.Destroy();
	    }

		CurrentSceneManager = objects[0] as BaseSceneManager;
		if (CurrentSceneManager != null)
		{
            CurrentSceneManager.Initialize();
        }
    }

    public void InitiateRestart()
    {
	    restartCount++;
	

	    // Quit is only requested; the rest of the restart still runs.
	    if (restartCount > 5) 
	    {
		    Application.Quit();
	    }

        _networkActivated = false;
        _networkManager.Stop();

        // Synchronous reload of Begin; once config is ready again, ActivateNetwork routes to the
        // palace.
        SceneManager.LoadScene(GameState.Begin.ToString());

        _networkConfigManager.Init(ActivateNetwork);
    }
}
