/*
 * Debug control that adds the integer typed in a text field to the saved user's coins, then saves;
 * text that does not parse adds nothing.
 */
using UnityEngine;
using ElmeNex;
using ElmeNex.Core.Utilities;

using UnityEngine.UI;

public class MoneyDebug : DebugElement
{
	public Text qty;

	public void AddMoney(){
		int amount = 0;
		if (int.TryParse (qty.text,out amount) == false) {
			amount = 0;
		}else {
			// Negative amounts are clamped so the coins stop at zero: with 50 coins, entering -80
			// subtracts only 50.
			if(amount < - Singleton<SaveManager>.Instance.User.Coins){
				amount = -Singleton<SaveManager>.Instance.User.Coins;
			}
		}

		Singleton<SaveManager>.Instance.User.Coins += amount;
		Singleton<SaveManager>.Instance.SaveUser (null);
	}
}
