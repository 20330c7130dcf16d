/*
 * Checks tile lookup, prop lookup, reward drops, walkability and both pathfinding algorithms on a
 * 5×5 world. WorldAtlas.Instance and the WorldManager maps are static, so the constructor rebuilds
 * them before each test. Each test then changes a few cells of that world.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the world rests on, on a small hand-made world.</summary>
public class WorldRulesTests
{
    readonly TileSettings water = new() { spawnHeight = 0.3f, speedMultiplier = 0 };
    readonly TileSettings sand = new() { spawnHeight = 0.4f, speedMultiplier = 0.5f };
    readonly TileSettings grass = new() { spawnHeight = 1, speedMultiplier = 1 };
    readonly PropSettings tree = new() { id = "tree", spawnProbability = 0.1f, hp = 3 };
    readonly PropSettings flowers = new() { id = "flowers", spawnProbability = 0.2f, walkable = true, hp = 1 };

    /// <summary>
    /// Every cell gets noise 0.9, which is at or below grass's 1 and above sand's 0.4, so it is
    /// grass. Every cell also gets an empty PropObject, so tests can set currentProp without null
    /// checks.
    /// </summary>
    public WorldRulesTests()
    {
        var atlas = new GameObject("WorldAtlas").AddComponent<WorldAtlas>();
        (atlas.tileAtlas, atlas.propAtlas) = (new[] { water, sand, grass }, new[] { tree, flowers });
        WorldAtlas.Instance = atlas;
        WorldManager.terrainNoiseMap = new float[5, 5];
        WorldManager.propsObjectsMap = new PropObject[5, 5];
        for (int x = 0; x < 5; x++)
            for (int y = 0; y < 5; y++)
            {
                WorldManager.terrainNoiseMap[x, y] = 0.9f;
                WorldManager.propsObjectsMap[x, y] = new GameObject("Prop").AddComponent<PropObject>();
            }
    }

    [Fact]
    public void TileIsTheFirstWhoseHeightReachesTheNoise()
    {
        Assert.Same(water, WorldAtlas.Instance.GetTileSettings(0.3f));
        // 0.31 is above water's 0.3 and at or below sand's 0.4, so sand is picked.
        Assert.Same(sand, WorldAtlas.Instance.GetTileSettings(0.31f));
        Assert.Same(grass, WorldAtlas.Instance.GetTileSettings(1f));
        // 1.5 is above every spawnHeight, and the test expects the first tile, water.
        Assert.Same(water, WorldAtlas.Instance.GetTileSettings(1.5f));
    }

    [Fact]
    public void PropIsPickedByCumulatedProbability()
    {
        // Ranges add up: tree covers up to 0.1 and flowers up to 0.1 + 0.2 = 0.3. So 0.25 gives
        // flowers, and 0.35 is past both and gives null.
        Assert.Same(tree, WorldAtlas.Instance.GetPropSettings(0.1f));
        Assert.Same(flowers, WorldAtlas.Instance.GetPropSettings(0.25f));
        Assert.Null(WorldAtlas.Instance.GetPropSettings(0.35f));
    }

    [Fact]
    public void RewardGivesItsAmountNothingForZeroAndNothingPastTheOdds()
    {
        var wood = new Item { id = "wood" };
        Reward Reward(int amount, float percentage) => new() { item = wood, rewardProbabilities = new[] { new Reward.RewardProbability { amount = amount, dropPercentage = percentage } } };
        var content = Reward(2, 100).GenerateReward();
        Assert.Equal((wood, 2), (content.item, content.amount));
        // A 100 percent drop with amount 0 still returns null, and a 0 percent drop returns null
        // for any amount.
        Assert.Null(Reward(0, 100).GenerateReward());
        Assert.Null(Reward(5, 0).GenerateReward());
    }

    [Fact]
    public void WaterAndBlockingPropsAreNotWalkable()
    {
        // Noise 0.1 is below 0.3, so the cell is water, which has speedMultiplier 0.
        WorldManager.terrainNoiseMap[0, 0] = 0.1f;
        WorldManager.propsObjectsMap[1, 0].currentProp = tree;
        WorldManager.propsObjectsMap[2, 0].currentProp = flowers;
        Assert.False(WorldManager.IsWalkable(new Vector2(0, 0)));
        Assert.False(WorldManager.IsWalkable(new Vector2(1, 0)));
        Assert.True(WorldManager.IsWalkable(new Vector2(2, 0)));
        // A fractional y still lands in a grass cell with an empty prop.
        Assert.True(WorldManager.IsWalkable(new Vector2(3, 0.4f)));
    }

    [Theory]
    [InlineData(Pathfinding.Algorithm.Astar)]
    [InlineData(Pathfinding.Algorithm.Ahstar)]
    public void PathGoesAroundABlockingPropAndWater(Pathfinding.Algorithm algorithm)
    {
        WorldManager.propsObjectsMap[2, 2].currentProp = tree;
        tree.hp = 10;
        // With the tree at (2,2) and water at (2,1), the straight route along row 2 is cut. The
        // path has to go around, for example through column 2 at y 3 or higher.
        WorldManager.terrainNoiseMap[2, 1] = 0.1f;
        // Both grids are built after the map edits above, at the world's size of 5.
        Pathfinding.Astar.GenerateGrid(5);
        Pathfinding.Ahstar.GenerateGrid(5);

        var path = Pathfinding.FindPath(algorithm, new Vector2(0, 2), new Vector2(4, 2), 0.25f, 0.3f, 0.05f).Select(n => (n.gridX, n.gridY)).ToList();

        Assert.Equal((0, 2), path.First());
        Assert.Equal((4, 2), path.Last());
        Assert.DoesNotContain((2, 2), path);
        Assert.DoesNotContain((2, 1), path);
        // Each pair of neighbouring nodes must be exactly one orthogonal step apart. This rules
        // out diagonal moves, jumps and repeated nodes.
        Assert.All(path.Zip(path.Skip(1)), step => Assert.Equal(1, System.Math.Abs(step.First.gridX - step.Second.gridX) + System.Math.Abs(step.First.gridY - step.Second.gridY)));
    }
}
