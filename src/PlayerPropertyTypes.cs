/// <summary>
/// How a layer's PlayerProperty combines with the value below it (PlayerProperty.Apply).
/// Inherit keeps the value below, Overwrite replaces it, Add and Multiply combine the two.
/// </summary>
public enum PlayerPropertyTypes
{
	Inherit,
	Overwrite,
	Add,
	Multiply
}
