/*
 * Adapts plain delegates to IFactory; each New call invokes the stored delegate, passing along any
 * key.
 */
using System;

public class FuncFactory<T>: IFactory<T>
{
  Func<T> f;
  
  T IFactory<T>.New()
    {return f();}

  public FuncFactory(Func<T> func)
    {f = func;}
}

public class FuncFactory<K,T>: IFactory<K,T>
{
  Func<K,T> f;
  
  T IFactory<K,T>.New(K k)
    {return f(k);}

  public FuncFactory(Func<K,T> func)
    {f = func;}
}
