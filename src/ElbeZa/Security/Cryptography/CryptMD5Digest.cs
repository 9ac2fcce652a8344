/*
 * Builds a Digest-MD5 client reply from a base64 server challenge and then checks the server's
 * rspauth answer against a value computed along the way. The constructor decodes the challenge and
 * splits it into fields. It also draws a random cnonce and sets up the qop ranking. DigestMD5
 * reads those fields through DigestValue and GetQop, and calls DigestResponse, which stores the
 * expected server hash, so it must run before CompareResponse. Text is kept as one char per byte
 * (ToWide/ToNarrow) so the MD5 steps hash raw bytes, and MD5DigestException reports a missing
 * charset or an unknown qop.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ElbeZa.Security.Cryptography
{
	internal enum MD5DigestExceptionCause
	{
		InsufficientEncoding = 1,
		NoQopValueRecognized = 2
	}

	internal class MD5DigestException : Exception
	{
		public const string InsufficientEncoding = "Digest-MD5 credentials cannot be fully encoded using Latin-1 and the server doesn't support any other encoding.";
		public const string NoQopValueRecognized = "Server offers no recognizable Digest-MD5 quality-of-protection value.";
		public const string UnspecifiedError = "Unsepcified Digest-MD5 error.";

		public MD5DigestException(MD5DigestExceptionCause cause)
			: base(GetMessage(cause))
		{
		}

		/// <summary>
		/// Any cause outside the two named ones gets the unspecified-error text.
		/// </summary>
		private static string GetMessage(MD5DigestExceptionCause cause)
		{
			switch (cause)
			{
				case MD5DigestExceptionCause.InsufficientEncoding:
					return InsufficientEncoding;
				case MD5DigestExceptionCause.NoQopValueRecognized:
					return NoQopValueRecognized;
				default:
					return UnspecifiedError;
			}
		}
	}

	internal class CryptMD5Digest
	{
		/// <summary>
		/// data is the base64 challenge; bytes become chars one-to-one before splitting on the commas
		/// outside quotes.
		/// </summary>
		public CryptMD5Digest(string data, string service)
		{
			_digestChallenge = "";
			_service = "";
			_cnonce_value = "";
			_server_response = "";
			// Convert.FromBase64String throws a FormatException if the challenge is not valid
			// base64.
			byte[] bytes = Convert.FromBase64String(data);
			_digestChallenge = ToWide(bytes);
			// Splits only on commas followed by an even number of quotes up to the end, so a comma
			// inside a quoted value stays put: realm="a,b",nonce="x" gives two fields.
			_digestData = Regex.Split(_digestChallenge, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
			_service = service;
			RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create();
			byte[] randomBytes = new byte[16];
			randomNumberGenerator.GetBytes(randomBytes);
			Guid guid = new Guid(randomBytes);
			// The cnonce gets the nonce's length. Three dashless GUIDs give 96 hex chars, so a
			// 20-char nonce takes the first 20 of them, and a challenge with no nonce yields an
			// empty cnonce that DigestMD5 then leaves out.
			int length = DigestValue("nonce").Length;
			string threeGuids = guid.ToString() + guid.ToString() + guid.ToString();
			_cnonce_value = threeGuids.Replace("-", "").Substring(0, length);
			// Case-insensitive keys let GetQop match tokens in any casing, and a higher number
			// ranks as a stronger level.
			_qopLevel = new Hashtable(new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture), new CaseInsensitiveComparer(CultureInfo.InvariantCulture));
			_qopLevel.Add("auth", 1);
			_qopLevel.Add("auth-int", 2);
			_qopLevel.Add("auth-conf", 3);
		}


		public bool CompareResponse(string data)
		{
			byte[] bytes = Convert.FromBase64String(data);
			string reply = ToWide(bytes);
			// The "=" search starts after the 7-char name, and everything after it must equal the
			// stored hash exactly. Until DigestMD5 has run, the stored value is empty.
			int index = reply.IndexOf("rspauth");
			if (index < 0)
			{
				return false;
			}
			index = reply.IndexOf("=", index + 7);
			if (index < 0)
			{
				return false;
			}
			return reply.Substring(index + 1) == _server_response;
		}


		public string DigestMD5(string username, string password)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string charset = DigestValue("charset");
			string authzid = DigestValue("authzid");
			string realm = DigestValue("realm");
			string nonce = DigestValue("nonce");
			string cnonce = _cnonce_value;
			// GetQop runs before DigestResponse, so an unknown qop throws before any hashing.
			string qop = GetQop();
			// With no realm in the challenge this yields the service name followed by "/".
			string digestUri = _service + "/" + realm;
			string nonceCount = "00000001";
			string cipher = DigestValue("cipher");
			// Besides the client hash, this call stores the server hash that CompareResponse later
			// checks.
			string response = DigestResponse(username, password);
			if (charset.Length > 0)
			{
				stringBuilder.Append("charset=" + charset + ",");
			}
			// Username and response are always written. Every other field is left out when empty,
			// and charset, nc, response, qop and cipher go unquoted.
			stringBuilder.Append("username=\"" + username + "\"");
			if (realm.Length > 0)
			{
				stringBuilder.Append(",realm=\"" + realm + "\"");
			}
			if (nonce.Length > 0)
			{
				stringBuilder.Append(",nonce=\"" + nonce + "\"");
			}
			if (nonceCount.Length > 0)
			{
				stringBuilder.Append(",nc=" + nonceCount);
			}
			if (cnonce.Length > 0)
			{
				stringBuilder.Append(",cnonce=\"" + cnonce + "\"");
			}
			if (digestUri.Length > 0)
			{
				stringBuilder.Append(",digest-uri=\"" + digestUri + "\"");
			}
			stringBuilder.Append(",response=" + response);
			if (qop.Length > 0)
			{
				stringBuilder.Append(",qop=" + qop);
			}
			if (cipher.Length > 0)
			{
				stringBuilder.Append(",cipher=" + cipher);
			}
			if (authzid.Length > 0)
			{
				stringBuilder.Append(",authzid=\"" + authzid + "\"");
			}
			return EncodeDigestMD5(stringBuilder.ToString());
		}


		private string DigestResponse(string username, string password)
		{
			MD5 md5 = MD5.Create();
			string authzid = DigestValue("authzid");
			string realm = DigestValue("realm");
			string nonce = DigestValue("nonce");
			string cnonce = _cnonce_value;
			string nonceCount = "00000001";
			string digestUri = _service + "/" + realm;
			string qop = GetQop();
			username = GetEncodedClientData(username);
			password = GetEncodedClientData(password);
			// Credentials go through GetEncodedClientData first, so they become Latin-1 or UTF-8
			// bytes before hashing and can throw when no charset was offered.
			string a1 = username + ":" + realm + ":" + password;
			byte[] hash = md5.ComputeHash(ToNarrow(a1));
			// The 16 raw hash bytes, not hex, start the second A1 string, so ToNarrow at the next
			// hash gives back exactly those bytes.
			a1 = ToWide(hash);
			a1 = a1 + ":" + nonce + ":" + cnonce;
			if (authzid.Length > 0)
			{
				a1 = a1 + ":" + authzid;
			}
			string a2;
			string serverA2;
			string level = qop.ToLower(CultureInfo.InvariantCulture);
			// For auth-int and auth-conf, A2 gains a suffix of 32 zeros. The server's A2 differs
			// from the client's only by lacking "AUTHENTICATE".
			if (level == "auth-int" || level == "auth-conf")
			{
				a2 = "AUTHENTICATE:" + digestUri + ":00000000000000000000000000000000";
				serverA2 = ":" + digestUri + ":00000000000000000000000000000000";
			}
			else
			{
				a2 = "AUTHENTICATE:" + digestUri;
				serverA2 = ":" + digestUri;
			}
			hash = md5.ComputeHash(ToNarrow(a1));
			a1 = ToHexString(hash);
			hash = md5.ComputeHash(ToNarrow(a2));
			a2 = ToHexString(hash);
			hash = md5.ComputeHash(ToNarrow(serverA2));
			serverA2 = ToHexString(hash);
			// The response is the lower-case hex MD5 of hex(A1):nonce:nc:cnonce:qop:hex(A2).
			string response = a1 + ":" + nonce + ":" + nonceCount + ":" + cnonce + ":" + qop + ":" + a2;
			hash = md5.ComputeHash(ToNarrow(response));
			response = ToHexString(hash);
			_server_response = a1 + ":" + nonce + ":" + nonceCount + ":" + cnonce + ":" + qop + ":" + serverA2;
			hash = md5.ComputeHash(ToNarrow(_server_response));
			_server_response = ToHexString(hash);
			return response;
		}


		/// <summary>
		/// A field matches if it contains the uppercased name anywhere, so the first field holding
		/// that text wins and ends the search. A field whose "=" is missing or first gives "".
		/// </summary>
		private string DigestValue(string name)
		{
			name = name.ToUpper(CultureInfo.InvariantCulture);
			foreach (string field in _digestData)
			{
				string upperField = field.ToUpper(CultureInfo.InvariantCulture);
				if (upperField.IndexOf(name) >= 0)
				{
					int equalsIndex = field.IndexOf("=");
					if (equalsIndex <= 0)
					{
						return "";
					}
					string value = field.Substring(equalsIndex + 1);
					// A value starting with a quote loses its first and last char: "abc" in quotes
					// gives abc.
					if (value.IndexOf("\"") == 0)
					{
						return value.Substring(1, value.Length - 2);
					}
					return value;
				}
			}
			return "";
		}


		private string EncodeDigestMD5(string digest)
		{
			string charset = DigestValue("charset");
			// UTF-8 when the server offered any charset, otherwise Latin-1.
			string name = (charset.Length != 0) ? "utf-8" : "iso-8859-1";
			byte[] bytes = Encoding.GetEncoding(name).GetBytes(digest);
			return Convert.ToBase64String(bytes, 0, bytes.Length);
		}


		/// <summary>
		/// Text that survives a Latin-1 round trip gives its Latin-1 bytes; other text needs a server
		/// charset and gives its UTF-8 bytes, each byte as one char.
		/// </summary>
		private string GetEncodedClientData(string s)
		{
			Encoding encoding = Encoding.GetEncoding("iso-8859-1");
			byte[] bytes = encoding.GetBytes(s);
			string roundTrip = encoding.GetString(bytes, 0, bytes.Length);
			// Latin-1 encoding swaps unmappable chars for substitutes, so the round trip differs
			// for text such as "€", while "é" survives.
			if (roundTrip != s)
			{
				string charset = DigestValue("charset");
				if (charset.Length <= 0)
				{
					throw new MD5DigestException(MD5DigestExceptionCause.InsufficientEncoding);
				}
				return ToWide(Encoding.UTF8.GetBytes(s));
			}
			else
			{
				return ToWide(bytes);
			}
		}


		/// <summary>
		/// Returns "" when no qop was offered. Otherwise tokens split on commas and whitespace,
		/// unknown ones are skipped, and the highest ranked one is kept: "auth, auth-int" gives
		/// auth-int.
		/// </summary>
		private string GetQop()
		{
			string offered = DigestValue("qop");
			if (offered.Length == 0)
			{
				return offered;
			}
			char[] separator = new char[]
			{
				',',
				' ',
				'\t',
				'\r',
				'\n'
			};
			string[] tokens = offered.Split(separator);
			string best = "";
			int bestLevel = 0;
			foreach (string token in tokens)
			{
				if (token.Length > 0)
				{
					object level = _qopLevel[token];
					if (level != null)
					{
						int tokenLevel = (int)level;
						if (tokenLevel > bestLevel)
						{
							best = token;
							bestLevel = tokenLevel;
						}
					}
				}
			}
			if (bestLevel == 0)
			{
				throw new MD5DigestException(MD5DigestExceptionCause.NoQopValueRecognized);
			}
			return best;
		}


		/// <summary>
		/// A 16-byte MD5 hash becomes 32 lower-case hex chars.
		/// </summary>
		private static string ToHexString(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace("-", "").ToLower(CultureInfo.InvariantCulture);
		}


		/// <summary>
		/// Keeps only the low 8 bits of each char, which undoes ToWide for chars 0 to 255.
		/// </summary>
		private static byte[] ToNarrow(string wide)
		{
			byte[] narrow = new byte[wide.Length];
			for (int i = 0; i < wide.Length; i++)
			{
				narrow[i] = (byte)wide[i];
			}
			return narrow;
		}


		private static string ToWide(byte[] narrow)
		{
			char[] wide = new char[narrow.Length];
			for (int i = 0; i < narrow.Length; i++)
			{
				wide[i] = (char)narrow[i];
			}
			return new string(wide);
		}

		private readonly Hashtable _qopLevel;

		private string _cnonce_value;

		private string _digestChallenge;

		private string[] _digestData;

		/// <summary>
		/// Empty until DigestResponse stores the expected server hash in hex.
		/// </summary>
		private string _server_response;

		private string _service;
	}
}
