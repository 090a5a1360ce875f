/*
 * Forces debug mode off and hides the debug button in Awake by writing DebugElement's static
 * flags, overriding any showDebugButtons value set in the inspector.
 */
using UnityEngine;
using ElmeNex.Core.Console;

public class EnableDebugButtons : MonoBehaviour
{
		public bool showDebugButtons;
	

		void Awake ()
		{        

				DebugElement.debugEnabled = false;
				showDebugButtons = false;

				DebugElement.showDebugButton = showDebugButtons;

				if(DebugElement.debugEnabled)
				{
					if(FindObjectOfType(typeof(DebugScreen)) == null)
					{
						GameObject debugConsole		= new GameObject();
						debugConsole.name		 	= "DebugConsole";
						debugConsole.AddComponent<DebugScreen>();
						debugConsole.AddComponent<DebugElement>();
					}
				}

		}
}
