/*
 * Holds the tuning constants, per-quality-level thresholds and named presets that QualityBenchmark
 * reads. Static properties forward to one shared instance. It is loaded lazily from Resources by
 * asset name, or created in memory with the field defaults if no such asset exists. Setters store
 * a value only when the reference differs and then call DirtyEditor, whose body is empty here.
 * BenchmarkPresetsIds and BenchmarkPresets are read as parallel lists, so they must keep the same
 * length and order.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Settings definition for use with QualityBenchmark.
/// <para>
/// Once created, instance of this class need to reside in the 'Resources'
/// subfolder for 'QualityBenchmark' script to be able to find them at runtime.
/// </para>
/// </summary>
public class QualityBenchmarkSettings : ScriptableObject
{
    #region Default values
    
    /// <summary>
    /// The limit on completed runs, counted across sessions in PlayerPrefs.
    /// </summary>
    public const int MAX_BENCHMARKS = 6;
    public const int MAX_READINGS = 500;
    /// <summary>
    /// Score refreshes per second of benchmark time; 1.0 means about one per second.
    /// </summary>
    public const float SAMPLE_FREQ = 1.0f;

    /// <summary>
    /// Frame-rate samples below this are not recorded at all.
    /// </summary>
    public const float LOW_FRAMERATE_CUTOFF = 10f;
    public const float LOWPASS_FILTER_THRESHOLD = 0.02f;

    #endregion

    #region Fields
    
    private const string SettingsAssetName = "QualityBenchmarkSettings";
    private const string SettingsPath = "Resources";
    private const string SettingsAssetExtension = ".asset";

    public static float[] LowThreshold
    {
        get {
            return Instance.lowThreshold;
        }
        set {
            // The comparison is by reference, so editing the array's elements in place does not
            // reach DirtyEditor.
            if (Instance.lowThreshold != value)
            {
                Instance.lowThreshold = value;

                DirtyEditor();
            }
        }
    }

    public static float[] MediumThreshold
    {
        get {
            return Instance.mediumThreshold;
        }
        set {
            if (Instance.mediumThreshold != value)
            {
                Instance.mediumThreshold = value;

                DirtyEditor();
            }
        }
    }

    public static float[] HighThreshold
    {
        get {
            return Instance.highThreshold;
        }
        set {
            if (Instance.highThreshold != value)
            {
                Instance.highThreshold = value;

                DirtyEditor();
            }
        }
    }

    public static List<string> BenchmarkPresetsIds
    {
        get {
            // A missing list is replaced with an empty one and stored, so callers never get null.
            if (Instance.benchmarkPresetsIds == null)
            {
                Instance.benchmarkPresetsIds = new List<string>();
            }

            return Instance.benchmarkPresetsIds;
        }
        set {
            if (Instance.benchmarkPresetsIds != value)
            {
                Instance.benchmarkPresetsIds = value;

                DirtyEditor();
            }
        }
    }

    public static List<BenchmarkPreset> BenchmarkPresets
    {
        get {
            if (Instance.benchmarkPresets == null)
            {
                Instance.benchmarkPresets = new List<BenchmarkPreset>();
            }

            return Instance.benchmarkPresets;
        }
        set {
            if (Instance.benchmarkPresets != value)
            {
                Instance.benchmarkPresets = value;

                DirtyEditor();
            }
        }
    }
    
    #endregion

    [SerializeField]
    private List<string> benchmarkPresetsIds;
    [SerializeField]
    private List<BenchmarkPreset> benchmarkPresets;

    [SerializeField]
    private float[] lowThreshold = new float[] { float.MaxValue, float.MinValue, float.MinValue, float.MinValue };
    [SerializeField]
    private float[] mediumThreshold = new float[] { float.MaxValue, 0.2f, 0, -0.2f };
    [SerializeField]
    private float[] highThreshold = new float[] { float.MaxValue, 1, 1, 0.5f };
    
    private static QualityBenchmarkSettings instance;

    private static QualityBenchmarkSettings Instance
    {
        get
        {
            if (instance == null)
            {
                // The as cast yields null if the loaded asset is missing or of another type, which
                // leads to the in-memory fallback.
                instance = Resources.Load(SettingsAssetName) as QualityBenchmarkSettings;

                if (instance == null)
                {
                    // If not found, create the settings object in memory.
                    instance = CreateInstance<QualityBenchmarkSettings>();
                }
            }

            return instance;
        }
    }
    
    #region Public functions

    /// <summary>
    /// Notifies that the settings have been changed manually.
    /// </summary>
    public static void SettingsChanged()
    {
        // Simply forwards to DirtyEditor for callers outside the class.
        DirtyEditor();
    }

    #endregion

    #region Editor methods

    private static void DirtyEditor()
    {
    }

    #endregion
}
