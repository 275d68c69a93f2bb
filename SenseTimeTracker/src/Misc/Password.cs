/*
 * Returns the lowercase hexadecimal MD5 digest of the password's bytes in the system default
 * encoding, two digits per byte, 32 characters in all.
 */
using System.Text;

namespace SenseTimeTracker.Misc
{
  public static class Password
  {
    public static string Encrypt(string password)
    {
      var md5 = System.Security.Cryptography.MD5.Create();

      byte[] data = md5.ComputeHash(Encoding.Default.GetBytes(password));

      var sb = new StringBuilder();

      for (int i = 0; i < data.Length; i++)
      {
        sb.Append(data[i].ToString("x2"));
      }

      return sb.ToString();
    }
  }
}
