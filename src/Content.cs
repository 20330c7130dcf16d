/*
 * Pairs an item with a count and turns it into the sprite and label text a slot shows; with no
 * item it falls back to the shared empty-slot sprite and an empty label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;

public class Content
{
    public Item item;
    public int amount;

    public (Sprite, string) GetGfx()
    {
        if(item is not null)
            return (item.sprite, amount.ToString());
        else
            return GetEmptyGfx();
    }
    public static (Sprite, string) GetEmptyGfx() => (TransmittedDataManager.Instance.emptySlot, "");
}
