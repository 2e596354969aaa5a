/*
 * Fills one storage slot with a resource's icon and its held amount.
 */
using LastHero.Network.Data;
using UnityEngine;
using UnityEngine.UI;

public class ResourceStorageSlot : MonoBehaviour
{
	public Image ResourceIcon;

	public Text CountText;

	public void Setup(ResourceItem resource, ItemData resData)
	{
		ResourceIcon.sprite = resource.Icon;
		CountText.text = resData.amount.ToString();
	}
}
