/*
 * Lets an implementer move one step forward or back through a sequence.
 */
namespace RalviDor.Droid2015
{
	public interface INavigable
	{
		void NextStep ();

		void PreviousStep ();
	}
}
