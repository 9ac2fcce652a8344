using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ElbeZa.Security.Cryptography
{
	/// <summary>
	/// Reasons a digest login response cannot be built.
	/// </summary>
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

		private static string GetMessage(MD5DigestExceptionCause cause)
		{
			switch (cause)
			{
				case MD5DigestExceptionCause.InsufficientEncoding:
					return InsufficientEncoding;
				case MD5DigestExceptionCause.NoQopValueRecognized:
					return NoQopValueRecognized;
				// Any cause outside the enum gets the generic message.
				default:
					return UnspecifiedError;
			}
		}
	}

	/// <summary>
	/// Answers one server challenge and checks the server's rspauth reply; nonce count is fixed, so
	/// use one instance per challenge.
	/// </summary>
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
			byte[] bytes = Convert.FromBase64String(data);
			_digestChallenge = ToWide(bytes);
			_digestData = Regex.Split(_digestChallenge, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
			_service = service;
			RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create();
			byte[] bytes2 = new byte[16];
			randomNumberGenerator.GetBytes(bytes2);
			Guid guid = new Guid(bytes2);
			// The client nonce takes the server nonce's length. Three GUID strings without dashes
			// give 96 hex digits; a 28-char nonce keeps the first 28. No nonce gives an empty
			// cnonce, which is then not sent.
			int length = DigestValue("nonce").Length;
			string text = guid.ToString() + guid.ToString() + guid.ToString();
			_cnonce_value = text.Replace("-", "").Substring(0, length);
			// Ranks quality-of-protection tokens, ignoring case; GetQop keeps the highest.
			_qopLevel = new Hashtable(new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture), new CaseInsensitiveComparer(CultureInfo.InvariantCulture));
			_qopLevel.Add("auth", 1);
			_qopLevel.Add("auth-int", 2);
			_qopLevel.Add("auth-conf", 3);
		}


		/// <summary>
		/// Call only after DigestMD5, which stores the expected proof. Everything after the first
		/// '=' past "rspauth" must equal it; no rspauth gives false.
		/// </summary>
		public bool CompareResponse(string data)
		{
			byte[] bytes = Convert.FromBase64String(data);
			string text = ToWide(bytes);
			int num = text.IndexOf("rspauth");
			if (num < 0)
			{
				return false;
			}
			// Search starts past the seven letters of "rspauth".
			num = text.IndexOf("=", num + 7);
			if (num < 0)
			{
				return false;
			}
			string text2 = text.Substring(num + 1);
			return text2 == _server_response;
		}


		/// <summary>
		/// Returns the base64 response; fields the challenge lacks are left out, but response is
		/// always sent.
		/// </summary>
		public string DigestMD5(string username, string password)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string text = DigestValue("charset");
			string text2 = DigestValue("authzid");
			string text3 = DigestValue("realm");
			string text4 = DigestValue("nonce");
			string text5 = _cnonce_value;
			string qop = GetQop();
			string text6 = _service + "/" + text3;
			string text7 = "00000001";
			string text8 = DigestValue("cipher");
			// Also stores the expected server proof for CompareResponse.
			string text9 = DigestResponse(username, password);
			if (text.Length > 0)
			{
				stringBuilder.Append("charset=" + text + ",");
			}
			stringBuilder.Append("username=\"" + username + "\"");
			if (text3.Length > 0)
			{
				stringBuilder.Append(",realm=\"" + text3 + "\"");
			}
			if (text4.Length > 0)
			{
				stringBuilder.Append(",nonce=\"" + text4 + "\"");
			}
			if (text7.Length > 0)
			{
				stringBuilder.Append(",nc=" + text7);
			}
			if (text5.Length > 0)
			{
				stringBuilder.Append(",cnonce=\"" + text5 + "\"");
			}
			if (text6.Length > 0)
			{
				stringBuilder.Append(",digest-uri=\"" + text6 + "\"");
			}
			stringBuilder.Append(",response=" + text9);
			if (qop.Length > 0)
			{
				stringBuilder.Append(",qop=" + qop);
			}
			if (text8.Length > 0)
			{
				stringBuilder.Append(",cipher=" + text8);
			}
			if (text2.Length > 0)
			{
				stringBuilder.Append(",authzid=\"" + text2 + "\"");
			}
			return EncodeDigestMD5(stringBuilder.ToString());
		}


		private string DigestResponse(string username, string password)
		{
			MD5 mD = MD5.Create();
			string text = DigestValue("authzid");
			string text2 = DigestValue("realm");
			string text3 = DigestValue("nonce");
			string text4 = _cnonce_value;
			string text5 = "00000001";
			string text6 = _service + "/" + text2;
			string qop = GetQop();
			// Throws when a name or password has non-Latin-1 characters and the server named no
			// charset.
			username = GetEncodedClientData(username);
			password = GetEncodedClientData(password);
			string text7 = username + ":" + text2 + ":" + password;
			// A1 continues from the raw 16-byte hash as chars, not from hex.
			byte[] array = mD.ComputeHash(ToNarrow(text7));
			text7 = ToWide(array);
			text7 = text7 + ":" + text3 + ":" + text4;
			if (text.Length > 0)
			{
				text7 = text7 + ":" + text;
			}
			string text8 = null;
			string text9 = null;
			string level = qop.ToLower(CultureInfo.InvariantCulture);
			// The two stronger levels append a fixed all-zero field to both A2 strings.
			if (level == "auth-int" || level == "auth-conf")
			{
				text8 = "AUTHENTICATE:" + text6 + ":00000000000000000000000000000000";
				text9 = ":" + text6 + ":00000000000000000000000000000000";
			}
			else
			{
				text8 = "AUTHENTICATE:" + text6;
				text9 = ":" + text6;
			}
			array = mD.ComputeHash(ToNarrow(text7));
			text7 = ToHexString(array);
			array = mD.ComputeHash(ToNarrow(text8));
			text8 = ToHexString(array);
			array = mD.ComputeHash(ToNarrow(text9));
			text9 = ToHexString(array);
			string text10 = text7 + ":" + text3 + ":" + text5 + ":" + text4 + ":" + qop + ":" + text8;
			array = mD.ComputeHash(ToNarrow(text10));
			text10 = ToHexString(array);
			// Same inputs as the response; only A2 lacks the AUTHENTICATE prefix.
			_server_response = text7 + ":" + text3 + ":" + text5 + ":" + text4 + ":" + qop + ":" + text9;
			array = mD.ComputeHash(ToNarrow(_server_response));
			_server_response = ToHexString(array);
			return text10;
		}


		/// <summary>
		/// Value of the first field whose text contains the name, ignoring case. A leading quote
		/// drops the first and last chars. No match or no '=' gives empty.
		/// </summary>
		private string DigestValue(string command)
		{
			command = command.ToUpper(CultureInfo.InvariantCulture);
			string[] array = _digestData;
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				string text2 = text.ToUpper(CultureInfo.InvariantCulture);
				if (text2.IndexOf(command) >= 0)
				{
					int num = text.IndexOf("=");
					if (num <= 0)
					{
						return "";
					}
					string text3 = text.Substring(num + 1);
					if (text3.IndexOf("\"") == 0)
					{
						return text3.Substring(1, text3.Length - 2);
					}
					return text3;
				}
			}
			return "";
		}


		private string EncodeDigestMD5(string digest)
		{
			string text = DigestValue("charset");
			// Any announced charset switches the whole response to UTF-8; otherwise Latin-1.
			string name = (text.Length != 0) ? "utf-8" : "iso-8859-1";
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
			string @string = encoding.GetString(bytes, 0, bytes.Length);
			if (@string != s)
			{
				string text = DigestValue("charset");
				if (text.Length <= 0)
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
		/// Empty when the challenge has no qop; throws when no offered token is known.
		/// </summary>
		private string GetQop()
		{
			string text = DigestValue("qop");
			if (text.Length == 0)
			{
				return text;
			}
			char[] separator = new char[]
			{
				',',
				' ',
				'\t',
				'\r',
				'\n'
			};
			string[] array = text.Split(separator);
			string text2 = "";
			int num = 0;
			string[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				string text3 = array2[i];
				if (text3.Length > 0)
				{
					object obj = _qopLevel[text3];
					if (obj != null)
					{
						int num2 = (int)obj;
						if (num2 > num)
						{
							text2 = text3;
							num = num2;
						}
					}
				}
			}
			if (num == 0)
			{
				throw new MD5DigestException(MD5DigestExceptionCause.NoQopValueRecognized);
			}
			return text2;
		}


		private static string ToHexString(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace("-", "").ToLower(CultureInfo.InvariantCulture);
		}


		/// <summary>
		/// Keeps only the low byte of each char, so only chars up to U+00FF survive.
		/// </summary>
		private static byte[] ToNarrow(string wide)
		{
			byte[] array = new byte[wide.Length];
			for (int i = 0; i < wide.Length; i++)
			{
				array[i] = (byte)wide[i];
			}
			return array;
		}


		/// <summary>
		/// Each byte becomes the char with the same code, a Latin-1 decode.
		/// </summary>
		private static string ToWide(byte[] narrow)
		{
			char[] array = new char[narrow.Length];
			for (int i = 0; i < narrow.Length; i++)
			{
				array[i] = (char)narrow[i];
			}
			return new string(array);
		}

		private readonly Hashtable _qopLevel;

		private string _cnonce_value;

		private string _digestChallenge;

		private string[] _digestData;

		private string _server_response;

		private string _service;
	}
}
