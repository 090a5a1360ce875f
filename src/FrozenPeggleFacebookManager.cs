/*
 * Holds environment-dependent identifier strings for social story and object posts, chosen by
 * AppConfig's Environment. It also reports sign-in state through FacebookSession. Each property
 * switches on the environment again every time it is read, so a change to the configured
 * environment shows up on the next access.
 */
using System;

public static class FrozenPeggleFacebookManager
{
	public const string DEFAULT_PERMISSIONS = "publish_actions";
	public const string APP_ICON_URL = "https://cdn.example/Resources/app_icon.png";

	/// <summary>
	/// Any environment other than production or development returns a readable message rather than
	/// an identifier. Callers get a non-empty string either way and can only spot the fallback by
	/// comparing text.
	/// </summary>
	public static string LifeObjectType {
		get{
			switch(Singleton<AppConfig>.Instance.Environment){
			case EnvironmentType.PRODUCTION:	   return "LIFE_OBJECT_ID_PRODUCTION";
			case EnvironmentType.DEVELOPMENT:	   return "LIFE_OBJECT_ID_DEVELOPMENT";
			default:							   return "Environment not recognized";
			}		
		}			
	}
	public static string FlowerObjectType {
		get{
			switch(Singleton<AppConfig>.Instance.Environment){
			case EnvironmentType.PRODUCTION:	   return "FLOWER_OBJECT_ID_PRODUCTION";
			case EnvironmentType.DEVELOPMENT:	   return "FLOWER_OBJECT_ID_DEVELOPMENT";
			default:							   return "Environment not recognized";
			}		
		}			
	}

	/// <summary>
	/// Level object types use an app-namespace:type form, with a separate namespace for
	/// development.
	/// </summary>
	public static string LevelObjectType {
		get{
			switch(Singleton<AppConfig>.Instance.Environment){
			case EnvironmentType.PRODUCTION:	   return "frozenbreaktheice:level";
			case EnvironmentType.DEVELOPMENT:	   return "frozenbreaktheicedev:level";
			default:							   return "Environment not recognized";
			}		
		}			
	}

	/// <summary>
	/// Story codes, unlike the object types, start with a me/ path segment before the namespaced
	/// action. This property and CompleteLevelStoryCode differ only in the action suffix.
	/// </summary>
	public static string BeatStoryCode {
		get{
			switch(Singleton<AppConfig>.Instance.Environment){
			case EnvironmentType.PRODUCTION:	   return "me/frozenbreaktheice:beat";
			case EnvironmentType.DEVELOPMENT:	   return "me/frozenbreaktheicedev:beat";
			default:							   return "Environment not recognized";
			}		
		}			
	}	

	public static string CompleteLevelStoryCode {
		get{
			switch(Singleton<AppConfig>.Instance.Environment){
			case EnvironmentType.PRODUCTION:	   return "me/frozenbreaktheice:complete";
			case EnvironmentType.DEVELOPMENT:	   return "me/frozenbreaktheicedev:complete";
			default:							   return "Environment not recognized";
			}		
		}			
	}	

	/// <summary>
	/// Asks the sign-in service; Init, Login and Logout do nothing.
	/// </summary>
	public static bool IsUserLogged{
		get{
			return FacebookSession.User != null;
		}
	}
	
	public static void Init(){
	}
	
	public static void Login(){
	}
	
	public static void Logout(){
	}
}
