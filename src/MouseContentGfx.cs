/*
 * Draws the stack held by the cursor as a UI slot that follows the mouse every frame and redraws
 * whenever MouseInventory raises OnContentChanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MouseContentGfx : MonoBehaviour
{
    public RectTransform mouseSlot;
    public Image slotImage;
    public TMP_Text slotText;

    void OnEnable()
    {
        MouseInventory.OnContentChanged += UpdateMouseSlot;
    }

    void OnDisable()
    {
        MouseInventory.OnContentChanged -= UpdateMouseSlot;
    }

    void Awake()
    {
        // The held stack is a static field that outlives scene loads, so it is cleared whenever
        // this component wakes.
        MouseInventory.content = null;
    }
    void Start()
    {
        UpdateMouseSlot();
    }

    void Update()
    {
        Vector2 mousePosition = Input.mousePosition;

        // A null camera fits a Screen Space Overlay canvas, and the point is converted into the
        // parent's local space because anchoredPosition is relative to that parent.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(mouseSlot.parent as RectTransform, mousePosition, null, out Vector2 localPosition);
        mouseSlot.anchoredPosition = localPosition;
    }

    /// <summary>
    /// A held stack at zero, which right-click placing can produce, is cleared and the method
    /// recurses once to draw the empty graphic.
    /// </summary>
    void UpdateMouseSlot()
    {
        if (MouseInventory.content == null)
        {
            (slotImage.sprite, slotText.text) = Content.GetEmptyGfx();
        }
        else if (MouseInventory.content.amount == 0)
        {
            MouseInventory.content = null;
            UpdateMouseSlot();
        }
        else
        {
            (slotImage.sprite, slotText.text) = MouseInventory.content.GetGfx();
        }
    }
}
