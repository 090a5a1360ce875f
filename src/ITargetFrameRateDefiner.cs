/// <summary>
/// Lets an implementer apply a target frame rate through one parameterless call.
/// </summary>
public interface ITargetFrameRateDefiner {
	void SetTargetFrameRate ();
}
