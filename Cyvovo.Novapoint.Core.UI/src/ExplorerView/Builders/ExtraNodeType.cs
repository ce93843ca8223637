/*
 * Declares an enum of extra explorer node kinds, with a single member.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
	public enum ExtraNodeType
	{
		ResultFeaturesNodeType,
	}
}
