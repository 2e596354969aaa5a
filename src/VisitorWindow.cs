/*
 * Drives the popup shown when a buying visitor is clicked: it selects that visitor, points a
 * dedicated avatar camera at it and fills the sell tape with the resource the visitor wants.
 * Clicks on the tape's sell and cancel buttons come back through the actions hooked in Awake, and
 * selling sends a network request that closes the window on reply. Close turns off the camera,
 * deselects the visitor and clears the tape. It is reached from cancel, a world click, editor
 * start, the workbench window opening or the visitor going inactive. The isEditingRoom flag blocks
 * new selections between camera anchoring and editor finish.
 */
using Characters;
using ExEvent;
using Network.Data;
using UnityEngine;
using UI.Valuables;

public class VisitorWindow : BaseWindow
{
    public VisitorWindowSellTape SellTape;

    [SerializeField]
    private Transform _currencyEmitter;

    
    private VisitorBehaviour selectedCharacter;
    private bool selected;
    private bool isEditingRoom;
    /// <summary>
    /// Starts true so the first selection opens the window; it is set false only once the show
    /// animation finishes.
    /// </summary>
    private bool isClosed = true;
    private Camera avatarCamera;
    private bool impossibleRecipe;
    private bool selling;

    protected override void Awake()
    {
        base.Awake();

        SellTape.SellClick += Sell;
        SellTape.CancelSellClick += CancelSell;

        // The camera is looked up by tag once here, so Awake fails if no object carries that tag.
        avatarCamera = GameObject.FindGameObjectWithTag("AvatarCamera").GetComponent<Camera>();
        avatarCamera.enabled = false; // Turns off auto-render

        Visitors.OnVisitorBecomeInactive.AddListener(
            this,
            (VisitorData v) =>
            {
                // Only reacts when the visitor that went inactive is the one currently selected.
                if (selectedCharacter == null || v.index != selectedCharacter.VisitorId)
                {
                    return;
                }

                selectedCharacter.Deselect();
                Close();
            });
    }

    private void Show()
    {
        ShowWindow();

        selling = false;
    }

    public void OnAvatarClick()
    {
        NavigationEvents.IntentZoomToPoint.CallAsync(
            selectedCharacter.transform.position,
            AnchorType.Room,
            true);
    }

    private void CancelSell()
    {
        Close();
    }

    private void Sell()
    {
        // The selling flag keeps a second click from sending another request while one is pending.
        if (selling || selectedCharacter == null)
        {
            return;
        }

        selling = true;

        string resourceId = selectedCharacter.Data.resourceId;
        var resource = UniformItemDatabase.GetResource(resourceId);
        var currency = Palace.CalculatePriceMooded(resource.CalculatedPrice);

        LastHero.Network.NetworkManager.Api.SellToVisitor(
            selectedCharacter.VisitorId,
            data =>
            {
                selling = false;

                // Only the first donated currency gets the flying currency effect, which starts at
                // the emitter's position.
                if (data.currenciesDonated.Count > 0)
                {
                    ValuablesEvents.VisCurrency.Call(
                        new CurrencyGained(
                            _currencyEmitter.transform.position,
                            data.currenciesDonated[0],
                            SourceCamtype.UI));
                }

                Close();
            },
            (code, message) =>
            {
                // On error the flag is reset and the window closed as on success, so nothing stays
                // stuck in the selling state.
                selling = false;

                Close();
            });
    }

    protected override void OnAnimationShowComplete()
    {
        base.OnAnimationShowComplete();
        isClosed = false;
    }
    
    private void Close()
    {
        avatarCamera.enabled = false;

        selected = false;
        if (selectedCharacter != null)
        {
            selectedCharacter.Deselect();
        }
        selectedCharacter = null;

        isClosed = true;

        ClearTape();
        CloseWindow();
    }

    private void BuildSellResource()
    {
        SellTape.gameObject.SetActive(true);
        // The sell button is offered only if the wallet holds at least one unit of the resource
        // the visitor wants.
        bool canBuy = Wallet.EnoughResources(
            selectedCharacter.Data.resourceId,
            1);

        ResourceItem resource = UniformItemDatabase.GetResource(selectedCharacter.Data.resourceId);
        SellTape.Setup(resource, canBuy);
    }


    private void ClearTape()
    {
        SellTape.Clear();
    }

    [ExEventHandler(typeof(WindowsEvents.WindowIsOpening), OnlyIfEnabled = true)]
    private void OnWindowOpening(WindowsEvents.WindowIsOpening e)
    {
        // Only the workbench second part window closes this one; other windows leave it open.
        if (e.Type != WindowType.WorkbenchSecondPart)
        {
            return;
        }

        if (selectedCharacter != null)
        {
            selectedCharacter.Deselect();
        }

        Close();
    }

    [ExEventHandler(typeof(GameEvents.CharacterClicked))]
    private void OnCharacterClicked(GameEvents.CharacterClicked e)
    {
        // Clicks during room editing are ignored, as is a click on the character that is already
        // selected.
        if (isEditingRoom)
        {
            return;
        }

        if (selectedCharacter == e.Character)
        {
            return;
        }

        if (selectedCharacter != null)
        {
            selectedCharacter.Deselect();
            ClearTape();
        }

        // Characters that are not buyers are not selected.
        if (!e.Character.IsBuyer)
        {
            return;
        }

        selectedCharacter = e.Character as VisitorBehaviour;
        selectedCharacter.Select();

        // The camera sits 0.42 above and 1 unit behind the visitor, e.g. a visitor at (2, 0, 5)
        // puts it at (2, 0.42, 4).
        avatarCamera.transform.position = selectedCharacter.transform.position + new Vector3(0, 0.42f, -1f);
        avatarCamera.enabled = true;
        selected = true;

        // isClosed stays true until the show animation completes, so a second click during that
        // animation calls Show again.
        if (isClosed)
        {
            Show();
        }

        ClearTape();
        BuildSellResource();
    }

    [ExEventHandler(typeof(WorldTouchEvents.ClickBypassCollidersDetected))]
    private void OnWorldClick(BaseEvent e)
    {
        if (selectedCharacter == null)
        {
            return;
        }

        selectedCharacter.Deselect();
        Close();
    }
    
    [ExEventHandler(typeof(RoomEditorEvents.FinishEdit))]
    [ExEventHandler(typeof(PalaceEditorEvents.FinishEdit))]
    private void OnEditorFinished(BaseEvent e)
    {
        // isEditingRoom is raised when the camera finishes auto-anchoring to a room and lowered
        // when either editor finishes.
        isEditingRoom = false;
    }

    [ExEventHandler(typeof(CameraEvents.OnFinishCameraAutoAnchorToRoom))]
    private void OnCameraFinishedZoom(CameraEvents.OnFinishCameraAutoAnchorToRoom e)
    {
        isEditingRoom = true;
    }

    [ExEventHandler(typeof(RoomEditorEvents.StartEdit), OnlyIfEnabled = true)]
    [ExEventHandler(typeof(PalaceEditorEvents.StartEdit), OnlyIfEnabled = true)]
    private void OnStartEdit(BaseEvent e)
    {
        if (selectedCharacter == null)
        {
            return;
        }

        selectedCharacter.Deselect();
        Close();
    }
}
