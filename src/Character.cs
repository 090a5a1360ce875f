/// <summary>
/// Names the characters as constants, with ELSA at zero as default.
/// </summary>
public enum Character { ELSA, ANNA, OLAF, SVEN, KRISTOFF, MARSHMALLOW }
