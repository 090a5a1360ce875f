/*
 * Swaps six hole shine sprites to a summer set and clears the six paired _Inv renderers. It also
 * moves the whole group to a fixed local offset when the selected level branch is above zero.
 */
using UnityEngine;

public class HolesShine : MonoBehaviour {

	public SpriteRenderer shine1;
	public SpriteRenderer shine2;
	public SpriteRenderer shine3;
	public SpriteRenderer shine4;
	public SpriteRenderer shine5;
	public SpriteRenderer shine6;
	
	public SpriteRenderer shine1_Inv;
	public SpriteRenderer shine2_Inv;
	public SpriteRenderer shine3_Inv;
	public SpriteRenderer shine4_Inv;
	public SpriteRenderer shine5_Inv;
	public SpriteRenderer shine6_Inv;

	public Sprite shine1_summer;
	public Sprite shine2_summer;
	public Sprite shine3_summer;
	public Sprite shine4_summer;
	public Sprite shine5_summer;
	public Sprite shine6_summer;
	
	void Start(){
		// Branch 0 keeps the prefab's placement. Any higher branch gets the local offset (-0.03,
		// -0.07, 0).
		if(Level.Instance.GetSelectedLevelBranch() > 0){
			Vector3 pos = new Vector3(-0.03f,-0.07f,0f);
			transform.localPosition = pos;
		}
	}
	
	public void SetSummerShines(){
		shine1.sprite = shine1_summer;
		shine2.sprite = shine2_summer;
		shine3.sprite = shine3_summer;
		shine4.sprite = shine4_summer;
		shine5.sprite = shine5_summer;
		shine6.sprite = shine6_summer;

		// Clearing the _Inv sprites leaves only the summer shines drawn, and nothing here restores
		// them.
		shine1_Inv.sprite = null;
		shine2_Inv.sprite = null;
		shine3_Inv.sprite = null;
		shine4_Inv.sprite = null;
		shine5_Inv.sprite = null;
		shine6_Inv.sprite = null;
	}
}
