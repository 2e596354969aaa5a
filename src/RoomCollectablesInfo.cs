/*
 * Shows a centred row of up to three sprite icons for gold, crystals and resources. Setup shows or
 * hides each type. Show creates a SpriteRenderer child that scales in. Hide scales the icon out,
 * then destroys it. _visibleIcons tracks the icons currently shown, and Resort lays them out left
 * to right in _orderedTypes order, 0.7 units apart.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RoomCollectablesInfo : MonoBehaviour
{
    public enum ObjectType
    {
        Gold,
        Crystals,
        Resources
    }

    [SerializeField]
    private Transform _iconsRoot;
    [SerializeField]
    private Sprite _gold;
    [SerializeField]
    private Sprite _crystals;
    [SerializeField]
    private Sprite _resources;

    /// <summary>
    /// Each entry is removed as soon as Hide starts, so a Show during a fade-out builds a fresh
    /// icon.
    /// </summary>
    private readonly Dictionary<ObjectType, GameObject> _visibleIcons = new Dictionary<ObjectType, GameObject>();
    private ObjectType[] _orderedTypes = new[] { ObjectType.Gold, ObjectType.Crystals, ObjectType.Resources };

    public void Setup(bool haveGold, bool haveCry, bool haveResource)
    {
        if (haveGold)
        {
            Show(ObjectType.Gold);
        }
        else
        {
            Hide(ObjectType.Gold, true);
        }
        if (haveCry)
        {
            Show(ObjectType.Crystals);
        }
        else
        {
            Hide(ObjectType.Crystals, true);
        }
        if (haveResource)
        {
            Show(ObjectType.Resources);
        }
        else
        {
            Hide(ObjectType.Resources, true);
        }
    }

    /// <summary>
    /// No resort is done, since no icons remain after the three calls.
    /// </summary>
    public void CleanAndHide(bool destroyIconsImmediate = false)
    {
        Hide(ObjectType.Crystals, false);
        Hide(ObjectType.Gold, false);
        Hide(ObjectType.Resources, false);
    }

    private void Show(ObjectType type)
    {
        // A type that is already shown is left as is, with no duplicate.
        if (_visibleIcons.ContainsKey(type))
        {
            return;
        }
        var iconObject = new GameObject(type.ToString(), typeof(SpriteRenderer));
        iconObject.transform.SetParent(_iconsRoot);
        iconObject.transform.localScale = Vector3.zero;
        iconObject.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack);
        var spriteRenderer = iconObject.GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = GetSprite(type);
        spriteRenderer.sortingOrder = 151;
        _visibleIcons.Add(type, iconObject);
        // Re-centres the row to include the new icon.
        Resort();

    }

    private Sprite GetSprite(ObjectType type)
    {
        switch (type)
        {
            case ObjectType.Gold:
                return _gold;
            case ObjectType.Crystals:
                return _crystals;
            case ObjectType.Resources:
                return _resources;
            default:
                // This is reached only for values outside the three named members.
                throw new ArgumentOutOfRangeException("type", type, null);
        }
    }

    private void Hide(ObjectType type, bool resort)
    {
        if (!_visibleIcons.ContainsKey(type))
        {
            return;
        }

        var go = _visibleIcons[type];
        // DOKill(false) stops a running scale-in without completing it, so the shrink starts from
        // the current scale.
        go.transform.DOKill(false);
        go.transform.DOScale(Vector3.zero, 0.2f).OnComplete(() =>
        {
            // go is captured, so the right object is destroyed even after the dictionary entry is
            // gone.
            Destroy(go);
        });
        _visibleIcons.Remove(type);

        if (resort)
        {
            Resort();
        }
    }

    private void Resort()
    {
        var count = _visibleIcons.Count;
        // Examples: 3 icons sit at -0.7, 0 and 0.7; 2 at -0.35 and 0.35; 1 at 0.
        float startX = -(0.7f* (count -1))/2f;
        int i = 0;
        foreach (var type in _orderedTypes)
        {
            if (!_visibleIcons.ContainsKey(type))
            {
                continue;
            }
            var go = _visibleIcons[type];
            go.transform.localPosition = new Vector3(startX + i*0.7f, 0 , 0);
            i ++;
        }
    }
}
