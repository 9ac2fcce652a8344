/*
 * Combinable delivery notice conditions; All (7) sets Success, Failure and Delay together.
 */
using System;

namespace ElbeZa.Net
{
	[Flags]
	public enum DeliveryStatusNotificationConditions
	{
		None = 0,
		Success = 1,
		Failure = 2,
		Delay = 4,
		All = 7
	}
}
