using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Factory Method used to create the changeset to be sent to the server in data saves.
/// It receives the remote user (also called frozen user) containing the latest data in the server.
/// All dirty properties are replicated in the remote user and returned for sending.
/// </summary>
public class FrozenUser : MobileUser
{
	// Dirty flags of only the properties specific of this user. Shared properties are in the parent class.
	protected bool livesDirty;
	protected bool keysDirty;
	protected bool waitTimeDirty;
	protected bool snowgiesPowerUpsDirty;
	protected bool superAimPowerUpsDirty;
	protected bool undoPowerUpsDirty;
	protected bool boostersPackPowerUpsDirty;
	protected bool sunBlastPowerUpsDirty;
	protected bool fireballPowerUpsDirty;
	protected bool growingBallPreLevelPowerUpsDirty;
	protected bool doubleBallPreLevelPowerUpsDirty;
	protected bool fireballPreLevelPowerUpsDirty;

	// Stored raw value of the properties. Shared properties are in the parent class.
	protected int lives;
	protected int keys;
	protected string waitTime;
	protected int snowgiesPowerUps;
	protected int superAimPowerUps;
	protected int undoPowerUps;
	protected int boostersPackPowerUps;
	protected int sunBlastPowerUps;
	protected int fireballPowerUps;
	protected int growingBallPreLevelPowerUps;
	protected int doubleBallPreLevelPowerUps;
	protected int fireballPreLevelPowerUps;

	// Difference between current value and last communicated value with the server so that correct corrections can be made
	// remotely. This allows to have intermediate calculated values on each side without conflicting with remote values at 
	// synchronization points.
	protected int livesDifference;
	protected int keysDifference;
	protected int snowgiesPowerUpsDifference;
	protected int superAimPowerUpsDifference;
	protected int undoPowerUpsDifference;
	protected int boostersPackPowerUpsDifference;
	protected int sunBlastPowerUpsDifference;
	protected int fireballPowerUpsDifference;
	protected int growingBallPreLevelPowerUpsDifference;
	protected int doubleBallPreLevelPowerUpsDifference;
	protected int fireballPreLevelPowerUpsDifference;

	// Pending differences, as remote data being modified during save needs to be handle differently
	protected int livesDifferencePending;
	protected int keysDifferencePending;
	protected int snowgiesPowerUpsDifferencePending;
	protected int superAimPowerUpsDifferencePending;
	protected int undoPowerUpsDifferencePending;
	protected int boostersPackPowerUpsDifferencePending;
	protected int sunBlastPowerUpsDifferencePending;
	protected int fireballPowerUpsDifferencePending;
	protected int growingBallPreLevelPowerUpsDifferencePending;
	protected int doubleBallPreLevelPowerUpsDifferencePending;
	protected int fireballPreLevelPowerUpsDifferencePending;

	/// <summary>
	/// Constructor with the default data.
	/// </summary>
	public FrozenUser() : base()
	{
		// Set the initial values from the AppConfig
		lives = Singleton<AppConfig>.Instance.DefaultLives;
		keys = Singleton<AppConfig>.Instance.DefaultKeys;
		// Set through the property, which marks wait time dirty; the CleanDirtyProperties call at
		// the end leaves a fresh user with nothing flagged.
		WaitTime = "0";
		snowgiesPowerUps = Singleton<AppConfig>.Instance.DefaultSnowgiesPowerUps;
		superAimPowerUps = Singleton<AppConfig>.Instance.DefaultSuperAimPowerUps;
		undoPowerUps = Singleton<AppConfig>.Instance.DefaultUndoPowerUps;
		boostersPackPowerUps = Singleton<AppConfig>.Instance.DefaultBoostersPackPowerUps;
		sunBlastPowerUps = Singleton<AppConfig>.Instance.DefaultSunBlastPowerUps;
		fireballPowerUps = Singleton<AppConfig>.Instance.DefaultFireballPowerUps;
		growingBallPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultGrowingBallPreLevelPowerUps;
		doubleBallPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultDoubleBallPreLevelPowerUps;
		fireballPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultFireballPreLevelPowerUps;
		Scores = string.Empty;
		Stars = string.Empty;
		MaxLevel = 0;

		// Clean initial values (NOT dirty)
		CleanDirtyProperties();
	}

	/// <summary>
	/// Constructor with a mobile user data copy to duplicate initial data.
	/// </summary>
	public FrozenUser(MobileUser mobileUser) : this()
	{
		// Copied through properties, which can mark fields dirty, hence the clean at the end.
		// Lives, keys, wait time and power-up counts are not copied and keep the AppConfig
		// defaults from the chained constructor.
		FBUserID = mobileUser.FBUserID;
		Name = mobileUser.Name;
		FirstName = mobileUser.FirstName;
		Score = mobileUser.Score;
		Coins = mobileUser.Coins;
		WheelTime = mobileUser.WheelTime;
		UserPrefs = mobileUser.UserPrefs;
		PendingTransactions = mobileUser.PendingTransactions;
		ProgressPrefs = mobileUser.ProgressPrefs;

		// Clean initial values (NOT dirty)
		CleanDirtyProperties();
	}

