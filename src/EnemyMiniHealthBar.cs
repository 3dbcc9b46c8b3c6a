/*
 * Builds a small two-sprite health bar as a child of the enemy, using one shared 1x1 white sprite
 * scaled to pixel-style sizes. Awake, OnEnable, OnValidate and LateUpdate each make sure the
 * references, sprite and child objects exist before acting, so under ExecuteAlways the bar also
 * works in edit mode. HealthChanged events resize the fill, and each LateUpdate cancels the
 * parent's scale and places the bar above the enemy sprite.
 */
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(Health))]
public sealed class EnemyMiniHealthBar : MonoBehaviour
{
    [Header("Fill (pixels)")]
    [SerializeField] private int fillWidthPx = 12;   // inner bar width
    [SerializeField] private int fillHeightPx = 2;   // inner bar height

    [Header("Background (pixels)")]
    [SerializeField] private int backPadXPx = 1;     // left/right padding
    [SerializeField] private int backPadYPx = 1;     // top/bottom padding

    /// <summary>
    /// Each bar pixel becomes this many world units. The value is floored at 0.000001 before use,
    /// so zero or negative values don't collapse the bar.
    /// </summary>
    [Header("World Scaling")]
    [Tooltip("How big 1 'pixel' is in world units. Smaller = thinner bars.")]
    [SerializeField] private float pixelsToWorld = 0.008f;

    [SerializeField] private int backHeightOverridePx = 0; // set to e.g. 4 to make background thinner than inner+pad

    [Header("Offset")]
    [SerializeField] private float yOffset = 0.10f;

    [Header("Look")]
    [SerializeField] private Color backColor = new Color(0f, 0f, 0f, 0.85f);
    [SerializeField] private Color fillColor = new Color(0.2f, 1f, 0.2f, 1f);

    /// <summary>
    /// The bar is checked against a fill ratio of 0.999 rather than 1, so float rounding in the
    /// division still counts as full.
    /// </summary>
    [Header("Behaviour")]
    [SerializeField] private bool hideWhenFull = true;

    [Header("Rendering")]
    [SerializeField] private int sortingOrderOffset = 50;

    private Health _health;
    private SpriteRenderer _enemySR;
    private Transform _barRoot;
    private SpriteRenderer _backSR;
    private SpriteRenderer _fillSR;

    private static Sprite _pixelSprite;

    private void Awake()
    {
        if (!CanBuildInThisContext()) return;
        EnsureRefs();
        EnsurePixelSprite();
        EnsureBuilt();
        RefreshAll();
    }

    private void OnEnable()
    {
        if (!CanBuildInThisContext()) return;
        EnsureRefs();
        EnsurePixelSprite();
        EnsureBuilt();
        // Subscribing here rather than in Awake pairs each enable with the unsubscribe in
        // OnDisable.
        if (_health != null) _health.HealthChanged += OnHealthChanged;
        RefreshAll();
    }

    private void OnDisable()
    {
        if (_health != null) _health.HealthChanged -= OnHealthChanged;
    }

    private void LateUpdate()
    {
        if (!CanBuildInThisContext()) return;
        EnsureRefs();
        EnsurePixelSprite();
        EnsureBuilt();
        ApplyScaleCompensation();
        PositionBar();
    }

    private void OnValidate()
    {
        if (!CanBuildInThisContext()) return;
        EnsureRefs();
        EnsurePixelSprite();
        EnsureBuilt();
        RefreshAll();
    }

    // ---------------- helpers ----------------

    private void EnsureRefs()
    {
        if (_health == null) _health = GetComponent<Health>();
        // Takes the first SpriteRenderer on this object or its children. Its bounds drive the
        // bar's height, and its sorting settings drive the bar's layering.
        if (_enemySR == null) _enemySR = GetComponentInChildren<SpriteRenderer>();
    }

    private void EnsureBuilt()
    {
        // The bar is rebuilt only when one of the three cached references is missing, for example
        // after a domain reload clears these non-serialized fields.
        if (_barRoot != null && _backSR != null && _fillSR != null) return;

        // If we’re recreating, make sure we don’t duplicate in Play Mode
        var old = transform.Find("MiniHealthBar");
        // In play mode the stale child is destroyed and a fresh bar is built below. Destroy is
        // deferred, so the old object lingers until the frame ends.
        if (old != null && Application.isPlaying)
            Destroy(old.gameObject);
        // In edit mode the bar kept from before a reload or recompile is taken back, so no second
        // "MiniHealthBar" builds up.
        else if (old != null && old.Find("Back") && old.Find("Fill"))
        {
            _barRoot = old;
            _backSR = old.Find("Back").GetComponent<SpriteRenderer>();
            _fillSR = old.Find("Fill").GetComponent<SpriteRenderer>();
            _backSR.sprite = _pixelSprite;
            _fillSR.sprite = _pixelSprite;
            return;
        }

        _barRoot = new GameObject("MiniHealthBar").transform;
        _barRoot.SetParent(transform, false);

        _backSR = new GameObject("Back").AddComponent<SpriteRenderer>();
        _backSR.transform.SetParent(_barRoot, false);
        _backSR.sprite = _pixelSprite;

        _fillSR = new GameObject("Fill").AddComponent<SpriteRenderer>();
        _fillSR.transform.SetParent(_barRoot, false);
        _fillSR.sprite = _pixelSprite;

        string layer = _enemySR ? _enemySR.sortingLayerName : "Default";
        int order = _enemySR ? _enemySR.sortingOrder : 0;

        _backSR.sortingLayerName = layer;
        _fillSR.sortingLayerName = layer;

        // The fill sorts one above the background, and both sit sortingOrderOffset above the enemy
        // sprite. For example, enemy order 3 gives 53 and 54.
        _backSR.sortingOrder = order + sortingOrderOffset;
        _fillSR.sortingOrder = order + sortingOrderOffset + 1;
    }

