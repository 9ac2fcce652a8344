/*
 * Authentication choices for SMTP, with Auto as zero and four named mechanisms.
 */
namespace ElbeZa.Net
{
	public enum SmtpAuthentication
	{
		Auto = 0,
		Plain = 1,
		DigestMD5 = 2,
		CramMD5 = 3,
		Login = 4
	}
}
