using System;
using System.Collections.Generic;
using PrimeLisp_DLL;

namespace PrimeLisp
{
  public class MethodValue : IComparable<MethodValue>
  {
    public string name;
    public string[] parm_names;
    public string rest_name;
    public LispList body;
    public string[] signatures;
    public LispContext context;

    /// <summary>
    /// Return the total number of ';'s in the signature list
    /// </summary>
    /// <param name="s">type="String"</param>
    /// <returns>type="number"</returns>
    public static int SignatureLength(string s)
    {
      int len = 0;
      foreach (char c in s)
      {
        if (c == ';')
        {
          len++;
        }
      }
      return len;
    }
    /// <summary>
    /// Two signature lists, compare coherently
    /// </summary>
    /// <param name="s1">type="string[]"</param>
    /// <param name="s2">type="string[]"</param>
    /// <returns>type="number"</returns>
    public static int SignatureCompare(string[] s1, string[] s2)
    {
      int len1 = s1.Length, len2 = s2.Length;

      int l = len1;
      if (len1 > len2)
        l = len2;

      for (int i = 0; i < l; i++)
      {
        int lx = SignatureLength(s1[i]);
        int ly = SignatureLength(s2[i]);
        if (lx != ly)
        {
          if (lx > ly)
          {
            return 1;
          }
          else
          {
            return -1;
          }
        }
      }
      if (len1 > len2)
      {
        return 1;
      }
      if (len1 < len2)
      {
        return -1;
      }
      return 0;
    }
    /// <summary>
    /// Test if the method name and method signature matches
    /// </summary>
    /// <param name="param_signatures">type="string[]"</param>
    /// <returns>type="bool"</returns>
    public bool Compatible(string[] param_signatures)
    {
      int len = this.signatures.Length;
      int len1 = param_signatures.Length;

      // Check whether the number of parameters is acceptable: every parameter needs an argument,
      // and only a rest parameter takes more
      if (len > len1 || len < len1 && this.rest_name == null)
      {
        return false;
      }

      int l = len;
      if (l > len1)
        l = len1;

      for (int i = 0; i < l; i++)
      {
        if (!(param_signatures[i].EndsWith(this.signatures[i])))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Construction of the MethodValue object
    /// </summary>
    /// <param name="name1">type="String"</param>
    /// <param name="parm_names1">type="String[]"</param>
    /// <param name="signatures1">type="String[]"</param>
    /// <param name="rest_name1">type="String"</param>
    /// <param name="body1">instance of type LispList</param>
    /// <param name="context1">instance of type LispContext</param>
    public MethodValue(string name1, string[] parm_names1,
                        string[] signatures1, string rest_name1,
                         LispList body1, LispContext context1)
    {
      this.name = name1;
      this.body = body1;
      this.parm_names = parm_names1;
      this.signatures = signatures1;
      this.rest_name = rest_name1;
      this.context = context1;
    }

    #region IComparable<MethodValue > Members

    /// <summary>
    /// Compare this MethodValue object to the provided one
    /// </summary>
    /// <param name="b">instance of type MethodValue</param>
    /// <returns>type="number"</returns>
    public int CompareTo(MethodValue b)
    {
      return SignatureCompare(this.signatures, b.signatures);
    }

    #endregion
  }

  /// <summary>
  /// Maps each method name to its methods, kept sorted by CompareTo.
  /// </summary>
  public class MethodCollection : Dictionary<string, SortedCollection<MethodValue>>
  {
    #region Constructor
    public MethodCollection() : base()
    {
    }
    #endregion

    public void AddMethod(MethodValue method)
    {
      string key = method.name;
      SortedCollection<MethodValue> spm;

      if (this.TryGetValue(key, out spm))
      {
        // A method with the same signature replaces the one defined before it.
        spm.RemoveAll(m => string.Join(" ", m.signatures) == string.Join(" ", method.signatures) && (m.rest_name == null) == (method.rest_name == null));
        spm.Add(method);
      }
      else
      {
        spm = new SortedCollection<MethodValue>();
        spm.Add(method);
        this[key] = spm;
      }
    }
    /// <summary>
    /// Given a method name and a list of hyphenated type names, return all the methods with that name
    /// whose signatures are compatible
    /// </summary>
    /// <param name="method_name">type="string"</param>
    /// <param name="signatures">type="String[]"</param>
    /// <returns>type="TypedList&lt;MethodValue&gt;"</returns>
    public TypedList<MethodValue> SelectMethods(string method_name, string[] signatures)
    {
      TypedList<MethodValue> methods = null;
      SortedCollection<MethodValue> methodHash;
      bool er = this.TryGetValue(method_name, out methodHash);

      if (!er)
      {
        return null;
      }

      // Each match is prepended, so the returned list is in reverse of the sorted order. The
      // result is null when the name is unknown or nothing matches.
      foreach (MethodValue m in methodHash)
      {
        if (m.Compatible(signatures))
        {
          methods = new TypedList<MethodValue>(m, methods);
        }
      }

      return methods;
    }
  }
}
