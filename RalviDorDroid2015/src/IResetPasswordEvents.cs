/*
 * Callback invoked with the pin value once a pin is approved.
 */
namespace RalviDor.Droid2015
{
	public interface IResetPasswordEvents
	{		
		void OnPinApproved(string pinValue);
	}
}
