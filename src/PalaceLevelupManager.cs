/*
 * Watches palace updates and decides when to open the level-up window or the forced room-add
 * window, or to ask the server to enable a room. CheckLevel runs on every palace update and after
 * each layout change. Windows are opened from coroutines that wait half a second, then wait until
 * no blocking window is open, and recheck the condition before showing. The blocking set is filled
 * and emptied by window open and close events. The update subscription is made once, either in
 * Start or when the network loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LastHero.Network;
using LastHero.Network.Data;
using UniRx;
using UnityEngine;

public class PalaceLevelupManager : ExEvent.EventBehaviour {
    /// <summary>
    /// Static, so the last seen level is shared by every instance; zero makes the next CheckLevel
    /// fetch the constructor.
    /// </summary>
    static int _lastLevel = 0;

    bool _windowCoroutineStarted = false;
    bool _constructorCoroutineStarted = false;
    bool _enableRequestSent = false;

    IDisposable _disposable;

    readonly HashSet<WindowType> _blockedByWindow = new HashSet<WindowType>();

    void Start() {
        // _disposable prevents a second subscription when both Start and OnNetworkLoaded run;
        // AddTo ties the subscription to this object's lifetime.
        if (NetworkManager.IsLoaded && _disposable == null) {
            _disposable = Palace.PalaceUpdateStream.Subscribe(CheckLevel).AddTo(this);
        }
    }

    void CheckLevel(PalaceData data) {
        if (data == null) {
            return;
        }

        // Level-up takes priority. The constructor is fetched only when the level changed or the
        // cached constructor reports forced building or a room that can be enabled.
        if (data.CanLevelUp) {
            if (!_windowCoroutineStarted) {
                StartCoroutine(LevelUpWindowCoroutine());
            }

        } else if (_lastLevel != data.level ||
                   Palace.GetConstructor().IsForcedToBuild ||
                   Palace.GetConstructor().CanEnableRoom) {
            _lastLevel = data.level;
            
            NetworkManager.Api.GetPalaceConstructor(cons => {
                // The fresh server constructor decides: forced building starts the room-add flow,
                // otherwise an enableable room gets enabled.
                if (cons.IsForcedToBuild && !_constructorCoroutineStarted) {
                    StartCoroutine(PalaceBuilderCoroutine());
                } else if (cons.CanEnableRoom) {
                    EnableFirstRoom();
                }
            });
        }
    }

    IEnumerator LevelUpWindowCoroutine() {
        _windowCoroutineStarted = true;

        yield return new WaitForSeconds(0.5f);

        // Polls once per frame while any blocking window is open.
        while (_blockedByWindow.Count > 0) {
            yield return null;
        }

        var palaceData = Palace.GetPalace();
        // Rechecked because the palace may have changed during the wait.
        if (palaceData.CanLevelUp) {
            LevelupWindow.Show();
        }

        _windowCoroutineStarted = false;
    }

    IEnumerator PalaceBuilderCoroutine() {
        _constructorCoroutineStarted = true;
        
        yield return new WaitForSeconds(0.5f);

        while (_blockedByWindow.Count > 0) {
            yield return null;
        }

        var palaceCons = Palace.GetConstructor();
        if (palaceCons.IsForcedToBuild) {
            RoomAddWindow.Show();
        }
        
        _constructorCoroutineStarted = false;
    }

    void EnableFirstRoom() {
        // Allows only one enable request in flight; the success and error handlers both release
        // the flag, and success also refetches the constructor.
        if (_enableRequestSent) {
            return;
        }

        var constructor = Palace.GetConstructor();
        string newRoomId = constructor.GetFirstRoomIdToEnable();
        _enableRequestSent = true;
        NetworkManager.Api.EnableRoom(newRoomId, data => {
            _enableRequestSent = false;
            
            NetworkManager.Api.GetPalaceConstructor();
        }, (code, message) => {
            _enableRequestSent = false;
        });
    }


    [ExEvent.ExEventHandler(typeof(ExEvent.WindowsEvents.WindowIsOpening))]
    void OnWindowOpening(ExEvent.WindowsEvents.WindowIsOpening e) {
        // Only these four window types block the coroutines. Closing PalaceEditorWindow removes
        // nothing, because that type is never added.
        switch (e.Type) {
            case WindowType.LevelupWindow:
            case WindowType.RoomAddWindow:
            case WindowType.SettingsWindow:
            case WindowType.RoomEditorWindow:
                _blockedByWindow.Add(e.Type);
                break;
        }
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.WindowsEvents.WindowIsClosed))]
    void OnWindowClosed(ExEvent.WindowsEvents.WindowIsClosed e) {
        switch (e.Type) {
            case WindowType.PalaceEditorWindow:
            case WindowType.RoomEditorWindow:
            case WindowType.LevelupWindow:
            case WindowType.RoomAddWindow:
            case WindowType.SettingsWindow:
                _blockedByWindow.Remove(e.Type);
                break;
        }
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.NetworkManagerEvents.Loaded))]
    void OnNetworkLoaded(ExEvent.BaseEvent e) {
        if (_disposable == null) {
            _disposable = Palace.PalaceUpdateStream.Subscribe(CheckLevel).AddTo(this);
        }
    }

    [ExEvent.ExEventHandler(typeof(ExEvent.PalaceEditorEvents.LayoutChanged))]
    void OnPalaceLayoutChanged(ExEvent.BaseEvent e) {
        // Resetting _lastLevel makes CheckLevel fetch the constructor even when the level is
        // unchanged.
        _lastLevel = 0;
        CheckLevel(Palace.GetPalace());
    }
}
