using UnityEngine;

public static class MouseInventory
{
    public static Content content;
    public static event System.Action OnContentChanged;

    public static void HandleSlotLeftInteraction(Slot slot)
    {
        // Cursor has no content and pressed slot has content -> Pickup slot content

        if (content == null && slot.content != null)
        {
            content = slot.content;
            slot.content = null;

            OnContentChanged?.Invoke();
            slot.UpdateContent();
        }
        
        // Cursor has content and pressed slot has no content -> Place content

        else if (content != null && slot.content == null)
        {
            slot.content = content;
            content = null;

            OnContentChanged?.Invoke();
            slot.UpdateContent();
        }


        // Cursor and pressed slot both have content

        else if (content != null && slot.content != null)
        {
            // Items are of same type -> Add cursor amount to slot

            if (content.item == slot.content.item)
            {
                slot.content.amount += content.amount;
                content = null;
            }

            // Items are different types -> Swap

            else
            {
                Content oldContent = content;
                content = slot.content;
                slot.content = oldContent;
            }

            OnContentChanged?.Invoke();
            slot.UpdateContent();
        }
    }
    public static void HandleSlotRightInteraction(Slot slot)
    {
        // Cursor has no content and pressed slot has content -> Pickup half of the slot
        
        if (content == null && slot.content != null)
        {
            int halfAmount = Mathf.CeilToInt(slot.content.amount / 2f);

            content = new Content { item = slot.content.item, amount = halfAmount };
            slot.content.amount -= halfAmount;

            OnContentChanged?.Invoke();
            slot.UpdateContent();
        }

        // Cursor has content and pressed slot has no content -> place one content in the slot

        else if (content != null && slot.content == null)
        {
            slot.content = new Content { item = content.item, amount = 1 };
            content.amount--;

            OnContentChanged?.Invoke();
            slot.UpdateContent();
        }

        // Cursor and pressed slot both have content

        else if (content != null && slot.content != null)
        {
            // Items are of same type -> One item from the cursor is added to the slot

            if (content.item != slot.content.item) return;

            slot.content.amount++;
            content.amount--;

            OnContentChanged?.Invoke();
            slot.UpdateContent();
        }
    }
}
