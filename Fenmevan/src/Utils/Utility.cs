/*
 * Static helpers for string checks, the language choice and saved account settings, plus a few
 * game-side utilities. The language and each account live as JSON files in GameConfig.LocalFolder:
 * language*.json holds the language and settings*.json holds an account. SaveSettings writes a
 * copy of an account with an encrypted password and a fresh LoginDate. It uses GetFileName to pick
 * the target file, which is either the file of an existing account with the same email or the next
 * free slot. LoadSettings reads all settings files back, picks the newest by LoginDate and
 * decrypts its password. The other helpers thin and shift light lists, read the adapter's hardware
 * address, swap keyboard listeners and report the assembly version.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Gui;
using MonoGame.Extended.Input.InputListeners;
using Newtonsoft.Json;
using Fenmevan.Entities.Systems.Update;
using Fenmevan.Network;
using Fenmevan.Network.Crypto;
using Fenmevan.Utils.Const;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Fenmevan.Utils
{
  public static class Utility
  {
    /// <summary>
    /// Removes tabs as well as CR, LF, U+2028 and U+2029, then trims. For example, "a\r\nb\t "
    /// becomes "ab". A null or empty value is returned unchanged.
    /// </summary>
    public static string RemoveLineEndings(this string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return value;
      }
      string lineSeparator = ((char)0x2028).ToString();
      string paragraphSeparator = ((char)0x2029).ToString();

      var res = value.Replace("\r\n", string.Empty)
                          .Replace("\n", string.Empty)
                          .Replace("\r", string.Empty)
                          .Replace(lineSeparator, string.Empty)
                          .Replace(paragraphSeparator, string.Empty)
                          .Replace("\t", string.Empty);
      return res.Trim();

    }

    public static bool HasValidCharacters(this string value)
    {
      // The + needs at least one character, so an empty string fails. Only ASCII letters, digits,
      // underscore, hyphen and space pass. A null value makes IsMatch throw ArgumentNullException.
      System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex($"^[a-zA-Z0-9_\\- ]+$");
      return rx.IsMatch(value);
    }

    internal static void LoadLanguage()
    {
      var path = GameConfig.LocalFolder;

      var managerLanguage = new JsonManager<string>();
      if (Directory.Exists(path))
      {
        // for each file in the directory
        foreach (var file in Directory.EnumerateFiles(path))
        {
          var fileName = Path.GetFileName(file);
          // Each language*.json whose content parses as a Languages value overwrites
          // GameConfig.Language. With several such files, the one enumerated last wins. Files that
          // don't parse, or a missing folder, leave the language as it was.
          if (file.EndsWith(".json") && fileName.StartsWith("language"))
          {
            var valueString = managerLanguage.Load(file);
            if (Enum.TryParse(valueString, out Languages result))
              GameConfig.Language = result;
          }
        }
      }
    }

    internal static Languages GetLanguage(string language)
    {
      Languages result = Languages.en;
      // Names that aren't listed fall back to en; GetLanguageString does the reverse mapping.
      switch (language)
      {
        case "English":
          result = Languages.en;
          break;
        case "Português":
          result = Languages.pt;
          break;
        case "Español":
          result = Languages.es;
          break;
        case "Deutsch":
          result = Languages.de;
          break;
      }
      return result;
    }

    internal static string GetLanguageString(Languages language)
    {
      switch (language)
      {
        case Languages.en:
          return "English";
        case Languages.pt:
          return "Português";
        case Languages.es:
          return "Español";
        case Languages.de:
          return "Deutsch";
      }
      return "English";
    }

    internal static void ChangeLanguage(Languages language)
    {

      // Sets the in-memory language first. The language.json written below matches LoadLanguage's
      // name filter, so the choice is restored on the next start.
      GameConfig.Language = language;
      var path = GameConfig.LocalFolder;
      var filePath = Path.Combine(path, "language.json");
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);

      var managerLanguage = new JsonManager<string>();

      managerLanguage.Save(filePath, language);
    }

    public static UserSettings LoadSettings(Game game)
    {


      // These empty defaults are returned when there are no settings files or when anything throws
      // while reading or decrypting.
      var result = new UserSettings { Email = "", Password = "" };

      try
      {
        var accounts = GetAllSettings();
        var last = accounts.OrderByDescending(f => f.LoginDate).FirstOrDefault();
        if (last != null)
        {
          // Built with the same argument as in SaveSettings, so the password encrypted there
          // decrypts here.
          var crypto = new Crypto(6);
          last.Password = crypto.Decrypt(last.Password);
          result = last;
        }
      }
      catch { }

      return result;
    }

    private static List<UserSettings> GetAllSettings()
    {
      var manager = new JsonManager<UserSettings>();

      var result = new List<UserSettings>();


      var path = GameConfig.LocalFolder;
      if (Directory.Exists(path))
      {
        // for each file in the directory
        foreach (var file in Directory.EnumerateFiles(path))
        {
          var fileName = Path.GetFileName(file);
          if (file.EndsWith(".json") && fileName.StartsWith("settings"))
          {
            var account = manager.Load(file);
            // Records the path so that a later SaveSettings on this account overwrites the same
            // file.
            account.FileName = file;
            result.Add(account);
          }
        }
      }
      else
      {
        // The folder is created before the File.Move calls below, which move settings files from
        // LocalApplicationData into it.
        Directory.CreateDirectory(GameConfig.LocalFolder);


        // get accounts from our appdata
        var pathOS = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        // for each file in the directory
        foreach (var file in Directory.EnumerateFiles(pathOS))
        {
          var fileName = Path.GetFileName(file);
          if (file.EndsWith(".json") && fileName.StartsWith("settings"))
          {
            var account = manager.Load(file);
            account.FileName = file;
            result.Add(account);
            File.Move(file, Path.Combine(GameConfig.LocalFolder, Path.GetFileName(file)));
          }
        }
      }

      return result;
    }

    public static void SaveSettings(UserSettings account)
    {

      // Without SaveCredentials, the email and password are blanked on the caller's object too,
      // not just in the file. GameConfig.SaveCredentials is only ever set to true here.
      if (account.SaveCredentials)
        GameConfig.SaveCredentials = true;
      else
      {
        account.Email = "";
        account.Password = "";
      }

      var path = GameConfig.LocalFolder;


      // if the folder does not exist create one.
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);

      // A null FileName means the account didn't come from disk, so a file is chosen for it.
      if (account.FileName == null)
      {
        // check if there is a root
        account.FileName = GetFileName(account);
      }



      var filePath = account.FileName;
      var crypto = new Crypto(6);
      // A copy is written so the caller's object keeps its plain password. LoginDate gets the
      // current ticks, which is what LoadSettings sorts on.
      var accountSave = new UserSettings
      {
        Email = account.Email,
        Password = crypto.Encrypt(account.Password),
        SaveCredentials = account.SaveCredentials,
        LoginDate = DateTime.Now.Ticks,
        Keyboard = account.Keyboard,
        FileName = filePath,
        Language = GameConfig.Language
      };

      var managerSettings = new JsonManager<UserSettings>();

      managerSettings.Save(filePath, accountSave);
    }

    /// <summary>
    /// https://stackoverflow.com/questions/31217389/how-to-make-a-custom-sorting-function-in-c-sharp
    /// </summary>
    internal static IEnumerable<Vector4> RemoveDuplicates(IEnumerable<Vector4> lights)
    {
      Vector4 previous = Vector4.Zero;
      bool isFirst = true;

      // Each point is compared with the last point kept, not the last point seen, so the result
      // depends on input order. A point is kept if it is the first one, lies more than 20 units
      // away per Distance2DTo, or has a higher Z. For example, after keeping a point at x=0 with
      // Z=5, a point at x=10 with Z=3 is dropped and one at x=30 is kept. Nothing runs until the
      // result is enumerated.
      foreach (var pt in lights)
      {
        if (isFirst ||
            (pt.Distance2DTo(previous) > (20f)) ||
            (pt.Z > previous.Z))
        {
          isFirst = false;
          previous = pt;
          yield return pt;
        }

      }
    }

    internal static Light[] TransformToScreenCoords(Camera camera, List<Light> lights)
    {
      // The output has the same length and order as the input. Each position is moved to be
      // relative to camera.Position, and type and color are copied.
      var result = new Light[lights.Count];
      for (int i = 0; i < lights.Count; i++)
      {
        var position = lights[i].Position;
        var radius = lights[i].Radius / GameConfig.ScreenScale;
        result[i] = new Light(
          position - camera.Position,
          (int)(radius * GameConfig.ScreenScale),
          lights[i].LightType,
          lights[i].Color);
      }

      return result;
    }

    private static string GetFileName(UserSettings account)
    {
      var path = GameConfig.LocalFolder;


      // if the folder does not exist create one.
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);


      // Check if the account already exists
      var accounts = GetAllSettings();
      // Accounts saved without credentials all have an empty email, so they resolve to the same
      // file.
      var old = accounts.Where(f => f.Email == account.Email).FirstOrDefault();
      if (old != null)
        return old.FileName;

      int count = 0;
      var fileName = Path.Combine(path, "settings_Slot_" + count + ".json");

      // Picks the lowest free slot number. For example, if slots 0 and 2 exist, this returns
      // settings_Slot_1.json.
      while (File.Exists(fileName))
      {
        count++;
        fileName = Path.Combine(path, "settings_Slot_" + count + ".json");
      }

      return fileName;
    }

    internal static byte[] GetDeviceInfo(FenmevanClient client)
    {
      // Returned as-is if nothing matches or if enumerating the adapters throws.
      var result = new byte[6];

      try
      {
        NetworkInterface[] ifaces = NetworkInterface.GetAllNetworkInterfaces();

        // get the mac address of our adapter
        foreach (NetworkInterface inf in ifaces)
          if (inf.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || inf.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
          {
            foreach (var addr in inf.GetIPProperties().UnicastAddresses)
            {
              if (client.LocalAddress.ToString().EndsWith(addr.Address.ToString()))
                result = inf.GetPhysicalAddress().GetAddressBytes();
            }
          }

      }
      catch (Exception)
      {
      }
      return result;
    }

    public static void ChangeKeyboard(Game game, Keyboards keyboard)
    {
      // Detaches the GUI keyboard and returns without changing GameConfig.KeyboardLayout.
      if (keyboard == Keyboards.None)
      {
        var guiSystem = game.Services.GetService<GuiSystem>();
        if (guiSystem != null)
          guiSystem.SetKeyboard(null);

        return;
      }

      // Set the Keyboard layout
      // https://developer.mozilla.org/en-US/docs/Web/API/KeyboardEvent/code
      GameConfig.KeyboardLayout = keyboard;

      var setting = new KeyboardListenerSettings
      {
        RepeatPress = true, // this enables holding down repeating keypresses
        InitialDelayMilliseconds = 800, // this adds an initial delay before repeating starts
        RepeatDelayMilliseconds = 50 // this controls the repeat speed
      };

      var guiSys = game.Services.GetService<GuiSystem>();

      if (guiSys != null && GameConfig.IsPC)
      {
        var keyboardListener = ((FenmevanGame)game).GetKeyboardListener(game, setting);
        guiSys.SetKeyboard(keyboardListener);

        // This path needs a World among game.Components; the movement keys are rebound only when
        // that world has a PlayerMovementSystem.
        var world = (World)game.Components.Where(f => f is World).FirstOrDefault();
        var movementSystem = (PlayerMovementSystem)world.GetUpdateSystem<PlayerMovementSystem>();
        if (movementSystem != null)
          movementSystem.SetKeys(keyboard);
      }
    }

    public static string GetVersion()
    {
      var thisType = typeof(Utility);
      TypeInfo typeInfo = thisType.GetTypeInfo();
      Assembly assem = typeInfo.Assembly;

      AssemblyName assemName = new AssemblyName(assem.FullName);
      return assemName.Version.ToString();
    }
  }
}
