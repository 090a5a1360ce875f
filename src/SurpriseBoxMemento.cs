/// <summary>
/// Saved surprise box state: its counter and whether it is empty, empty by default.
/// </summary>
public class SurpriseBoxMemento : CollisionableObjectMemento
{
	public int _counter;

	public bool empty = true;
}
