/*
 * Adapts Action delegates to the IAction interfaces: New wraps a delegate, and Eval invokes it,
 * passing along any argument.
 */
using System;

public class FnIAction: IAction
{
  public Action f;
  
  void IAction.Eval()
    {f();}

  public static IAction New(Action f) 
  {
    var fn = new FnIAction();
    fn.f = f;
    return fn;
  }
  public static IAction<T0> New<T0>(Action<T0> f) 
  {
    var fn = new FnIAction<T0>();
    fn.f = f;
    return fn;
  }
}
public class FnIAction<T0>: IAction<T0>
{
  public Action<T0> f;
  
  void IAction<T0>.Eval(T0 arg)
    {f(arg);}
}
