/*
 * Prop asset holding spawn rules, sprite variants, walkability, hit points and rewards.
 * GetPropVariation picks a sprite from the shared variation map at the prop's grid cell, so a cell
 * always shows the same variant.
 */
using UnityEngine;

[CreateAssetMenu(menuName ="Prop")]
public class PropSettings : ScriptableObject {
    public string id;

    [Space(10), Range(0, 1)]
    public float spawnProbability;
    public TileSettings[] spawnTiles;

    [Space(10)]
    public SpriteGfx[] sprites;

    [Header("Stats")]
    public bool walkable;
    public int hp;

    [Space(10)]
    public Reward[] rewards;

    SpriteGfx GetPropVariation(float variationValue) {
        var variationsCount = sprites.Length;
        // With 3 sprites, 0.5 gives floor(1.5) = 1, and 1.0 gives 3, clamped to 2.
        var propVariationIndex = Mathf.FloorToInt(variationValue * variationsCount);
        propVariationIndex = Mathf.Clamp(propVariationIndex, 0, variationsCount - 1);
        return sprites[propVariationIndex];
    }

    public SpriteGfx GetPropVariation(Vector2 position) {
        (int x, int y) = Utilities.WorldPosToGrid(position);
        return GetPropVariation(WorldManager.propsVariationRandomMap[x, y]);

    }
}

[System.Serializable]
public class SpriteGfx {
    public Sprite principalSprite;
    public Sprite shadowSprite;

}
