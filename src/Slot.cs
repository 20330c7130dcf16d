/*
 * A clickable inventory cell holding one Content stack. Left and right clicks are handed to
 * MouseInventory, which moves content between the cursor and this slot and then calls
 * UpdateContent to bring the image and label in step with content.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;

public class Slot : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
{
    public Content content;

    [Header("References")]
    public Image slotBackground;
    public Image slotImage;
    public TMP_Text slotText;

    [Header("Debug")]
    public Item debugStartContentItem;
    public int debugStartContentAmount;

    /// <summary>
    /// A set debug item replaces whatever content the slot held when Start runs, including content
    /// loaded before it.
    /// </summary>
    void Start()
    {
        if (debugStartContentItem != null)
        {
            content = new Content { item = debugStartContentItem, amount = debugStartContentAmount };
        }

        UpdateContent();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {}   
    public void OnPointerExit(PointerEventData eventData)
    {}   
    public void OnPointerClick(PointerEventData eventData)
    {
        // Buttons other than left and right fall through and do nothing.
        switch (eventData.button)
        {
            case PointerEventData.InputButton.Left:
                MouseInventory.HandleSlotLeftInteraction(this);
                break;
            case PointerEventData.InputButton.Right:
                MouseInventory.HandleSlotRightInteraction(this);
                break;
        }

    }

    /// <summary>
    /// Any caller that changes content must call this afterwards. A stack at zero is turned into
    /// null here, so a zero count ends up as an empty slot, and the method recurses once to draw
    /// the empty graphic.
    /// </summary>
    public void UpdateContent()
    {
        if (content == null)
        {
            (slotImage.sprite, slotText.text) = Content.GetEmptyGfx();
        }
        else if (content.amount == 0)
        {
            content = null;
            UpdateContent();
        }
        else
        {
            (slotImage.sprite, slotText.text) = content.GetGfx();
        }
    }
}
