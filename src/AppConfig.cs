/*
 * Loads configuration for a randomly assigned player segment, preferring a hash-checked cache file
 * and falling back to bundled Resources text, and exposes the parsed values as read-only
 * properties. Awake must run first: it picks the segment, sets built-in defaults and puts the
 * build version into the cache file names. LoadConfig then expands the URL templates and runs
 * LoadCachedConfig, LoadDefaultConfig and ParseConfig synchronously, which overwrites the defaults
 * and invokes the callback. Levels and translations also read a cache file before Resources, and
 * PlayerPrefs holds the boot count, pause time, segment and the hashes that validate the config
 * and levels caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;

public class AppConfig : Singleton<AppConfig>
{
	public const string S3_PREFIX = "https://config-cdn.example/";

	/// <summary>
	/// Static template whose tokens LoadConfig replaces in place; once replaced, later calls find
	/// no tokens and leave it as it is.
	/// </summary>
	public static string BundleURL = "https://config-cdn.example/<<environment>>/AssetBundle/<<build_version>>/";

	/// <summary>
	/// ParseConfig expands the tokens into a new string each time, so this constant itself always
	/// keeps its tokens.
	/// </summary>
	private const string BUILD_PATH = "https://config-cdn.example/<<environment>>/Config/<<build_version>>/";

	public const int MaxLevelInBuild = 30;

	private EnvironmentType ENVIRONMENT;

	private string CONFIG_URL;

	private string CONFIG_URL_DEFAULT;

	private bool logNewTestAB;

	private string paymentRequestURL;

	private Action configCallback;

	private string testAB = string.Empty;

	private string levelsVersion = "0";

	private string localizationVersion = "0";

	/// <summary>
	/// These cache file names keep a build-version token until Awake substitutes it, so cache files
	/// written under another build version are never read.
	/// </summary>
	private string levelsFilename = "/LevelsDataUpdated_<<build_version>>.dat";

	private string configFilename = "/ConfigUpdated_<<build_version>>.dat";

	private string localizationFilename = "/TranslationsUpdated_<<build_version>>.csv";

	private string levelsDefaultFilename = "LevelsData";

	private Dictionary<Segment, Dictionary<string, object>> levelsWP = new Dictionary<Segment, Dictionary<string, object>>();

	/// <summary>
	/// Built-in starting values, used until ParseConfig overwrites them with values from the config
	/// through ConfigUtils.GetDefaults; _defaultKeys has no initializer and starts at 0.
	/// </summary>
	private int _defaultCoins = 100;

	private int _defaultLives = 5;

	private int _defaultSnowgiesPowerUps = 3;

	private int _defaultSuperAimPowerUps = 3;

	private int _defaultSunBlastPowerUps = 3;

	private int _defaultBoostersPackPowerUps = 3;

	private int _defaultUndoPowerUps = 3;

	private int _defaultFireballPowerUps = 3;

	private int _defaultGrowingBallPreLevelPowerUps = 1;

	private int _defaultDoubleBallPreLevelPowerUps = 1;

	private int _defaultFireballPreLevelPowerUps = 1;

	private int _defaultKeys;

	/// <summary>
	/// Epoch for TotalSecondsFromBaseDate; the lifetime and PauseTimestamp values kept in
	/// PlayerPrefs are counted from it, so changing it shifts every stored value.
	/// </summary>
	[HideInInspector]
	public DateTime baseDate = new DateTime(2015, 8, 1, 0, 0, 0, DateTimeKind.Utc);

	public bool paused = false;

	private bool isLogin = false;

	public List<InAppConfig> InApps { get; private set; }

	public List<PromoInAppConfig> PromoInApps { get; private set; }

	public Dictionary<string, int> VirtualInApps { get; private set; }

	public Dictionary<string, VirtualInAppOffer> VirtualInAppsOffers { get; private set; }

	public bool SpecialOffersActive { get; private set; }

	public List<SpecialOffer> SpecialOffers { get; private set; }

	/// <summary>
	/// These Default* values keep explicit backing fields because ParseConfig passes the fields as
	/// out arguments, which C# does not allow for properties.
	/// </summary>
	public int DefaultCoins
	{
		get
		{
			return _defaultCoins;
		}
		private set
		{
			_defaultCoins = value;
		}
	}

	public int DefaultLives
	{
		get
		{
			return _defaultLives;
		}
		private set
		{
			_defaultLives = value;
		}
	}

	public int DefaultKeys
	{
		get
		{
			return _defaultKeys;
		}
		private set
		{
			_defaultKeys = value;
		}
	}

	public int DefaultSnowgiesPowerUps
	{
		get
		{
			return _defaultSnowgiesPowerUps;
		}
		private set
		{
			_defaultSnowgiesPowerUps = value;
		}
	}

	public int DefaultSuperAimPowerUps
	{
		get
		{
			return _defaultSuperAimPowerUps;
		}
		private set
		{
			_defaultSuperAimPowerUps = value;
		}
	}

	public int DefaultSunBlastPowerUps
	{
		get
		{
			return _defaultSunBlastPowerUps;
		}
		private set
		{
			_defaultSunBlastPowerUps = value;
		}
	}

	public int DefaultBoostersPackPowerUps
	{
		get
		{
			return _defaultBoostersPackPowerUps;
		}
		private set
		{
			_defaultBoostersPackPowerUps = value;
		}
	}

	public int DefaultUndoPowerUps
	{
		get
		{
			return _defaultUndoPowerUps;
		}
		private set
		{
			_defaultUndoPowerUps = value;
		}
	}

	public int DefaultFireballPowerUps
	{
		get
		{
			return _defaultFireballPowerUps;
		}
		private set
		{
			_defaultFireballPowerUps = value;
		}
	}

	public int DefaultGrowingBallPreLevelPowerUps
	{
		get
		{
			return _defaultGrowingBallPreLevelPowerUps;
		}
		private set
		{
			_defaultGrowingBallPreLevelPowerUps = value;
		}
	}

	public int DefaultDoubleBallPreLevelPowerUps
	{
		get
		{
			return _defaultDoubleBallPreLevelPowerUps;
		}
		private set
		{
			_defaultDoubleBallPreLevelPowerUps = value;
		}
	}

	public int DefaultFireballPreLevelPowerUps
	{
		get
		{
			return _defaultFireballPreLevelPowerUps;
		}
		private set
		{
			_defaultFireballPreLevelPowerUps = value;
		}
	}

	public bool ForceNetworkToSpendCoins { get; private set; }

	public bool Snowgies { get; private set; }

	public Dictionary<string, Treasure> Treasures { get; private set; }

	public Dictionary<string, Roadblock> Roadblocks { get; private set; }

	public int ServerTimeDifference { get; private set; }

	/// <summary>
	/// Device time from UnbiasedTime shifted by ServerTimeDifference seconds, which Awake sets to
	/// 0.
	/// </summary>
	public DateTime NowDateFromServer
	{
		get
		{
			return UnbiasedTime.Instance.Now().AddSeconds(ServerTimeDifference);
		}
	}

	/// <summary>
	/// Whole seconds from baseDate to NowDateFromServer, truncated toward zero by the int cast; for
	/// example 90.7 seconds gives 90.
	/// </summary>
	public int TotalSecondsFromBaseDate
	{
		get
		{
			return (int)NowDateFromServer.Subtract(baseDate).TotalSeconds;
		}
	}

	public List<int> RatePopoverLevels { get; private set; }

	public int RateCoinsReward { get; private set; }

	public int MaxFTUELevel { get; private set; }

	public bool VerticalControl { get; private set; }

	public Dictionary<string, string> ResourcesInAssetBundles { get; private set; }

	public UndoConfig UndoConfiguration { get; private set; }

	public PowerUpType[] PowerUpsAvailable { get; private set; }

	public PowerUpType[] PreLevelPowerUpsAvailable { get; private set; }

	public Dictionary<string, List<BallType>> ContinuesBoosters { get; private set; }

	public bool ConfigLoaded { get; private set; }

	public bool ConfigPending { get; private set; }

	public EnvironmentType Environment
	{
		get
		{
			return ENVIRONMENT;
		}
	}

	public QualityLevel Quality { get; private set; }

	public Segment SegmentChosen { get; private set; }

	/// <summary>
	/// Counts the launch, picks a quality level, resets every config property to a built-in default
	/// so readers see values even if no config loads, and fixes the segment that all file and asset
	/// names depend on.
	/// </summary>
	private void Awake()
	{
		// lifetime is written only when absent, so it keeps the time of the first launch.
		if (!PlayerPrefs.HasKey("lifetime"))
		{
			PlayerPrefs.SetInt("lifetime", TotalSecondsFromBaseDate);
		}
		// Each Awake counts as one boot; OnApplicationPause adds more for long pauses.
		int boots = PlayerPrefs.GetInt("boots", 0);
		PlayerPrefs.SetInt("boots", ++boots);
		ConfigLoaded = false;
		ConfigPending = false;
		// The benchmark is started only while QualityBenchmarkCount is below MAX_BENCHMARKS;
		// SetQualityLevel reads the last stored result either way.
		if (PlayerPrefs.GetInt("QualityBenchmarkCount", 0) < QualityBenchmarkSettings.MAX_BENCHMARKS)
		{
			Singleton<QualityBenchmark>.Instance.Init();
		}
		SetQualityLevel();
		ServerTimeDifference = 0;
		Roadblocks = new Dictionary<string, Roadblock>();
		Treasures = new Dictionary<string, Treasure>();
		RatePopoverLevels = new List<int>();
		ResourcesInAssetBundles = new Dictionary<string, string>();
		MaxFTUELevel = -1;
		ForceNetworkToSpendCoins = true;
		Snowgies = true;
		VerticalControl = true;
		UndoConfiguration = new UndoConfig(0, false, null);
		PowerUpsAvailable = new PowerUpType[3]
		{
			PowerUpType.SUPER_AIM,
			PowerUpType.FIREBALL,
			PowerUpType.BOOSTERS_PACK
		};
		PreLevelPowerUpsAvailable = new PowerUpType[4]
		{
			PowerUpType.SNOWGIES,
			PowerUpType.GROWING_BALL_PRE_LEVEL,
			PowerUpType.FIREBALL_PRE_LEVEL,
			PowerUpType.DOUBLE_BALL_PRE_LEVEL
		};
		// Outside the editor a stored 0 means no segment yet: Next(0, 16) draws 0 to 15 and saves
		// it, and because a draw of 0 saves 0, that player draws again on the next launch. In the
		// editor the stored value, default 0, is used as it is.
		int storedSegment = PlayerPrefs.GetInt("ActualSegment", 0);
		if (storedSegment == 0 && !Application.isEditor)
		{
			int drawnSegment = new System.Random().Next(0, 16);
			SegmentChosen = (Segment)drawnSegment;
			PlayerPrefs.SetInt("ActualSegment", (int)SegmentChosen);
		}
		else
		{
			SegmentChosen = (Segment)storedSegment;
		}
		UnityEngine.Debug.Log(string.Concat("[AppConfig] Segment: ", SegmentChosen, "  ", ((Segment)((int)SegmentChosen - 1)).ToString("X")));
		// The segment's enum name selects the per-segment config file; the tokens stay in place
		// until LoadConfig expands them.
		CONFIG_URL = "https://config-cdn.example/<<environment>>/Config/<<build_version>>/Config_" + SegmentChosen.ToString() + ".json";
		CONFIG_URL_DEFAULT = "https://config-cdn.example/<<environment>>/Config/<<build_version>>/Config.json";
		// The build token is replaced once here, so every save and load method works with the
		// final names.
		levelsFilename = levelsFilename.Replace("<<build_version>>", BuildVersion.Version);
		configFilename = configFilename.Replace("<<build_version>>", BuildVersion.Version);
		localizationFilename = localizationFilename.Replace("<<build_version>>", BuildVersion.Version);
	}

	/// <summary>
	/// On resume, counts a new boot when the app was away more than 60 seconds; for example, paused
	/// at 1000 and resumed at 1061 gives 61 and increments boots, while resuming at 1060 does not.
	/// </summary>
	private void OnApplicationPause(bool pauseState)
	{
		paused = pauseState;
		if (pauseState)
		{
			isLogin = false;
			// Kept in PlayerPrefs so the gap can be measured on resume.
			PlayerPrefs.SetInt("PauseTimestamp", TotalSecondsFromBaseDate);
		}
		else
		{
			int pauseTimestamp = PlayerPrefs.GetInt("PauseTimestamp", 0);
			int totalSecondsFromBaseDate = TotalSecondsFromBaseDate;
			if (totalSecondsFromBaseDate - pauseTimestamp > 60 && !isLogin)
			{
				int boots = PlayerPrefs.GetInt("boots", 0);
				PlayerPrefs.SetInt("boots", ++boots);
			}
			isLogin = false;
		}
	}

	public void SetQualityLevel(QualityLevel quality)
	{
		Quality = quality;
	}

	/// <summary>
	/// -1 marks that no benchmark result is stored and falls back to LOW; any other value is cast
	/// to QualityLevel as stored.
	/// </summary>
	public void SetQualityLevel()
	{
		int lastBenchmark = PlayerPrefs.GetInt("LastQualityBenchmark", -1);
		if (lastBenchmark == -1)
		{
			Quality = QualityLevel.LOW;
			return;
		}
		Quality = (QualityLevel)lastBenchmark;
	}

	/// <summary>
	/// A quality value of 0 gets the longer fixed step (0.033 s against 0.023 s), and game time
	/// runs 1.15 times faster. ConfigureTimeSettingsInMap restores only the time scale and leaves
	/// the fixed step as set here.
	/// </summary>
	public void ConfigureTimeSettingsInGame()
	{
		Time.fixedDeltaTime = (((int)Singleton<AppConfig>.Instance.Quality == 0) ? 0.033f : 0.023f);
		Time.timeScale = 1.15f;
	}

	public void ConfigureTimeSettingsInMap()
	{
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Any environment value other than 0 maps to Development, and 0 maps to Production; the result
	/// fills the &lt;&lt;environment&gt;&gt; token.
	/// </summary>
	private string GetEnvironmentString()
	{
		if (Environment != 0)
		{
			return "Development";
		}
		return "Production";
	}

	/// <summary>
	/// ConfigPending guards re-entry but is cleared again before LoadCachedConfig runs, and the
	/// whole load is synchronous. When this returns, the config has been parsed and the callback
	/// called, and a later call runs the load again with its own callback.
	/// </summary>
	public void LoadConfig(Action callback = null)
	{
		if (!ConfigPending)
		{
			ConfigPending = true;
			configCallback = callback;
			// The environment is set to PRODUCTION on every call, before any template is expanded.
			ENVIRONMENT = EnvironmentType.PRODUCTION;
			UnityEngine.Debug.Log("<color=green>Environment: " + ENVIRONMENT.ToString() + ", Segment: " + SegmentChosen.ToString() + "</color>");
			string configUrl = CONFIG_URL.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version);
			// Replace results are written back into the fields, so after the first call the tokens
			// are gone and further calls change nothing.
			CONFIG_URL_DEFAULT = CONFIG_URL_DEFAULT.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version);
			BundleURL = BundleURL.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version);
			ConfigPending = false;
			LoadCachedConfig();
		}
	}

	/// <summary>
	/// Reads the segment's cache file as one length-prefixed string, the format BinaryWriter.Write
	/// produces in SaveConfig. The text is used only when its MD5 matches configHash, which
	/// SaveConfig stores. A missing file, a hash mismatch or any exception falls back to
	/// LoadDefaultConfig.
	/// </summary>
	private void LoadCachedConfig()
	{
		UnityEngine.Debug.Log("<color=orange>Using cached Config</color>");

		string path = Application.persistentDataPath + configFilename + "_" + SegmentChosen.ToString();
		if (File.Exists(path))
		{
			// The try also wraps ParseConfig, so an exception while parsing the cached text falls
			// back to the bundled config too.
			try
			{
				FileStream fileStream = File.Open(path, FileMode.Open);
				BinaryReader binaryReader = new BinaryReader(fileStream);
				string configJson = binaryReader.ReadString();
				string hash = Encrypter.CalculateMD5Hash(configJson);
				fileStream.Close();
				if (hash != PlayerPrefs.GetString("configHash"))
				{
					LoadDefaultConfig();
				}
				else
				{
					ParseConfig(configJson);
				}
			}
			catch (Exception)
			{
				LoadDefaultConfig();
			}
		}
		else
		{
			LoadDefaultConfig();
		}
	}

	/// <summary>
	/// Loads the Resources text asset named Config_ plus the segment name, or the shared Config
	/// asset when the segment has none.
	/// </summary>
	private void LoadDefaultConfig()
	{
		TextAsset textAsset = Resources.Load("Config_" + SegmentChosen.ToString()) as TextAsset;
		if (textAsset == null)
		{
			UnityEngine.Debug.Log("<color=orange>Using Local DEFAULT Config</color>");
			textAsset = (Resources.Load("Config") as TextAsset);
		}
		ParseConfig(textAsset.text);
	}

	/// <summary>
	/// Fills every config property from the JSON object, replacing the defaults set in Awake, then
	/// marks the config loaded and runs the stored callback once. ConfigUtils extracts the
	/// individual keys; this method adds the test group check and the special offer bookkeeping.
	/// </summary>
	private void ParseConfig(string stringConfig)
	{
		ConfigPending = false;
		Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(stringConfig) as Dictionary<string, object>;
		ConfigUtils.GetDefaults(dictionary, out _defaultCoins, out _defaultLives, out _defaultKeys, out _defaultSnowgiesPowerUps, out _defaultSuperAimPowerUps, out _defaultSunBlastPowerUps, out _defaultBoostersPackPowerUps, out _defaultUndoPowerUps, out _defaultFireballPowerUps, out _defaultGrowingBallPreLevelPowerUps, out _defaultDoubleBallPreLevelPowerUps, out _defaultFireballPreLevelPowerUps);
		ForceNetworkToSpendCoins = ConfigUtils.GetForceNetworkToSpendCoins(dictionary);
		Snowgies = ConfigUtils.GetSnowgies(dictionary);
		testAB = ConfigUtils.GetTestAB(dictionary);
		// The stored per-build test group starts empty, so the first parse that yields a different
		// group flags it. CheckTestAB later reports and saves that group, and after that the same
		// group is no longer flagged.
		if (!PlayerPrefs.HasKey("testAB_" + BuildVersion.Version))
		{
			PlayerPrefs.SetString("testAB_" + BuildVersion.Version, string.Empty);
		}
		if (testAB != PlayerPrefs.GetString("testAB_" + BuildVersion.Version))
		{
			logNewTestAB = true;
		}
		InApps = ConfigUtils.GetInApps(dictionary);
		PromoInApps = ConfigUtils.GetPromoInApps(dictionary);
		VirtualInApps = ConfigUtils.GetVirtualInApps(dictionary);
		ContinuesBoosters = ConfigUtils.GetContinuesBoosters(dictionary);
		VirtualInAppsOffers = ConfigUtils.GetVirtualInAppsOffers(dictionary);
		SpecialOffersActive = ConfigUtils.GetSpecialOffersActiveStatus(dictionary);
		// Offer products are added to InApps only while special offers are active.
		if (SpecialOffersActive)
		{
			SpecialOffers = ConfigUtils.GetSpecialOffers(dictionary);
			SpecialOffer specialOffer = null;
			// CurrentSpecialOffer holds an offer id, and the offer is rebuilt from PlayerPrefs
			// only when a key named by that id exists.
			if (PlayerPrefs.HasKey(PlayerPrefs.GetString("CurrentSpecialOffer")))
			{
				specialOffer = new SpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
			}
			if (specialOffer != null)
			{
				bool offerInConfig = false;
				// Ids are compared ignoring case; on a match, SaveToPlayerPrefs is called on the
				// config's copy of the offer.
				for (int i = SpecialOffers.Count - 1; i >= 0; i--)
				{
					if (string.Compare(specialOffer.id, SpecialOffers[i].id, StringComparison.OrdinalIgnoreCase) == 0)
					{
						offerInConfig = true;
						SpecialOffers[i].SaveToPlayerPrefs();
						break;
					}
				}
				// An offer that is no longer in the config keeps its product in InApps only if it
				// has an initTime; otherwise the stored offer is deleted.
				if (!offerInConfig)
				{
					if (specialOffer.initTime.HasValue)
					{
						InAppConfig inAppConfig = new InAppConfig();
						inAppConfig.id = specialOffer.inapp;
						inAppConfig.price = specialOffer.price;
						inAppConfig.formattedPrice = specialOffer.formattedPrice;
						inAppConfig.isSpecialOffer = true;
						InApps.Add(inAppConfig);
					}
					else
					{
						SpecialOffer.DeleteCurrentSpecialOffer(specialOffer.id);
					}
				}
			}
			// Each configured offer then becomes a special-offer InApps entry, appended in reverse
			// config order after any entry added above.
			for (int i = SpecialOffers.Count - 1; i >= 0; i--)
			{
				InAppConfig inAppConfig = new InAppConfig();
				inAppConfig.id = SpecialOffers[i].inapp;
				inAppConfig.price = SpecialOffers[i].price;
				inAppConfig.formattedPrice = SpecialOffers[i].formattedPrice;
				inAppConfig.isSpecialOffer = true;
				InApps.Add(inAppConfig);
			}
		}
		else if (UnityEngine.Debug.isDebugBuild)
		{
			UnityEngine.Debug.Log("Special Offers are disabled by config");
		}
		Treasures = ConfigUtils.GetTreasures(dictionary);
		Roadblocks = ConfigUtils.GetRoadblocks(dictionary);
		RatePopoverLevels = ConfigUtils.GetRatePopoverLevels(dictionary);
		RateCoinsReward = ConfigUtils.GetRateCoinsReward(dictionary);
		UndoConfiguration = ConfigUtils.GetUndoConfiguration(dictionary);
		PowerUpsAvailable = ConfigUtils.GetPowerUpsAvailable(dictionary);
		PreLevelPowerUpsAvailable = ConfigUtils.GetPreLevelPowerUpsAvailable(dictionary);
		localizationVersion = ConfigUtils.GetLocalizationVersion(dictionary);
		string localizationUrl = BUILD_PATH.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version) + "translations.csv";
		// The stored version is seeded with 0 only when absent; an existing value is left
		// untouched.
		if (!PlayerPrefs.HasKey("localizationVersion"))
		{
			PlayerPrefs.SetString("localizationVersion", "0");
		}
		MaxFTUELevel = ConfigUtils.GetMaxFTUELevel(dictionary);
		// The wheel settings are written directly into WheelManager's fields through out
		// arguments.
		ConfigUtils.GetWheelConfig(dictionary, out Singleton<WheelManager>.Instance.Active, out Singleton<WheelManager>.Instance.SpinWaitTime, out Singleton<WheelManager>.Instance.WatchVideoAds);
		Singleton<WheelManager>.Instance.WheelTiers = ConfigUtils.GetWheelTiers(dictionary);
		Singleton<WheelManager>.Instance.WheelChests = ConfigUtils.GetWheelChests(dictionary);
		VerticalControl = ConfigUtils.GetVerticalControl(dictionary);
		ResourcesInAssetBundles = ConfigUtils.GetResources(dictionary);
		levelsVersion = ConfigUtils.GetLevelsVersion(dictionary);
		string levelsUrl = BUILD_PATH.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version) + "LevelsData_" + SegmentChosen.ToString() + ".json";
		if (!PlayerPrefs.HasKey("levelsVersion_" + BuildVersion.Version))
		{
			PlayerPrefs.SetString("levelsVersion_" + BuildVersion.Version, "0");
		}
		// ConfigLoaded becomes true before the callback runs, so the callback can read it. The
		// callback is cleared afterwards, so a later parse does not call it again.
		ConfigLoaded = true;
		if (configCallback != null)
		{
			configCallback();
		}
		configCallback = null;
	}

	/// <summary>
	/// Accepts only text that parses as a JSON object; anything else returns false and leaves the
	/// file alone. Valid text is written in the format LoadCachedConfig reads, and its MD5 is
	/// stored as configHash so the next load accepts the cache.
	/// </summary>
	private bool SaveConfig(string configJson)
	{
		Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(configJson) as Dictionary<string, object>;
		if (dictionary == null)
		{
			return false;
		}
		FileStream fileStream = File.Create(Application.persistentDataPath + configFilename + "_" + SegmentChosen.ToString());
		BinaryWriter binaryWriter = new BinaryWriter(fileStream);
		binaryWriter.Write(configJson);
		binaryWriter.Flush();
		fileStream.Close();
		string value = Encrypter.CalculateMD5Hash(configJson);
		PlayerPrefs.SetString("configHash", value);
		return true;
	}

	/// <summary>
	/// Writes the translations as UTF-8 text to a file with no segment suffix; any exception
	/// returns false.
	/// </summary>
	private bool SaveLocalization(string localizationCsv)
	{
		try
		{
			File.WriteAllText(Application.persistentDataPath + localizationFilename, localizationCsv, Encoding.UTF8);
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Returns the cached translations when the file exists, otherwise the bundled translations
	/// asset.
	/// </summary>
	public string LoadTranslations()
	{
		if (File.Exists(Application.persistentDataPath + localizationFilename))
		{
			string result = File.ReadAllText(Application.persistentDataPath + localizationFilename);
			return result;
		}
		return (Resources.Load("translations", typeof(TextAsset)) as TextAsset).text;
	}

	/// <summary>
	/// Checks the JSON first, then writes it in the format LoadLevels reads. A first save writes
	/// the target directly and deletes a partial file if the write fails. A later save writes to a
	/// tmp file and swaps it in only on success, so a failed write leaves the previous file in
	/// place. The MD5 is stored as levelsHash only after a successful write.
	/// </summary>
	private bool SaveLevels(string levelsJson)
	{
		Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(levelsJson) as Dictionary<string, object>;
		if (dictionary == null)
		{
			return false;
		}
		string levelsPath = Application.persistentDataPath + levelsFilename + "_" + SegmentChosen.ToString();
		bool saved = true;
		if (!File.Exists(levelsPath))
		{
			try
			{
				using (FileStream serializationStream = File.Create(levelsPath))
				{
					BinaryWriter binaryWriter = new BinaryWriter(serializationStream);
					binaryWriter.Write(levelsJson);
					binaryWriter.Flush();
				}
			}
			catch (Exception ex)
			{
				saved = false;
				UnityEngine.Debug.LogError("Failed to serialize. Reason: " + ex.Message);
			}
			if (!saved && File.Exists(levelsPath))
			{
				File.Delete(levelsPath);
			}
		}
		else
		{
			string path = levelsPath + "tmp";
			try
			{
				using (FileStream serializationStream = File.Create(path))
				{
					BinaryWriter binaryWriter = new BinaryWriter(serializationStream);
					binaryWriter.Write(levelsJson);
					binaryWriter.Flush();
				}
			}
			catch (Exception ex)
			{
				saved = false;
				UnityEngine.Debug.LogError("Failed to serialize. Reason: " + ex.Message);
			}
			if (File.Exists(path))
			{
				if (saved)
				{
					File.Delete(levelsPath);
					File.Move(path, levelsPath);
				}
				else
				{
					File.Delete(path);
				}
			}
		}
		if (saved)
		{
			string value = Encrypter.CalculateMD5Hash(levelsJson);
			PlayerPrefs.SetString("levelsHash", value);
		}
		return saved;
	}

	/// <summary>
	/// Returns the cached levels when the file's MD5 matches levelsHash and the text parses as a
	/// JSON object. A missing file, a mismatch, a failed parse or an exception returns the bundled
	/// levels instead.
	/// </summary>
	public Dictionary<string, object> LoadLevels()
	{
		string path = Application.persistentDataPath + levelsFilename + "_" + SegmentChosen.ToString();
		if (File.Exists(path))
		{
			try
			{
				FileStream fileStream = File.Open(path, FileMode.Open);
				BinaryReader binaryReader = new BinaryReader(fileStream);
				string levelsJson = binaryReader.ReadString();
				string hash = Encrypter.CalculateMD5Hash(levelsJson);
				Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(levelsJson) as Dictionary<string, object>;
				fileStream.Close();
				if (hash != PlayerPrefs.GetString("levelsHash") || dictionary == null)
				{
					return LoadDefaultLevels();
				}
				return dictionary;
			}
			catch (Exception)
			{
				return LoadDefaultLevels();
			}
		}
		UnityEngine.Debug.LogWarning("[AppConfig] Levels file does not exit");
		return LoadDefaultLevels();
	}

	/// <summary>
	/// Tries the LevelsData asset for the segment, then the shared LevelsData asset.
	/// </summary>
	private Dictionary<string, object> LoadDefaultLevels()
	{
		TextAsset textAsset = Resources.Load<TextAsset>(levelsDefaultFilename + "_" + SegmentChosen.ToString());
		if (textAsset == null)
		{
			textAsset = Resources.Load<TextAsset>(levelsDefaultFilename);
		}
		return MiniJSON.Json.Deserialize(textAsset.text) as Dictionary<string, object>;
	}

	/// <summary>
	/// Starts the report only when ParseConfig flagged a changed test group.
	/// </summary>
	public void CheckTestAB()
	{
		if (logNewTestAB)
		{
			StartCoroutine(LogTestAB());
		}
	}

	/// <summary>
	/// Polls every 0.1 seconds until analytics is initialized, then reports the group and stores it
	/// for this build so it is not flagged again.
	/// </summary>
	private IEnumerator LogTestAB()
	{
		while (!Singleton<AnalyticsManager>.Instance.initialized)
		{
			yield return new WaitForSeconds(0.1f);
		}
		Singleton<AnalyticsManager>.Instance.TestAB(testAB);
		PlayerPrefs.SetString("testAB_" + BuildVersion.Version, testAB);
	}

	/// <summary>
	/// Returns null when the treasures are unset or no entry has this id.
	/// </summary>
	public Treasure GetTreasure(string id)
	{
		Treasure value = null;
		if (Treasures != null)
		{
			Treasures.TryGetValue(id, out value);
		}
		return value;
	}

	public string GetEnvironmentPath()
	{
		return "Production";
	}

	/// <summary>
	/// Returns the first InApps entry, in list order, whose id matches or whose offer's oldId
	/// matches, or null if none does. InApps is set only by ParseConfig, so call this after the
	/// config is loaded.
	/// </summary>
	public InAppConfig GetInAppById(string id)
	{
		InAppConfig result = null;
		using (List<InAppConfig>.Enumerator enumerator = InApps.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				InAppConfig inApp = enumerator.Current;
				if (inApp.id == id || (inApp.offer != null && inApp.offer.oldId == id))
				{
					result = inApp;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the first promo entry with this id, or null if there is none.
	/// </summary>
	public PromoInAppConfig GetPromoInApp(string id)
	{
		PromoInAppConfig result = null;
		using (List<PromoInAppConfig>.Enumerator enumerator = PromoInApps.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PromoInAppConfig promoInApp = enumerator.Current;
				if (promoInApp.id == id)
				{
					result = promoInApp;
					break;
				}
			}
		}
		return result;
	}
}
