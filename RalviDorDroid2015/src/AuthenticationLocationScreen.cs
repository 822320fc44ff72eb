/*
 * Two screens, numbered 0 and 1: how something was bought and where.
 */
namespace RalviDor.Droid2015
{
	public enum AuthenticationLocationScreen
	{
		BoughtHow = 0,
		BoughtWhere = 1
	}
}
