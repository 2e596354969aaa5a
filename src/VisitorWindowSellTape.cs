/*
 * Sell variant of the slot strip. Setup shows the visitor's resource icon and its price after
 * Palace.CalculatePriceMooded, shows the sell button only when selling is possible, and marks
 * existing slots gold or incomplete to match. The button handlers forward to the SellClick and
 * CancelSellClick actions that the owning window assigns.
 */
using UI.Valuables;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VisitorWindowSellTape : VisitorWindowBaseTape
{
    public System.Action SellClick;
    public System.Action CancelSellClick;

    public Image CloudIcon;

    public BasicButtonBehaviour SellButton;
    public BasicButtonBehaviour CancelSellButton;
    public TextMeshProUGUI SellPrice;

    /// <summary>
    /// Stored so that OnSellButton can refuse clicks when Setup reported the resource unavailable.
    /// </summary>
    private bool canSell;

    public void Setup(
        ResourceItem res,
        bool canSell)
    {
        this.canSell = canSell;
        this.SellButton.SetActive(canSell);
        if (CancelSellButton != null)
        {
            this.CancelSellButton.gameObject.SetActive(true);
        }
        this.SellPrice.SetPrice(
            Palace.CalculatePriceMooded(res.CalculatedPrice));
        CloudIcon.sprite = res.Icon;

        foreach (var slot in slots)
        {
            if (canSell)
            {
                slot.SetGold();
            }
            else
            {
                slot.SetIncomplete();
            }
        }
    }

    public override void Clear()
    {
        base.Clear();
    }

    public void OnSellButton()
    {
        if (!canSell)
        {
            return;
        }

        if (!ReferenceEquals(SellClick, null))
        {
            SellClick();
        }
    }

    public void OnCancelSellButton()
    {
        if (!ReferenceEquals(CancelSellClick, null))
        {
            CancelSellClick();
        }
    }
}
