/*
 * Holds the local FrozenUser and stores it under Application.persistentDataPath in a file named
 * from the user id kept in PlayerPrefs. Init does its work only once. It loads the stored user, or
 * creates and saves an Anonymous one, fills stars, broadcasts UserProgresUpdated, initializes
 * LivesSystem and broadcasts SaveManagerInitialized. Saves wrap the user's JSON in a small binary
 * header.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;



public class SaveManager : Singleton<SaveManager> {
	
	public SaveManager()
	{
	}
	private static FrozenUser _frozenUser = null;
	
	/// <summary>
	/// The backing field is static, so every SaveManager instance shares one user. After null is
	/// assigned, the next read creates an empty FrozenUser.
	/// </summary>
	public FrozenUser User
	{
		get {
			if (_frozenUser == null) {
				_frozenUser = new FrozenUser();
			}
			return _frozenUser;
		} 
		set { _frozenUser = value; }
	}
	
	
	public const string USER_PLAYER_PREFS_KEY = "UserId";

	public const string LOGOUT_PLAYER_PREFS_KEY = "Logout";
	
	public bool UserInfoLoaded;
	
	private bool isInitialized = false;
	
	private bool saving = false;
	
	public bool IsSaving {
		get { return saving; }
	}
	
	
	#region save load
	
	public void Init()
	{
		
		if (isInitialized){
			return;
		}
		
		string userId = GetUserId();
		if (string.IsNullOrEmpty(userId)) {
			User = new FrozenUser(){FBUserID="Anonymous"};
			SetUserId(User.FBUserID);
			SaveLocalUser();
		} else {
			User = LoadLocalUser(userId);
		}
		
		User.FillStars();
		
		UserInfoLoaded = true;
		
		Messenger.Broadcast("UserProgresUpdated");

		Singleton<LivesSystem>.Instance.Init();
		
		isInitialized = true;
		
		Messenger.Broadcast("SaveManagerInitialized");
		
	}
	
	public void SaveUser(Action callback = null)
	{
		SaveLocalUser();
	}

	#region local saving
	private FrozenUser LoadLocalUser(string userId)
	{
		FrozenUser user = null;
		FileStream file = null;
		try {
			string filePath = "/UserData_" + userId + ".dat";
			
			if (File.Exists(Application.persistentDataPath + filePath)) {
				
				file = File.Open(Application.persistentDataPath + filePath, FileMode.Open);
				string userJson = ReadSavedString(file);
				user = new FrozenUser(userJson);
				user.CleanDirtyProperties();
				file.Close();
			}
			
			return user;
			
		} catch (Exception ignored) {
			if (file != null)
				file.Close();
			return null;
		}
	}
	
	/// <summary>
	/// The new save is written to a temporary file first and then copied over any previous save.
	/// </summary>
	public void SaveLocalUser(bool cleanDirtyProperties = true)
	{
		FileStream file = null;
		try {
			
			string filePath = "/UserData_" + User.FBUserID + ".dat";

			string fullPath = Application.persistentDataPath + filePath;
			string tempPath = fullPath + ".tmp";
			file = File.Open(tempPath, FileMode.Create, FileAccess.Write, FileShare.None);
			
			//Guardamos el save
			User.LastSave = UnbiasedTime.Instance.Now().Ticks / TimeSpan.TicksPerMillisecond;
			
			// LastSave, set just above, is in milliseconds: Ticks divided by TicksPerMillisecond
			// (10,000), so 25,000 ticks become 2.
			string userJson = User.ToJson(true, true);
			
			WriteSavedString(file, userJson);
			file.Close();
			// The temp file is closed before copying, so the previous save is overwritten only by
			// a completely written file.
			File.Copy(tempPath, fullPath, true);
			File.Delete(tempPath);

			if (cleanDirtyProperties) {
				User.CleanDirtyProperties();
			}
				
			Debug.Log("SaveLocalUser");
		} catch (Exception ignored) {
			if (file != null)
				file.Close();
			Debug.Log("SaveLocalUser ERROR");
		}	
	}

	// Reads a single string stored in the binary serialization stream layout.
	private static string ReadSavedString(Stream stream)
	{
		// Reads a zero byte, then skips 16 bytes (the four Int32 values the writer emits). A
		// record type byte follows: 10 returns null, 6 continues, and anything else throws. Last
		// come a discarded Int32 and a length-prefixed string; the trailing byte is never read.
		BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
		if (reader.ReadByte() != 0) {
			throw new FormatException();
		}
		reader.ReadBytes(16);
		byte recordType = reader.ReadByte();
		if (recordType == 10) {
			return null;
		}
		if (recordType != 6) {
			throw new FormatException();
		}
		reader.ReadInt32();
		return reader.ReadString();
	}

	// Writes a single string in the binary serialization stream layout.
	private static void WriteSavedString(Stream stream, string value)
	{
		BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
		writer.Write((byte)0);
		writer.Write(1);
		writer.Write(-1);
		writer.Write(1);
		writer.Write(0);
		if (value == null) {
			writer.Write((byte)10);
		} else {
			writer.Write((byte)6);
			writer.Write(1);
			writer.Write(value);
		}
		writer.Write((byte)11);
		// Flush pushes the bytes into the file stream. The writer is not disposed, so the stream
		// stays open for the caller to close.
		writer.Flush();
	}

	public bool UserHasLocalData(string userId)
	{
		string filePath = "/UserData_" + userId + ".dat";
		return File.Exists(Application.persistentDataPath + filePath);
	}
	#endregion
	
	public void DeleteUser(Action callback)
	{
		// The user is updated from a blank FrozenUser and saved. SaveLocalUser catches its own
		// errors, so callback runs whether or not the write succeeded.
		User.UpdateWithUser(new FrozenUser());
		SaveLocalUser();
		callback();
	}
	
	private string GetUserId()
	{
		return  PlayerPrefs.GetString(USER_PLAYER_PREFS_KEY, string.Empty);
	}

	private void SetUserId(string userId)
	{
		PlayerPrefs.SetString(USER_PLAYER_PREFS_KEY, userId);
	}


	#endregion
}
