using System.Collections;
using UnityEngine;

public class TerrainTextureSampler : MonoBehaviour
{
    public Terrain terrain;                 // Terrain to sample (auto-assigns active terrain)
    public float minMoveToResample = 0.05f; // Skip resample if we haven't moved enough
    public bool useBilinearSampling = true; // Smooth blending between splat texels
    
    private TerrainData terrainData;
    private int alphamapWidth;
    private int alphamapHeight;
    private int alphamapLayers;
    private float[,,] alphamapCache;        // Preloaded splatmap data
    private int lastSplatX = -1;            // Last sampled splat col
    private int lastSplatZ = -1;            // Last sampled splat row
    private Vector3 lastSampledWorldPos = Vector3.positiveInfinity;
    private float[] lastWeightsCache;

    IEnumerator Start()
    {
        if (terrain == null)
        {
            terrain = Terrain.activeTerrain;
        }

        if (terrain == null)
        {
            Debug.LogWarning("TerrainTextureSampler: No terrain assigned and no activeTerrain found.");
            yield break;
        }

        Initialise(terrain); // Cache terrain metadata

        yield return StartCoroutine(LoadAlphamapCoroutine());
    }
    
    public void Initialise(Terrain t)
    {
        terrain = t;
        terrainData = terrain.terrainData;
        alphamapWidth = terrainData.alphamapWidth;
        alphamapHeight = terrainData.alphamapHeight;
        alphamapLayers = terrainData.alphamapLayers;
        lastWeightsCache = new float[alphamapLayers];

        // Log terrain layers for inspection
        Debug.Log(terrainData.terrainLayers);
    }

    // Loads the whole splatmap into memory in chunks to avoid frame hitches.
    // chunkRows = number of splat texel rows per yield (tuneable).
    IEnumerator LoadAlphamapCoroutine(int chunkRows = 64)
    {
        // The cache is indexed [x, z, layer], the transpose of the [z, x, layer] order
        // GetAlphamaps returns. Every lookup below relies on that order.
        float[,,] cache = new float[alphamapWidth, alphamapHeight, alphamapLayers];

        int row = 0;
        while (row < alphamapHeight)
        {
            // The last chunk may be short. With a height of 150 and 64 rows per chunk, the reads
            // are 64, 64 and 22 rows.
            int rowsToRead = Mathf.Min(chunkRows, alphamapHeight - row);
            // GetAlphamaps(xBase, zBase, width, height) returns [height, width, layers]
            float[,,] chunk = terrainData.GetAlphamaps(0, row, alphamapWidth, rowsToRead);

            // Copy chunk into cache
            for (int z = 0; z < rowsToRead; z++)
            {
                for (int x = 0; x < alphamapWidth; x++)
                {
                    for (int l = 0; l < alphamapLayers; l++)
                    {
                        cache[x, row + z, l] = chunk[z, x, l];
                    }
                }
            }

            row += rowsToRead;
            yield return null; // yield next frame to keep UI responsive
        }

        // Only publish the cache once it is fully loaded
        alphamapCache = cache;

        Debug.Log($"TerrainTextureSampler: Alphamap cached ({alphamapWidth}x{alphamapHeight}x{alphamapLayers})");
    }

    // Convert world pos to floating-point splat coordinates (not rounded)
    Vector2 WorldPosToSplatCoord(Vector3 worldPos)
    {
        Vector3 local = worldPos - terrain.transform.position;
        float fracX = Mathf.Clamp01(local.x / terrainData.size.x);
        float fracZ = Mathf.Clamp01(local.z / terrainData.size.z);

        // Convert to continuous splat coordinates.
        // Subtract 1 so that fracX=1 => (width-1) (the last index).
        float fx = fracX * (alphamapWidth - 1);
        float fz = fracZ * (alphamapHeight - 1);
        return new Vector2(fx, fz);
    }

    // Public: get blend weights at a world position
    public float[] GetWeightsAt(Vector3 worldPos)
    {
        // Until the coroutine finishes, alphamapCache stays null and every call reads one texel
        // straight from TerrainData.
        if (alphamapCache == null)
        {
            // Fallback to immediate lookup until cache ready
            return GetWeightsImmediate(worldPos);
        }

        // Early-out if movement is below threshold and we’ve sampled before
        float movedDist = Vector3.Distance(
            new Vector3(worldPos.x, 0f, worldPos.z),
            new Vector3(lastSampledWorldPos.x, 0f, lastSampledWorldPos.z)
        );

        // lastSampledWorldPos starts at positive infinity, so the first call always computes a
        // distance of infinity or NaN, and both fail this test. Height is ignored, so moving only
        // vertically never resamples.
        if (movedDist < minMoveToResample)
        {
            // The same array instance is returned on every call and overwritten in place, so
            // callers that need to keep the values must copy them.
            return lastWeightsCache;
        }

        // Convert to splat coords (floating point)
        Vector2 splatFloat = WorldPosToSplatCoord(worldPos);

        // Nearest-neighbor fallback to detect texel changes cheaply
        int nearestX = Mathf.FloorToInt(splatFloat.x);
        int nearestZ = Mathf.FloorToInt(splatFloat.y);

        // Bilinear weights also change within a texel, but they are only recomputed once the floor
        // texel changes. Moving within one texel returns stale blended weights.
        if (nearestX == lastSplatX && nearestZ == lastSplatZ)
        {
            // Same texel, no need to recompute
            lastSampledWorldPos = worldPos;
            return lastWeightsCache;
        }
        
        // Sample (either nearest or bilinear)
        if (useBilinearSampling)
        {
            SampleBilinear(splatFloat.x, splatFloat.y, lastWeightsCache);
        }
        else
        {
           SampleNearest(nearestX, nearestZ, lastWeightsCache);
        }

        lastSplatX = nearestX;
        lastSplatZ = nearestZ;
        lastSampledWorldPos = worldPos;

        return lastWeightsCache;
    }
    
