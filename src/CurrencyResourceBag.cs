/*
 * Clickable reward bag that grows in after it spawns, can be bumped, and runs a callback when
 * clicked before shrinking back into the pool. Both spawn methods take a pooled bag, set its
 * sprite by type, place it and call Setup, which registers the bag with a parent RoomBehaviour
 * when one exists. _sequence holds the running tween: Bump does nothing while it is set, and Hide
 * and OnDisable kill it. The collider stays off until the grow-in finishes, so a click cannot land
 * mid-animation.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Collider2D))]
public class CurrencyResourceBag : MonoBehaviour, IPointerClickHandler
{
    public enum Type
    {
        Gold= 0,
        Resource = 1,
        Crystal = 2,
    }

    /// <summary>
    /// True from Setup until the grow-in tween completes.
    /// </summary>
    public bool isFalling { get; private set; }
    [SerializeField] private Transform _bagShine;
    [SerializeField] private SpriteRenderer _spriteRenderer;

    [SerializeField]  private Sprite _goldSprite;
    [SerializeField]  private Sprite _resSprite;
    [SerializeField]  private Sprite _crySprite;
    
    /// <summary>
    /// Tween currently running on this bag, or null; Bump uses it as a busy flag.
    /// </summary>
    private Sequence _sequence;
    /// <summary>
    /// Run at most once, on the first click, then cleared.
    /// </summary>
    private Action _callback;
    private Collider2D _collider;

    private Type _type;
    /// <summary>
    /// The parent is set before Setup so that GetComponentInParent there can find the room;
    /// resource bags are shifted half a unit right of the given point.
    /// </summary>
    public static CurrencyResourceBag SpawnResource (Vector3 worldPosition, Action callback, Transform parent = null)
    {
        CurrencyResourceBag obj = Pooler.Spawn(PoolType.GoldResourceBag).GetComponent<CurrencyResourceBag>()
                                        .SetType(Type.Resource);
        if (parent != null)
        {
            obj.transform.SetParent(parent);
        }
        
        Vector3 newPosition = worldPosition;
        newPosition.x += 0.5f;
        // z is fixed at -0.2 whatever the input position holds.
        newPosition.z = -0.2f;
        
        obj._callback = callback;
        obj.transform.position = newPosition;
        obj.Setup();
        return obj;
    }

    public static CurrencyResourceBag SpawnCurrency (Vector3 worldPosition, Currency cur, Action callback, Transform parent = null)
    {
        // Any currency other than GOLD gets the crystal bag and sprite.
        Type type = cur == Currency.GOLD ? Type.Gold : Type.Crystal;
        CurrencyResourceBag obj = Pooler.Spawn(PoolType.GoldResourceBag).GetComponent<CurrencyResourceBag>()
                                        .SetType(type);
        
        if (parent != null)
        {
            obj.transform.SetParent(parent);
        }
        Vector3 newPosition = worldPosition;
        newPosition.z = -0.2f;
        obj._callback = callback;
        obj.transform.position = newPosition;
        obj.Setup();
        return obj;
    }
    
    private void Awake ()
    {
        _collider = GetComponent<Collider2D>();
    }

    private void Setup ()
    {
        isFalling = true;
        // Starts at 1% scale and grows to full size over 0.4 s; the collider stays disabled until
        // the tween completes.
        transform.localScale = Vector3.one * 0.01f;
        _collider.enabled = false;

        _sequence = DOTween.Sequence().Append(transform.DOScale(1, 0.4f).SetEase(Ease.OutBack)
                                               )
                .OnComplete(() => {
                                isFalling = false;
                                _sequence = null;
                                _collider.enabled = true;
                            });

        // Only bags spawned under a RoomBehaviour are registered; ReturnToPool and OnDestroy
        // remove them again.
        var room = GetComponentInParent<RoomBehaviour>();
        if (room != null)
        {
            room.AddCollectable(this);
        }
    }

    public Type GetBagType()
    {
        return _type;
    }

    /// <summary>
    /// Returns this so it can be chained after GetComponent; an undefined enum value throws.
    /// </summary>
    public CurrencyResourceBag SetType(Type type)
    {
        _type = type;
        switch (type)
        {
            case Type.Gold:
                _spriteRenderer.sprite = _goldSprite;
                break;
            case Type.Resource:
                _spriteRenderer.sprite = _resSprite;
                break;
            case Type.Crystal:
                _spriteRenderer.sprite = _crySprite;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        return this;
    }
    
    /// <summary>
    /// Skipped while any tween runs, including the grow-in, so bumps never stack; otherwise it
    /// scales to 1.2 and back to 1 over 0.35 s.
    /// </summary>
    public void Bump ()
    {
        if (_sequence != null)
        {
            return;
        }
        _sequence = DOTween.Sequence();
        _sequence.Append(transform.DOScale(1.2f, 0.2f)
                                   .SetEase(Ease.InSine)
                                   )
                 .Append(transform.DOScale(1f, 0.15f)
                                   .SetEase(Ease.OutSine)
                                   )
                 .OnComplete(() => {
                                    _sequence = null;
                            });
    }

    /// <summary>
    /// Kills the running tween first so it cannot change the scale or clear state during the
    /// shrink.
    /// </summary>
    public void Hide ()
    {
        if (_sequence != null)
        {
            _sequence.Kill();
            _sequence = null;
        }
        // Disabling the collider blocks more clicks while the bag shrinks for 0.2 s before it
        // returns to the pool.
        _collider.enabled = false;
        transform.DOScale(0, 0.2f)
                                 .SetEase(Ease.InBack)
                                 .OnComplete(() => {
                                                    _sequence = null;
                                                    ReturnToPool();
                                                });
    }

    private void Update ()
    {
        if (_bagShine != null)
        {
            _bagShine.Rotate(Vector3.forward, Time.deltaTime * 60);
        }
    }

    /// <summary>
    /// Kills the tween when the bag is disabled, so no sequence keeps animating it.
    /// </summary>
    private void OnDisable ()
    {
        if (_sequence != null)
        {
            _sequence.Kill();
            _sequence = null;
        }
    }

    /// <summary>
    /// Does nothing when no Pooler instance exists; otherwise it unregisters from the parent room
    /// while the bag is still under it, then hands the object to the pool.
    /// </summary>
    public void ReturnToPool ()
    {
        if (Pooler.Instance == null)
        {
            return;
        }
        var room = GetComponentInParent<RoomBehaviour>();
        if (room != null)
        {
            room.RemoveCollectable(this);
        }
        Pooler.Return(PoolType.GoldResourceBag, gameObject);
    }

    /// <summary>
    /// Also unregisters when the bag is destroyed without passing through ReturnToPool.
    /// </summary>
    public void OnDestroy ()
    {
        var room = GetComponentInParent<RoomBehaviour>();
        if (room != null)
        {
            room.RemoveCollectable(this);
        }
    }


    /// <summary>
    /// The callback is cleared after it runs so the reward is granted only once, and Hide turns off
    /// the collider.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (_callback != null)
        {
            _callback();
        }

        _callback = null;
        Hide();
    }
}
