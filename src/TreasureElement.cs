/// <summary>
/// One named reward quantity; two elements are equal when both name and quantity match.
/// </summary>
public class TreasureElement
{
	public string name;

	public int quantity;

	public override bool Equals(object obj)
	{
		return obj is TreasureElement && ((TreasureElement)obj).name == name && ((TreasureElement)obj).quantity == quantity;
	}

	public override int GetHashCode()
	{
		return name.GetHashCode() * 27 + quantity * 13 << 26;
	}
}
