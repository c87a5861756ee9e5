/*
 * Encrypts and decrypts ASCII strings with RijndaelManaged in CBC mode, giving and accepting
 * Base64 text. Each public call first runs Init, which derives a 256-bit key with
 * PasswordDeriveBytes from the class's password constant, a salt from the RSV application setting,
 * SHA1 and two iterations, and takes the IV from the ASCII bytes of a constant string. Both
 * directions use the same key and IV, so decryption only works with the RSV value that was used to
 * encrypt. Errors are logged and the methods return an empty string.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Configuration;
using System.Text;
using ZENVITRA.RijndaelEncryption;
using QUALANIX;

namespace ZENVITRA.RijndaelEncryption {
public class RijndaelEncryptionClass {
		private const string _rpv = "CHANGE_ME_PASSWORD";
    private System.Security.Cryptography.RijndaelManaged _rijndaelObject;
    private const string _hashAlgorithm = "SHA1";
    private const int _passwordIterationCount = 2;
    private const string _initVectorString = "@1B0c3D!e~F6g7H+";
    /// <summary>
    /// Divided by 8 to request 32 key bytes.
    /// </summary>
    private const int _keyBitSize = 256;
    private byte[] _initVector;
    private byte[] _saltValue;
    private PasswordDeriveBytes _securePassword;
    private byte[] _keyBytes;
    private string _clearPassword = string.Empty;
    private string _saltValueString = string.Empty;
    //Constructor
    public RijndaelEncryptionClass()      {
      _rijndaelObject = new RijndaelManaged();
      _rijndaelObject.Mode = CipherMode.CBC;
    }
    //Generate cipher key
    private void Init() {
      // If RSV is missing, ToString throws; the error is logged and the key fields keep their
      // earlier values, null on the first call, which makes the cipher call fail too.
      try      {
				_clearPassword = RPV;
				_saltValueString = ConfigurationManager.AppSettings["RSV"].ToString();
        // The IV byte length must equal the block size (128 bits by default), or creating the
        // transform throws.
        _initVector = System.Text.Encoding.ASCII.GetBytes(_initVectorString);
        _saltValue = System.Text.Encoding.ASCII.GetBytes(_saltValueString);
        _securePassword = new PasswordDeriveBytes(_clearPassword , _saltValue , _hashAlgorithm , _passwordIterationCount);
        _keyBytes = _securePassword.GetBytes(_keyBitSize / 8);
      }
      catch (Exception ex){
				@global.Logger.ShowError(ex);
      }
    }
    //Encrypt string
    public string EncryptASCIIString(string stringToEncrypt) {
      string returnString = string.Empty;
      try      {
        Init();
        byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(stringToEncrypt);
        ICryptoTransform encryptor = _rijndaelObject.CreateEncryptor(_keyBytes, _initVector);
        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
        cryptoStream.Write(textBytes, 0, textBytes.Length);
        // Writes the final padded block; without it the last block would be missing from the
        // output.
        cryptoStream.FlushFinalBlock();
        byte[] cipherTextBytes = memoryStream.ToArray();
        memoryStream.Close();
        cryptoStream.Close();
        returnString = Convert.ToBase64String(cipherTextBytes);
      }
      catch (Exception ex) {
				@global.Logger.ShowError(ex);
      }
      return returnString;
    }

    //Decrypt string
    public string DecryptASCIIString(string base64StringToDecrypt)    {
      string returnString = string.Empty;
      try      {
        Init();
        byte[] encryptedTextBytes = Convert.FromBase64String(base64StringToDecrypt);
        ICryptoTransform decryptor = _rijndaelObject.CreateDecryptor(_keyBytes, _initVector);
        MemoryStream memoryStream = new MemoryStream(encryptedTextBytes);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
        // Sized to the ciphertext, which is never shorter than the plaintext; decryptedByteCount
        // trims the result.
        byte[] textBytes = new byte[encryptedTextBytes.Length];
        int decryptedByteCount = cryptoStream.Read(textBytes, 0, textBytes.Length);
        memoryStream.Close();
        cryptoStream.Close();
        returnString = System.Text.Encoding.ASCII.GetString(textBytes, 0, decryptedByteCount);
      }
      catch (Exception ex) {
				@global.Logger.ShowError(ex);
      }
      return returnString;
    }

	private string RPV {
    	get {
	    	return _rpv;
    	}
    }
    //Destructor
    ~RijndaelEncryptionClass(){
      if (_rijndaelObject != null){
        _rijndaelObject.Clear();
      }
    }
}

}
