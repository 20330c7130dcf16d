/*
 * Sets the object's local position from its sprite's pivot, on Start and whenever the manualOffset
 * box is ticked in the inspector.
 */
using UnityEngine;

public class GfxOffset : MonoBehaviour
{
    [Header("Debug")]
    [SerializeField] public bool manualOffset;
    private SpriteRenderer spriteRenderer;

    private void OnValidate()
    {
        if (!manualOffset) return;
        // Clearing the flag right away makes the box behave as a one-shot button.
        manualOffset = false;
        ApplyOffset();
    }

    void Start()
    {
        ApplyOffset();
    }

    private void ApplyOffset()
    {
        if (!spriteRenderer) spriteRenderer = GetComponent<SpriteRenderer>();

        if (spriteRenderer != null && spriteRenderer.sprite != null)
        {
            Sprite sprite = spriteRenderer.sprite;
            Vector2 pivot = sprite.pivot; // en pixels
            // The offset is the pivot in units minus half the sprite size. A 2x2-unit sprite at 16
            // pixels per unit with pivot (16,0) gives (0,-1).
            Vector2 spriteSize = sprite.bounds.size; // taille en unités

            // Convertir le pivot en unités
            Vector2 offset = new Vector2(
                pivot.x / sprite.pixelsPerUnit - spriteSize.x / 2,
                pivot.y / sprite.pixelsPerUnit - spriteSize.y / 2
            );

            // Appliquer l'offset
            transform.localPosition = offset;
        }
        else
        {
            Debug.LogWarning("SpriteRenderer ou Sprite non trouvé.");
        }
    }
}
