/*
 * Declares an empty internal class with no members or behavior.
 */
namespace NORSAVAN.BuildTasks.Common.SourceControl.Workspaces
{
	internal class UnmapFolder
	{
	}
}
