/*
 * Moves selected city transforms away from their rest positions as the world camera zooms in.
 * Start caches the zoom range from the first and last camera anchors and each part's local
 * position. Update then recomputes every part whenever the orthographic size changes.
 */
using UnityEngine;
using System;

public class CityBehaviour : MonoBehaviour
{
    [Serializable]
    public class CityPart
    {
        [HideInInspector]
        public string Name;
        [HideInInspector]
        public Vector3 InitialPosition;
        public Transform Transform;
        public Vector3 EffectAmount;
        [Range(0.2f, 1f)]
        public float EffectStartPoint = 0.8f;
    }

    [SerializeField]
    private CityPart[] _cityParts;

    private WorldCamera _worldCamera;

    private float _minCameraSize;
    private float _maxCameraSize;
    /// <summary>
    /// Starting at -1 means the first Update does not match a real camera size, so it always
    /// positions the parts.
    /// </summary>
    private float _lastOrtoSize = -1.0f;

    private void OnValidate()
    {
        foreach (var cityPart in _cityParts)
        {
            cityPart.Name = cityPart.Transform.name;
        }
    }

    private void Start()
    {
        _worldCamera = GameObject.FindGameObjectWithTag("WorldCamera").GetComponent<WorldCamera>();

        _minCameraSize = _worldCamera.ZoomAnchors[0].AnchorOrtoSize;
        _maxCameraSize = _worldCamera.ZoomAnchors[_worldCamera.ZoomAnchors.Length - 1].AnchorOrtoSize;
        foreach (var cityPart in _cityParts)
        {
            // Offsets are added to this cached rest position, so they do not build up across
            // frames.
            cityPart.InitialPosition = cityPart.Transform.localPosition;
        }
    }

    private void Update()
    {
        float orthographicSize = _worldCamera.Camera.orthographicSize;
        if (_lastOrtoSize == orthographicSize)
        {
            return;
        }

        foreach (var cityPart in _cityParts)
        {
            // Example: sizes 5 to 20 with start point 0.8 give a range of 5–16. Size 10.5 gives t
            // 0.5, and size 16 or larger gives t 0, the rest position.
            float t = 1f - Mathf.InverseLerp(_minCameraSize, _maxCameraSize * cityPart.EffectStartPoint, orthographicSize);

            cityPart.Transform.localPosition = cityPart.InitialPosition + cityPart.EffectAmount * t;
        }

        _lastOrtoSize = orthographicSize;
    }
}
