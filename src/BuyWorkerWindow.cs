/*
 * Singleton window that sells one more worker. Show stores an optional callback and fills in the
 * next worker count, its price from the workers table, and whether the wallet can afford it. The
 * buy button calls the network API; on success it runs the callback and closes. Instance is set in
 * Awake, so the static Show needs Awake to have run first.
 */
using LastHero.Network;
using LastHero.Network.Data;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class BuyWorkerWindow : BaseWindow
{
    public static BuyWorkerWindow Instance;

    [SerializeField] private TextMeshProUGUI _nextWorkerCountText;
    [SerializeField] private BasicButtonBehaviour _buyButton;

    private System.Action _commandOnBuy;

    private readonly BoolReactiveProperty _canExecute = new BoolReactiveProperty(true);

    protected override void Awake()
    {
        base.Awake();

        Instance = this;

        _canExecute
            .BindToButtonOnClick(_buyButton,
                (_) =>
                {
                    // Disabling execution on click blocks repeated purchases; InternalShow
                    // re-enables it each time the window opens.
                    _canExecute.Value = false;

                    // Only a success handler is given, so after a failed purchase the button stays
                    // disabled until the window is shown again.
                    NetworkManager.Api.BuyWorker(success: _ =>
                    {
                        _commandOnBuy?.Invoke();
                        Close();
                    });
                });
    }

    public void Close()
    {
        // The callback is cleared so that a later Show without one cannot rerun it.
        _commandOnBuy = null;
        CloseWindow();
    }

    public static void Show(System.Action produceCommand = null)
    {
        Instance._commandOnBuy = produceCommand;
        Instance.InternalShow();
    }

    private void InternalShow()
    {
        ShowWindow();

        _canExecute.Value = true;

        // For example, a palace with 3 workers shows 4 and the price of the 4th worker.
        int nextWorkersCount = Palace.GetPalace().workers + 1;

        CurrencyAmount price = UniformItemDatabase.Instance.WorkersTable.GetPriceFor(nextWorkersCount);

        _nextWorkerCountText.text = nextWorkersCount.ToString();

        _buyButton.SetPrice(price);

        _buyButton.interactable = Wallet.Enough(price);
    }
}
