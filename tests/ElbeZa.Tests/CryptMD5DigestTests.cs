/*
 * Checks CryptMD5Digest against fixed challenges: each test builds a challenge from Realm, encodes
 * it to base64, pins the private client nonce so response hashes come out the same on every run,
 * then decodes and inspects the answer. The tests cover the example answer, the server-proof
 * check, UTF-8 credentials, the choice of qop and charset, and refused challenges.
 */
using System;
using System.Reflection;
using System.Text;
using ElbeZa.Security.Cryptography;
using Xunit;

namespace ElbeZa.Tests
{
	/// <summary>
	/// The DIGEST-MD5 answer against RFC 2831's example, with the client nonce pinned to the RFC's.
	/// </summary>
	public class CryptMD5DigestTests
	{
		/// <summary>
		/// Carries both the realm and the nonce, so every challenge built from it hashes with the
		/// same server values.
		/// </summary>
		private const string Realm = "realm=\"elwood.innosoft.com\",nonce=\"OA6MG9tEQGm2hh\"";

		private const string RfcChallenge = Realm + ",qop=\"auth\",algorithm=md5-sess,charset=utf-8";

		[Fact]
		public void AnswersTheRfcExample()
		{
			string answer = Answer(Digest(RfcChallenge), "chris", "secret");

			Assert.StartsWith("charset=utf-8,", answer);
			Assert.Contains("digest-uri=\"imap/elwood.innosoft.com\"", answer);
			Assert.Contains("response=d388dad90d4bbd760a152321f2143af7", answer);
			Assert.EndsWith(",qop=auth", answer);
		}

		[Fact]
		public void ChecksTheServerProof()
		{
			CryptMD5Digest digest = Digest(RfcChallenge);
			digest.DigestMD5("chris", "secret");

			Assert.True(digest.CompareResponse(Base64("rspauth=ea40f60335c427b5527b84dbabcdfffd")));
			Assert.False(digest.CompareResponse(Base64("rspauth=ea40f60335c427b5527b84dbabcdfffe")));
			// A reply with no rspauth directive gives false rather than an exception.
			Assert.False(digest.CompareResponse(Base64("realm=\"elwood.innosoft.com\"")));
		}

		[Fact]
		public void HashesNonLatin1CredentialsAsUtf8WhenTheServerOffersIt()
		{
			string answer = Answer(Digest(RfcChallenge), "chris", "s\u00e9cr\u00e9t\u20ac");

			Assert.Contains("response=f7e891ff26928749aedfccd8ee7e94cd", answer);
		}

		[Fact]
		public void FollowsTheChallengesQopAndCharset()
		{
			string integrity = Answer(Digest(Realm + ",qop=\"auth auth-int\",charset=utf-8"), "chris", "secret");
			// When auth-int is offered alongside auth, the answer picks auth-int.
			Assert.Contains("response=89fdc8198a2499ec4b6d0045c00ae24a,qop=auth-int", integrity);

			string quotedList = Answer(Digest(Realm + ",qop=\"auth,auth-int\",charset=utf-8"), "chris", "secret");
			// A comma-separated qop list gives the same hash as the space-separated one, so both
			// forms parse alike.
			Assert.Contains("response=89fdc8198a2499ec4b6d0045c00ae24a,qop=auth-int", quotedList);

			string noQop = Answer(Digest(Realm + ",charset=utf-8"), "chris", "secret");
			Assert.DoesNotContain("qop=", noQop);

			// Without charset=utf-8 the answer is decoded as Latin-1 and carries no charset
			// directive.
			CryptMD5Digest latin1 = Digest(Realm + ",qop=\"auth\"");
			string latin1Answer = Encoding.Latin1.GetString(Convert.FromBase64String(latin1.DigestMD5("chr\u00efs", "secret")));
			Assert.DoesNotContain("charset=", latin1Answer);
			Assert.Contains("username=\"chr\u00efs\"", latin1Answer);
		}

		[Fact]
		public void RefusesWhatItCannotAnswer()
		{
			MD5DigestException unknownQop = Assert.Throws<MD5DigestException>(() => Digest(Realm + ",qop=\"token\"").DigestMD5("chris", "secret"));
			Assert.Equal(MD5DigestException.NoQopValueRecognized, unknownQop.Message);

			// Without the utf-8 charset, a euro sign in the password cannot be hashed, so
			// DigestMD5 throws.
			MD5DigestException noCharset = Assert.Throws<MD5DigestException>(() => Digest(Realm + ",qop=\"auth\"").DigestMD5("chris", "secr\u20act"));
			Assert.Equal(MD5DigestException.InsufficientEncoding, noCharset.Message);
		}

		private static CryptMD5Digest Digest(string challenge)
		{
			CryptMD5Digest digest = new CryptMD5Digest(Base64(challenge), "imap");
			// Must run before DigestMD5, since the client nonce enters the response hash; the
			// field name must match the private field exactly.
			typeof(CryptMD5Digest).GetField("_cnonce_value", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(digest, "OA6MHXh6VqTrRk");
			return digest;
		}

		private static string Answer(CryptMD5Digest digest, string username, string password)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(digest.DigestMD5(username, password)));
		}

		private static string Base64(string text)
		{
			return Convert.ToBase64String(Encoding.Latin1.GetBytes(text));
		}
	}
}
