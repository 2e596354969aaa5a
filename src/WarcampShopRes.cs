/*
 * Displays one required resource as held/needed, for example 3/5, coloured green when the held
 * amount reaches the need and red otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WarcampShopRes : MonoBehaviour
{
    [SerializeField] private Image _resourceImage;
    [SerializeField] private TextMeshProUGUI _counter;
    
    private readonly Color _notEnoughColor = new Color(1, 0.35f, 0.35f, 1);
    private readonly Color _enoughColor = new Color(0.42f, 0.7f, 0.13f, 1);
    
    public void Setup(ResourceAmount resource, long availableResources)
    {
        _resourceImage.sprite = resource.resource.Icon;
        _counter.text         = string.Format("{0}/{1}", availableResources, resource.amount);
        _counter.color = availableResources >= resource.amount ? _enoughColor : _notEnoughColor;
    }
}