	/// <summary>
	/// Constructor which tries to retreive all input parameters from a dictionary.
	/// </summary>
	/// <param name="dict">Parameter Dict (k,v).</param>
	public FrozenUser(Dictionary<string, object> dict) : this()
	{
		// Parse dictionary params
		if (dict.ContainsKey("FBUserID"))
		{
			FBUserID = dict["FBUserID"].ToString();
		}
		if (dict.ContainsKey("Coins"))
		{
			// MiniJSON yields whole numbers as long, so the value is unboxed as long and then
			// narrowed. A value with a fraction throws InvalidCastException, and one outside int
			// range wraps.
			Coins = (int)(long)dict["Coins"];
		}
		if (dict.ContainsKey("Lives"))
		{
			// Counts are written to the fields directly, so loading records no difference and
			// raises no LivesUpdated.
			lives = (int)(long)dict["Lives"];
		}
		if (dict.ContainsKey("Keys"))
		{
			keys = (int)(long)dict["Keys"];
		}
		if (dict.ContainsKey("WaitTime"))
		{
			waitTime = dict["WaitTime"].ToString();
		}
		if (dict.ContainsKey("SnowgiesPowerUps"))
		{
			snowgiesPowerUps = (int)(long)dict["SnowgiesPowerUps"];
		}
		if (dict.ContainsKey("SuperAimPowerUps"))
		{
			superAimPowerUps = (int)(long)dict["SuperAimPowerUps"];
		}
		if (dict.ContainsKey("UndoPowerUps"))
		{
			undoPowerUps = (int)(long)dict["UndoPowerUps"];
		}
		if (dict.ContainsKey("BoostersPackPowerUps"))
		{
			boostersPackPowerUps = (int)(long)dict["BoostersPackPowerUps"];
		}
		if (dict.ContainsKey("SunBlastPowerUps"))
		{
			sunBlastPowerUps = (int)(long)dict["SunBlastPowerUps"];
		}
		if (dict.ContainsKey("FireballPowerUps"))
		{
			fireballPowerUps = (int)(long)dict["FireballPowerUps"];
		}
		if (dict.ContainsKey("GrowingBallPreLevelPowerUps"))
		{
			growingBallPreLevelPowerUps = (int)(long)dict["GrowingBallPreLevelPowerUps"];
		}
		if (dict.ContainsKey("DoubleBallPreLevelPowerUps"))
		{
			doubleBallPreLevelPowerUps = (int)(long)dict["DoubleBallPreLevelPowerUps"];
		}
		if (dict.ContainsKey("FireballPreLevelPowerUps"))
		{
			fireballPreLevelPowerUps = (int)(long)dict["FireballPreLevelPowerUps"];
		}
		if (dict.ContainsKey("WheelTime"))
		{
			wheelTime = dict["WheelTime"].ToString();
		}
		if (dict.ContainsKey("UserPrefs")) 
		{
			// Nested objects are serialized back to JSON text, which ToJson later inserts
			// unquoted.
			UserPrefs = MiniJSON.Json.Serialize(dict ["UserPrefs"]);
		}
		if (dict.ContainsKey("PendingTransactions")) 
		{
			PendingTransactions = MiniJSON.Json.Serialize(dict ["PendingTransactions"]);
		}
		if (dict.ContainsKey("Progress"))
		{
			// The "Progress" key fills Scores, and ToJson writes Scores back under the same key.
			Scores = (string)dict["Progress"];
		}
		if (dict.ContainsKey("ProgressPrefs"))
		{
			ProgressPrefs = MiniJSON.Json.Serialize(dict["ProgressPrefs"]);
		}
		if (dict.ContainsKey("Stars"))
		{
			Stars = (string)dict["Stars"];
		}
		if (dict.ContainsKey("LastSave"))
		{
			// Must arrive as a JSON integer; unboxing to long throws for any other type.
			LastSave = (long)dict["LastSave"];
		}
        if (dict.ContainsKey("NewUser"))
        {
            // Parsed from its text form, so both a JSON boolean and the strings "true" and "false"
            // in any case are accepted.
            IsNewUser = bool.Parse(dict["NewUser"].ToString());
        }

		// Clean initial values (NOT dirty)
		CleanDirtyProperties();
	}

	/// <summary>
	/// Constructor which receives a JSON object and silently parses it.
	/// </summary>
	/// <param name="fromJson">JSON with user data.</param>
	public FrozenUser(string fromJson) : this(MiniJSON.Json.Deserialize(fromJson) as Dictionary<string, object>)
	{
	}

