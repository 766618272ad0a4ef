using UnityEngine;

/// <summary>
/// Stores Strings to be used as Textbases for languages.
/// </summary>
public class Translations : MonoBehaviour
{
  /// <summary>
  /// {0} takes the count.
  /// </summary>
  public MultiLang PurchasedCount = new MultiLang() { English = "{0} purchased" };
  public MultiLang BuiltCount = new MultiLang() { English = "{0} built" };
}
