/*
 * Drives the audio mixer from game state. While the palace scene is active, a coroutine checks the
 * world camera every second and blends a far and a close snapshot by its zoom. Opening a window
 * marked low-pass switches to the window snapshot until all such window types have closed, and the
 * shutter interstitial cross-fades to and from its own snapshot. CheckScene refreshes the camera
 * and the palace flag on every scene load.
 */
using System.Collections;
using System.Collections.Generic;
using ExEvent;
using static ExEvent.WindowsEvents;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Managers
{
	public class AudioMixerManager : EventBehaviour
	{
		[SerializeField]
		private AudioMixer _mixer;
		[SerializeField]
		private AudioMixerSnapshot _normalFarSnapshot;
		[SerializeField]
		private AudioMixerSnapshot _normalCloseSnapshot;
		[SerializeField]
		private AudioMixerSnapshot _windowOpenedSnapshot;
		[SerializeField]
		private AudioMixerSnapshot _specialPlaceSnapshot;
		[SerializeField]
		private AudioMixerSnapshot _shutterSnapshot;

		private Camera _worldCamera;

		private bool _isPalace = false;

		/// <summary>
		/// Orthographic size range mapped to the far/close blend; the 8.85 below is max minus min.
		/// </summary>
		const float min = 1.15f;
		const float max = 10f;

		/// <summary>
		/// Window types currently open with low-pass; a type is stored once, so closing one window
		/// of that type clears it.
		/// </summary>
		private readonly HashSet<WindowType> _lowpassWindows = new HashSet<WindowType>();

		private void Start()
		{
			SceneManager.sceneLoaded += (scene, mode) => CheckScene(scene.name);
			SceneManager.sceneUnloaded += scene => _worldCamera = null;
			ShutterInterstitial.OnBeginShow += OnShutterBeginShow;
			ShutterInterstitial.OnBeginHide += OnShutterBeginHide;
			StartCoroutine(PalaceCameraMixer());
			CheckScene(SceneManager.GetActiveScene().name);
		}

		private void OnShutterBeginShow()
		{
			_shutterSnapshot.TransitionTo(2.5f);
		}

		private void OnShutterBeginHide()
		{
			_normalFarSnapshot.TransitionTo(2.5f);
		}

		private void CheckScene(string sceneName)
		{
			var cameraTransformRoot = GameObject.FindGameObjectWithTag("WorldCamera");
			_worldCamera = cameraTransformRoot == null ? null : cameraTransformRoot.GetComponent<Camera>();
			_isPalace = sceneName == GameState.PalaceScene.ToString();
		}

		private IEnumerator PalaceCameraMixer()
		{
			while (true)
			{
				yield return new WaitForSeconds(1f);
				if (!_isPalace || _worldCamera == null)
					continue;

				DoTransition();
			}
		}

		private void DoTransition()
		{
			if (_lowpassWindows.Count > 0)
			{
				_windowOpenedSnapshot.TransitionTo(1f);
				return;
			}
			
			if (!_isPalace || _worldCamera == null)
			{
				_normalFarSnapshot.TransitionTo(1f);
				return;
			}

			// A size of 1.15 or less gives the full close snapshot and 10 or more the full far
			// one; size 5.575 gives (5.575 - 1.15) / 8.85 = 0.5 of each.
			float farnessRatio = Mathf.Clamp01((_worldCamera.orthographicSize - min) / 8.85f);
			float closenessRatio = 1f - farnessRatio;
			_mixer.TransitionToSnapshots(
				new AudioMixerSnapshot[] { _normalFarSnapshot, _normalCloseSnapshot },
				new float[] { farnessRatio, closenessRatio }, 0.5f);
		}

		[ExEventHandler(typeof(WindowIsOpening))]
		private void OnWindowOpened(WindowIsOpening e)
		{
			// Captured before adding, so a transition runs when the first window opens while none
			// are low-passed, but not for later ones.
			var noLowpassedWindowsWereOpened = _lowpassWindows.Count == 0;
			
			if (e.IsLowPass)
			{
				_lowpassWindows.Add(e.Type);
			}
			if (noLowpassedWindowsWereOpened)
			{
				DoTransition();
			}
		}

		[ExEventHandler(typeof(WindowStartClosing))]
		private void OnWindowClosing(WindowStartClosing e)
		{
			_lowpassWindows.Remove(e.Type);
			if (_lowpassWindows.Count == 0)
			{
				DoTransition();
			}
		}
	}

}
