/*
 * Asset for one item type, created from the Item entry of the asset menu; inventory code compares
 * items by object reference, so two assets with the same id count as different items.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Item")]
public class Item : ScriptableObject
{
    public string id;
    public Sprite sprite;
}
