/// <summary>
/// A function that takes one T0 argument and returns a TResult from Eval.
/// </summary>
public interface IFunc<T0,TResult>
{
  TResult Eval(T0 arg);
}
