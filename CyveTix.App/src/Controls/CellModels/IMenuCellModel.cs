/*
 * Contract for menu cell models, which only have to supply a string identifier.
 */
namespace CyveTix.App.Controls.CellModels
{
	public interface IMenuCellModel
	{
		string Identifier { get; }
	}
}
