/*
 * Shows the next room the palace can gain and lets the player place it. Show fills the window from
 * the constructor's next-room data as a unique room, a workbench or a plain empty room, and then
 * opens it. Both place buttons share one reactive command, which closes the window and starts
 * forced room placement in the palace editor.
 */
using LastHero.Network.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RoomAddWindow : BaseWindow
{
    static RoomAddWindow _instance;

    [SerializeField] GameObject _roomSpecific;
    [SerializeField] Image _roomIconSlot;
    [SerializeField] Image _roomIcon;
    [SerializeField] Image _emptyRoomIcon;
    [SerializeField] TextMeshProUGUI _roomName;
    [SerializeField] TextMeshProUGUI _roomDescription;
    [SerializeField] BasicButtonBehaviour _placeRoombutton;

    [SerializeField] GameObject _workbenchSpecific;
    [SerializeField] TextMeshProUGUI _workbenchName;
    [SerializeField] TextMeshProUGUI _workbenchDescription;
    [SerializeField] RectTransform _workbenchResourcesRoot;
    [SerializeField] Image _workbenchIcon;
    [SerializeField] BasicButtonBehaviour _placeWBButton;

    /// <summary>
    /// Controls whether the place command can run. It is cleared on the first press so that neither
    /// button can start placement twice, and it is set again on every Show.
    /// </summary>
    BoolReactiveProperty _canPlaceRoom = new BoolReactiveProperty(true);

    protected override void Awake()
    {
        base.Awake();
        _instance = this;

        // UniRx's BindTo ties each button's interactable state to whether the command can run, and
        // runs the command when the button is clicked.
        var cmd = _canPlaceRoom.ToReactiveCommand();
        cmd.Subscribe(_ => {
            _canPlaceRoom.Value = false;
            CloseWindow(false);
            Singleton<PalaceEditor>.Instance.StartEditAddRoomForce();
        });
        cmd.BindTo(_placeWBButton);
        cmd.BindTo(_placeRoombutton);
    }

    public static void Show()
    {
        // Awake must have run first; before that, _instance is null.
        _instance.InternalShow();
    }

    void InternalShow()
    {
        _canPlaceRoom.Value = true;
        var roomToPlace = Palace.GetConstructor().GetNextUniqueRoom();
        // A unique room id wins over a workbench id, and with neither set the empty-room layout is
        // used.
        if (!string.IsNullOrEmpty(roomToPlace.uniqueId)) {
            SetupUniqueRoom(roomToPlace);
        } else if (!string.IsNullOrEmpty(roomToPlace.workbenchId)) {
            SetupWorkbench(roomToPlace);
        } else {
            SetupEmptyRoom(roomToPlace); 
        }

        ShowWindow(false);
    }

    void SetupUniqueRoom(PalaceConstructorData.NextRoomData roomToPlace) {
        _workbenchSpecific.SetActive(false);
        _roomSpecific.SetActive(true);

        var ur = UniformItemDatabase.GetRoomById(roomToPlace.uniqueId);
        _roomName.text = TranslationManager.GetTranslation("roomaddwindow.newuniqueroom");
        _roomDescription.text = TranslationManager.GetTranslation(ur.TranslationKeyDesc);

        _roomIconSlot.gameObject.SetActive(true);
        _emptyRoomIcon.gameObject.SetActive(false);
        _roomIcon.sprite = ur.Icon;
    }

    void SetupEmptyRoom(PalaceConstructorData.NextRoomData roomToPlace) {
        _workbenchSpecific.SetActive(false);
        _roomSpecific.SetActive(true);

        _roomName.text = TranslationManager.GetTranslation("roomaddwindow.newroom");
        _roomDescription.text = TranslationManager.GetTranslation("roomaddwindow.newroomdesc");

        _roomIconSlot.gameObject.SetActive(false);
        _emptyRoomIcon.gameObject.SetActive(true);
    }
	
    void SetupWorkbench(PalaceConstructorData.NextRoomData roomToPlace) {
        _roomSpecific.SetActive(false);
        _workbenchSpecific.SetActive(true);

        var childCount = _workbenchResourcesRoot.childCount;

        var workbench = UniformItemDatabase.GetWorkbench(roomToPlace.workbenchId);

        // Collects the distinct resource ids across all of the workbench's production recipes, so
        // a resource used by several recipes gets only one slot.
        var resHash = new HashSet<string>();
        var resources = workbench.Production.SelectMany(prod => prod.ResourceRecipe.resources);
        foreach (var res in resources)
        {
            resHash.Add(res.resource.ResourceId);
        }
        var resList = resHash.ToList();

        // Slots are filled in list order. With 4 child slots and 2 distinct resources, slots 0 and
        // 1 show icons and slots 2 and 3 are hidden. Resources beyond the slot count get no slot.
        for (int i = 0; i < childCount; i++)
        {
            var resSlot = _workbenchResourcesRoot.GetChild(i).GetComponent<Image>();
            if(i > resHash.Count - 1){
                resSlot.gameObject.SetActive(false);
            } else {
                resSlot.gameObject.SetActive(true);
                var resId = resList[i];
                var res = UniformItemDatabase.GetResource(resId);
                resSlot.sprite = res.Icon;
            }
        }

        _workbenchName.text = TranslationManager.GetTranslation(workbench.TranslationKey);
        _workbenchDescription.text = TranslationManager.GetTranslation(workbench.TranslationKeyDesc);
        _workbenchIcon.sprite = workbench.Icon;

        // Rebuilds the layout immediately so the toggled slots are arranged before the window
        // opens.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_workbenchResourcesRoot);
    }
}