    // Fast nearest-neighbor
    void SampleNearest(int ix, int iz, float[] outWeights)
    {
        ix = Mathf.Clamp(ix, 0, alphamapWidth - 1);
        iz = Mathf.Clamp(iz, 0, alphamapHeight - 1);

        for (int l = 0; l < alphamapLayers; l++)
            outWeights[l] = alphamapCache[ix, iz, l];

        NormalizeIfNeeded(outWeights);
    }

    // Smooth bilinear blend across 4 nearest texels
    void SampleBilinear(float fx, float fz, float[] outWeights)
    {
        fx = Mathf.Clamp(fx, 0f, alphamapWidth - 1f);
        fz = Mathf.Clamp(fz, 0f, alphamapHeight - 1f);

        int x0 = Mathf.FloorToInt(fx);
        int z0 = Mathf.FloorToInt(fz);
        // At the last row or column, x1 equals x0, so the interpolation degenerates to that edge
        // texel instead of reading out of range.
        int x1 = Mathf.Clamp(x0 + 1, 0, alphamapWidth - 1);
        int z1 = Mathf.Clamp(z0 + 1, 0, alphamapHeight - 1);

        float tx = fx - x0; // fractional between x0 and x1
        float tz = fz - z0;

        for (int l = 0; l < alphamapLayers; l++)
        {
            float v00 = alphamapCache[x0, z0, l];
            float v10 = alphamapCache[x1, z0, l];
            float v01 = alphamapCache[x0, z1, l];
            float v11 = alphamapCache[x1, z1, l];

            // Interpolate along X
            float vx0 = Mathf.Lerp(v00, v10, tx);
            float vx1 = Mathf.Lerp(v01, v11, tx);

            // Interpolate along Z
            outWeights[l] = Mathf.Lerp(vx0, vx1, tz);
        }

        NormalizeIfNeeded(outWeights);
    }

    // Immediate raw getter (fallback before cache is loaded)
    // Rounds to nearest texel
    float[] GetWeightsImmediate(Vector3 worldPos)
    {
        TerrainData td = terrainData;

        // get the terrain-relative position
         Vector3 local = worldPos - terrain.transform.position;

        // convert to alphamap indices
        int x = Mathf.RoundToInt((local.x / td.size.x) * (td.alphamapWidth - 1));
        int z = Mathf.RoundToInt((local.z / td.size.z) * (td.alphamapHeight - 1));

        // clamp index to alphamap bounds to avoid out-of-range errors
        x = Mathf.Clamp(x, 0, td.alphamapWidth - 1);
        z = Mathf.Clamp(z, 0, td.alphamapHeight - 1);

        // read the splatmap at that pixel
        float[,,] alphas = td.GetAlphamaps(x, z, 1, 1);

        float[] weights = new float[alphamapLayers];
        for (int i = 0; i < alphamapLayers; i++)
            weights[i] = alphas[0, 0, i];

        NormalizeIfNeeded(weights);
        return weights;
    }

    // Return the index of the most dominant texture at this world position
    public int GetDominantTextureIndex(Vector3 worldPos)
    {
        float[] weights = GetWeightsAt(worldPos);
        int dominant = 0;
        // Starting below zero means an all-zero weight set still yields index 0.
        float max = -1f;

        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] > max)
            {
                max = weights[i];
                dominant = i;
            }
        }
        return dominant;
    }

    // Return the actual TerrainLayer reference for the dominant index
    public TerrainLayer GetDominantTerrainLayer(Vector3 worldPos)
    {
        int idx = GetDominantTextureIndex(worldPos);
        // Guards against alphamapLayers and terrainLayers disagreeing in length.
        if (idx >= 0 && idx < terrainData.terrainLayers.Length)
            return terrainData.terrainLayers[idx];
        return null;
    }
    
    /// <summary>
    /// A sum at or below 1e-5 leaves the array unchanged to avoid dividing by zero. For example,
    /// weights 0.2 and 0.6 become 0.25 and 0.75.
    /// </summary>
    static void NormalizeIfNeeded(float[] arr)
    {
        float sum = 0f;
        for (int i = 0; i < arr.Length; i++)
            sum += arr[i];
        if (sum > 1e-5f)
        {
            for (int i = 0; i < arr.Length; i++)
                arr[i] /= sum;
        }
    }
}
