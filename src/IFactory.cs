/// <summary>
/// Factories whose New makes a T, either from nothing or from a K.
/// </summary>
public interface IFactory<T>
{
  T New();
}

public interface IFactory<K,T>
{
  T New(K k);
}
