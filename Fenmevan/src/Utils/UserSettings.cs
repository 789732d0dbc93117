/*
 * Holds one account's saved fields; Utility writes this as JSON, with an encrypted Password and
 * LoginDate in ticks.
 */
using Fenmevan.Utils.Const;

namespace Fenmevan.Utils
{
  public class UserSettings
  {
    public string Email;
    public string Password;
    public bool SaveCredentials;
    public long LoginDate;
    public string FileName;
    public int Keyboard;
    public bool AcceptedRules;
    public bool AcceptedPrivacy;

    public Languages Language;

  }
}
