/*
 * Callback that receives a selected item's position and its id.
 */
namespace RalviDor.Droid2015
{
	public interface IOnItemSelected
	{
		void OnItemSelected(int position, int id);
	}
}
