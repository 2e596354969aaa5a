/*
 * Builds the hero info window under the given UI parent and returns it, with icon, name and
 * description texts, three slots each holding an icon child, and a close button wired to Close.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastHero.Start
{
    // The hero's card (warcamp and map): icon, name, description and the resources training takes.
    public static class HeroInfoWindowBuilder
    {
        /// <summary>
        /// Sizes both slot arrays, and the loop names the children from zero: Slot0 to Slot2 and
        /// SlotIcon0 to SlotIcon2.
        /// </summary>
        const int SlotCount = 3;

        public static HeroInfoWindow Build(Transform ui)
        {
            var window = Kit.Window<HeroInfoWindow>("HeroInfoWindow", ui);
            var root = window.transform;
            window.HeroIcon = Kit.Add<Image>(root, "HeroIcon");
            window.HeroName = Kit.Add<TextMeshProUGUI>(root, "HeroName");
            window.HeroDescription = Kit.Add<TextMeshProUGUI>(root, "HeroDescription");
            window.Slots = new Image[SlotCount];
            window.SlotsIcons = new Image[SlotCount];
            for (var i = 0; i < SlotCount; i++)
            {
                window.Slots[i] = Kit.Add<Image>(root, "Slot" + i);
                window.SlotsIcons[i] = Kit.Add<Image>(window.Slots[i].transform, "SlotIcon" + i);
            }
            // This tint is half transparent, while the chest info window greys its slots instead.
            window.ColorUnnecessary = new Color(1f, 1f, 1f, 0.5f);
            Kit.Button("CloseButton", root, window.Close);
            return window;
        }
    }
}
