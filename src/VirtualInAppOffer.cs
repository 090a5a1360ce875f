/// <summary>
/// An offer's id, price and condition text, which defaults to True; equality compares all three,
/// while the hash uses only the id.
/// </summary>
public class VirtualInAppOffer
{
	public string id;

	public int price;

	public string condition = "True";

	public override bool Equals(object obj)
	{
		return obj is VirtualInAppOffer && ((VirtualInAppOffer)obj).id == id && ((VirtualInAppOffer)obj).price == price && ((VirtualInAppOffer)obj).condition == condition;
	}

	public override int GetHashCode()
	{
		return id.GetHashCode();
	}
}
