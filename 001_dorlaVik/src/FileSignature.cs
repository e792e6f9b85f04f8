/*
 * Pairs a file path, relative to some base directory, with a stored signature string, and checks
 * the file's bytes against it through either a VendorKey or a VerifyHandler given a public key
 * string.
 */
using System;
using Microsoft.VisualBasic;

namespace dorlaVik;

[Serializable]
public class FileSignature
{
	public string RelativeFilename;

	public string Signature;

	protected FileSignature()
	{
	}

	public string Filename
	{
		get { return RelativeFilename; }
	}

	public string SignatureString
	{
		get { return Signature; }
	}

	public FileSignature(string psFilename)
	{
		RelativeFilename = psFilename;
	}

	/// <summary>
	/// Base path and relative name are joined as they are, so psBasePath needs its own trailing
	/// separator. An empty Signature returns false before any file is read, and any exception from
	/// loading or verifying is replaced by one naming the path.
	/// </summary>
	public bool Verifiy(string psBasePath, VendorKey poOwnerKey)
	{
		try
		{
			if (string.IsNullOrEmpty(Signature))
				return false;

			var loData = FileHandler.LoadFileByte(psBasePath + RelativeFilename);
			return poOwnerKey.VerifySignature(loData, Signature);
		}
		catch (Exception)
		{
			throw new Exception("Error loading File: " + psBasePath + RelativeFilename);
		}
	}

	public bool Verifiy(string psBasePath, string psPublicKey)
	{
		try
		{
			if (string.IsNullOrEmpty(Signature))
				return false;

			var loData = FileHandler.LoadFileByte(psBasePath + RelativeFilename);
			var loVerifier = new VerifyHandler();
			return loVerifier.VerifySignature(loData, Signature, psPublicKey);
		}
		catch (Exception)
		{
			throw new Exception("Error loading File: " + psBasePath + RelativeFilename);
		}
	}
}
