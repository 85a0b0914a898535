namespace MyDirtyHoe;

// Localized user-visible strings; the bare token is used while no localization is loaded.
internal static class RampText
{
  public static string Get(string token, params object[] args)
  {
    // Tokens are looked up with a "$" prefix.
    string text = Localization.instance != null ? Localization.instance.Localize("$" + token) : token;
    return args.Length == 0 ? text : string.Format(text, args);
  }
}
