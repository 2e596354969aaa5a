using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helpers for texts and images of the interface
/// </summary>
public static class TextExtensions
{
    /// <summary>
    /// Shows a price: the amount and the currency's icon from the text's sprite asset
    /// </summary>
    public static void SetPrice(this TMP_Text text, CurrencyAmount price)
    {
        text.text = price.amount + " <sprite name=\"" + price.name + "\">";
    }

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }
}
