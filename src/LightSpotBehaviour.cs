/*
 * Flickers a sprite's alpha every frame: a randomly drifting rise speed works against a fixed fall
 * speed, and alpha stays between 70% of MaxAlpha and MaxAlpha.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]

public class LightSpotBehaviour : MonoBehaviour
{
    private SpriteRenderer sr;
    private Color currentColor;
    [Range(0.3f,1.0f)]
    public float Alpha = 0.7f;
    [Range(0.3f,1.0f)]
    public float MaxAlpha = 0.8f;
    [Range(0.5f,2.0f)]
    public float AlphaDecrementSpeed = 2.0f;
    [Range(-1.0f, 0.0f)]

    public float AlphaIncMin = -0.22f;
    [Range(0.0f, 1.0f)]

    public float AlphaIncMax = 0.33f;
    private float alphaIncrementSpeed = 1.0f;
    private float maxFlick = 5.0f;
    private float minFlick = 1.0f;
    private float alphaJumpBack = 0.3f;
    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();

        currentColor = sr.color;
    }

    private void Update()
    {
        // The rise speed does a random walk clamped to 1..5; from 1.0, a draw of 0.2 gives 1.2.
        alphaIncrementSpeed += Random.Range(AlphaIncMin, AlphaIncMax);
        if (alphaIncrementSpeed < minFlick)
        {
            alphaIncrementSpeed = minFlick;
        }
        if(alphaIncrementSpeed > maxFlick)
        {
            alphaIncrementSpeed = maxFlick;
        }

        // Net change per frame is (rise speed - AlphaDecrementSpeed) * deltaTime; with the
        // defaults, a speed above 2 brightens and one below 2 dims.
        Alpha -= Time.deltaTime * AlphaDecrementSpeed;
        Alpha += Time.deltaTime * alphaIncrementSpeed;
        float minAlpha = MaxAlpha * 0.7f;

        // Hitting either bound pushes the rise speed 0.3 the other way so the light turns back;
        // with MaxAlpha 0.8 the floor is 0.56.
        if (Alpha < minAlpha)
        {
            Alpha = minAlpha;
            alphaIncrementSpeed += alphaJumpBack;
        }

        if (Alpha > MaxAlpha)
        {
            Alpha = MaxAlpha;
            alphaIncrementSpeed -= alphaJumpBack;
        }

        currentColor.a = Alpha;
        sr.color = currentColor;
    }
}
