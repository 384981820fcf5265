/*
 * Declares enums for a level's difficulty and its completion state.
 */
namespace TrafficTrouble.Core
{
	public enum LevelDifficulty { Beginner, Easy, Medium, Hard, Expert, Master }
	/// <summary>
	/// None is zero, so it is the default value for unset fields.
	/// </summary>
	public enum LevelCompletionState { None, Incomplete, Completed }
}