    private void RefreshAll()
    {
        if (_backSR == null || _fillSR == null) return;

        _backSR.color = backColor;
        _fillSR.color = fillColor;

        LayoutBackground();
        ApplyScaleCompensation();
        PositionBar();

        if (_health != null)
        {
            // Integer HP is cast to float before dividing, so 7 of 10 gives 0.7. A max of zero or
            // less yields 0.
            float pct = (_health.MaxHP <= 0) ? 0f : Mathf.Clamp01((float)_health.CurrentHP / _health.MaxHP);
            UpdateFill(pct);

            if (_barRoot != null && hideWhenFull)
                _barRoot.gameObject.SetActive(pct < 0.999f);
        }
    }

    private void LayoutBackground()
    {
        if (_backSR == null) return;

        // keep scale sane
        float unitsPerPixel = Mathf.Max(0.000001f, pixelsToWorld);

        // With the defaults, the background is 12 + 1*2 = 14 by 2 + 1*2 = 4 pixels. At 0.008 units
        // per pixel, that is 0.112 by 0.032 units.
        int totalWidthPx = fillWidthPx + backPadXPx * 2;
        int totalHeightPx = (backHeightOverridePx > 0) ? backHeightOverridePx : fillHeightPx + backPadYPx * 2;

        _backSR.transform.localScale = new Vector3(totalWidthPx * unitsPerPixel, totalHeightPx * unitsPerPixel, 1f);
        _backSR.transform.localPosition = Vector3.zero;
    }

    private void UpdateFill(float pct)
    {
        if (_fillSR == null) return;
        pct = Mathf.Clamp01(pct);

        float unitsPerPixel = Mathf.Max(0.000001f, pixelsToWorld);

        // For example, 12 pixels at 0.7 gives 8.4, which rounds to 8, so the fill shrinks in
        // whole-pixel steps.
        int fillPx = Mathf.RoundToInt(fillWidthPx * pct);
        fillPx = Mathf.Clamp(fillPx, 0, fillWidthPx);

        // Width shrinks from the right, anchored at the left edge
        float widthWorld = fillPx * unitsPerPixel;
        float heightWorld = fillHeightPx * unitsPerPixel;

        _fillSR.transform.localScale = new Vector3(widthWorld, heightWorld, 1f);

        // The left edge stays at minus half the full fill width, and the center moves right by
        // half the current width. With 8 of 12 pixels at 0.008, the center is -0.048 + 0.032 =
        // -0.016.
        float leftEdge = -(fillWidthPx * unitsPerPixel) * 0.5f;
        _fillSR.transform.localPosition = new Vector3(leftEdge + widthWorld * 0.5f, 0f, 0f);

        _fillSR.enabled = fillPx > 0;
    }

    private void ApplyScaleCompensation()
    {
        if (_barRoot == null) return;

        Vector3 s = transform.lossyScale;
        // The root takes the reciprocal of the enemy's world scale, so the bar keeps a fixed world
        // size. A scale of 2 gives 0.5, a mirrored negative scale gives a negative factor that
        // cancels the flip, and near-zero axes fall back to 1.
        float invX = (Mathf.Abs(s.x) > 0.00001f) ? (1f / s.x) : 1f;
        float invY = (Mathf.Abs(s.y) > 0.00001f) ? (1f / s.y) : 1f;

        _barRoot.localScale = new Vector3(invX, invY, 1f);
    }

    private void PositionBar()
    {
        if (_barRoot == null) return;

        float barY = yOffset;

        if (_enemySR != null)
        {
            // bounds are in world units
            float extentY = _enemySR.bounds.extents.y;
            // Dividing the world half-height by the world y scale turns it into local units,
            // because the bar root is positioned in this object's space.
            float parentYScale = Mathf.Max(0.0001f, transform.lossyScale.y);

            // convert that extent from world unit space to this object's local units
            // (we don't know the enemy's sprite pivot for sure, but this gets us "top of sprite" close)
            barY = (extentY / parentYScale) + yOffset;
        }

        _barRoot.localPosition = new Vector3(0f, barY, 0f);
        _barRoot.localRotation = Quaternion.identity;
    }

    private void OnHealthChanged(float current, float max)
    {
        float pct = (max <= 0) ? 0f : Mathf.Clamp01(current / max);
        UpdateFill(pct);

        if (_barRoot != null && hideWhenFull)
            _barRoot.gameObject.SetActive(pct < 0.999f);
    }

    private bool CanBuildInThisContext()
    {
        return true;
    }

    private static void EnsurePixelSprite()
    {
        if (_pixelSprite != null) return;

        // The sprite built from this white texel uses 1 pixel per unit, so a localScale value
        // equals its drawn size in parent units. SpriteRenderer.color then tints it for the back
        // and the fill.
        var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        tex.SetPixel(0, 0, Color.white);
        tex.Apply();
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;

        // 1 pixel sprite centered
        _pixelSprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
    }
}
