/*
 * Terrain tile asset chosen by height, with colour and movement speed.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Tile")]
public class TileSettings : ScriptableObject {
    [Range(0f, 1f)]
    public float spawnHeight;
    public Color color;
    public float speedMultiplier = 1f;
}
