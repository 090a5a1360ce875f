/// <summary>
/// Lets an object report a category and a score for a rebound count.
/// </summary>
public interface IScoreObject {
	string Category { get; }
	int GetScore (int rebounds);
}
