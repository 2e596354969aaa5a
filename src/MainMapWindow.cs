/*
 * Runs the map scene's main window. Its buttons change scenes or open settings, and it shows the
 * translated name of the current location. Start subscribes to MapController's scroll and location
 * events. Each scroll moves an arrow and records the time, and a coroutine checks every frame
 * whether to set the animator's IsScrolling flag. The flag turns on after a scroll and turns off
 * once the map has been still for more than two seconds.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class MainMapWindow : BaseWindow {
	private static MainMapWindow _instance;
    [SerializeField] TextMeshProUGUI _locationName;
    [SerializeField] RectTransform _arrowRT;
    [SerializeField] float _minPos = -120f;
    [SerializeField] float _maxPos = 60f;

    private bool _hidden = true;

    public static MainMapWindow Instance {
		get {
			return _instance;
		}
	}

    /// <summary>
    /// It starts at -2, so at Time.time 0 the gap is exactly 2, which is not below 2, and the
    /// scroll state is not shown before the first scroll.
    /// </summary>
    float _lastChange = -2f;

	private void Awake() {
		base.Awake ();
		_instance = this;
	}

	public void PalaceButtonClick () {
		CrossSceneSingleton<GameManager>.Instance.PalaceSceneShutter ();
	}

	public void WarcampButtonClick () {
		CrossSceneSingleton<GameManager>.Instance.WarcampSceneShutter ();
	}

	public void SettingsButtonClick () {
		if (SettingsWindow.Instance != null) 	{
			SettingsWindow.Instance.Show();
		}
	}

    void Start() {
        MapController.Instance.OnValueChanged += OnScroll;
        MapController.Instance.OnLocationChanged += OnLocation;
        OnLocation(MapController.Instance.GetCurrentLocation());
        StartCoroutine(CheckScroll());
    }

    void Hide() {
        _hidden = true;
        _windowAnimator.SetBool("IsScrolling", false);
    }
    void Show()
    {
        if(!_hidden)
            return;
        _hidden = false;
        _windowAnimator.SetBool("IsScrolling", true);
    }
    void OnScroll(float xPercent) {
        var pos = _arrowRT.anchoredPosition;
        // Maps the scroll fraction onto the arrow's x range; with the default bounds, 0.5 gives
        // -30.
        pos.x = Mathf.Lerp(_minPos, _maxPos, xPercent);
        _arrowRT.anchoredPosition = pos;
        _lastChange = Time.time;
    }
    void OnLocation(LocationItem loc) {
        if(loc == null)
            return;
        _locationName.text = TranslationManager.GetTranslation(loc.TranslationKey);

    }

    IEnumerator CheckScroll() {
        while (true) {
            if(!_hidden && Time.time - _lastChange > 2)
                Hide();
            if(_hidden && Time.time - _lastChange < 2)
                Show();
            yield return null;
        }
    }
}