	#region Getters & Setters
	/// <summary>
	/// Property with lives quantity.
	/// </summary>
	/// <value>Lives.</value>
	public int Lives 
	{
		get 
		{
			return lives;
		}

		set 
		{
			if (value != lives) {
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					// The difference accumulates every change since the last clean. Example: lives
					// 3 set to 5 and then to 4 records +2 and then -1, a total of +1 to add to the
					// server value.
					livesDifference += (value - lives);
					livesDirty = true;
				}
				else
				{
					// While a save is running the change is kept apart and the dirty flag is not
					// set, so it stays out of the changeset already being sent; the field itself
					// is still updated.
					livesDifferencePending += (value - lives);
				}

				// Assigned before the broadcast so listeners read the new value. Lives and keys
				// are not clamped and can go negative.
				lives = value;

		        Messenger.Broadcast("LivesUpdated");
			}
		}
	}

	/// <summary>
	/// Property with keys quantity.
	/// </summary>
	/// <value>Keys.</value>
	public int Keys 
	{
		get 
		{
			return keys;
		}

		set 
		{
			if (value != keys) {
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					keysDifference += (value - keys);
					keysDirty = true;
				}
				else
				{
					keysDifferencePending += (value - keys);
				}

				keys = value;
			}	
		}
	}

	/// <summary>
	/// Property with server wait time.
	/// </summary>
	/// <value>Wait time.</value>
	public string WaitTime 
	{
		get 
		{
			return waitTime;
		}

		set 
		{
			if (value != waitTime) {
				waitTime = value;
				// Wait time has no difference and no pending path, so it is marked dirty even
				// during a save.
				waitTimeDirty = true;
			}
		}
	}

	/// <summary>
	/// Property with Snowgies quantity.
	/// </summary>
	/// <value>Snowgies PowerUps.</value>
	public int SnowgiesPowerUps 
	{
		get 
		{
			return snowgiesPowerUps;
		}

		set 
		{
			if (value != snowgiesPowerUps) {

				// Avoid negative values with refunds
				if (value < 0) {
					// The difference is taken after clamping, so a count of 2 set to -3 records
					// -2. A count already at 0 set to a negative value still marks the field
					// dirty, with a zero difference.
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					snowgiesPowerUpsDifference += (value - snowgiesPowerUps);
					snowgiesPowerUpsDirty = true;
				}
				else
				{
					snowgiesPowerUpsDifferencePending += (value - snowgiesPowerUps);
				}
				
				snowgiesPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with Super Aim quantity.
	/// </summary>
	/// <value>Super Aim uses.</value>
	public int SuperAimPowerUps 
	{
		get 
		{
			return superAimPowerUps;
		}
		
		set 
		{
			if (value != superAimPowerUps) {
				
				// Avoid negative values with refunds
				if (value < 0) {
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					superAimPowerUpsDifference += (value - superAimPowerUps);
					superAimPowerUpsDirty = true;
				}
				else
				{
					superAimPowerUpsDifferencePending += (value - superAimPowerUps);
				}
				
				superAimPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with undo moves quantity.
	/// </summary>
	/// <value>Undo PowerUps.</value>
	public int UndoPowerUps 
	{
		get 
		{
			return undoPowerUps;
		}
		
		set 
		{
			if (value != undoPowerUps) {
				
				// Avoid negative values with refunds
				if (value < 0) {
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					undoPowerUpsDifference += (value - undoPowerUps);
					undoPowerUpsDirty = true;
				}
				else
				{
					undoPowerUpsDifferencePending += (value - undoPowerUps);
				}
				
				undoPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with boosters packs quantity.
	/// </summary>
	/// <value>Boosters PowerUps.</value>
	public int BoostersPackPowerUps 
	{
		get 
		{
			return boostersPackPowerUps;
		}
		
		set 
		{
			if (value != boostersPackPowerUps) {
				
				// Avoid negative values with refunds
				if (value < 0) {
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					boostersPackPowerUpsDifference += (value - boostersPackPowerUps);
					boostersPackPowerUpsDirty = true;
				}
				else
				{
					boostersPackPowerUpsDifferencePending += (value - boostersPackPowerUps);
				}
				
				boostersPackPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with Sun Blast quantity.
	/// </summary>
	/// <value>Sun Blast PowerUps.</value>
	public int SunBlastPowerUps 
	{
		get 
		{
			return sunBlastPowerUps;
		}
		
		set 
		{
			if (value != sunBlastPowerUps) {
				
				// Avoid negative values with refunds
				if (value < 0) {
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					sunBlastPowerUpsDifference += (value - sunBlastPowerUps);
					sunBlastPowerUpsDirty = true;
				}
				else
				{
					sunBlastPowerUpsDifferencePending += (value - sunBlastPowerUps);
				}
				
				sunBlastPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with Fireball quantity.
	/// </summary>
	/// <value>Fireball PowerUps.</value>
	public int FireballPowerUps 
	{
		get 
		{
			return fireballPowerUps;
		}
		
		set 
		{
			if (value != fireballPowerUps) {
				
				// Avoid negative values with refunds
				if (value < 0) {
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					fireballPowerUpsDifference += (value - fireballPowerUps);
					fireballPowerUpsDirty = true;
				}
				else
				{
					fireballPowerUpsDifferencePending += (value - fireballPowerUps);
				}
				
				fireballPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with Growing Ball quantity.
	/// </summary>
	/// <value>Growing Ball PreLevel PowerUps.</value>
	public int GrowingBallPreLevelPowerUps 
	{
		get 
		{
			return growingBallPreLevelPowerUps;
		}
		
		set 
		{
			if (value != growingBallPreLevelPowerUps) {
				
				// Avoid negative values with refunds
				if (value < 0) {
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					growingBallPreLevelPowerUpsDifference += (value - growingBallPreLevelPowerUps);
					growingBallPreLevelPowerUpsDirty = true;
				}
				else
				{
					growingBallPreLevelPowerUpsDifferencePending += (value - growingBallPreLevelPowerUps);
				}
				
				growingBallPreLevelPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with Double Ball quantity.
	/// </summary>
	/// <value>Double Ball PreLevel PowerUps.</value>
	public int DoubleBallPreLevelPowerUps 
	{
		get 
		{
			return doubleBallPreLevelPowerUps;
		}
		
		set 
		{
			if (value != doubleBallPreLevelPowerUps) {
				
				// Avoid negative values with refunds
				if (value < 0) {
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					doubleBallPreLevelPowerUpsDifference += (value - doubleBallPreLevelPowerUps);
					doubleBallPreLevelPowerUpsDirty = true;
				}
				else
				{
					doubleBallPreLevelPowerUpsDifferencePending += (value - doubleBallPreLevelPowerUps);
				}
				
				doubleBallPreLevelPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with Fireball quantity pre-level.
	/// </summary>
	/// <value>Fireball PreLevel PowerUps.</value>
	public int FireballPreLevelPowerUps 
	{
		get 
		{
			return fireballPreLevelPowerUps;
		}
		
		set 
		{
			if (value != fireballPreLevelPowerUps) {
				
				// Avoid negative values with refunds
				if (value < 0) {
					value = 0;
				}
				
				// Sync difference
				if (!Singleton<SaveManager>.Instance.IsSaving)
				{
					fireballPreLevelPowerUpsDifference += (value - fireballPreLevelPowerUps);
					fireballPreLevelPowerUpsDirty = true;
				}
				else
				{
					fireballPreLevelPowerUpsDifferencePending += (value - fireballPreLevelPowerUps);
				}
				
				fireballPreLevelPowerUps = value;
			}
		}
	}

	/// <summary>
	/// Property with payer state.
	/// </summary>
	/// <value>Is this user a payer</value>
	public bool IsPayer
	{
		get
		{
			// Any non-zero stored value counts as payer, and a missing pref reads as 0.
			int isPayer = GetIntUserPref("tag_Payer", 0);
			return isPayer != 0;
		}
		
		set
		{
			// Only true is written; assigning false leaves an existing tag in place.
			if(value)
			{
				SetIntUserPref("tag_Payer",1);
			}
		}
	}
	#endregion

	#region Dirty Flags & Save
	/// <summary>
	/// Duplicate local properties with dirty flags into the remote user.
	/// </summary>
	/// <returns>The dirty properties.</returns>
	/// <param name="remoteUser">Remote User (frozen), user being saved.</param>
	public FrozenUser ModifyDirtyProperties(FrozenUser remoteUser)
	{
		// Start by cleaning dirty flags: but do not erase data, it is going to be synced atomically in the server
		remoteUser.CleanDirtyProperties();

		// Get dirty data from derived Mobile User (shared by all extensions)
		this.ModifyDirtyMobileProperties(remoteUser);

		// Adapt the remote user with the new properties: this is data calculated at the device and needs to be taken into account remotely.
		// For this the difference from local value to last communicated value to remote user is summed in the frozen user (if dirty)
		if (livesDirty)
		{
			// The remote user's own setter adds the difference, so it also marks the remote field
			// dirty, but only while no save is in progress. Because the remote flags were cleared
			// first, they then describe just this merge. Example: server lives 4 with a local
			// difference of +2 gives 6.
			remoteUser.Lives += livesDifference;
		}
		if (keysDirty)
		{
			remoteUser.Keys += keysDifference;
		}
		if (waitTimeDirty)
		{
			// Wait time is a string and is copied over, not summed.
			remoteUser.WaitTime = this.WaitTime;
		}
		if (snowgiesPowerUpsDirty)
		{
			// Power-up setters clamp at zero, so a remote count of 1 with a local difference of -3
			// ends at 0.
			remoteUser.SnowgiesPowerUps += snowgiesPowerUpsDifference;
		}
		if (superAimPowerUpsDirty)
		{
			remoteUser.SuperAimPowerUps += superAimPowerUpsDifference;
		}
		if (undoPowerUpsDirty)
		{
			remoteUser.UndoPowerUps += undoPowerUpsDifference;
		}
		if (boostersPackPowerUpsDirty)
		{
			remoteUser.BoostersPackPowerUps += boostersPackPowerUpsDifference;
		}
		if (sunBlastPowerUpsDirty)
		{
			remoteUser.SunBlastPowerUps += sunBlastPowerUpsDifference;
		}
		if (fireballPowerUpsDirty)
		{
			remoteUser.FireballPowerUps += fireballPowerUpsDifference;
		}
		if (growingBallPreLevelPowerUpsDirty)
		{
			remoteUser.GrowingBallPreLevelPowerUps += growingBallPreLevelPowerUpsDifference;
		}
		if (doubleBallPreLevelPowerUpsDirty)
		{
			remoteUser.DoubleBallPreLevelPowerUps += doubleBallPreLevelPowerUpsDifference;
		}
		if (fireballPreLevelPowerUpsDirty)
		{
			remoteUser.FireballPreLevelPowerUps += fireballPreLevelPowerUpsDifference;
		}

		// Returns the same instance that was passed in, now modified; this user's own flags and
		// differences are left as they were.
		return remoteUser;
	}

	/// <summary>
	/// Removes the dirty properties.
	/// </summary>
	public void CleanDirtyProperties()
	{
		// Clean parent dirty data
		base.CleanDirtyMobileProperties();
		
		// Only dirty flags and differences are reset. Values and pending differences stay, so
		// changes made during a save survive this call.
		livesDirty = false;
		keysDirty = false;
		waitTimeDirty = false;
		snowgiesPowerUpsDirty = false;
		superAimPowerUpsDirty = false;
		undoPowerUpsDirty = false;
		boostersPackPowerUpsDirty = false;
		sunBlastPowerUpsDirty = false;
		fireballPowerUpsDirty = false;
		growingBallPreLevelPowerUpsDirty = false;
		doubleBallPreLevelPowerUpsDirty = false;
		fireballPreLevelPowerUpsDirty = false;

		livesDifference = 0;
		keysDifference = 0;
		snowgiesPowerUpsDifference = 0;
		superAimPowerUpsDifference = 0;
		undoPowerUpsDifference = 0;
		boostersPackPowerUpsDifference = 0;
		sunBlastPowerUpsDifference = 0;
		fireballPowerUpsDifference = 0;
		growingBallPreLevelPowerUpsDifference = 0;
		doubleBallPreLevelPowerUpsDifference = 0;
		fireballPreLevelPowerUpsDifference = 0;
	}

	/// <summary>
	/// Flag to know if this user is dirty
	/// </summary>
	/// <value><c>true</c> if is dirty; otherwise, <c>false</c>.</value>
	public override bool IsDirty 
	{
		get 
		{
			// True when any own or parent flag is set, including a flag raised by a power-up that
			// was clamped back to its current value.
			return base.IsDirty || livesDirty || keysDirty || waitTimeDirty || snowgiesPowerUpsDirty || superAimPowerUpsDirty || 
				undoPowerUpsDirty || boostersPackPowerUpsDirty || sunBlastPowerUpsDirty || fireballPowerUpsDirty || 
				growingBallPreLevelPowerUpsDirty || doubleBallPreLevelPowerUpsDirty || fireballPreLevelPowerUpsDirty;
		}
	}
	#endregion

	#region Utils
	/// <summary>
	/// Factory Method requests for a JSON with either all data or modified only for sending the request.
	/// </summary>
	/// <returns>JSON with modified fields, if any.</returns>
	/// <param name="complete">Flag to request all fields instead of only the modified ones.</param>
	public string ToJson(bool complete=false, bool includeProgress=false)
	{
		// UserPrefs and PendingTransactions are inserted as raw JSON text, so they must already
		// hold valid JSON. FBUserID, Name, Score and these two are always sent, whether dirty or
		// not.
		var json = "{\"FBUserID\":\"" + FBUserID + "\",\"Name\":\"" + Name + "\",\"Score\":" + Score 
				   + ",\"UserPrefs\":" + UserPrefs + ",\"PendingTransactions\":" + PendingTransactions;

		// Concatenate dirty properties
		if (coinsDirty || complete) json += ",\"Coins\":" + Coins;
		// Without complete, only fields changed since the last clean are sent.
		if (livesDirty || complete)	json += ",\"Lives\":" + Lives;
		if (keysDirty || complete) json += ",\"Keys\":" + Keys;
		if (waitTimeDirty || complete) json += ",\"WaitTime\":\"" + WaitTime + "\"";
		if (snowgiesPowerUpsDirty || complete) json += ",\"SnowgiesPowerUps\":" + SnowgiesPowerUps;
		if (superAimPowerUpsDirty || complete) json += ",\"SuperAimPowerUps\":" + SuperAimPowerUps;
		if (undoPowerUpsDirty || complete) json += ",\"UndoPowerUps\":" + UndoPowerUps;
		if (boostersPackPowerUpsDirty || complete) json += ",\"BoostersPackPowerUps\":" + BoostersPackPowerUps;
		if (sunBlastPowerUpsDirty || complete) json += ",\"SunBlastPowerUps\":" + SunBlastPowerUps;
		if (fireballPowerUpsDirty || complete) json += ",\"FireballPowerUps\":" + FireballPowerUps;
		if (growingBallPreLevelPowerUpsDirty || complete) json += ",\"GrowingBallPreLevelPowerUps\":" + GrowingBallPreLevelPowerUps;
		if (doubleBallPreLevelPowerUpsDirty || complete) json += ",\"DoubleBallPreLevelPowerUps\":" + DoubleBallPreLevelPowerUps;
		if (fireballPreLevelPowerUpsDirty || complete) json += ",\"FireballPreLevelPowerUps\":" + FireballPreLevelPowerUps;
		// WheelTime is written without quotes, unlike WaitTime, so it must be a JSON literal such
		// as a number.
		if (wheelTimeDirty || complete) json += ",\"WheelTime\":" + WheelTime;
		// Progress fields are sent only on request and ignore dirty flags.
		if (includeProgress)
		{
			json += ",\"Progress\":\"" + Scores + "\"";
			json += ",\"ProgressPrefs\": " + ProgressPrefs;
			json += ",\"Stars\":\"" + Stars + "\"";
		}
		// LastSave is always appended, so it is always the last member of the object.
		json += ",\"LastSave\":" + LastSave.ToString();

		// Close json object notation
		json += "}";

		return json;
	}
	
	/// <summary>
	/// Increases the bonus property. This method is to be checked when adding new stackable prop.
	/// </summary>
	/// <returns>False if the property does not exist.</returns>
	/// <param name="propertyName">Bonus property.</param>
	/// <param name="quantity">Quantity to increase in absolute value, negative quantities supported.</param>
	public bool IncreaseProperty(string propertyName, int quantity, bool wheelBehavior=false)
	{
		// Name always begins with upper case
		if (propertyName == "SnowgiesPowerUps")
		{
			// The setters clamp at zero, so a negative quantity larger than the count leaves 0.
			// The event is raised for negative quantities as well.
			this.SnowgiesPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.SNOWGIES);
		}
		else if(propertyName == "SuperAimPowerUps")
		{
			this.SuperAimPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.SUPER_AIM);
		}
		else if(propertyName == "UndoPowerUps")
		{
			this.UndoPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.UNDO);
		}
		else if(propertyName == "BoostersPackPowerUps")
		{
			this.BoostersPackPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.BOOSTERS_PACK);
		}
		else if(propertyName == "SunBlastPowerUps")
		{
			this.SunBlastPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.SUN_BLAST);
		}
		else if(propertyName == "FireballPowerUps")
		{
			this.FireballPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.FIREBALL);
		}
		else if(propertyName == "GrowingBallPreLevelPowerUps")
		{
			this.GrowingBallPreLevelPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.GROWING_BALL_PRE_LEVEL);
		}
		else if(propertyName == "DoubleBallPreLevelPowerUps")
		{
			this.DoubleBallPreLevelPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.DOUBLE_BALL_PRE_LEVEL);
		}
		else if(propertyName == "FireballPreLevelPowerUps")
		{
			this.FireballPreLevelPowerUps += quantity;
			Messenger.Broadcast<PowerUpType>("PowerUpsAdded", PowerUpType.FIREBALL_PRE_LEVEL);
		}
		else if(propertyName == "Coins")
		{
			// Coins and lives raise no PowerUpsAdded event.
			this.Coins += quantity;
		}
		else if(propertyName == "Lives")
		{
			// Integer division runs before the multiplication: a refill price of 12 with 5 max
			// lives gives 2 per life, so 3 lives cost 6. The price is computed on every Lives
			// call, so a MaxLives of zero throws even when no refund happens.
			int price = quantity * (Singleton<AppConfig>.Instance.VirtualInApps["refillLives"]/Singleton<LivesSystem>.Instance.MaxLives);

			// Grant up to MaxLives, rest is refunded in Coins.
			if (wheelBehavior)
			{
				// Compares against the lives system's count, not this user's field. When the grant
				// would pass MaxLives, no lives are added and the whole quantity is paid as coins.
				if (Singleton<LivesSystem>.Instance.Lives + quantity > Singleton<LivesSystem>.Instance.MaxLives)
				{
					this.Coins += price;
				}
				else
				{
					Singleton<LivesSystem>.Instance.AddLives(quantity);
				}
			}
			else
			{
				Singleton<LivesSystem>.Instance.AddLives(quantity);
			}
		}
		else if(propertyName == "InfiniteLives")
		{
			// Report to Lives System
			Singleton<LivesSystem>.Instance.GiveInfiniteLives(quantity / 60f);
		}
		else
		{
			// Names must match exactly, including case; an unknown name changes nothing.
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Gets the modified properties formatted as Json subnode.
	/// </summary>
	/// <returns>The modified properties.</returns>
	public override string GetModifiedPropertiesToSaveUser ()
	{
		// Adds nothing to the parent's output.
		string json = base.GetModifiedPropertiesToSaveUser();

		return json;
	}

	public void UpdateWithUser(FrozenUser otherUser, bool cleanDirty=true, bool mergePrefs=true)
	{
		// A null user leaves this one unchanged.
		if (otherUser == null)
		{
			return;
		}
		
		// These go through property setters, and the optional clean at the end drops the dirty
		// state they raise. Lives, keys, wait time and power-up counts are not taken here.
		this.Coins = otherUser.Coins;
		this.WheelTime = otherUser.WheelTime;
		this.PendingTransactions = otherUser.PendingTransactions;
		this.Scores = otherUser.Scores;
		this.Stars = otherUser.Stars;
		this.UserPrefs = otherUser.UserPrefs;
		this.LastSave = otherUser.LastSave;
		this.IsNewUser = otherUser.IsNewUser;

		if (mergePrefs)
		{
			MergeProgressPrefsWithUser(otherUser);
		}
		else
		{
			// Replacing wholesale marks progress prefs dirty so they are sent again.
			this.ProgressPrefs = otherUser.ProgressPrefs;
			this.progressPrefsDirty = true;
		}

		// User prefs are always merged, whatever mergePrefs says.
		MergeUserPrefsWithUser(otherUser);
		
		if (cleanDirty)
		{
			CleanDirtyProperties();
		}
	}

	/// <summary>
	/// Updates the local private params with the data in another user (excluding dirty control, push reservation in queue...):
	/// in other words sets the specific properties of this user as "sent in server as last saved".
	/// </summary>
	/// <param name="otherUser">Other user.</param>
	public void GetLocalParamsFromUser(FrozenUser otherUser)
	{
		if (otherUser == null)
		{
			return;
		}

		// Shared mobile parameters are in the parent
		GetFBDataFromUser(otherUser);

		// Fields are written directly, bypassing the setters, so there are no dirty flags,
		// differences, pending values or LivesUpdated event. Differences already recorded are
		// kept.
		lives = otherUser.lives;
		keys = otherUser.keys;
		waitTime = otherUser.waitTime;
		snowgiesPowerUps = otherUser.snowgiesPowerUps;
		superAimPowerUps = otherUser.superAimPowerUps;
		undoPowerUps = otherUser.undoPowerUps;
		boostersPackPowerUps = otherUser.boostersPackPowerUps;
		sunBlastPowerUps = otherUser.sunBlastPowerUps;
		fireballPowerUps = otherUser.fireballPowerUps;
		growingBallPreLevelPowerUps = otherUser.growingBallPreLevelPowerUps;
		doubleBallPreLevelPowerUps = otherUser.doubleBallPreLevelPowerUps;
		fireballPreLevelPowerUps = otherUser.fireballPreLevelPowerUps;
	}

	/// <summary>
	/// Updates the current user with the passed remote user.
	/// </summary>
	/// <param name="otherUser">Other user.</param>
	public void ReplaceWithUser(FrozenUser otherUser, bool cleanDirty=true, bool mergePrefs = false)
	{
		if (otherUser == null)
		{
			return;
		}

		// Data on parent
		UpdateWithUser(otherUser, cleanDirty, mergePrefs);

		// Additional params on this class
		GetFBDataFromUser(otherUser);
		// Counts are written after UpdateWithUser and straight to the fields, so its optional
		// clean never sees them. mergePrefs defaults to false here, so progress prefs are replaced
		// rather than merged.
		lives = otherUser.Lives;
		keys = otherUser.Keys;
		waitTime = otherUser.WaitTime;
		snowgiesPowerUps = otherUser.SnowgiesPowerUps;
		superAimPowerUps = otherUser.SuperAimPowerUps;
		undoPowerUps = otherUser.UndoPowerUps;
		boostersPackPowerUps = otherUser.BoostersPackPowerUps;
		sunBlastPowerUps = otherUser.SunBlastPowerUps;
		fireballPowerUps = otherUser.FireballPowerUps;
		growingBallPreLevelPowerUps = otherUser.GrowingBallPreLevelPowerUps;
		doubleBallPreLevelPowerUps = otherUser.DoubleBallPreLevelPowerUps;
		fireballPreLevelPowerUps = otherUser.FireballPreLevelPowerUps;
	}

	// Define default items for countable items
	public void SetDefaultConsumableItems()
	{
		// Fields are written directly, so nothing is marked dirty or recorded as a difference, and
		// the change is not part of the next changeset.
		lives = Singleton<AppConfig>.Instance.DefaultLives;
		keys = Singleton<AppConfig>.Instance.DefaultKeys;
		waitTime = "0";
		snowgiesPowerUps = Singleton<AppConfig>.Instance.DefaultSnowgiesPowerUps;
		superAimPowerUps = Singleton<AppConfig>.Instance.DefaultSuperAimPowerUps;
		undoPowerUps = Singleton<AppConfig>.Instance.DefaultUndoPowerUps;
		boostersPackPowerUps = Singleton<AppConfig>.Instance.DefaultBoostersPackPowerUps;
		sunBlastPowerUps = Singleton<AppConfig>.Instance.DefaultSunBlastPowerUps;
		fireballPowerUps = Singleton<AppConfig>.Instance.DefaultFireballPowerUps;
		growingBallPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultGrowingBallPreLevelPowerUps;
		doubleBallPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultDoubleBallPreLevelPowerUps;
		fireballPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultFireballPreLevelPowerUps;
	}

	/// <summary>
	/// Resets consumable items used in deletion of user to 0: those that have no negatives,
	/// lives and wait time are reset by dedicated methods.
	/// </summary>
	public void RemoveConsumableItems()
	{
		// Lives and wait time are left untouched, and because fields are written directly nothing
		// here is marked dirty.
		keys = 0;
		snowgiesPowerUps = 0;
		superAimPowerUps = 0;
		undoPowerUps = 0;
		boostersPackPowerUps = 0;
		sunBlastPowerUps = 0;
		fireballPowerUps = 0;
		growingBallPreLevelPowerUps = 0;
		doubleBallPreLevelPowerUps = 0;
		fireballPreLevelPowerUps = 0;
	}

	/// <summary>
	/// Replaces the local value with the pending ones and resets them at the end of a save operation
	/// </summary>
	public void UpdateWithPendingValues()
	{
		// Basic data in parent
		Coins += coinsDifferencePending;
		if (wheelTimeDirtyPending)
		{
			WheelTime = wheelTimePending;
		}
		// Scores are merged before the max level is recalculated below. Per level the higher score
		// wins, so a pending 800 does not replace a stored 950.
		foreach (KeyValuePair<int, int> score in ScoresDictPending)
		{
			if (!ScoresDict.ContainsKey(score.Key) || score.Value > ScoresDict[score.Key])
			{
				ScoresDict[score.Key] = score.Value;
				progressDirty = true;
			}
		}
		foreach (KeyValuePair<int, int> star in StarsDictPending)
		{
			if (!StarsDict.ContainsKey(star.Key) || star.Value > StarsDict[star.Key])
			{
				StarsDict[star.Key] = star.Value;
				starsDirty = true;
			}
		}
		foreach (KeyValuePair<string, object> progressPref in ProgressPrefsDictPending)
		{
			// Compared by text, so 5 stored as a long and "5" stored as a string count as equal.
			if (!ProgressPrefsDict.ContainsKey(progressPref.Key) || 
			    ProgressPrefsDict[progressPref.Key].ToString() != progressPref.Value.ToString())
			{
				ProgressPrefsDict[progressPref.Key] = progressPref.Value;
				progressPrefsDirty = true;
			}
		}
		foreach (KeyValuePair<string, object> userPref in UserPrefsDictPending)
		{
			if (!UserPrefsDict.ContainsKey(userPref.Key) || 
			    UserPrefsDict[userPref.Key].ToString() != userPref.Value.ToString())
			{
				UserPrefsDict[userPref.Key] = userPref.Value;
				userPrefsDirty = true;
			}
		}
		foreach (string pendingTransaction in PendingTransactionsListPending)
		{
			// A transaction that is already pending or already consumed is not added again.
			if (!PendingTransactionsList.Contains(pendingTransaction) && !ConsumedTransactionsList.Contains(pendingTransaction))
			{
				PendingTransactionsList.Add(pendingTransaction);
				pendingTransactionsDirty = true;
			}
		}

		// Calculate max level
		CalculateMaxLevel();

		// Reset differences
		if (livesDifferencePending != 0) { livesDifference += livesDifferencePending; livesDirty = true; }
		if (keysDifferencePending != 0) { keysDifference += keysDifferencePending; keysDirty = true; }
		if (snowgiesPowerUpsDifferencePending != 0) { snowgiesPowerUpsDifference += snowgiesPowerUpsDifferencePending; snowgiesPowerUpsDirty = true; }
		if (superAimPowerUpsDifferencePending != 0) { superAimPowerUpsDifference += superAimPowerUpsDifferencePending; superAimPowerUpsDirty = true; }
		if (undoPowerUpsDifferencePending != 0) { undoPowerUpsDifference += undoPowerUpsDifferencePending; undoPowerUpsDirty = true; }
		if (boostersPackPowerUpsDifferencePending != 0) { boostersPackPowerUpsDifference += boostersPackPowerUpsDifferencePending; boostersPackPowerUpsDirty = true; }
		if (sunBlastPowerUpsDifferencePending != 0) { sunBlastPowerUpsDifference += sunBlastPowerUpsDifferencePending; sunBlastPowerUpsDirty = true; }
		if (fireballPowerUpsDifferencePending != 0) { fireballPowerUpsDifference += fireballPowerUpsDifferencePending; fireballPowerUpsDirty = true; }
		if (growingBallPreLevelPowerUpsDifferencePending != 0) { growingBallPreLevelPowerUpsDifference += growingBallPreLevelPowerUpsDifferencePending; growingBallPreLevelPowerUpsDirty = true; }
		if (doubleBallPreLevelPowerUpsDifferencePending != 0) { doubleBallPreLevelPowerUpsDifference += doubleBallPreLevelPowerUpsDifferencePending; doubleBallPreLevelPowerUpsDirty = true; }
		if (fireballPreLevelPowerUpsDifferencePending != 0) { fireballPreLevelPowerUpsDifference += fireballPreLevelPowerUpsDifferencePending; fireballPreLevelPowerUpsDirty = true; }
		livesDifferencePending = 0;
		// The count fields already include the pending changes, because the setters assign the
		// field in both branches, so the pending differences are moved into the differences and
		// marked dirty above, then zeroed.
		keysDifferencePending = 0;
		snowgiesPowerUpsDifferencePending = 0;
		superAimPowerUpsDifferencePending = 0;
		undoPowerUpsDifferencePending = 0;
		boostersPackPowerUpsDifferencePending = 0;
		sunBlastPowerUpsDifferencePending = 0;
		fireballPowerUpsDifferencePending = 0;
		growingBallPreLevelPowerUpsDifferencePending = 0;
		doubleBallPreLevelPowerUpsDifferencePending = 0;
		fireballPreLevelPowerUpsDifferencePending = 0;
		
		// Reset pending dictionaries
		coinsDifferencePending = 0;
		ScoresDictPending = new Dictionary<int, int>();
		StarsDictPending = new Dictionary<int, int>();
		ProgressPrefsDictPending = new Dictionary<string, object>();
		UserPrefsDictPending = new Dictionary<string, object>();
		PendingTransactionsListPending = new List<string>();
	}

	/// <summary>
	/// Merge this user with the remote one: avoid overwriting local progress with new users (remote progress prefs contain
	/// predefined variables due to initial creation) while not having both users up-to-date (because of errors in servers 
	/// or network).
	/// </summary>
	/// <param name="remoteUser">Remote user.</param>
	private void MergeProgressPrefsWithUser(FrozenUser remoteUser)
	{
		foreach (string key in remoteUser.ProgressPrefsDict.Keys)
		{
			object newValue = remoteUser.ProgressPrefsDict[key];

			// Special case 1: Roadblock waittime is reported in the future, so it would always misbehave in multiplayer without adjustment
			if (key == "int_RoadblockWaitTime")
			{
				// Refreshed first so IsUserInRoadblock reflects the current map state before it
				// decides how to merge.
				MapController.RefreshRoadblockInfo();

				if(MapController.IsUserInRoadblock)
				{
					object localVal;
					ProgressPrefsDict.TryGetValue(key, out localVal);
					// The stored value may be a boxed number or a string, so it is read through
					// ToString and parsed; a non-numeric value throws FormatException.
					int localValue = localVal != null ? int.Parse(localVal.ToString()) : -1;
					
					object remoteVal;
					remoteUser.ProgressPrefsDict.TryGetValue(key, out remoteVal);
					int remoteValue = remoteVal != null ? int.Parse(remoteVal.ToString()) : -1;
					
					// When only one side has a value, that value is used. When both do, the two
					// checks below pick the smaller one, e.g. local 120 and remote 300 give 120. A
					// missing value counts as -1, so if neither side has one, -1 is stored.
					int val = (localValue==-1)?remoteValue:localValue;
					
					// One of the users is infinite_wait so use that one in both users (zero is the maximum value)
					if(localValue!=-1 && remoteValue!=-1 && localValue < remoteValue)
					{
						val = localValue;
					}
					
					// The other one is the most recent (both users have a real value and local one is superior
					if(localValue!=-1 && remoteValue!=-1 && localValue >= remoteValue)
					{
						val = remoteValue;
					}
					
					SetValueInProgressPrefs(key, val);
				}
				else
				{
					// Outside a roadblock the value is reset to "-1", whatever either side held.
					SetValueInProgressPrefs(key, "-1");
				}
			}
			// General case: replace remote user
			else
			{
				// If this user does not have a dict but remote user does, migrate to server version by copying all the data
				if (!ProgressPrefsDict.ContainsKey(key))
				{
					// Keys the local user already has keep the local value. Only keys missing
					// locally are taken from the remote user, and keys present only locally are
					// left alone.
					SetValueInProgressPrefs(key, newValue);
				}
			}
		}
	}

	/// <summary>
	/// Merge this user with the remote one: updates the local values if the remote is more up to date in order to avoid cheaters.
	/// </summary>
	/// <param name="remoteUser">Remote user.</param>
	private void MergeUserPrefsWithUser(FrozenUser remoteUser)
	{
		foreach (string key in remoteUser.UserPrefsDict.Keys)
		{
			// If this user does not have a dict entry but remote user does, replace local prefs with remote user server version
			if (!UserPrefsDict.ContainsKey(key))
			{
				SetValueInUserPrefs(key, remoteUser.UserPrefsDict[key]);
			}
			else
			{
				// Specific case: WheelSpins
				if (key == "string_WheelSpins")
				{
					// The wheel-spin lists are compared by their last entry parsed as an int: a
					// local list ending "4" and a remote list ending "6" take the remote list. An
					// empty list throws.
					List<string> currentList = new List<string>();
					List<string> remoteList = new List<string>();

					foreach (object obj in MiniJSON.Json.Deserialize(UserPrefsDict[key].ToString()) as List<object>)
					{
						currentList.Add(obj as string);
					}
					
					foreach (object obj in MiniJSON.Json.Deserialize(remoteUser.UserPrefsDict[key].ToString()) as List<object>)
					{
						remoteList.Add(obj as string);
					}

					// Keep remote prefs only if they have a higher wheel index
					if (int.Parse(currentList[currentList.Count-1]) < int.Parse(remoteList[remoteList.Count-1]))
					{
						SetValueInUserPrefs(key, remoteUser.UserPrefsDict[key]);
					}
				}
				// General case 1: Int prefs, use maximum value between current and remote
				else if (key.StartsWith("int_"))
				{
					// Int and float prefs take the larger value whichever side changed last, e.g.
					// 3 locally and 7 remotely give 7.
					int currentIntPref = int.Parse(UserPrefsDict[key].ToString());
					int remoteIntPref = int.Parse(remoteUser.UserPrefsDict[key].ToString());

					if (currentIntPref != remoteIntPref)
					{
						SetValueInUserPrefs(key, Mathf.Max(currentIntPref, remoteIntPref));
					}
				}
				// General case 2: Float prefs, use maximum value between current and remote
				else if (key.StartsWith("float_"))
				{
					float currentFloatPref = float.Parse(UserPrefsDict[key].ToString());
					float remoteFloatPref = float.Parse(remoteUser.UserPrefsDict[key].ToString());
					
					if (currentFloatPref != remoteFloatPref)
					{
						SetValueInUserPrefs(key, Mathf.Max(currentFloatPref, remoteFloatPref));
					}
				}
				// General case 3: Replace local user pref with remote one: the higher is the time, the more up to date, so override the old
				else if (key.StartsWith("string_"))
				{
					// Strings take the remote value only when the remote LastSave is newer. Keys
					// without a known prefix match no branch and are skipped.
					if (LastSave < remoteUser.LastSave && UserPrefsDict[key] != remoteUser.UserPrefsDict[key])
					{
						SetValueInUserPrefs(key, remoteUser.UserPrefsDict[key]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets the value in user prefs.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	private void SetValueInUserPrefs(string key, object value)
	{
		UserPrefsDict[key] = value;
		userPrefsDirty = true;
	}

	/// <summary>
	/// Sets the value in progress prefs avoiding extra network savings.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	private void SetValueInProgressPrefs(string key, object value)
	{
		// The type prefix is stripped before the typed setter is called, and a key without int_,
		// float_ or string_ is ignored.
		if (key.StartsWith("int_"))
		{
			SetIntProgressPref(key.Replace("int_", string.Empty), int.Parse(value.ToString()), false);
		}
		else if (key.StartsWith("float_"))
		{
			SetFloatProgressPref(key.Replace("float_", string.Empty), float.Parse(value.ToString()));
		}
		else if (key.StartsWith("string_"))
		{
			SetStringProgressPref(key.Replace("string_", string.Empty), value.ToString());
		}
	}
	#endregion
}
