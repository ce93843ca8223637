/*
 * Loads and stores proxy settings as key=value lines in a text file under the user's application
 * data folder. The password is protected with Windows DPAPI for the current user. Get builds an
 * instance from the file, and Save writes all six fields back, replacing the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace Cyvovo.Novapoint.Core
{
  internal class ProxySettings
  {
    /// <summary>
    /// The same entropy bytes are passed to both Protect and Unprotect. Both sides must use
    /// identical bytes or decryption fails.
    /// </summary>
    private static readonly byte[] s_AdditionalEntropy = { 0, 0, 0, 0, 0, 0 };
    public int Port;
    public string Host;
    public int Setting;
    public bool UseAuthentication;
    public string Username, Password;


    private static readonly ILog s_Log = log4net.LogManager.GetLogger(typeof(ProxySettings));

    /// <summary>
    /// Starts from the defaults set by the private constructor, so keys missing from the file keep
    /// those values. Unknown keys are ignored.
    /// </summary>
    public static ProxySettings Get()
    {
      var p = new ProxySettings();
      var fn = GetProxySettingsFile();
      StreamReader sr = null;
      if (File.Exists(fn))
      {
        try
        {
          sr = new StreamReader(fn);
          string s;
          while ((s = sr.ReadLine()) != null)
          {
            // A line must split into exactly two non-empty parts. "Host=" gives one part and
            // "a=b=c" gives three, so both are skipped.
            var a = s.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length != 2)
              continue;
            var t = a[0];
            var v = a[1];
            switch (t)
            {
              case "Setting":
                {
                  // A value that does not parse, such as "Port=abc", leaves the field unchanged.
                  // bool.TryParse accepts the "True" and "False" text that Save writes.
                  if (int.TryParse(v, out var i))
                    p.Setting = i;
                  break;
                }
              case "Host":
                {
                  p.Host = v;
                  break;
                }
              case "Port":
                {
                  if (int.TryParse(v, out var i))
                    p.Port = i;
                  break;
                }
              case "UseAuthentication":
                {
                  if (bool.TryParse(v, out var b))
                    p.UseAuthentication = b;
                  break;
                }
              case "Username":
                {
                  p.Username = v;
                  break;
                }
              case "Password":
                {
                  p.Password = Decrypt(v);
                  break;
                }
            }
          }
          sr.Close();
        }
        catch (Exception   e)
        {
          // Any failure while reading deletes the file, so the next call starts from defaults.
          // Fields read before the failure stay in the returned object.
          s_Log.Error("Exception when reading proxy settings file '" + fn + "'. Deleting it...", e);
          try
          {
            if (sr != null)
              sr.Close();
            File.Delete(fn);
          }
          catch (Exception x)
          {
            s_Log.Error("Exception when deleting proxy settings file '" + fn + "'.", x);
          }
        }
      }
      return p;
    }

    private static string GetProxySettingsFile()
    {
      // The path is joined with backslashes, so it follows Windows path syntax.
      return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Brimeto\\Quadri\\proxy.txt";
    }

    private static string Encrypt(string text)
    {
      var data = Encoding.Unicode.GetBytes(text);
      var encVal = ProtectedData.Protect(data, s_AdditionalEntropy, DataProtectionScope.CurrentUser);
      // Each encrypted byte is written as a decimal number, separated by spaces. For example,
      // bytes 7, 200 and 35 become "7 200 35".
      return String.Join(" ", encVal.Select(b => b.ToString()));
    }

    private static string Decrypt(string text)
    {
      try
      {
        // Reverses Encrypt. A malformed number, or data protected under another Windows user,
        // yields an empty password instead of an exception.
        var a = text.Split(' ');
        var enc = a.Select(byte.Parse).ToArray();
        var dec = ProtectedData.Unprotect(enc, s_AdditionalEntropy, DataProtectionScope.CurrentUser);
        return Encoding.Unicode.GetString(dec);
      }
      catch (Exception  e)
      {
        s_Log.Error("Exception when decrypting string. Using empty string instead.", e);
        return "";
      }
    }
    public void Save()
    {
      var fn = GetProxySettingsFile();
      var di = new FileInfo(fn).Directory;
      if (di != null)
      {
        var d = di.FullName;
        if (!Directory.Exists(d))
          Directory.CreateDirectory(d);
      }
      // Passing false overwrites the file, so it holds only the six lines written here.
      using (var sw = new StreamWriter(fn, false))
      {
        sw.WriteLine("Setting={0}", Setting);
        sw.WriteLine("Host={0}", Host);
        sw.WriteLine("Port={0}", Port);
        sw.WriteLine("UseAuthentication={0}", UseAuthentication);
        sw.WriteLine("Username={0}", Username);
        sw.WriteLine("Password={0}", Encrypt(Password));
      }
    }

    private ProxySettings()
    {
      Port = 0;
      Host = "";
      Setting = 0;
      UseAuthentication = false;
      Username = "";
      Password = "";
    }
  }
}
