/*
 * Builds square float maps indexed [x, y] for world generation. GenerateNoiseMap sums octaves of
 * Unity Perlin noise, rescales the sums to 0..1 and subtracts an edge falloff. GenerateRandomMap
 * fills each cell with a 0..1 value from a seeded generator. Both add StableHash of the feature
 * name to the seed, so each feature gets its own sequence that repeats for the same seed.
 */
using System;
using UnityEngine;

public static class Noise
{
    public static float[,] GenerateNoiseMap(int mapSize, int seed, float scale, int octaves, float persistence, float lacunarity, Vector2 offset, string featureType)
    {
        float[,] noiseMap = new float[mapSize, mapSize];

        // Add a unique offset based on the feature type to generate different noise maps
        int featureOffset = seed + StableHash(featureType);
        System.Random prng = new(featureOffset);

        // Generate octave offsets based on the seed
        Vector2[] octaveOffsets = new Vector2[octaves];
        // Offsets are drawn in octave order, so the same seed, feature and octave count give the
        // same offsets. The shared offset moves every octave by the same amount.
        for (int i = 0; i < octaves; i++) {
            float offsetX = prng.Next(-100000, 100000) + offset.x;
            float offsetY = prng.Next(-100000, 100000) + offset.y;
            octaveOffsets[i] = new Vector2(offsetX, offsetY);
        }

        float maxNoiseHeight = float.MinValue;
        float minNoiseHeight = float.MaxValue;

        float halfWidth = mapSize / 2f;

        for (int y = 0; y < mapSize; y++) {
            for (int x = 0; x < mapSize; x++) {
                float amplitude = 1;
                float frequency = 1;
                float noiseHeight = 0;

                for (int i = 0; i < octaves; i++) {
                    // Sampling is centred on the map, so changing scale zooms about the middle.
                    // Frequency grows and amplitude shrinks per octave: persistence 0.5 and
                    // lacunarity 2 give amplitudes 1, 0.5, 0.25 at frequencies 1, 2, 4.
                    float sampleX = (x - halfWidth) / scale * frequency + octaveOffsets[i].x;
                    float sampleY = (y - halfWidth) / scale * frequency + octaveOffsets[i].y;

                    float perlinValue = Mathf.PerlinNoise(sampleX, sampleY) * 2 - 1;

                    noiseHeight += perlinValue * amplitude;

                    amplitude *= persistence;
                    frequency *= lacunarity;
                }

                if (noiseHeight > maxNoiseHeight)
                    maxNoiseHeight = noiseHeight;
                if (noiseHeight < minNoiseHeight)
                    minNoiseHeight = noiseHeight;

                noiseMap[x, y] = noiseHeight;
            }
        }

        float[,] falloffMap = GenerateFalloffMap(mapSize);

        for (int y = 0; y < mapSize; y++)
        {
            for (int x = 0; x < mapSize; x++)
            {
                // Sums of several octaves can leave the -1..1 range, so they are remapped to 0..1
                // using the observed extremes. Mathf.InverseLerp returns 0 when min equals max.
                noiseMap[x, y] = Mathf.InverseLerp(minNoiseHeight, maxNoiseHeight, noiseMap[x, y]);

                // Subtracting the falloff and clamping pushes cells near the border down to 0.
                noiseMap[x, y] = Mathf.Clamp01(noiseMap[x, y] - falloffMap[x, y]);
            }
        }

        return noiseMap;
    }

    public static float[,] GenerateNoiseMap(WorldOptionsData worldOptionsData, string featureType) {
        return GenerateNoiseMap(worldOptionsData.mapSize, worldOptionsData.seed, worldOptionsData.noiseScale, worldOptionsData.octaves, worldOptionsData.persistence, worldOptionsData.lacunarity, worldOptionsData.offset, featureType);
    }

    public static float[,] GenerateRandomMap(int mapSize, int seed, Vector2 offset, string featureType)
    {
        float[,] noiseMap = new float[mapSize, mapSize];

        // Add a unique offset based on the feature type to generate different noise maps
        int featureOffset = seed + StableHash(featureType);
        System.Random prng = new(featureOffset);

        for (int y = 0; y < mapSize; y++)
        {
            for (int x = 0; x < mapSize; x++)
            {
                noiseMap[x, y] = GenerateRandomValue(x + (int)offset.x, y + (int)offset.y, prng);
            }
        }

        return noiseMap;
    }

    // string.GetHashCode changes from one run to the next on .NET, and a saved or shared world must
    // come back the same.
    static int StableHash(string text)
    {
        // Wraps on overflow in the default unchecked context. For "ab": 17*31+97 = 624, then
        // 624*31+98 = 19442.
        int hash = 17;
        foreach (char c in text)
            hash = hash * 31 + c;
        return hash;
    }

    static float GenerateRandomValue(int x, int y, System.Random prng)
    {
        // The result comes only from prng: Next advances it one step and its return is dropped.
        // Each cell's value therefore depends on its place in the fill order.
        int seed = Mathf.Abs((x * 73856093) ^ (y * 19349663));
        seed = seed == 0 ? 1 : seed;
        prng.Next(seed);
        return (float)prng.NextDouble();
    }

    static float[,] GenerateFalloffMap(int size)
    {
        float[,] map = new float[size, size];

        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                // Index 0 maps to -1 and size-1 to just under 1. Taking the larger absolute axis
                // gives square rings, 0 at the centre and 1 at index 0.
                float x = (float)i / size * 2 - 1;
                float y = (float)j / size * 2 - 1;

                float value = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));

                map[i, j] = Evaluate(value);
            }
        }

        return map;
    }

    static float Evaluate(float value)
    {
        // S-curve from 0 at value 0 to 1 at value 1 that stays low in the middle: 0.5 gives 0.125
        // / (0.125 + 1.331) ≈ 0.086.
        return Mathf.Pow(value, 3) / (Mathf.Pow(value, 3) + Mathf.Pow(2.2f - 2.2f * value, 3));
    }
}
