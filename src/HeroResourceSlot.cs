/*
 * Shows a hero item's icon and a live count that updates from Heroes, and opens HeroInfoWindow on
 * click. Unless _dontDisable is set, Start hides the slot when the hero's warcamp part is not
 * bought. It then listens to Warcamp updates and re-enables the slot once that part is bought.
 */
using Network.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HeroResourceSlot : MonoBehaviour, IPointerClickHandler
{
    public HeroItem HeroResource;
    public Image Icon;

    public TextMeshProUGUI HeroCount;

    [SerializeField]
    private bool _dontDisable;

    private void Start()
    {
        Icon.sprite = HeroResource.IconSmall;
        Heroes.ObserveHeroClass(HeroResource).AddListener(this, (a) => 
        {
            HeroCount.text = a.ToString();
        });

        if (_dontDisable)
        {
            return;
        }

        var w = UniformItemDatabase.GetWarcampPartByHeroId(HeroResource.ResourceId);
        bool isWarcampBought = w != null && Warcamp.IsPartBought(w.ResourceId);
        if (isWarcampBought)
        {
            return;
        }

        // With no warcamp part (w is null), no listener is added, so the slot stays hidden for
        // good.
        if (w != null)
        {
            Warcamp.OnWarcampUpdated.AddListener(this, () =>
            {
                CheckWarcampBought(w.ResourceId);
            }, false);
        }

        gameObject.SetActive(false);
    }

    private void CheckWarcampBought(string resId)
    {
        if (!Warcamp.IsPartBought(resId))
        {
            return;
        }
        gameObject.SetActive(true);
        // Drops this object's warcamp listeners, so the check stops after its first success.
        Warcamp.OnWarcampUpdated.RemoveAllListeners(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        HeroInfoWindow.Instance.Show(HeroResource);
    }
}
