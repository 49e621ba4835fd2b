/*
 * Represents a named symbol. One constructor sorts names into keyword, class-name or standard
 * types; the other links the symbol to a built-in form looked up by name.
 */
using System;
using PrimeLisp_DLL;

namespace PrimeLisp
{
  public class LispSymbol
  {
    public string name;
    public Type tp;
    public StandardForm fn;
    public FunctionValue user_fn;
    public enum Type
    {
      Standard, KeyWord, ClassName
    }

    public LispSymbol(string name1)
    {
      this.name = name1;
      // A name needs at least two characters to count as a keyword, so ":a" is a keyword while ":"
      // alone stays Standard.
      if (name.Length >= 2)
      {
        if (name[0] == ':' || name[0] == '&')
        {
          this.tp = LispSymbol.Type.KeyWord;
          return;
        }
      }
      // Angle brackets need at least one character between them, so "<a>" is a class name and "<>"
      // is Standard.
      if (name.Length >= 3 && name[0] == '<' && name[name.Length - 1] == '>')
      {
        this.tp = LispSymbol.Type.ClassName;
        return;
      }

      this.tp = LispSymbol.Type.Standard;
    }

    public LispSymbol(string name1, SystemSymbols symbols)
    {
      StandardForm sym;

      this.name = name1;
      this.tp = LispSymbol.Type.Standard;
      this.fn = null;

      sym = null;
      this.user_fn = null;

      this.fn = null;

      // The type is always Standard here; fn stays null unless the table holds a form with exactly
      // this name.
      if (symbols != null && symbols.forms != null)
      {
        if (symbols.forms.TryGetValue(name1, out sym))
        {
          this.fn = sym;
        }
      }

    }
  }
}
