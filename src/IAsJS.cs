/// <summary>
/// Converts to and from the MiniJSON form (dictionaries, lists and plain values). ReadJS returns
/// the value read, so value types can be read too.
/// </summary>
public interface IAsJS<T>
{
  T ReadJS(object js);
  object WriteJS();
}
