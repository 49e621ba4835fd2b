/*
 * Builds variable and function environments as linked stacks of dictionaries, using TypedList's
 * car for the current frame and cdr for the enclosing ones. Each lookup walks from the innermost
 * frame outward, so an inner binding hides an outer one with the same name. A new scope is made by
 * pushing a frame with the two-argument constructor.
 */
using System.Collections.Generic;
using PrimeLisp_DLL;

namespace PrimeLisp
{
  public class Pairs : Dictionary<string, object>
  {
  }

  public class FunctionPairs : Dictionary<string, FunctionValue>
  {
    public void Add(string name, string[] parms,
                     string rest_name,
                     bool macro,
                     LispList body,
                     LispContext context)
    {

      // The indexer replaces any earlier function of the same name in this frame instead of
      // throwing.
      this[name] = new FunctionValue(name, parms, rest_name, macro, body, context);

    }
  }

    
  public class PairStack : TypedList<Pairs>
  {

    /// <summary>
    /// Find returns this sentinel when no frame binds the name, so a name bound to null can still
    /// be told apart from an unbound one.
    /// </summary>
    public static readonly NothingClass NOTHING = new NothingClass();

    public class NothingClass
    {
      public NothingClass()
      {
      }
    }
    public object Find(string name)
    {
      PairStack ps = this;
      while (ps != null)
      {
        object t;
        bool er = ps.car.TryGetValue(name, out t);
        if (er)
        {
          return t;
        }
        ps = (PairStack)ps.cdr;
      }
      return PairStack.NOTHING;
    }

    public Pairs FindRef(string name)
    {
      PairStack ps = this;
      while (ps != null)
      {
        if (ps.car.ContainsKey(name))
        {
          return ps.car;
        }
        ps = (PairStack)ps.cdr;
      }
      return null;
    }

    /// <summary>
    /// Only updates an existing binding in the nearest frame that has it; an unbound name returns
    /// false and nothing is added.
    /// </summary>
    public bool Assign(string name, object v)
    {
      PairStack ps = this;
      while (ps != null)
      {
        if (ps.car.ContainsKey(name))
        {
          ps.car[name] = v;
          return true;
        }
        ps = (PairStack)ps.cdr;
      }
      return false;
    }

    public PairStack()
    {
      this.car = null;
      this.cdr = null;
    }

    public PairStack(Pairs ps, PairStack old_stack)
    {
      this.car = ps;
      this.cdr = old_stack;
    }

  }

  public class FunctionStack : TypedList<FunctionPairs>
  {
    #region Find in function call stack
    public FunctionValue Find(string name)
    {
      FunctionStack ps = this;
      while (ps != null)
      {
        FunctionValue t;
        bool er = ps.car.TryGetValue(name, out t);
        if (er)
        {
          return t;
        }
        ps = (FunctionStack)ps.cdr;
      }
      // Unlike PairStack.Find, null here means that no frame defines the name.
      return null;
    }
    #endregion 

    #region Constructors
    public FunctionStack()
    {
      this.car = null;
      this.cdr = null;
    }

    public FunctionStack(FunctionPairs ps, FunctionStack old_stack)
    {
      this.car = ps;
      this.cdr = old_stack;
    }
    #endregion
  }
}
