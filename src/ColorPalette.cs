/*
 * Runs a palette of color swatches. Awake finds every child ColorSelector and wires it to
 * OnColorClick. A click moves the shared check icon onto the clicked swatch and sends a decoration
 * item built from that color's resource id through StorageEvents.ItemChoosed. When room editing
 * starts, the check icon moves onto the swatch that matches the room's current color.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExEvent;
using LastHero.Network.Data;

[RequireComponent(typeof(Animator))]
public class ColorPalette : BasicButtonTape
{
    public Image CheckIcon;
    [SerializeField] private AudioClip _paletteOpenSound;
    [SerializeField] private AudioClip _paletteSelectSound;

    private List<ColorSelector> selectors = new List<ColorSelector>();


    public override void Hide()
    {
        // The open sound plays only when the palette actually goes from shown to hidden, so
        // repeated Hide calls stay silent; Show below works the same way.
        if (isShown)
            SharedAudio.Play(_paletteOpenSound);

        base.Hide();
    }

    public override void Show()
    {
        if (!isShown)
            SharedAudio.Play(_paletteOpenSound);

        base.Show();
    }

    protected override void Awake()
    {
        base.Awake();
        var cs = GetComponentsInChildren<ColorSelector>();
        foreach (var colorSelector in cs)
        {
            colorSelector.Setup(OnColorClick);
            selectors.Add(colorSelector);
        }
    }

    void OnColorClick(ColorSelector sel, ColorItem colorItem)
    {
        SharedAudio.Play(_paletteSelectSound);
        // Reparenting and then resetting local position and scale centres the icon on the clicked
        // swatch at its normal size.
        CheckIcon.transform.SetParent(sel.transform);
        CheckIcon.transform.localPosition = Vector3.zero;
        CheckIcon.transform.localScale = Vector3.one;

        Debug.LogWarning("Create temp item");
        // The item uses AbstractRoomItemData.FAKE_ID instead of a real item id and carries only
        // the chosen color.
        var data = new DecorationItemData(AbstractRoomItemData.FAKE_ID, null, colorItem.ResourceId);
        StorageEvents.ItemChoosed.Call(data, false);
    }

    [ExEventHandler(typeof(RoomEditorEvents.StartEdit))]
    void OnRoomEditorStarted(RoomEditorEvents.StartEdit e) {
        foreach (var sel in selectors)
        {
            // If no swatch matches the room color, the icon stays where it was.
            if(sel.Item.ResourceId == e.Room.color) {
                CheckIcon.transform.SetParent(sel.transform);
                CheckIcon.transform.localPosition = Vector3.zero;
                CheckIcon.transform.localScale = Vector3.one;
            }
        }
    }
}
