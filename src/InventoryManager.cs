/*
 * Keeps the player's inventory as an array of Slot components and edits them in place. Adding
 * stacks onto a matching slot or fills the first empty one, removing draws the amount across
 * matching slots, and loading replaces every slot from saved data. Each change is followed by
 * Slot.UpdateContent so the slot's image and label match its content. The instance publishes
 * itself in Instance on Awake.
 */
using TMPro;
using UnityEngine;

public class InventoryManager : MonoBehaviour
{
    public static InventoryManager Instance;

    [Space(10)]
    public Slot[] slots;
    /// <summary>
    /// Editor toggle: ticking it in the inspector makes OnValidate refill slots from the children,
    /// inactive ones included, and then untick itself.
    /// </summary>
    public bool fetchSlots;

    void Awake() => Instance = this;

    void OnValidate()
    {
        if (fetchSlots == false) return;
        fetchSlots = false;

        slots = GetComponentsInChildren<Slot>(true);
    }

    /// <summary>
    /// Only the first slot holding the same item, compared by object reference, is topped up.
    /// Otherwise a copy goes into the first empty slot in array order; if every slot holds some
    /// other item, nothing is added.
    /// </summary>
    public void AddContent(Content content)
    {
        // Increase amount

        foreach (Slot slot in slots)
        {
            if (slot.content == null)                                  continue;
            if (slot.content.item != content.item)                     continue;

            slot.content.amount += content.amount;
            slot.UpdateContent();
            return;
        }

        // No slot with the item already exists

        foreach (Slot slot in slots)
        {
            if (slot.content != null)                           continue;

            slot.content = new Content{item = content.item, amount = content.amount};
            slot.UpdateContent();
            break;
        }
    }
    /// <summary>
    /// Takes from matching slots in array order. A slot with at least the remaining amount is
    /// reduced and the loop stops; a smaller slot is emptied and its count is taken off
    /// content.amount, which changes the caller's object. Removing 7 from slots of 3 and 10 empties
    /// the first, leaves content.amount at 4 and the second slot at 6. If the matching slots hold
    /// less in total, all of them are emptied.
    /// </summary>
    public void RemoveContent(Content content)
    {
        foreach (Slot slot in slots)
        {
            if (slot.content == null)                                  continue;
            if (slot.content.item != content.item)                     continue;

            if (!(slot.content.amount < content.amount))
            {
                slot.content.amount -= content.amount;
                slot.UpdateContent();
                break;
            }

            content.amount -= slot.content.amount;
            slot.content.amount = 0;
            slot.UpdateContent();
        }
    }

    /// <summary>
    /// Slot i takes entry i of the saved array. Slots past the array's end, null entries and ids
    /// that WorldAtlas can't resolve leave the slot empty, and entries past the slot count are
    /// ignored; null data or a null slot array clears every slot.
    /// </summary>
    public void LoadInventoryData(InventoryData inventoryData)
    {
        if(inventoryData?.slots != null)
        {
            SlotData[] slotDatas = inventoryData.slots;

            for (int i = 0; i < slots.Length; i++)
            {
                Slot slot = slots[i];

                if (i < slotDatas.Length)
                {
                    if (slotDatas[i] != null)
                    {
                        string id = slotDatas[i].itemId;
                        int amount = slotDatas[i].itemAmount;
                        
                        Item item = WorldAtlas.Instance.GetItem(id);
                        
                        if (item != null)
                        {
                            slot.content = new Content { item = item, amount = amount };
                        }
                        else
                        {
                            Debug.LogError($"Item with id '{id}' not found. Clearing slot.");
                            slot.content = null;
                        }
                    }
                    else
                    {
                        slot.content = null;
                    }
                }
                else
                {
                    slot.content = null;
                }

                slot.UpdateContent();
            }
        }
        else
        {
            foreach (var slot in slots)
            {
                slot.content = null;
                slot.UpdateContent();
            }
        }

        Debug.Log("Player state data has been set.");
    }
}
