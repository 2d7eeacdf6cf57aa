/// <summary>
/// Skeleton of a unit model; the first two hex digits of a combine id give it. None means the
/// unit type decides.
/// </summary>
public enum UnitModelBoneType
{
	None = 0,
	Human = 1,
	Devil = 2,
	Dragon = 3,
}
