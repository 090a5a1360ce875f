/// <summary>
/// A score source tagged with a category; GetScore passes itself and the rebound count to
/// ScoreManager.DefaultScoreMethod.
/// </summary>
public class ScoreObject : IScoreObject  {
	private string category = "default";
	
	public string Category {
		get {
			return category;
		}
	}
	
	public ScoreObject(string category) {
		this.category = category;
	}

	public int GetScore(int rebounds){
		return ScoreManager.DefaultScoreMethod(this, rebounds);
	}
}
