/// <summary>
/// Actions run through Eval, taking either no argument or one of type T0.
/// </summary>
public interface IAction
{
  void Eval();
}

public interface IAction<T0>
{
  void Eval(T0 arg);
}
