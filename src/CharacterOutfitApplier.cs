/*
 * Dresses a character's Spine skeleton. It builds a slot-to-attachment map and sets each
 * attachment on the skeleton. The three Setup methods replace the stored map completely, while
 * EquipItem merges one item's slots into it. This keeps the stored map in step with what the
 * skeleton shows.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;
using LastHero;

public class CharacterOutfitApplier : MonoBehaviour
{
    public CharacterConstructor Info;

    /// <summary>
    /// Starts empty, so an EquipItem call made before any Setup call records only the item's own
    /// slots.
    /// </summary>
    private Dictionary<string, string> suit = new Dictionary<string, string>();
    private bool defaultOutfit = true;

    public void SetupVisitor(ISkeletonAnimation sa)
    {
        suit = Info.GenerateRandomOfType(CharacterClassType.Peasant);
        foreach (var attachmentSlot in suit.Keys)
        {
            sa.Skeleton.SetAttachment(attachmentSlot, suit[attachmentSlot]);
        }
        defaultOutfit = false;
    }

    public void SetupWorker(ISkeletonAnimation sa)
    {
        suit = Info.GenerateRandomOfType(CharacterClassType.Worker);
        foreach (var attachmentSlot in suit.Keys)
        {
            sa.Skeleton.SetAttachment(attachmentSlot, suit[attachmentSlot]);
        }
        defaultOutfit = false;
    }

    public void SetupHeroOutfit(ISkeletonAnimation sa, HeroItem resource)
    {
        // Passing true adds the basic parts under the hero parts.
        suit = resource.Outfit.GenerateRandom(true);
        foreach (var attachmentSlot in suit.Keys)
        {
            sa.Skeleton.SetAttachment(attachmentSlot, suit[attachmentSlot]);
        }
        defaultOutfit = false;
    }

    public void EquipItem(ISkeletonAnimation sa, string resourceId)
    {
        var outfit = Info.ItemMapping.GetOutfitForItem(resourceId);
        foreach (var attachmentSlot in outfit.Keys)
        {
            // Only the slots the item's part writes are changed. All other slots keep their
            // earlier attachments.
            suit[attachmentSlot] = outfit[attachmentSlot];
            sa.Skeleton.SetAttachment(attachmentSlot, outfit[attachmentSlot]);
        }
    }
}
