/*
 * Lays out one map location beside its siblings and keeps its sprites in height-based draw order.
 * The sibling index is its slot: it sets the mask and contents sorting orders, stretches the mask
 * to the world camera's visible width, places the location at slot times width plus border, and
 * puts the border markers beside the edges. Outside play mode, Update repeats this every frame and
 * re-sorts child renderers, so editor changes show at once. Other components call
 * SetOrderBasedOnYAxis to sort their own objects.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MapLocationController : MonoBehaviour
{
    #region serialized variables

    [SerializeField]
    private LocationItem _resource;

    [SerializeField]
    private SpriteMask _maskObject;

    [SerializeField]
    private UnityEngine.Rendering.SortingGroup _contents;

    [SerializeField]
    private Borders _borders;

    #endregion

    private const float BORDER_WIDTH = 1.6f;

    private Camera _worldCamera;
    private float _worldCameraWidth;
    /// <summary>
    /// Sibling index under the parent; drives both the horizontal slot and the sorting orders.
    /// </summary>
    private int _locationOrder;

    #region

    public LocationItem Resource { get { return _resource; } }
    public bool IsOpened { get { return Missions.IsLocationOpened(_resource.ResourceId); } }

    #endregion

    #region Unity Handlers

    private void Awake()
    {
        // With no object tagged WorldCamera this throws a NullReferenceException.
        _worldCamera = GameObject.FindGameObjectWithTag("WorldCamera").GetComponent<Camera>();
        _locationOrder = transform.GetSiblingIndex();
    }

    private void Start()
    {
        AdoptResolution();
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            // Awake is re-run so camera and sibling index follow edits made in the editor.
            Awake();

            AdoptResolution();
            ResortChilds(transform, 0, 6);
        }
    }

    #endregion

    #region helpers

    private void AdoptResolution()
    {
        // Mask range and contents order share the index: location 2 gets mask back 1, front 2 and
        // contents 2.
        _maskObject.backSortingOrder = _locationOrder - 1;
        _maskObject.frontSortingOrder = _locationOrder;
        _contents.sortingOrder = _locationOrder;

        // Screen corners are mapped into this location's local space, giving the visible width in
        // local units.
        var leftWorld = transform.InverseTransformPoint(_worldCamera.ScreenToWorldPoint(Vector3.zero));
        var rightWorld = transform.InverseTransformPoint(_worldCamera.ScreenToWorldPoint(new Vector3(_worldCamera.pixelWidth, _worldCamera.pixelHeight, 0f)));
        _worldCameraWidth = rightWorld.x - leftWorld.x;

        // Example: width 10 at index 2 puts the location at x = (10 + 1.6) * 2 = 23.2.
        var x = (_worldCameraWidth + BORDER_WIDTH) * _locationOrder;

        var transformScale = _maskObject.transform.localScale;
        // Mask is 1% wider than the view, e.g. 10.1 for width 10.
        transformScale.x = _worldCameraWidth * 1.01f;
        _maskObject.transform.localScale = transformScale;
        transform.localPosition = new Vector3(x, 0f, 0f);

        if (_borders != null)
        {
            if (_borders.Left)
            {
                // 0.8 is half of BORDER_WIDTH, so each marker sits in the middle of the gap to the
                // neighbor.
                _borders.Left.localPosition = new Vector3(-_worldCameraWidth / 2f - 0.8f, 2.5f, 0f);
            }

            if (_borders.Right)
            {
                _borders.Right.localPosition = new Vector3(_worldCameraWidth / 2f + 0.8f, 2.5f, 0f);
            }
        }
    }

    /// <summary>
    /// Walks up to maxDepth levels below tr, giving each renderer a height-based order, and each
    /// sorting group as well below the first level. Children with IgnoreOrderResorting are skipped
    /// along with their subtrees. First-level children are always descended; deeper, descent stops
    /// at a sorting group, which is ordered as one unit.
    /// </summary>
    private void ResortChilds(Transform tr, int depth, int maxDepth)
    {
        depth += 1;

        if (depth > maxDepth)
            return;

        for (int i = 0; i < tr.childCount; i++)
        {
            var childTr = tr.GetChild(i);
            var childResortWhitelist = childTr.GetComponent<IgnoreOrderResorting>();

            if (childResortWhitelist != null)
                continue;

            var childRender = childTr.GetComponent<Renderer>();
            var childSortingGroup = depth == 1 ? null : childTr.GetComponent<UnityEngine.Rendering.SortingGroup>();

            if (childRender != null)
            {
                SetOrderBasedOnYAxis(childTr, childRender);
            }

            if (childSortingGroup != null)
            {
                SetOrderBasedOnYAxis(childTr, childSortingGroup);
            }

            if (childSortingGroup == null || depth == 1)
            {
                ResortChilds(childTr, depth, maxDepth);
            }
        }
    }

    public void SetOrderBasedOnYAxis(Transform tr, Renderer render)
    {
        int newOrder = GetOrderBasedOnYAxis(tr);

        if (render != null && newOrder != render.sortingOrder)
        {
            render.sortingOrder = newOrder;

            if (!Application.isPlaying)
            {
                Debug.Log("Changed sortingOrder of " + render.name + " to: " + newOrder);
            }
        }
    }

    public void SetOrderBasedOnYAxis(Transform tr, UnityEngine.Rendering.SortingGroup group)
    {
        int newOrder = GetOrderBasedOnYAxis(tr);

        if (group != null && newOrder != group.sortingOrder)
        {
            group.sortingOrder = newOrder;

            if (!Application.isPlaying)
            {
                Debug.Log("Changed sortingOrder of " + group.name + " to: " + newOrder);
            }
        }
    }

    /// <summary>
    /// Lower objects draw on top: 20 minus twice the local y, rounded, plus any MapDrawOrderOffset.
    /// Example: y = 3.2 gives 20 - 6 = 14, y = -1 gives 22.
    /// </summary>
    public int GetOrderBasedOnYAxis(Transform tr)
    {
        var locationTr = transform;
        var relativePos = locationTr.InverseTransformPoint(tr.position);

        int orderNum = 20 - Mathf.RoundToInt(2f * relativePos.y);

        Map.MapDrawOrderOffset offset = tr.GetComponent<Map.MapDrawOrderOffset>();

        orderNum += offset == null ? 0 : offset.OrderOffset;

        return orderNum;
    }

    public bool ContainsPoint(Vector3 world)
    {
        // Moves the point onto the mask's z so that only x and y decide the bounds test.
        world.z = _maskObject.transform.position.z;

        return _maskObject.bounds.Contains(world);
    }

    #endregion

    /// <summary>
    /// Optional edge markers; either one may be left unassigned.
    /// </summary>
    [System.Serializable]
    public class Borders
    {
        public Transform Left;
        public Transform Right;
    }
}
