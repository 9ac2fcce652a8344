/*
 * Three numbered choices for the original message method, with Default as zero.
 */
namespace ElbeZa.Net
{
	public enum DeliveryStatusNotificationOriginalMessageMethod
	{
		Default = 0,
		FullMessage = 1,
		HeadersOnly = 2
	}
}
