/*
 * Lays out a horizontal strip of pooled resource slots and animates its width to fit them. Slots
 * are placed by index, each cell CellWidth wide after PaddingLeft, and the strip width is
 * PaddingLeft + CellWidth × count + PaddingRight. Clicking a slot asks OnTryRemoveSlot with the
 * slot's index; on approval the slot is removed, the rest slide left and the width shrinks.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class VisitorWindowBaseTape : MonoBehaviour
{
    public float CellWidth = 74;
    public float PaddingRight = 30;
    public float PaddingLeft = 16;
    public float PaddingTop = -3;

    /// <summary>
    /// Returns whether the slot at the given index may be removed.
    /// </summary>
    public delegate bool RemoveSlotDelegate(int slotId);

    public event RemoveSlotDelegate OnTryRemoveSlot;

    private RectTransform rect;

    protected List<VisitorWindowSlot> slots = new List<VisitorWindowSlot>();

    private Tweener widthTweener;

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        Clear();
    }

    public void AddSlot(ResourceItem resource)
    {
        GameObject obj = Pooler.Spawn(PoolType.HeroWindowSlot, transform);
        VisitorWindowSlot slot = obj.GetComponent<VisitorWindowSlot>();

        slot.OnClick = OnClickSlot;
        slot.Setup(resource);
        slot.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(PaddingLeft + CellWidth / 2 + CellWidth * slots.Count, PaddingTop);

        slot.Show();

        slots.Add(slot);

        AnimateWidth();
    }

    public virtual void Clear()
    {
        // Works from the child components rather than the list, so every slot under the strip is
        // returned to the pool.
        foreach (VisitorWindowSlot item in GetComponentsInChildren<VisitorWindowSlot>())
        {
            Pooler.Return(PoolType.HeroWindowSlot, item.gameObject);
        }

        slots.Clear();

        // An empty strip is just the paddings wide, 46 with the default values.
        rect.sizeDelta = new Vector2(PaddingLeft + PaddingRight, rect.sizeDelta.y);
    }

    public void OnClickSlot(VisitorWindowSlot slot)
    {
        if (ReferenceEquals(OnTryRemoveSlot, null))
        {
            return;
        }

        // With no subscriber or a false answer, the slot stays in place.
        if (!OnTryRemoveSlot(slots.IndexOf(slot)))
        {
            return;
        }

        slots.Remove(slot);

        slot.HideAndDestroy();
        AnimateSlotsPositions();
        AnimateWidth();
    }

    private void ChangeWidth(float width)
    {
        rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
    }

    private void AnimateSlotsPositions()
    {
        int i = 0;

        foreach (VisitorWindowSlot slot in slots)
        {
            // Each slot starts moving 0.05 s after the one before it.
            float delay = i * 0.05f;
            float posX = PaddingLeft + CellWidth / 2 + CellWidth * i;

            slot.AnimateToPosition(delay, posX);
            i++;
        }
    }

    private void AnimateWidth()
    {
        if (widthTweener != null)
        {
            // Killing the running tween keeps two width animations from fighting.
            DOTween.Kill(widthTweener);
        }

        // E.g. two slots with the default values: 16 + 148 + 30 = 194.
        float targetWidth = PaddingLeft + CellWidth * slots.Count + PaddingRight;

        bool isBig = targetWidth > rect.sizeDelta.x;

        // A growing strip overshoots outward, while a shrinking one pulls back before settling.
        Ease easeType = isBig ? Ease.OutBack : Ease.InBack;

        widthTweener = DOTween.To(
                () => rect.sizeDelta.x,
                ChangeWidth,
                targetWidth,
                0.2f)
            .SetEase(easeType);
    }
}
