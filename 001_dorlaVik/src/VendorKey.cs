/*
 * Holds an RSA key pair used to sign and verify license content with SHA-256, with Base64
 * signatures. It can be saved and loaded as XML encrypted with AES under a fixed key string. PK
 * stores the full key, including the private part, and GetPublicKey exports only the public half
 * for verifying.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using static Microsoft.VisualBasic.CompilerServices.Operators;
namespace dorlaVik
{
	[Serializable()]
	public class VendorKey
	{
        /// <summary>
        /// Key size in bits for every RSA provider created here.
        /// </summary>
        private const int MI_keySize = 4096;
		private string msKey;
		private Guid moGuid;
		private DateTime moCreatedAt;
		private OwnerKeyInfo moOwner;

		protected VendorKey() : base()
		{
		}
		/// <summary>
		/// The RSA key as XML from ToXmlString(true), so it includes the private parameters.
		/// </summary>
		public string PK
		{
			get
			{
				return msKey;
			}
			set
			{
				msKey = value;
			}
		}
		public DateTime CreatedAt
		{
			get
			{
				return moCreatedAt;
			}
			set
			{
				moCreatedAt = value;
			}
		}

		public OwnerKeyInfo Owner
		{
			get
			{
				return moOwner;
			}
			set
			{
				moOwner = value;
			}
		}

		public Guid Guid
		{
			get
			{
				return moGuid;
			}
			set
			{
				moGuid = value;
			}
		}

		protected VendorKey(string psKey, OwnerKeyInfo poInfo) : base()
		{
			msKey = psKey;
			moOwner = poInfo;
			moGuid = Guid.NewGuid();
		}


		/// <summary>
		/// Throws unless the password matches a fixed string exactly (ordinal comparison).
		/// Otherwise it generates a new 4096-bit key pair with a fresh Guid.
		/// </summary>
		public static VendorKey CreateNew(OwnerKeyInfo poOwnerInfo,  string psPassword)
		{
			if (String.CompareOrdinal(psPassword,"<vendor-key-create-password>") != 0)
				throw new Exception("Can not create VendorKey - invalid password.");

			//create a new key pair and get the private key
			var oCSP = new RSACryptoServiceProvider(MI_keySize);

			return new VendorKey(oCSP.ToXmlString(true), poOwnerInfo)
			{
				CreatedAt = DateTime.Now
			};
		}

		/// <summary>
		/// Returns the key XML without private parameters, suitable for the string-key verification
		/// overloads.
		/// </summary>
		public string GetPublicKey()
		{
			var oCSP = new RSACryptoServiceProvider(MI_keySize);
			oCSP.FromXmlString(msKey);

			return oCSP.ToXmlString(false);
		}


		/// <summary>
		/// Serializes the whole object, private key included, and encrypts that text before writing
		/// it. Load reverses both steps with the same key string.
		/// </summary>
		public void Save(string psfilename)
		{

			XmlSerilizationHandler<VendorKey> ser = new XmlSerilizationHandler<VendorKey>();
        
			string encusr = CryptoHandler.EncryptAES(ser.SerializeToString(this), "<vendor-key-encryption-key>");

			FileHandler.SaveToFile(psfilename,encusr);
		}

		public void Save(string psfilename, OwnerKeyInfo poOwnerInfo)
		{
			moOwner = poOwnerInfo;
			Save(psfilename);
		}


		public string SaveToString()
		{
			XmlSerilizationHandler<VendorKey> ser = new XmlSerilizationHandler<VendorKey>();

			return CryptoHandler.EncryptAES(ser.SerializeToString(this), "<vendor-key-encryption-key>");
		}


		public static VendorKey Load(string psfilename)
		{

			string encstr = CryptoHandler.DecryptAES(FileHandler.LoadFileString(psfilename), "<vendor-key-encryption-key>");
	

			XmlSerilizationHandler<VendorKey> ser = new XmlSerilizationHandler<VendorKey>();

			return ser.LoadFromString(encstr);

		}

		public static VendorKey LoadFromString(string psVendorKey)
		{
			string encstr = CryptoHandler.DecryptAES(psVendorKey, "<vendor-key-encryption-key>");

			XmlSerilizationHandler<VendorKey> ser = new XmlSerilizationHandler<VendorKey>();

			return ser.LoadFromString(encstr);

		}

		/// <summary>
		/// Signs the UTF-8 bytes, so the verifying side must encode the same text the same way.
		/// </summary>
		public string CreateSignature(string psContent)
		{
			var bytes = Encoding.UTF8.GetBytes(psContent);
			return CreateSignature(bytes);
		}


		public string CreateSignature(byte[] poContent)
		{
			var oCSP = new RSACryptoServiceProvider(MI_keySize);
			var oHasher = new HashHandler();
			oCSP.FromXmlString(msKey);

			return Convert.ToBase64String(oCSP.SignData(poContent, CryptoConfig.MapNameToOID("SHA256")));
		}

		public bool VerifySignature(string psStringUTF8, string psSignatureB64)
		{
			var bytes = Encoding.UTF8.GetBytes(psStringUTF8);
			return VerifySignature(bytes, psSignatureB64);
		}

		/// <summary>
		/// Returns false for a well-formed but wrong signature. A signature that is not valid
		/// Base64 throws from Convert.FromBase64String instead.
		/// </summary>
		public bool VerifySignature(byte[] poContent, string psSignatureB64)
		{
			var oCSP = new RSACryptoServiceProvider(MI_keySize);
			var oHasher = new HashHandler();
			oCSP.FromXmlString(msKey);

			byte[] encodedSignature = Convert.FromBase64String(psSignatureB64);

			return oCSP.VerifyData(poContent, new SHA256Managed(),encodedSignature);
		}

		/// <summary>
		/// Assigns a Guid only when none is set, so calling it again keeps the existing identity.
		/// </summary>
		public void SetGuid()
		{
			if (moGuid == Guid.Empty)
				moGuid = Guid.NewGuid();
		}
	}
}
