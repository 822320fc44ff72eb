/*
 * Lets an object be told when it is created and when killed.
 */
namespace RalviDor.Droid2015
{
	public interface IManagedLifecycle
	{
		void Created ();		

		void Killed ();
	}
}
