/*
 * Stores byte blobs as files under a base folder and optionally encrypts them. DataAccessor maps
 * each key to a file named by the MD5 hex of the key. When it has both a key and an IV string, it
 * passes data through a Filter, which encrypts on Write and decrypts on Load. BinUtil supplies the
 * Rijndael filter and the MD5 helpers that both of these use.
 */
using UnityEngine;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Text;
using System.Linq;


public static class BinUtil {
	
	/// <summary>
	/// Symmetric Rijndael cipher in CBC mode with PKCS7 padding; Enter encrypts and Return
	/// decrypts.
	/// </summary>
	public class Filter {

		private byte[] key;
		private byte[] iv;
		private RijndaelManaged filter;

		/// <summary>
		/// Each string is hashed to 32 lowercase hex characters whose UTF-8 bytes are used
		/// directly, giving a 32-byte key and a 32-byte IV, which matches the 256-bit key and block
		/// sizes set in GetFilter.
		/// </summary>
		public Filter(string key, string iv) {
			this.key = Encoding.UTF8.GetBytes(BinUtil.GetMD5Hash(key));
			this.iv = Encoding.UTF8.GetBytes(BinUtil.GetMD5Hash(iv));
		}

		RijndaelManaged GetFilter() {
			if(filter == null) {
				this.filter = new RijndaelManaged();
				this.filter.Padding = PaddingMode.PKCS7;
				this.filter.Mode = CipherMode.CBC;
				// The block size is 256 bits, not the 128 used by AES, so only a reader set up
				// with this same block size can decrypt the output.
				this.filter.KeySize = 256;
				this.filter.BlockSize = 256;
			}
			return this.filter;
		}

		public byte[] Enter(byte[] data) {
			var encryptor = GetFilter().CreateEncryptor(this.key, this.iv);
			using (MemoryStream stream = new MemoryStream()) {
				using (var crypt = new CryptoStream(stream, encryptor, CryptoStreamMode.Write)) {
					crypt.Write(data, 0, data.Length);
					crypt.FlushFinalBlock();
					return stream.ToArray();
				}
			}
		}

		public byte[] Return(byte[] data) {
			var decryptor = GetFilter().CreateDecryptor(this.key, this.iv);
			using (MemoryStream stream = new MemoryStream(data)) {
				using (var crypt = new CryptoStream(stream, decryptor, CryptoStreamMode.Read)) {
					// With PKCS7 padding the plaintext is never longer than the ciphertext, so a
					// buffer of the input's length is large enough.
					var result = new byte[data.Length];
					int total = 0;
					int read;
					while((read = crypt.Read(result, total, result.Length - total)) > 0) {
						total += read;
					}
					// The buffer is trimmed to the bytes actually read, which drops the room left
					// over from the padding.
					Array.Resize(ref result, total);
					return result;
				}
			}
		}
	}

	static MD5CryptoServiceProvider MD5Provider;

	public static string GetMD5Hash(string source) {
		return GetMD5Hash(Encoding.UTF8.GetBytes(source));
	}

	public static string GetMD5Hash(byte[] source) {
		var hash = GetMD5HashBytes(source);
		var sb = new StringBuilder();
		foreach (byte b in hash)
		{
			// Each byte becomes two lowercase hex digits, so a 16-byte MD5 hash gives 32
			// characters.
			sb.Append(string.Format("{0:x2}", b));
		}
		return sb.ToString();
	}

	public static byte[] GetMD5HashBytes(string source) {
		return GetMD5HashBytes(Encoding.UTF8.GetBytes(source));
	}

	public static byte[] GetMD5HashBytes(byte[] source) {
		// One provider is created on first use and reused for every later hash.
		if( MD5Provider == null ) {
			MD5Provider = new MD5CryptoServiceProvider();
		}
		var hash = MD5Provider.ComputeHash( source );
		return hash;
	}
}

public static class DataStorage {

	public class DataAccessor {

		private string basePath;
		private BinUtil.Filter filter;

		public DataAccessor(string basePath, string key = null, string iv = null) {
			this.basePath = basePath;

			// Encryption is turned on only when both key and iv are non-empty; otherwise files
			// hold the raw bytes.
			if(!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(iv)) {
				this.filter = new BinUtil.Filter(key, iv);
			}
		}

		/// <summary>
		/// Deletes only the files directly in basePath; subfolders are left as they are.
		/// </summary>
		public void Clear() {
			var files = Directory.GetFiles(basePath);
			foreach (var item in files) {
				File.Delete(item);
			}
		}

		public byte[] Load(string key) {
			var path = GetPath(key);

			// A missing file yields null instead of an exception.
			if(!File.Exists(path)) {
				return null;
			}

			var data = File.ReadAllBytes(path);
			if(filter != null) {
				data = filter.Return(data);
			}

			return data;
		}

		public void Write(string key, byte[] value) {
			var path = GetPath(key);

			if(filter != null) {
				value = filter.Enter(value);
			}

			File.WriteAllBytes(path, value);
		}

		public void Delete(string key) {
			var path = GetPath(key);
			File.Delete(path);
		}

		/// <summary>
		/// Hashing the key gives a fixed-length file name, so any key string can be used whatever
		/// characters it contains.
		/// </summary>
		private string GetPath(string key) {
			return Path.Combine(basePath,  BinUtil.GetMD5Hash(key));
		}
	}

	/// <summary>
	/// Prefs persists under persistentDataPath and Temp under temporaryCachePath, each with its own
	/// key and IV strings.
	/// </summary>
	public static DataAccessor Prefs = new DataAccessor(Application.persistentDataPath, 
		"PREFS_KEY_PLACEHOLDER", "PREFS_IV_PLACEHOLDER");
	public static DataAccessor Temp = new DataAccessor(Application.temporaryCachePath,
		"TEMP_KEY_PLACEHOLDER", "TEMP_IV_PLACEHOLDER");
}
