/*
 * Fifteen SMTP failure kinds numbered in order from ConnectFailure at zero to OperationFailure at
 * fourteen.
 */
namespace ElbeZa.Net
{
	public enum SmtpExceptionStatus
	{
		ConnectFailure = 0,
		ConnectionClosed,
		SocketError,
		NameResolutionFailure,
		Pending,
		ProtocolError,
		ProxyNameResolutionFailure,
		ReceiveFailure,
		OperationAborted,
		UnclassifiableError,
		SendFailure,
		ServerProtocolViolation,
		Timeout,
		AsyncError,
		OperationFailure
	}
}
