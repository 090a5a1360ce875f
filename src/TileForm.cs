/// <summary>
/// Two tile shapes; circle is zero and the default TileForm.
/// </summary>
public enum TileForm { circle, square }
