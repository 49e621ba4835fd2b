/*
 * Holds a user-defined function or macro: its name, parameter names, optional rest parameter, body
 * list, the macro flag and the LispContext it was created with.
 */
using PrimeLisp_DLL;

namespace PrimeLisp
{
  public class FunctionValue
  {
    public string name;
    public string[] parm_names;
    public string rest_name;
    public LispList body;
    public bool macro;
    public LispContext context;

    public FunctionValue(string name1, string[] parm_names1, string rest_name1,
                         bool macro1, LispList body1, LispContext context1)
    {
      this.name = name1;
      this.body = body1;
      this.parm_names = parm_names1;
      this.rest_name = rest_name1;
      this.context = context1;
      this.macro = macro1;
    }

  }
}
