/*
 * Encrypts text to base64 and back with a password and salt. Rfc2898DeriveBytes derives the key
 * and IV, and RijndaelManaged is used with its default sizes and mode. Text is encoded as UTF-16
 * on both sides, so both directions must use the same password, salt and encoding. The shorter
 * overloads fill in the static password and salt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NorleRio
{
  public static class myEncoder
  {
    private static string _password = "CHANGE_ME_PASSWORD";
    private static string _salt = "CHANGE_ME_SALT";

    public static string Encrypt(string s)
    {
      return Encrypt(s, _password, _salt);
    }

    public static string Encrypt(string s, string pass)
    {
      return Encrypt(s, pass, _salt);
    }

    public static string Encrypt(string s, string password, string salt)
    {
      string ret = string.Empty;
      try
      {
        DeriveBytes derive = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
        RijndaelManaged alg = new RijndaelManaged();
        // The key is drawn before the IV from the same derivation stream; Decrypt draws them in
        // the same order, and swapping it on either side would make decryption fail.
        byte[] key = derive.GetBytes(alg.KeySize >> 3);
        byte[] iv = derive.GetBytes(alg.BlockSize >> 3);
        ICryptoTransform transform = alg.CreateEncryptor(key, iv);
        using (MemoryStream ms = new MemoryStream())
        {
          using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
          {
            using (StreamWriter sw = new StreamWriter(cs, Encoding.Unicode))
            {
              sw.Write(s);
            }
          }
          // The base64 is read only after the CryptoStream is disposed, because disposing it
          // writes the final padded block into ms.
          ret = Convert.ToBase64String(ms.ToArray());
        }
      }
      catch
      {
      }
      // Any failure returns an empty string, never the plain input.
      return ret;
    }

    public static string Decrypt(string s)
    {
      return Decrypt(s, _password, _salt);
    }

    public static string Decrypt(string s, string pass)
    {
      return Decrypt(s, pass, _salt);
    }

    public static string Decrypt(string s, string password, string salt)
    {
      // Starting from the input means a bad password, bad base64 or corrupt data returns the
      // ciphertext unchanged rather than an empty string.
      string ret = s;
      try
      {
        DeriveBytes derive = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
        RijndaelManaged alg = new RijndaelManaged();
        byte[] key = derive.GetBytes(alg.KeySize >> 3);
        byte[] iv = derive.GetBytes(alg.BlockSize >> 3);
        ICryptoTransform transform = alg.CreateDecryptor(key, iv);
        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(s)))
        {
          using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Read))
          {
            using (StreamReader sr = new StreamReader(cs, Encoding.Unicode))
            {
              ret = sr.ReadToEnd();
            }
          }
        }
      }
      catch
      {
      }
      return ret;
    }
  }
}
