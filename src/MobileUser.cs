/*
 * Tracks a user's coins, wheel time, typed preferences, pending transactions, level scores and
 * stars, with a dirty flag per area marking changes since the last clean. Most setters check
 * SaveManager.IsSaving. While a save runs, changes go to the *Pending fields instead of marking
 * the live state dirty. GetModifiedPropertiesToSaveUser and the Get*IfModified methods read the
 * dirty flags to build upload data. ModifyDirtyMobileProperties applies local changes onto a
 * freshly loaded remote user, and CleanDirtyMobileProperties resets the flags afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class MobileUser : FacebookUser {
	//properties
	protected bool coinsDirty;
	protected bool wheelTimeDirty;
	protected bool progressDirty;
	protected bool starsDirty;
	protected bool progressPrefsDirty;
	protected bool userPrefsDirty;
	protected bool pendingTransactionsDirty;

	/// <summary>
	/// coinsDifference holds the net coin change since the last clean, not the total. For example,
	/// +50 then -20 leaves 30. That delta, not coins, is what gets uploaded and merged.
	/// </summary>
	protected int coins;
	protected int coinsDifference;
	protected string wheelTime;

	/// <summary>
	/// These are written in place of the live dirty state while SaveManager reports a save in
	/// progress. CleanDirtyMobileProperties does not reset them.
	/// </summary>
	protected int coinsDifferencePending;
	protected bool wheelTimeDirtyPending;
	protected int wheelTimePending;
	
	protected Dictionary<int, int> ScoresDictPending = new Dictionary<int, int>();
	protected Dictionary<int, int> StarsDictPending = new Dictionary<int, int>();
	protected Dictionary<string, object> UserPrefsDictPending = new Dictionary<string, object>();
	protected Dictionary<string, object> ProgressPrefsDictPending = new Dictionary<string, object>();
	protected List<string> PendingTransactionsListPending = new List<string>();
	
	//progress
	protected Dictionary<int, int> ScoresDict = new Dictionary<int, int>();
	protected Dictionary<int, int> StarsDict = new Dictionary<int, int>();
	
	protected Dictionary<string, object> UserPrefsDict = new Dictionary<string, object>();
	protected Dictionary<string, object> ProgressPrefsDict = new Dictionary<string, object>();
	
	protected List<string> PendingTransactionsList = new List<string>();
	protected List<string> ConsumedTransactionsList = new List<string>();

	#region Constructor
	/// <summary>
	/// Setting Coins through its setter can mark coins dirty and broadcast. The final clean resets
	/// flags and coinsDifference, so a new instance starts with IsDirty false.
	/// </summary>
	public MobileUser(){
		Coins = Singleton<AppConfig>.Instance.DefaultCoins;
		wheelTime = "0";
		UserPrefs = "{}";
		PendingTransactions = "[]";
		ProgressPrefs = "{}";
		IsNewUser = false;
		CleanDirtyMobileProperties ();
	}
	#endregion
	#region Properties
	public int Coins { 
		get{
			return coins;
		}
		// Example: with coins at 100 and value 70, coinsDifference drops by 30 (or the pending
		// delta does, during a save), and the spentCoins pref grows by 30. Gains never touch
		// spentCoins. The pref write itself follows SetIntUserPref's saving rules.
		set{
			if(value != coins){
				if(!Singleton<SaveManager>.Instance.IsSaving){
					coinsDifference += value - coins;
					coinsDirty = true;
				} else{
					coinsDifferencePending += value - coins;
				}

				// Save the number of coins spent
				int differenceCoins = coins - value;
				if (differenceCoins > 0) {
					int differenceTotalCoins = GetIntUserPref ("spentCoins", 0);
					differenceTotalCoins += differenceCoins;
					SetIntUserPref ("spentCoins", differenceTotalCoins);
				}

				coins = value;
				Messenger.Broadcast("CoinsUpdated");
			}
		}
	}
	
	public int WheelTime {
		get{
			// A stored "0" is rewritten to "1" without marking anything dirty, so this never
			// returns 0. Non-numeric text makes int.Parse throw.
			if(wheelTime == "0"){
				wheelTime = "1";
			}

			return int.Parse (wheelTime);
		}
		set{
			// The comparison is made on text. During a save the value still changes at once; only
			// the flag goes to the pending field.
			if(value.ToString () != wheelTime){
				if(!Singleton<SaveManager>.Instance.IsSaving){
					wheelTime = value.ToString ();
					wheelTimeDirty = true;
				} else {
					wheelTime = value.ToString ();
					wheelTimeDirtyPending = true;
				}
			}
		}
	}
	
	public string UserPrefs{
		get{
			return Json.Serialize (UserPrefsDict);
		}
		set{
			if(value != UserPrefs){
				// Text that is not a JSON object leaves the dictionary unchanged but still marks
				// user prefs dirty.
				UserPrefsDict = Json.Deserialize (value) as Dictionary<string, object> ?? UserPrefsDict;
				userPrefsDirty = true;
			}
		}
	}
	
	public string PendingTransactions{
		get{
			return Json.Serialize (PendingTransactionsList);
		}
		set{
			// The list is replaced outright and no dirty flag is set. Input that is not a JSON
			// array leaves the list empty, and each element is stored through ToString.
			PendingTransactionsList.Clear ();
			List<object> list = Json.Deserialize (value) as List<object>;
			if( list != null){
				foreach(object e in list){
					PendingTransactionsList.Add( e.ToString ());
				}
			}
		}
	}
	
	public string Scores{
		get{
			return EncodeProgress (ScoresDict);
		}
		set{
			// The comparison is on encoded text, so the same scores in another order count as a
			// change. An undecodable string keeps the old scores but still recomputes MaxLevel and
			// sets the flag.
			if(value != Scores){
				ScoresDict  = DecodeProgress (value) ?? ScoresDict;
				CalculateMaxLevel();
				progressDirty = true;
			}
		}
	}
	
	public string Stars{
		get{
			return EncodeStars (StarsDict);
		}
		set{
			if(value != Stars){
				StarsDict = DecodeStars (value) ?? StarsDict;
				starsDirty = true;
			}
		}
	}
	
	public int MaxLevel { get; set; }
	
	public string ProgressPrefs {
		get{
			return Json.Serialize(ProgressPrefsDict);
		}
		set{
			// No dirty flag is set here. Text that is not a JSON object becomes an empty
			// dictionary and logs an error.
			ProgressPrefsDict = Json.Deserialize (value) as Dictionary<string, object>;
			if(ProgressPrefsDict == null) {
				ProgressPrefsDict = new Dictionary<string, object> ();
				Debug.LogError ("ProgressPrefsDict was null!! What happened?! " + value);
			}
		}
	}
	
	public long LastSave { get; set; }

	public bool IsNewUser { get; protected set;}

	#endregion
	
	#region Methods
	/// <summary>
	/// Clears the remote user's flags first, then applies local changes through its setters.
	/// Example: remote coins 120 and a local delta of +30 give 150. Because setters are used, the
	/// remote user comes back dirty where values changed. Remote transaction IDs are added to this
	/// user's list unless already present or already consumed, and the merged list is copied back.
	/// Scores, stars and progress prefs are not merged here.
	/// </summary>
	public MobileUser ModifyDirtyMobileProperties(MobileUser remoteUser){
		remoteUser.CleanDirtyMobileProperties ();

		if(coinsDirty) {
			remoteUser.Coins += coinsDifference;
		}       

		if(wheelTimeDirty) {
			remoteUser.WheelTime = WheelTime;
		}
	
		foreach(string pendingRequestId in remoteUser.PendingTransactionsList) {
			if(!PendingTransactionsList.Contains(pendingRequestId) && 
			   !ConsumedTransactionsList.Contains(pendingRequestId)){
				PendingTransactionsList.Add(pendingRequestId);
			}
		}
		remoteUser.PendingTransactions = PendingTransactions;
		
		if(userPrefsDirty) {
			remoteUser.UserPrefs = UserPrefs;
		}

		return remoteUser;
	}

	/// <summary>
	/// Only the live flags and coinsDifference are reset. The *Pending fields keep their contents.
	/// </summary>
	public void CleanDirtyMobileProperties(){
		coinsDirty = false;
		wheelTimeDirty = false;
		userPrefsDirty = false;
		pendingTransactionsDirty = false;
		coinsDifference = 0;
		
		progressDirty = false;
		starsDirty = false;
		progressPrefsDirty = false;
	}

	/// <summary>
	/// It checks every flag that CleanDirtyMobileProperties resets.
	/// </summary>
	public virtual bool IsDirty {
		get {
			return coinsDirty || 
					wheelTimeDirty ||
					userPrefsDirty || 
					pendingTransactionsDirty ||
					progressPrefsDirty ||
					progressDirty ||
					starsDirty;
		}
	}
	
	#region Unsaved prefs
	/// <summary>
	/// Keys are stored with a type prefix (string_, int_, float_), so one name can hold a separate
	/// value per type. Numbers are stored as text and parsed on read.
	/// </summary>
	public string GetStringUserPref(string key, string defaultValue){
		if(UserPrefsDict.ContainsKey("string_" + key)){
			return UserPrefsDict["string_" + key].ToString ();
		} else {
			return defaultValue;
		}
	}
	
	public int GetIntUserPref(string key, int defaultValue){
		int result = defaultValue;
		if(UserPrefsDict.ContainsKey("int_" + key)){
			try{
				// A non-numeric stored value logs a warning and returns defaultValue instead of
				// throwing.
				result = int.Parse (UserPrefsDict["int_" + key].ToString());
			} catch(System.Exception e){
				Debug.LogWarning ("[FrozenUser] Error parsing int pref: " + key + ". Returning default value.  -> " + e.ToString());
			}
		}
		return result;
	}
	
	public float GetFloatUserPref(string key, float defaultValue){
		float result = defaultValue;
		if(UserPrefsDict.ContainsKey("float_" + key)){
			try{
				result = float.Parse(UserPrefsDict["float_" + key].ToString ());
			} catch(System.Exception e){
				Debug.LogWarning ("[FrozenUser] Error parsing float pref: " + key + ". Returning default value.  -> " + e.ToString());
			}
		}
		return result;
	}
	
	/// <summary>
	/// The value is only rewritten, and the flag only set, when the key is missing or its text
	/// differs. During a save the value goes to the pending dictionary unconditionally.
	/// </summary>
	public void SetStringUserPref(string key, string value) {
		if(!Singleton<SaveManager>.Instance.IsSaving){
			if(!UserPrefsDict.ContainsKey("string_"+key) ||
					UserPrefsDict["string_" + key].ToString() != value){
				UserPrefsDict["string_"+key] = value;
				userPrefsDirty = true;
			}
		} else {
			UserPrefsDictPending["string_" + key] = value;
		}
	}
	
	public void SetIntUserPref(string key, int value){
		if(!Singleton<SaveManager>.Instance.IsSaving){
			if(!UserPrefsDict.ContainsKey("int_"+key) ||
					UserPrefsDict["int_" + key].ToString() != value.ToString()){
				UserPrefsDict["int_"+key] = value.ToString ();
				userPrefsDirty = true;
			}
		} else {
			UserPrefsDictPending["int_" + key] = value.ToString ();
		}
	}
	
	public void SetFloatUserPref(string key, float value){
		if(!Singleton<SaveManager>.Instance.IsSaving){
			if(!UserPrefsDict.ContainsKey("float_"+key) ||
					UserPrefsDict["float_" + key].ToString() != value.ToString()){
				UserPrefsDict["float_"+key] = value.ToString ();
				userPrefsDirty = true;
			}
		} else {
			UserPrefsDictPending["float_" + key] = value.ToString ();
		}
	}
	#endregion
	#region Life-save prefs
	/// <summary>
	/// A null dictionary is replaced with an empty one before lookup, so reads never throw on null.
	/// The setters below rely on the ProgressPrefs setter never leaving it null.
	/// </summary>
	public string GetStringProgressPref(string key, string defaultValue){
		if( ProgressPrefsDict == null ){
			Debug.LogError( "ProgressPrefsDict was null!! What happened?!" );
			ProgressPrefsDict = new Dictionary<string, object>();
		}

		if(ProgressPrefsDict.ContainsKey("string_" + key)){
			return ProgressPrefsDict["string_" + key].ToString ();
		} else {
			return defaultValue;
		}
	}

	public int GetIntProgressPref(string key, int defaultValue = 0){
		int result = defaultValue;
		if(ProgressPrefsDict == null ){
			ProgressPrefsDict = new Dictionary<string, object>();
			Debug.LogError( "ProgressPrefsDict was null!! What happened?!" );
		}
		if(ProgressPrefsDict.ContainsKey("int_" + key)){
			try{
				result = int.Parse (ProgressPrefsDict["int_" + key].ToString());
			} catch(System.Exception e){
				Debug.LogWarning ("[FrozenUser] Error parsing int pref: " + key + ". Returning default value.  -> " + e.ToString());
			}
		}
		return result;
	}

	public float GetFloatProgressPref(string key, float defaultValue){
		float result = defaultValue;
		if(ProgressPrefsDict == null ){
			ProgressPrefsDict = new Dictionary<string, object>();
			Debug.LogError( "ProgressPrefsDict was null!! What happened?!" );
		}
		if(ProgressPrefsDict.ContainsKey("float_" + key)){
			try{
				result = float.Parse (ProgressPrefsDict["float_" + key].ToString());
			} catch(System.Exception e){
				Debug.LogWarning ("[FrozenUser] Error parsing float pref: " + key + ". Returning default value.  -> " + e.ToString());
			}
		}
		return result;
	}

	public void SetStringProgressPref(string key, string value) {
		if(!Singleton<SaveManager>.Instance.IsSaving){
			if(!ProgressPrefsDict.ContainsKey("string_"+key) ||
					ProgressPrefsDict["string_" + key].ToString() != value){
				ProgressPrefsDict["string_"+key] = value;
				progressPrefsDirty = true;
			}
		} else {
			ProgressPrefsDictPending["string_" + key] = value;
		}
	}
	
	/// <summary>
	/// force marks progress prefs dirty even when the stored text already equals the value.
	/// </summary>
	public void SetIntProgressPref(string key, int value, bool force = false){
		if(!Singleton<SaveManager>.Instance.IsSaving){
			if(force || !ProgressPrefsDict.ContainsKey("int_"+key) ||
			    ProgressPrefsDict["int_" + key].ToString() != value.ToString()){
				ProgressPrefsDict["int_"+key] = value.ToString ();
				progressPrefsDirty = true;
			}
		} else {
			ProgressPrefsDictPending["int_" + key] = value.ToString ();
		}
	}
	
	public void SetFloatProgressPref(string key, float value){
		if(!Singleton<SaveManager>.Instance.IsSaving){
			if(!ProgressPrefsDict.ContainsKey("float_"+key) ||
			    ProgressPrefsDict["float_" + key].ToString() != value.ToString()){
				ProgressPrefsDict["float_"+key] = value.ToString ();
				progressPrefsDirty = true;
			}
		} else {
			ProgressPrefsDictPending["float_" + key] = value.ToString ();
		}
	}
	#endregion
	#region Pending transactions
	/// <summary>
	/// Duplicate IDs are not checked for.
	/// </summary>
	public void AddPendingTransaction(string requestId){
		if(!Singleton<SaveManager>.Instance.IsSaving){
			PendingTransactionsList.Add (requestId);
			pendingTransactionsDirty = true;
		} else {
			PendingTransactionsListPending.Add (requestId);
		}
	}
	
	public int GetPendingTransactionsCount(){
		return PendingTransactionsList.Count;
	}
	
	/// <summary>
	/// An index outside 0 to Count-1 throws.
	/// </summary>
	public string GetPendingTransactionWithIndex(int index){
		return PendingTransactionsList[index];
	}
	
	public bool RemovePendingTransaction(string requestId, bool consumed){
		Debug.Log ("RemovePendingTransaction: " + requestId);
		bool removed = PendingTransactionsList.Remove (requestId);
		Debug.Log ("Removed: " + removed);
		
		if(removed){
			pendingTransactionsDirty = true;
		}
		
		// An ID is recorded as consumed when the caller says so or a save is running, even if it
		// was not in the list. ModifyDirtyMobileProperties then will not re-add it from a remote
		// copy.
		if(consumed || Singleton<SaveManager>.Instance.IsSaving){
			ConsumedTransactionsList.Add (requestId);
		}
		
		return removed;
	}
	#endregion		

	/// <summary>
	/// Builds comma-separated {"Key","Value"} objects with no enclosing brackets, and returns an
	/// empty string when nothing is dirty. For example, a coin delta of -30 plus wheel time 5 gives
	/// {"Key":"Coins","Value":-30},{"Key":"WheelTime","Value":"5"}. Scores are not included and are
	/// read through GetProgressIfModified.
	/// </summary>
	public virtual string GetModifiedPropertiesToSaveUser(){
		string modifiedProperties = string.Empty;
		
		if(coinsDirty){
			modifiedProperties += (modifiedProperties.Length > 0 ? "," : string.Empty) +
				"{\"Key\":\"Coins\",\"Value\":" + coinsDifference + "}";
		}
		
		if(wheelTimeDirty){
			modifiedProperties += (modifiedProperties.Length > 0 ? "," : string.Empty) +
				"{\"Key\":\"WheelTime\",\"Value\":\"" + WheelTime + "\"}";
		}
		
		if(userPrefsDirty){
			modifiedProperties += (modifiedProperties.Length > 0 ? "," : string.Empty) +
				"{\"Key\":\"UserPrefs\",\"Value\":" + UserPrefs + "}";
		}
		
		if(pendingTransactionsDirty){
			modifiedProperties += (modifiedProperties.Length > 0 ? "," : string.Empty) +
				"{\"Key\":\"PendingTransactions\",\"Value\":" + PendingTransactions + "}";
		}
		
		if(progressPrefsDirty){
			modifiedProperties += (modifiedProperties.Length > 0 ? "," : string.Empty) +
				"{\"Key\":\"ProgressPrefs\",\"Value\":" + ProgressPrefs + "}";
		}
		
		if(starsDirty){
			modifiedProperties += (modifiedProperties.Length > 0 ? "," : string.Empty) +
				"{\"Key\":\"Stars\",\"Value\":\"" + Stars + "\"}";
		}
		
		return modifiedProperties;
	}
	
	/// <summary>
	/// Returns null, not an empty string, when scores are unchanged.
	/// </summary>
	public string GetProgressIfModified(){
		if(progressDirty){
			return Scores;
		}
		return null;
	}
	
	public string GetStarsIfModified(){
		if(starsDirty){
			return Stars;
		}
		return null;
	}

	#region Chain BE
	/// <summary>
	/// Each entry becomes level,value; with a trailing semicolon, in dictionary order. For example,
	/// {3:1200, 4:900} gives "3,1200;4,900;".
	/// </summary>
	protected string EncodeProgress(Dictionary<int, int> scores){
		string scoresString = string.Empty;
		foreach( KeyValuePair<int, int> entry in scores){
			scoresString += entry.Key + "," + entry.Value + ";";
		}
		return scoresString;
	}
	
	protected string EncodeStars(Dictionary<int, int> stars){
		string starsString = string.Empty;
		foreach( KeyValuePair<int, int> entry in stars){
			starsString += entry.Key + "," + entry.Value + ";";
		}
		return starsString;
	}
	
	/// <summary>
	/// Null or empty input gives an empty dictionary. Empty segments, such as the one after a
	/// trailing semicolon, are skipped. A segment with more than two parts, a non-integer, a
	/// missing value or a repeated level returns null, which the Scores setter treats as keeping
	/// the old dictionary.
	/// </summary>
	public static Dictionary<int, int> DecodeProgress(string progress){
		Dictionary<int, int> scores = new Dictionary<int, int>();
		if(string.IsNullOrEmpty(progress)) {
			return scores;
		}
		string[] levelScorePairs = progress.Split(new char[]{';'});
		int lengthScores = levelScorePairs.Length;
		for(int a =0; a < lengthScores; a++)
		{
			string score = levelScorePairs[a];
			if(string.IsNullOrEmpty(score)) {
				continue;
			}
			string[] scorePairs =  score.Split(new char[]{','});
			if(scorePairs.Length > 2) {
				// corrupted string?
				Debug.LogError(string.Empty);
				return null;
			}
			try{
				scores.Add (int.Parse(scorePairs[0]), int.Parse(scorePairs[1]));
			} catch(System.Exception e){
				Debug.LogError ("[FrozenUser] Parsing user progress error: " + progress + " - " + e.ToString());
				return null;
			}
		}
		return scores;
	}

	/// <summary>
	/// Follows the same format and failure rules as DecodeProgress.
	/// </summary>
	public static Dictionary<int, int> DecodeStars(string stars){
		Dictionary<int, int> starLevels = new Dictionary<int, int>();
		if(string.IsNullOrEmpty(stars)) {
			return starLevels;
		}
		string[] levelScorePairs = stars.Split(new char[]{';'});
		int lengthScores = levelScorePairs.Length;
		for(int a =0; a < lengthScores; a++)
		{
			string score = levelScorePairs[a];
			if(string.IsNullOrEmpty(score)) {
				continue;
			}
			string[] scorePairs =  score.Split(new char[]{','});
			if(scorePairs.Length > 2) {
				// corrupted string?
				Debug.LogError(string.Empty);
				return null;
			}
			try{
				starLevels.Add (int.Parse(scorePairs[0]), int.Parse(scorePairs[1]));
			} catch(System.Exception e){
				Debug.LogError ("[FrozenUser] Parsing user stars error: " + stars + " - " + e.ToString());
				return null;
			}
		}
		return starLevels;
	}
	#endregion

	public void SetScore(int level, int score){
		// Only a strictly higher score replaces an existing one; an equal score changes nothing.
		if(!ScoresDict.ContainsKey (level) || score > ScoresDict[level]){
			ScoresDict[level] = score;
			progressDirty = true;

			int prevMaxLevel = MaxLevel;
			CalculateMaxLevel();
			// Analytics are reported only when the new score raises or otherwise changes MaxLevel.
			if(prevMaxLevel != MaxLevel) {
				Singleton<AnalyticsManager>.Instance.PlayerInfo();			
			}		
		}
	}
	
	public int GetScore(int level){
		if(ScoresDict.ContainsKey (level)){
			return ScoresDict[level];
		}
		// Returns -1 when the level has no score, so 0 remains a valid score.
		return -1;
	}

	
	public void SetStar(int level, int star){
		if(!StarsDict.ContainsKey (level) || star > StarsDict[level]){
			StarsDict[level] = star;
			starsDirty = true;
		}
	}
	
	public int GetStars(int level){
		if(StarsDict.ContainsKey (level)){
			return StarsDict[level];
		}
		return -1;
	}

	public int NumScores {
		get{
			return ScoresDict.Count;
		}
	}
	
	public int NumStars{
		get{
			return StarsDict.Count;
		}
	}
	
	/// <summary>
	/// Only keys whose LevelIndex has Branch 0 count. MaxLevel is the highest Number plus 1, so
	/// Number 4 gives 5, and it is 0 when there are none.
	/// </summary>
	protected void CalculateMaxLevel(){
		MaxLevel = 0;
		foreach(var pair in ScoresDict){
			Level.LevelIndex levelIndex = new Level.LevelIndex(pair.Key, true);
			if(levelIndex.Branch == 0){
				if(MaxLevel < levelIndex.Number+1){
					MaxLevel = levelIndex.Number+1;
				}
			}
		}
	}
	
	//if the stars dictionary is not complete with all the levels in the scores, it is completed
	public bool FillStars(){
		bool somethingChanged = false;
		// The check runs only when counts differ, so equal counts with mismatched keys are left
		// unchanged. Missing stars are derived from the stored score, and stars for levels without
		// a score are removed.
		if(ScoresDict.Count != StarsDict.Count){
			foreach(var pair in ScoresDict){
				if(!StarsDict.ContainsKey (pair.Key)){
					somethingChanged = true;
					StarsDict[pair.Key] = Level.Instance.GetStarsByLevelAndScore(pair.Key, pair.Value);
				}
			}
			
			if(StarsDict.Count > ScoresDict.Count){
				List<int> ToBeRemoved = new List<int>();			
				foreach(var star in StarsDict){
					if(!ScoresDict.ContainsKey (star.Key)){
						somethingChanged = true;
						ToBeRemoved.Add (star.Key);
					}
				}
				
				if(ToBeRemoved.Count > 0) {
					for(int i = 0; i < ToBeRemoved.Count; i ++) {
						StarsDict.Remove (ToBeRemoved[i]);
					}
				}
			}
		}
		
		// Any change triggers an immediate user save through SaveManager.
		if(somethingChanged){
			starsDirty = true;
			Singleton<SaveManager>.Instance.SaveUser();
		}
		return somethingChanged;
	}
	#endregion
	
}
