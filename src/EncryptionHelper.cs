/*
 * Encrypts strings to bytes and back with 256-bit-key Rijndael in CBC mode, using the same Key and
 * Vector on every call.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

public class EncryptionHelper {
  // placeholder, 32 bytes
  byte[] Key = { 
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00
  };
  // placeholder, 16 bytes
  byte[] Vector = {
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00,
    0x00,0x00,0x00,0x00
  };

  public EncryptionHelper() {
  }

  public byte[] Encrypt(string plainText) {
    var rijnd = new RijndaelManaged() {
      KeySize = 256,
      BlockSize = 128,
      Mode = CipherMode.CBC,
      Padding = PaddingMode.Zeros
    };

    ICryptoTransform encryptor = rijnd.CreateEncryptor(Key, Vector);
    
    MemoryStream memStream = new MemoryStream();
    CryptoStream cryptoStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write);

    // write plaintext to CryptoStream
    byte[] bytes = Encoding.UTF8.GetBytes(plainText);
    cryptoStream.Write(bytes, 0, bytes.Length);
    // FlushFinalBlock writes the last block zero-padded to 16 bytes, so 20 UTF-8 bytes become 32
    // bytes of ciphertext. It must run before ToArray.
    cryptoStream.FlushFinalBlock();

    byte [] ret = memStream.ToArray();
    cryptoStream.Close();
    memStream.Close();
    return ret;
  }

  public string Decrypt(byte [] encryptedBytes) {
    // No padding is removed here, so the input length must be a multiple of 16 or the transform
    // throws, and the zeros that Encrypt added remain in the output.
    var rijnd = new RijndaelManaged() {
      KeySize = 256,
      BlockSize = 128,
      Mode = CipherMode.CBC,
      Padding = PaddingMode.None
    };
    ICryptoTransform decryptor = rijnd.CreateDecryptor(Key, Vector);
    MemoryStream memStream = new MemoryStream(encryptedBytes);
    CryptoStream cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read);
    byte[] bytes = new byte[encryptedBytes.Length];
    int byteCount = cryptoStream.Read(bytes, 0, bytes.Length);
    memStream.Close();
    cryptoStream.Close();
    // Trimming trailing NUL characters removes that zero padding, and it also removes any NUL
    // characters that ended the original text.
    return Encoding.UTF8.GetString(bytes, 0, byteCount).TrimEnd("\0".ToCharArray());
  }
}
