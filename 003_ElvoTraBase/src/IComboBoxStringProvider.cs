/*
 * Supplies the text a combo box shows for an item.
 */
namespace ElvoTra.Base
{
	public interface IComboBoxStringProvider
	{
		string GetDisplayString();
	}
}
