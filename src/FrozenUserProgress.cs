/*
 * Carries a user's ID, progress text and progress prefs, and converts them to and from JSON with
 * MiniJSON. Keys missing from the input keep the empty defaults set by the parameterless
 * constructor. ProgressPrefs is stored as raw JSON text, so ToJson can embed it unquoted as a
 * nested object.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;

public class FrozenUserProgress
{
	public FrozenUserProgress(){
		FBUserID = string.Empty;
		Progress = string.Empty;
		ProgressPrefs = "{}";
	}

	/// <summary>
	/// If the text does not parse to a JSON object, the cast yields null, and the chained
	/// constructor's ContainsKey call then throws.
	/// </summary>
	public FrozenUserProgress(string fromJson): this(Json.Deserialize(fromJson) as Dictionary<string, object>){}

	public FrozenUserProgress(Dictionary<string,object> jsonDictionary): this()
	{
		if(jsonDictionary.ContainsKey("FBUserID")){
			FBUserID = jsonDictionary["FBUserID"].ToString ();
		}

		if(jsonDictionary.ContainsKey("Progress")){
			Progress = jsonDictionary["Progress"].ToString ();
		}


		if(jsonDictionary.ContainsKey("ProgressPrefs")){
			ProgressPrefs = Json.Serialize (jsonDictionary["ProgressPrefs"]);
		}
	}
	
	#region Properties
	public string FBUserID {get; set;}
	public string Progress {get; set;}
	public string ProgressPrefs {get; set;}
	#endregion

	#region Methods

	/// <summary>
	/// FBUserID and Progress are placed between quotes without escaping. Output stays parseable
	/// only while they contain no quotes or backslashes.
	/// </summary>
	public string ToJson(){
		return "{\"FBUserID\":\"" + FBUserID + "\"" +
				",\"Progress\":\"" + Progress + "\"" +
				",\"ProgressPrefs\":" + ProgressPrefs + "}";
	}
	#endregion

}
