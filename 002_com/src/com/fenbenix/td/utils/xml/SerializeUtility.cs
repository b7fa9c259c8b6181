/*
 * Converts the game's objects to and from JSON with Newtonsoft.Json and to and from XML with
 * XmlSerializer, and hashes and encrypts strings. All JSON calls share one settings object. Its
 * contract resolver reads JsonFx's attributes, so types marked for JsonFx map the same way under
 * Newtonsoft. XML calls share a per-type serializer cache. Encrypt and Decrypt both derive the AES
 * key through CreateAes, and Decrypt expects the IV that Encrypt puts first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using JsonFx.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using JsonIgnoreAttribute = JsonFx.Json.JsonIgnoreAttribute;

namespace com.fenbenix.td.utils.xml
{
	/// <summary>
	/// JSON and XML conversion of the game's data, hashes and the profile save's encryption.
	/// JSON honours JsonFx's JsonName and JsonIgnore attributes; enums are written by name.
	/// </summary>
	public static class SerializeUtility
	{
		/// <summary>
		/// Holds one serializer per type. GetSerializer fills it on first use, under a lock on this
		/// dictionary.
		/// </summary>
		private static readonly Dictionary<Type, XmlSerializer> _serializers = new Dictionary<Type, XmlSerializer>();

		/// <summary>
		/// Null values are written out, and a member that loops back to an object already being
		/// written is skipped rather than throwing.
		/// </summary>
		private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
		{
			ContractResolver = new JsonFxContractResolver(),
			Converters = { new StringEnumConverter() },
			NullValueHandling = NullValueHandling.Include,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		/// <summary>
		/// Maps members as JsonFx does: public fields and properties, named by JsonName, left out by JsonIgnore.
		/// </summary>
		private class JsonFxContractResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				// The attribute's name replaces the member's name only when it is set and not
				// empty; otherwise Newtonsoft's default name stays.
				var name = member.GetCustomAttribute<JsonNameAttribute>(true);
				if (name != null && !string.IsNullOrEmpty(name.Name))
				{
					property.PropertyName = name.Name;
				}
				if (member.GetCustomAttribute<JsonIgnoreAttribute>(true) != null)
				{
					property.Ignored = true;
				}
				return property;
			}
		}

		#region JSON

		public static T JsonStr2Obj<T>(string str)
		{
			return (T)JsonStr2Obj(str, typeof(T));
		}

		public static object JsonStr2Obj(string str, Type type)
		{
			// Null or empty text gives null without calling Newtonsoft.
			if (string.IsNullOrEmpty(str))
			{
				return null;
			}
			return JsonConvert.DeserializeObject(str, type, _jsonSettings);
		}

		public static string Obj2JsonStr(object obj)
		{
			return JsonConvert.SerializeObject(obj, _jsonSettings);
		}

		#endregion

		#region XML

		public static XmlSerializer GetSerializer(Type type)
		{
			lock (_serializers)
			{
				XmlSerializer serializer;
				if (!_serializers.TryGetValue(type, out serializer))
				{
					serializer = new XmlSerializer(type);
					_serializers.Add(type, serializer);
				}
				return serializer;
			}
		}

		public static T XmlStr2Obj<T>(string str)
		{
			return (T)XmlStr2Obj(str, typeof(T));
		}

		public static object XmlStr2Obj(string str, Type type)
		{
			// A leading byte order mark is dropped so the reader starts at the XML itself.
			using (var reader = new StringReader(str.TrimStart('\uFEFF')))
			{
				return GetSerializer(type).Deserialize(reader);
			}
		}

		public static string Obj2XmlStr(object obj)
		{
			using (var writer = new StringWriter())
			{
				// The serializer is chosen by the object's runtime type, so a derived object is
				// written as itself.
				GetSerializer(obj.GetType()).Serialize(writer, obj);
				return writer.ToString();
			}
		}

		#endregion

		#region Hashes and encryption

		public static string GetMd5Hash(string input)
		{
			return GetMd5Hash(Encoding.UTF8.GetBytes(input ?? string.Empty));
		}

		public static string GetMd5Hash(byte[] input)
		{
			using (MD5 md5 = MD5.Create())
			{
				var sb = new StringBuilder();
				foreach (byte b in md5.ComputeHash(input))
				{
					// Each of the 16 hash bytes becomes two lowercase hex digits, 32 characters in
					// all.
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Joins the parts and pads them with the pad character, or cuts them, to the given length.
		/// </summary>
		public static string MakeKey(int length, char pad, string[] parts)
		{
			string key = string.Concat(parts);
			// For example, length 8, pad '0' and parts {"ab","cd"} give "abcd0000", while parts
			// {"abcde","fghij"} give "abcdefgh".
			return key.Length >= length ? key.Substring(0, length) : key.PadRight(length, pad);
		}

		/// <summary>
		/// AES with the key's UTF-8 bytes (hashed to 32 bytes), a random IV before the cipher text, all in Base64.
		/// </summary>
		public static string Encrypt(string str, string key)
		{
			using (Aes aes = CreateAes(key))
			{
				// The IV is fresh on each call, so the same text and key give a different result
				// each time.
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(str);
				byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
				// The IV comes first and the cipher text follows, which is the layout Decrypt
				// splits.
				var all = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(all, 0);
				cipher.CopyTo(all, aes.IV.Length);
				return Convert.ToBase64String(all);
			}
		}

		public static string Decrypt(string str, string key)
		{
			using (Aes aes = CreateAes(key))
			{
				byte[] all = Convert.FromBase64String(str);
				// AES's IV is 16 bytes, matching the prefix Encrypt writes.
				byte[] iv = new byte[16];
				Array.Copy(all, iv, iv.Length);
				aes.IV = iv;
				byte[] plain = aes.CreateDecryptor().TransformFinalBlock(all, iv.Length, all.Length - iv.Length);
				return Encoding.UTF8.GetString(plain);
			}
		}

		private static Aes CreateAes(string key)
		{
			Aes aes = Aes.Create();
			// SHA-256 turns key text of any length into 32 bytes, so AES always runs with a
			// 256-bit key.
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			return aes;
		}

		#endregion
	}
}
