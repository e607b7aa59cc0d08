// Stand-in for the game's world around the player: EnvMan (day and night), Heightmap (biomes), Floating and
// WaterVolume (the water level), TerrainOp (ground changes).
using System.Collections.Generic;
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    /// <summary>0 midnight, 0.5 noon; day from 0.25 to 0.75.</summary>
    public float m_dayFraction = 0.5f;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    public static bool IsDaylight() => instance == null || (instance.m_dayFraction >= 0.25f && instance.m_dayFraction < 0.75f);
}

/// <summary>A square of terrain of one biome, centred on its transform.</summary>
public class Heightmap : MonoBehaviour
{
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }

    private static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();
    public Biome m_biome = Biome.Meadows;
    public float m_width = 1000f;

    private void Awake() => s_heightmaps.Add(this);
    private void OnDestroy() => s_heightmaps.Remove(this);

    public static Biome FindBiome(Vector3 point)
    {
        foreach (var h in s_heightmaps)
        {
            Vector3 d = point - h.transform.position;
            if (Mathf.Abs(d.x) <= h.m_width * 0.5f && Mathf.Abs(d.z) <= h.m_width * 0.5f) return h.m_biome;
        }
        return Biome.None;
    }
}

/// <summary>Water everywhere at one level (the host's `water LEVEL`).</summary>
public class WaterVolume : MonoBehaviour
{
    internal static readonly List<WaterVolume> s_volumes = new List<WaterVolume>();
    public float m_level;

    private void Awake() => s_volumes.Add(this);
    private void OnDestroy() => s_volumes.Remove(this);
}

public class Floating : MonoBehaviour
{
    /// <summary>The water level at the point, or far below when there is no water.</summary>
    public static float GetWaterLevel(Vector3 p, ref WaterVolume previousAndOut)
    {
        foreach (var v in WaterVolume.s_volumes)
            if (v != null && v.isActiveAndEnabled) { previousAndOut = v; return v.m_level; }
        previousAndOut = null;
        return -10000f;
    }
}

public class TerrainOp : MonoBehaviour
{
    public static bool m_forceDisableTerrainOps;
}
