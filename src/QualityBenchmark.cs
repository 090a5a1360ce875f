/*
 * Times named benchmark runs by frame rate. When the scene named "BufferScene" loads, it turns the
 * collected scores into a quality level on AppConfig. Init must be called first: it seeds the
 * score list with a -1 placeholder and hooks completed results into that list and a PlayerPrefs
 * counter. Each run is a coroutine, keyed by id, that keeps refreshing a normalised score.
 * FinishBenchmark stops a run and reports its latest score, whether called directly, after a timed
 * wait, or on any level load. Once the persisted counter reaches MAX_BENCHMARKS, the component
 * stops taking part.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Pairs a running benchmark coroutine with its latest score. The score is updated in place so
/// FinishBenchmark can read the last value.
/// </summary>
public class BenchmarkData
{
	public Coroutine coroutine;
	public float score;

	public BenchmarkData (Coroutine coroutine)
	{
		this.coroutine = coroutine;
	}
}

/// <summary>
/// Implements benchmarking procedure to set the quality level according to the result
/// </summary>
public class QualityBenchmark : Singleton<QualityBenchmark>
{
	private bool initialized = false;

	private Action<float> benchmarkCompleted;

	private List<float> benchmarkScores;

	private float lastScore;
	
	private Dictionary<string, BenchmarkData> currentBenchmarks;

	#region Initialization
	public void Init ()
	{
		if (initialized == false)
		{

			initialized = true;

			// Until a real score arrives the average is exactly -1, which tells OnLevelWasLoaded
			// there is nothing to evaluate.
			benchmarkScores = new List<float>(){-1};
			benchmarkCompleted += OnBenchmarkCompleted;
			currentBenchmarks = new Dictionary<string, BenchmarkData> ();
		}
	}

	void OnBenchmarkCompleted (float result)
	{
		benchmarkScores.Add (result);

		// The count persists across sessions and, at MAX_BENCHMARKS, turns the component off.
		PlayerPrefs.SetInt ("QualityBenchmarkCount", PlayerPrefs.GetInt ("QualityBenchmarkCount", 0) + 1);
	}
	#endregion

	void OnLevelWasLoaded (int level)
	{
		if (initialized)
		{
			// Finish all benchmarks that are still running
			var ids = currentBenchmarks.Keys.ToArray();
			foreach (var id in ids)
			{
				FinishBenchmark (id);
			}
			currentBenchmarks.Clear ();

			if (SceneManager.GetActiveScene().name != "BufferScene")
			{
				return;
			}

			// Example: {-1, 0.8} averages -0.1, so evaluation runs; the -1 at index 0 is removed,
			// leaving {0.8}.
			if (benchmarkScores.Average () != -1)
			{
				// Force the average to be calculated on at least two values
				if(benchmarkScores[0] == -1)
				{
					benchmarkScores.RemoveAt (0);
				}

				var avg = benchmarkScores.Average ();
				// Population standard deviation; scores more than two deviations from the mean are
				// dropped. Example: {0.5, 0.6, 0.7} gives mean 0.6 and sd ≈ 0.082, so all three
				// stay inside 0.437–0.763.
				var sd = Mathf.Sqrt (benchmarkScores.Select (val => (val - avg) * (val - avg)).Sum () / benchmarkScores.Count);
	 			var filteredScores = benchmarkScores
					.Where (value => value >= (avg - (sd * 2)) && value <= (avg + (sd * 2)));

				// First filter may discard all items. Second may filter none
				if(filteredScores.Count() > 0)
				{
					// In some cases the averages can be NaN with big zero relative differences. Discard benchmarks
					if(filteredScores.All(val => float.IsNaN(val) == false))
					{
						var finalScore = filteredScores.Average ();

						// Thresholds are indexed by the current quality level, so the score needed
						// depends on the level the device is at now. They are checked from high to
						// low, and the first one exceeded wins.
						if(finalScore > QualityBenchmarkSettings.HighThreshold[(int)Singleton<AppConfig>.Instance.Quality])
						{
							Singleton<AppConfig>.Instance.SetQualityLevel (QualityLevel.HIGH);
						}
						else if(finalScore > QualityBenchmarkSettings.MediumThreshold[(int)Singleton<AppConfig>.Instance.Quality])
						{
							Singleton<AppConfig>.Instance.SetQualityLevel (QualityLevel.MEDIUM);
						}
						else if(finalScore > QualityBenchmarkSettings.LowThreshold[(int)Singleton<AppConfig>.Instance.Quality])
						{
							Singleton<AppConfig>.Instance.SetQualityLevel (QualityLevel.LOW);
						}
						else
						{
							Singleton<AppConfig>.Instance.SetQualityLevel (QualityLevel.LOWEST);
						}
					}
				}

				// Written whenever scores were evaluated, even if filtering left nothing and the
				// level did not change.
				PlayerPrefs.SetInt ("LastQualityBenchmark", (int)Singleton<AppConfig>.Instance.Quality);
			}

			if (PlayerPrefs.GetInt ("QualityBenchmarkCount", 0) >= QualityBenchmarkSettings.MAX_BENCHMARKS)
			{
				initialized = false;
			}
		}
	}

	public void StartBenchmark (float lowFramerateCutoff, float lowPassFilterThreshold, float zeroFramerate, float oneFramerate, string id)
	{
		if (initialized)
		{
			// Dictionary.Add throws if a run with the same id is still active.
			currentBenchmarks.Add (id, new BenchmarkData (StartCoroutine (Benchmark (lowFramerateCutoff, lowPassFilterThreshold, zeroFramerate, oneFramerate, id))));
		}
	}

	public void StartBenchmark (float lowFramerateCutoff, float lowPassFilterThreshold, float zeroFramerate, float oneFramerate, string id, float duration)
	{
		if (initialized)
		{
			StartBenchmark (lowFramerateCutoff, lowPassFilterThreshold, zeroFramerate, oneFramerate, id);

			StartCoroutine(FinishAfterWait(id, duration));
		}
	}

	public void StartBenchmark (string id)
	{
		if (initialized)
		{
			BenchmarkPreset preset;

			try
			{
				// GetPreset indexes the list with IndexOf's result, so an unknown id (-1) throws.
				// That exception is caught here and the run is not started.
				preset = GetPreset (id);
			}
			catch(Exception)
			{
				Debug.Log ("Failed getting benchmark preset for " + id);
				return;
			}

			StartBenchmark (QualityBenchmarkSettings.LOW_FRAMERATE_CUTOFF, QualityBenchmarkSettings.LOWPASS_FILTER_THRESHOLD, preset.zeroFramerate, preset.oneFramerate, id);
			
			// With zero or negative duration the run lasts until FinishBenchmark or the next level
			// load.
			if (preset.duration > 0)
			{
				StartCoroutine(FinishAfterWait(id, preset.duration));
			}
		}
	}

	private IEnumerator FinishAfterWait(string id, float duration)
	{
		yield return new WaitForSeconds (duration);

		FinishBenchmark (id);
	}

	public void FinishBenchmark (string id)
	{
		if (initialized && currentBenchmarks.ContainsKey (id))
		{
			StopCoroutine (currentBenchmarks [id].coroutine);
			benchmarkCompleted.Invoke (currentBenchmarks [id].score);
			currentBenchmarks.Remove (id);
		}
	}

	IEnumerator Benchmark (float lowFramerateCutoff, float lowPassFilterThreshold, float zeroFramerate, float oneFramerate, string id)
	{
		float accum = 0;
		float fps = 0;
		List<float> fpsReadings = new List<float>();

		while(true)
		{
			// deltaTime is scaled by timeScale, so dividing timeScale by it gives frames per real
			// second.
			fps = Time.timeScale / Time.deltaTime;

			// Discard low values
			if (fps >= lowFramerateCutoff)
			{
				fpsReadings.Add (fps);

				// Keeps only the most recent MAX_READINGS samples, dropping the oldest.
				if(fpsReadings.Count > QualityBenchmarkSettings.MAX_READINGS)
				{
					fpsReadings.RemoveAt (0);
				}
			}

			if(accum > 1 / QualityBenchmarkSettings.SAMPLE_FREQ)
			{
				accum = 0;

				// Calculate average and update the queue for the next update
				var filteredFramerate = fpsReadings.GetLowPassFilteredCollection (lowPassFilterThreshold);

				// Remap01 maps zeroFramerate to 0 and oneFramerate to 1 without clamping. Example:
				// zero 20, one 60 and an average of 50 give 0.75; 70 gives 1.25.
				currentBenchmarks[id].score = Remap01 (filteredFramerate.Average (), zeroFramerate, oneFramerate);
			}

			yield return null;

			accum += Time.timeScale * Time.deltaTime;
		}
	}

	private BenchmarkPreset GetPreset (string id)
	{
		// Ids and presets are parallel lists, matched by position.
		var index = QualityBenchmarkSettings.BenchmarkPresetsIds.IndexOf (id);

		return QualityBenchmarkSettings.BenchmarkPresets[index];
	}

	private static float Remap01 (float value, float from, float to)
	{
		return (value - from) / (to - from);
	}
} 
