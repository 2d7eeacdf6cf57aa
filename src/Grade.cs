/// <summary>
/// Difficulty grade of a stage, numbered from 1 as the levels of a stage are.
/// </summary>
public enum Grade
{
	Beginner = 1,
	IntermediateLevel,
	AdvancedLevel,
}
