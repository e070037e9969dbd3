namespace App.Settings
{
 internal class Limits
 {
  /// <summary>
  /// Default code value, zero.
  /// </summary>
  public const int DefaultCode = 0;
 }
}
