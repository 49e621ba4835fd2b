/*
 * Evaluates Lisp expressions and implements a set of built-in forms. SysEvaluate is the
 * dispatcher. It looks symbols up in the variable stack and then in the constants table. For a
 * list it picks a handler by the head: quote, lambda, the symbol's built-in delegate, a registered
 * foreign method, a user function or macro from the function stack, and finally slot access or
 * Classes.CallMethod on the first argument's value. Evaluate is the top-level entry: it sets the
 * time deadline and builds the root context that every nested call passes along. Built-ins receive
 * their argument list unevaluated and call SysEvaluate on each element themselves, left to right.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using PrimeLisp_DLL;
using Microsoft.VisualBasic;

namespace PrimeLisp {
public partial class SystemSymbols {

  /// <summary>
  /// Binds already-supplied argument values to the method's parameters, without evaluating them,
  /// then runs the body in the method's captured context. Example with parameters (a b) and no rest
  /// name: for args (1 2 3), a=1 and b=2, and at i=2 the first check throws. With a rest name r,
  /// the same args break out of the loop at i=2 and bind r to (3).
  /// </summary>
  public static object EvaluateMethod(MethodValue fn, object args1, LispContext context) {
      if (fn.parm_names != null) {
        Pairs new_vars = new Pairs();
        LispList vals = args1 as LispList;
        int len = fn.parm_names.Length;
        // i starts at -1 so that, after the loop, i is the index of the last bound argument; with
        // zero parameters and no args it stays -1 and passes the check below.
        int i = -1;
        while (vals != null) {
          i++;
          if (i >= len && fn.rest_name == null) {
            throw new LispException(context, "ERROR: incorrect number of paramters", 0,0, "METHOD:" + fn.name + " " + context.symbols.print.Text(vals));
          }
          if (i >= len) {
            break;
          }
          new_vars.Add(fn.parm_names[i],vals.car);
          vals = vals.cdr as LispList;
        }
        // The rest parameter receives whatever list is left, which is nil when the positional
        // parameters used up every argument.
        if (fn.rest_name != null) {
          new_vars.Add(fn.rest_name,vals);
        }
        // Too few arguments: for (a b) given only (1), the loop ends with i=0, and 0 < 1 throws.
        if (i < len - 1) {
          throw new LispException(context, "ERROR: incorrect number of parameters", 0,0, "METHOD:" + fn.name + " " + context.symbols.print.Text(vals));
        }
        // Lexical variables come from the method's own closure context, extended with the new
        // bindings, while the dynamic stack is the caller's. Dynamic bindings therefore follow the
        // call chain, not the definition site.
        return EvaluateSequence(fn.body, fn.context.AddVarPairs(new_vars, context.dynStack));
      } else if (args1 != null) {
        throw new LispException(context, "ERROR: incorrect number of parameters", 0,0, "METHOD:" + fn.name + " " +context.symbols.print.Text(args1));
      }
      // With no parameters, a fresh context pairs the closure's variable and function stacks with
      // the caller's dynamic stack, symbols and path.
      return EvaluateSequence(fn.body, new LispContext(fn.context.varStack, context.dynStack, fn.context.fnStack, context.symbols, context.path));
  }

  public static object SysEvaluate(object a, LispContext context) {
    // eval_counter is static and shared by every evaluation, so the check below runs once per 200
    // calls across the whole program, not per expression.
    eval_counter++;
    if (eval_counter == 200) {
      // Pumping the message queue here keeps the editor responsive during long runs and lets a
      // BREAK press reach the console flags tested below.
      Application.DoEvents();
      eval_counter = 0;
      // Seconds since DateTime.MinValue, so a run that crosses midnight is timed on.
      long time_now = (long)(DateTime.Now - DateTime.MinValue).TotalSeconds;
      // time_boundary is set by Evaluate. Because it is checked only on every 200th call, a run
      // can overshoot the limit by up to 199 evaluations.
      if (time_now > time_boundary) {
        throw new LispException("EVENT",0,0, "EXECUTION STOPPED ON TIME LIMIT.");
      }
    }
    if ((!Program.lispEditor.console.running ||
      !Program.lispEditor.console.loop)) {
      // The loop flag is re-armed before throwing, so the next run is not interrupted by the same
      // BREAK.
      Program.lispEditor.console.loop = true;
      throw new LispException("INTERRUPTION",0,0,"BREAK has been pressed");
    }
    // A context with no variable stack means the expression is returned unevaluated.
    if (context.varStack == null) {
      return a;
    }
    if (a == null) {
      return null;
    }
    LispSymbol a_symbol = a as LispSymbol;
    if (a_symbol != null) {
      string a_symbol_name = a_symbol.name;
      // Names written between angle brackets evaluate to the symbol itself and are never looked
      // up.
      if (a_symbol_name[0] == '<' && a_symbol_name[a_symbol_name.Length - 1] == '>') {
        return a_symbol;
      }
      object res = context.varStack.Find(a_symbol.name);
      // PairStack.NOTHING separates an unbound name from a variable bound to nil, which is null.
      // Only a name that is truly unbound falls back to the constants table.
      if (res == PairStack.NOTHING) {
        bool done = context.symbols.constants.TryGetValue(a_symbol.name, out res);
        if (!done) {
          throw new LispException(context, "ERROR: EVALUATION", 0,0, "THE SYMBOL IS NOT A VARIABLE OR CONSTANT:" + a_symbol.name);
        }
      }
      return res;
    }
    // The caller's path is kept so that debug mode can restore it after the call has pushed its
    // own name.
    TypedList<string> path = context.path;
    LispList a_list = a as LispList;
    if (a_list != null) {
      object first = a_list.car;
      LispList rest = a_list.cdr as LispList;
      if (first == null) {
        throw new LispException(context, "ERROR: incorrect funtion name", 0,0, "nil");
      }
      object res;
      LispSymbol first_symbol = first as LispSymbol;
      if (first_symbol != null) {
        // quote is handled before any delegate lookup. (quote x) yields x unevaluated, and a bare
        // (quote) yields nil.
        if (first_symbol.name == "quote") {
          if (rest == null) {
            return null;
          }
          return rest.car;
        } else if (first_symbol.name == "lambda") {
          string[] parm_names;
          string restParmName;
          ProcessDefunParams("lambda", rest.car as LispList, out parm_names, out restParmName, context);
          if (context.symbols.debug) {
            context.path = new TypedList<string>("lambda", context.path);
          }
          res = new FunctionValue("lambda", parm_names, restParmName, false, rest.cdr as LispList, context);
        } else if (first_symbol.fn != null) {
          if (context.symbols.debug) {
            context.path = new TypedList<string>(first_symbol.name, context.path);
          }
          res = first_symbol.fn(rest, context);
        } else if (context.symbols.foreignFunctions.TryGetValue(first_symbol.name, out System.Reflection.MethodInfo func_info)) {
           res = ForeignFunction.Execute(func_info, rest, context);
        } else {  
          FunctionValue found_fn = context.fnStack.Find(first_symbol.name);
          if (found_fn != null) {
            if (context.symbols.debug) {
              context.path = new TypedList<string>(first_symbol.name, context.path);
            }
            // A macro is expanded with its arguments unevaluated, and the expansion is then
            // evaluated in the caller's context.
            if (found_fn.macro) {
              object expr = EvaluateMacroLambda(found_fn, rest, context);
              res = SysEvaluate(expr, context);
            } else {
              res = EvaluateDefunLambda(found_fn, rest, context);
            }
          } else {
            // A name that matches no function is treated as a method call on the value of the
            // first argument. With no arguments it is an undefined-function error.
            if (rest != null) {
              int iLen = rest.Count;
              if (context.symbols.debug) {
                context.path = new TypedList<string>(first_symbol.name, context.path);
              }
              // The first argument is evaluated exactly once here, and every branch below reuses
              // a_value.
              object a_value = SysEvaluate(rest.car, context);
              SysClass sysClass = a_value as SysClass;
              if (sysClass != null) {
                // Optimization begin:
                bool at = SysClass.method_dict.TryGetValue(a_value.GetType(), out SysMethods methods); 
                if (at && methods.TryGetValue(first_symbol.name, out StandardMethod sm)) {
                  object res1 = sm(sysClass, rest.cdr, context);
                  if (context.symbols.debug) {
                    context.path = path;
                  }
                  return res1;
                }
              }
              // With a single argument the name may be a slot reader of a user object, for example
              // (width box) reading the slot that read_access maps width to.
              if (iLen == 1) {
                //  Method without parameters. Find the variable in the object
                UserDefinedObject so = a_value as UserDefinedObject;
                if (so != null) {
                  string value = null;
                  bool found = so.read_access.TryGetValue(first_symbol.name, out value);
                  if (found) {
                    if (context.symbols.debug) {
                      context.path = path;
                    }
                    return so.slots[value];
                  }
                  // A :boundp name answers whether the slot holds a value; a slot never set holds "".
                  if (so.boundp_access.TryGetValue(first_symbol.name, out value)) {
                    if (context.symbols.debug) {
                      context.path = path;
                    }
                    // A slot holding "" gives BoolTest(false); any other value, nil included,
                    // gives BoolTest(true).
                    return BoolTest(!"".Equals(so.slots[value]));
                  }
                }
              } else if (iLen == 2) {
                // A method with exactly one parameter, it can be a setter
                object a_value2 = a_value;
                // A two-argument call like (name value obj) writes value into the slot of obj that
                // write_access maps to name, and returns value. The second argument is evaluated
                // once, here; if no setter matches, the fallback below gets its value quoted.
                object b_value = SysEvaluate(rest[1], context);
                UserDefinedObject so_in_second = b_value as UserDefinedObject;
                if (so_in_second != null) {
                  string value = null;
                  bool found = so_in_second.write_access.TryGetValue(first_symbol.name, out value);
                  if (found) {
                    so_in_second.slots[value] = a_value2;
                    if (context.symbols.debug) {
                      context.path = path;
                    }
                    return a_value2;
                  }
                }
                // Rebuilds the argument list as (first (quote b_value)). The fallback below then
                // re-reads the already computed second value instead of evaluating its expression
                // a second time; rest.car is not used again, since a_value is passed separately.
                rest = new LispList(rest.car, new LispList(new LispList(new LispSymbol("quote", context.symbols), new LispList(b_value))));
              }
              LispList o1;
              string[] SIGN;
              // The fallback evaluates the remaining arguments, collects their type signatures,
              // and lets Classes.CallMethod choose an overload.
              EvaluateAllListWithSignatures(a_value, rest.cdr as LispList, context, out o1, out SIGN);
              // Any failure to find a matching overload surfaces from CallMethod itself.
              var result = Classes.CallMethod(first_symbol.name, o1, SIGN, context) ;
              if (context.symbols.debug) {
                context.path = path;
              }
              return result;
            } else {
              if (context.symbols.debug) {
                context.path = path;
              }
              throw new LispException("ERROR: The function is not defined:" + first_symbol.name, 0,0, "");
            }
          }
        }
      } else  {
        // A list in head position must be a literal lambda expression, as in ((lambda (x) (* x x))
        // 3), which is applied directly to the remaining arguments.
        if (first.GetType() == typeof(LispList)) {
          LispList lambdaExpr = first as LispList;
          LispSymbol isLambda = lambdaExpr[0] as LispSymbol;
          if (isLambda == null || isLambda.name != "lambda") {
            throw new LispException(context, "ERROR: NOT A LAMBDA EXPRESSION", 0,0, context.symbols.print.Text(first));
          }
          if (context.symbols.debug) {
            context.path = new TypedList<string>(isLambda.name, context.path);
          }
          return EvaluateLambda(lambdaExpr, rest, context);
        } else {          
          // Heads that are neither symbols nor lists, such as numbers or strings, cannot be
          // applied.
          throw new LispException(context, "ERROR: THE EXPRESSION CANNOT BE EVALUATED", 0,0, context.symbols.print.Text(a));
        }
      }
      // Every branch that stored its result in res reaches this point, where debug mode puts back
      // the caller's path.
      if (context.symbols.debug) {
        context.path = path;
      }
      return res;
    } else {
      // Atoms that are neither symbols nor lists, such as numbers and strings, evaluate to
      // themselves.
      return a;
    }
  }

  /// <summary>
  /// Top-level entry point. It resets the recursion counter, fixes the deadline, preprocesses the
  /// expression and evaluates it in a root context. That context's stacks have the global variable,
  /// dynamic variable and function tables at their base, with no parent.
  /// </summary>
  public object Evaluate(object a) {
    recursive_counter = 0;
    // The deadline counts seconds from DateTime.MinValue, matching the clock read in SysEvaluate.
    // With time_limit 60, any check more than 60 seconds later stops the run.
    time_boundary = (long)((DateTime.Now - DateTime.MinValue).TotalSeconds + time_limit);
    a = PreprocessExpression(a);
    return SysEvaluate(a, new LispContext(new PairStack(vars, null),
                                          new PairStack(dynamicVars, null),
                                          new FunctionStack(functions, null),this,
                                          new TypedList<string>()));
  }


  /// <summary>
  /// Sums in double. (+) returns 0.0 directly, and otherwise the total goes through ArithResult.
  /// </summary>
  public static object Plus(object args1, LispContext context) {
    double sum = 0.0;
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      return sum;
    }
    try {
      object arg = null;
      // LispList.Next advances args1 itself, which is why list1 is kept separately for the error
      // message.
      while (LispList.Next(out arg, ref args1)) {
        object x = SysEvaluate(arg, context);
        sum += ConvertToDouble("+", arg, x, context);
      }
      return ArithResult(sum);
    } catch (ArgumentException) {
      throw new LispException(context, "ERROR:+", 0,0,
                             "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(list1));
    }
  }


  /// <summary>
  /// Divides the first argument by each of the rest in turn: (quotient 7 2) gives 3.5 before
  /// ArithResult, and (quotient 5) returns 5 unchanged.
  /// </summary>
  public static object Quotient(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: quotient", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
    object x = SysEvaluate(list1.car, context);
    double result = ConvertToDouble("quotient", list1.car, x, context);
    try {
      object cdr = list1.cdr;
      object arg = null;
      while (LispList.Next(out arg, ref cdr)) {
        object y = SysEvaluate(arg, context);
        double x1 = ConvertToDouble("quotient", arg, y, context); 
        result = result / x1;
        // Any NaN or infinite intermediate result is reported as division by zero, so both 1/0 and
        // 0/0 land here.
        if (Double.IsNaN(result) || Double.IsInfinity(result)) {
          throw new LispException(context, "ERROR: quotient", 0,0, "DIVISION BY ZERO. ARG:" + context.symbols.print.Text(arg));
        }
      }
    } catch (ArgumentException) {
      throw new LispException(context, "ERROR: quotient", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
    }
    return ArithResult(result);
  }

  /// <summary>
  /// Keeps the largest converted value. A single argument is returned through ArithResult as it is.
  /// </summary>
  public static object Max(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: max", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
    object x = SysEvaluate(list1.car, context);
    double max_value = ConvertToDouble("max", list1.car, x, context);
    try {
      object cdr = list1.cdr;
      object arg = null;
      while (LispList.Next(out arg, ref cdr)) {
        object y = SysEvaluate(arg, context);
        double x1 = ConvertToDouble("max", arg, y, context);
        // Strict comparison keeps the earliest of equal values, which only matters for the order
        // in which arguments are compared.
        if (x1 > max_value) {
          max_value = x1;
        }
      }
    } catch (ArgumentException) {
      throw new LispException(context, "ERROR: max", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
    }
    return ArithResult(max_value);
  }

  /// <summary>
  /// Mirror of Max: keeps the smallest converted value, starting from the first argument.
  /// </summary>
  public static object Min(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: min", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
    object x = SysEvaluate(list1.car, context);
    double min_value = ConvertToDouble("min", list1.car, x, context);
    try {
      object cdr = list1.cdr;
      object arg = null;
      while (LispList.Next(out arg, ref cdr)) {
        object y = SysEvaluate(arg, context);
        double x1 = ConvertToDouble("min", arg, y, context);    
        if (x1 < min_value) {
          min_value = x1;
        }
      }
    } catch (ArgumentException) {
      throw new LispException(context, "ERROR: min", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
    }
    return ArithResult(min_value);
  }

  /// <summary>
  /// (-) returns the long 0. A single argument is negated with its type kept: (- 5) gives -5 as a
  /// long. A nil or non-numeric single argument is an error.
  /// </summary>
  public static object Minus(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      return (long)0;
    }
    if (list1.cdr == null) {
      object x = SysEvaluate(list1.car, context);
      if (x?.GetType() == typeof(long)) {
        return -(long)x;
      }
      if (x?.GetType() == typeof(double)) {
        return -(double)x;
      }
      throw new LispException(context, "ERROR:-", 0,0,
                              "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
    object x0 = SysEvaluate(list1.car, context);
    // With two or more arguments the first is converted to double and the rest are subtracted: (-
    // 10 3 2) gives 5.0 before ArithResult.
    double result = ConvertToDouble("-", list1.car, x0, context);
    try {
      object cdrx = list1.cdr;
      object arg = null;
      while (LispList.Next(out arg, ref cdrx)) {
        object y = SysEvaluate(arg, context);
        double x1 = ConvertToDouble("-", arg, y, context);    
        result = result - x1;
      }
    } catch (ArgumentException) {
      throw new LispException(context, "ERROR:-", 0,0,
                             "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
    }
    return ArithResult(result);
  }

  /// <summary>
  /// Multiplies in double starting from 1.0. (*) returns 1.0 directly without going through
  /// ArithResult.
  /// </summary>
  public static object Times(object args1, LispContext context) {
    double mult = 1.0;
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      return mult;
    }
    try {
      object arg = null;
      while (LispList.Next(out arg, ref args1)) {
        object x = SysEvaluate(arg, context);
        mult *= ConvertToDouble("*", arg, x, context);
      }
      return ArithResult(mult);
    }
    catch (ArgumentException) {
      throw new LispException(context, "ERROR:*", 0,0,
                             "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(list1));
    }
  }

  /// <summary>
  /// Uses Number.TryDoubleValue instead of ConvertToDouble, so bad arguments are reported here with
  /// both the form and its value.
  /// </summary>
  public static object Divide(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR:/", 0,0, "INCORRECT NUMBER OF ARGUMENTS: 0");
    }

    object x0 = SysEvaluate(list1.car, context);
    double result;
    bool succ = Number.TryDoubleValue(out result, x0);
    if (!succ) {
      throw new LispException(context, "ERROR:/", 0,0,
                          "INCORRECT ARGUMENT:" + context.symbols.print.Text(list1.car) +
                          " VALUE:" + context.symbols.print.Text(x0));
    }
    
    // A single argument yields its reciprocal: (/ 4) gives 0.25, and (/ 0) becomes infinity and is
    // reported as division by zero.
    if (list1.cdr == null) { // For the case (/ x)
      double result1 = 1/result;
      if (Double.IsNaN(result1) || Double.IsInfinity(result1)) {
          throw new LispException(context, "ERROR:/", 0,0,
                                  "DIVISION BY ZERO. ARGUMENT: " + context.symbols.print.TextElems(list1.car) + " VALUE:0");          
      }
      return ArithResult(result1);
    }
  
    object cdr = list1.cdr;
    object arg = null;
    while (LispList.Next(out arg, ref cdr)) {
      object y = SysEvaluate(arg, context);
      double x1;
      succ = Number.TryDoubleValue(out x1, y);
      if (!succ) {
        throw new LispException(context, "ERROR:/", 0,0,
                            "INCORRECT ARGUMENT:" + context.symbols.print.Text(arg) +
                            " VALUE:" + context.symbols.print.Text(y));
      }
      // Division runs left to right: (/ 12 3 2) computes 12/3=4, then 4/2=2.
      result = result / x1;
      if (Double.IsNaN(result) || Double.IsInfinity(result)) {
        throw new LispException(context, "ERROR:/", 0,0,
                                "DIVISION BY ZERO. ARGUMENT: " + context.symbols.print.TextElems(arg) + " VALUE:0");          
      }
    }
    return ArithResult(result);
  }


  /// <summary>
  /// Takes exactly one argument, which must evaluate to a list. (car nil) is an error because nil
  /// is null and not a LispList.
  /// </summary>
  public static object Car(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: car", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      object x = SysEvaluate(list1.car, context);
      LispList x0 = x as LispList;
      if (x0 == null) {
        throw new LispException(context, "ERROR: car", 0,0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(list1[0]));
      }
      return x0.car;
    } else {
      throw new LispException(context, "ERROR: car", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Evaluates and returns its single argument; zero or several arguments are errors.
  /// </summary>
  public static object Identity(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: identity", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      return SysEvaluate(list1.car, context);
    } else {
      throw new LispException(context, "ERROR: idenitity", 0,0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  public static object Backquote(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: backquote", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      object first = list1.car;
      LispList together = first as LispList;
      if (together != null) {
        LispList result = new LispList(new LispSymbol("append", context.symbols));
        LispList curr = result;
        while (together != null) {          
          LispList temp = together.car as LispList;
          object is_command = null;
          if (temp != null) {
            LispSymbol cmd = temp.car as LispSymbol;
            if (cmd == null) {
              // A sublist with a non-symbol head is expanded recursively. The resulting list is
              // wrapped as (quote (sublist)) so that append inserts it as one element.
              is_command = Backquote(new LispList(temp), context);
              is_command = new LispList(new LispSymbol("quote", context.symbols), new LispList(new LispList(is_command)));
            } else if (cmd.name == "backquote") {
              object x0 = temp[1];
              is_command = Backquote(new LispList(x0), context);
              is_command = Backquote(new LispList(is_command), context);
              is_command = new LispList(new LispSymbol("quote", context.symbols), new LispList(new LispList(is_command)));
            } else if (cmd.name == "comma") {
              // comma becomes (list expr), so the value of expr is added as one element.
              is_command = new LispList(new LispSymbol("list", context.symbols), new LispList(temp[1]));
            } else if (cmd.name == "comma-atsign") {
              // comma-atsign passes the expression itself to append, so its list value is spliced
              // in element by element.
              is_command = temp[1];
            } else {
              is_command = Backquote(new LispList(temp), context);
              is_command = new LispList(new LispSymbol("quote", context.symbols), new LispList(new LispList(is_command)));
            }
          } else {
            // An atom element becomes (quote (atom)), a one-element list for append.
            is_command = new LispList(new LispSymbol("quote", context.symbols), new LispList(new LispList(together.car)));
          }
          LispList curr1 = new LispList(is_command);
          curr.cdr = curr1;
          curr = curr1;
          together = together.cdr as LispList;
        }
        // In debug mode the expansion is printed to the console before it is evaluated.
        if (context.symbols.debug) {
          context.symbols.print.ConsolePrint(result);
        }
        // The expansion is evaluated in the current context, so comma expressions see the caller's
        // variables.
        return SysEvaluate(result, context);
      } else {
        return first;
      }
    } else {
      throw new LispException(context, "ERROR: backquote", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Subtracts 1 while keeping the argument's numeric type: 5 gives 4 as a long, and 2.5 gives 1.5.
  /// Nil or a non-number is an error.
  /// </summary>
  public static object OneMinus(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: 1-", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      object x = SysEvaluate(list1.car, context);
      Type t = x?.GetType();
      if (t == typeof(double)) {
        return (double)x - 1.0;
      } else if (t == typeof(long)) {
        return (long)x - (long)1;
      } else {
        throw new LispException(context, "ERROR: 1-", 0,0,
                                "INCORRECT ARGUMENT:" + context.symbols.print.Text(list1[0]));
      }     
    } else {
      throw new LispException(context, "ERROR: 1-", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Adds 1 while keeping the argument's numeric type, with the same one-argument rule as 1-.
  /// </summary>
  public static object OnePlus(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: 1+", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      object x = SysEvaluate(list1.car, context);
      Type t = x?.GetType();
      if (t == typeof(double)) {
        return (double)x + 1.0;
      } else if (t == typeof(long)) {
        return (long)x + (long)1;
      } else {
        throw new LispException(context, "ERROR: 1+", 0,0,
                                "INCORRECT ARGUMENT:" + context.symbols.print.Text(list1[0]));
      }     
    } else {
      throw new LispException(context, "ERROR: 1+", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Nil turns debug mode off and any other value turns it on. The value is returned. The flag
  /// lives on the shared symbols object, so it affects every later evaluation.
  /// </summary>
  public static object Debug_Mode(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: debug-mode", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      object x = SysEvaluate(list1.car, context);
      if (x == null) {
        context.symbols.debug = false;
      } else {
        context.symbols.debug = true;
      }
      return x;
    } else {
      throw new LispException(context, "ERROR: debug-mode", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Sets the numeric tolerance Number.eps to 10 to the power -v: (precision 3) gives 0.001. Zero
  /// or a negative count sets eps to 0 and returns 0.
  /// </summary>
  public static object Precision(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: debug-mode", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      long v = Number.LongValue(SysEvaluate(list1.car, context));
      if (v <= 0) {
        Number.eps = 0.0;
        return 0L;
      } else {
        Number.eps = 1/Math.Pow(10,v);
        return v; 
      }
    } else {
      throw new LispException(context, "ERROR: debug-mode", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }  
  }

  /// <summary>
  /// Takes exactly one argument, which must evaluate to a list, and returns its tail. (cdr nil) is
  /// an error, as with car.
  /// </summary>
  public static object Cdr(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: cdr", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      object x = SysEvaluate(list1.car, context);
      LispList x0 = x as LispList;
      if (x0 == null) {
        throw new LispException(context, "ERROR: cdr", 0,0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(list1[0]));
      }
      return x0.cdr;
    } else {
      throw new LispException(context, "ERROR: cdr", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Nil has length 0. Strings, object arrays and lists report their own lengths, and any other
  /// value is an error.
  /// </summary>
  public static object Length(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: length", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      object x = SysEvaluate(list1.car, context);
      if (x == null) {
        return (long)0;
      }
      LispString str = x as LispString;
      if (str != null) {
        return (long)str.Length;
      }
      object[] array = x as object[];
      if (array != null) {
        return (long)array.Length;
      }
      LispList sequ = x as LispList;
      if (sequ != null) {
        return (long)sequ.Count;
      }
      throw new LispException(context, "ERROR: length", 0,0, "NOT A SEQUENCE:" + context.symbols.print.Text(x));
    } else {
      throw new LispException(context, "ERROR: length", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Untyped helper counterpart of length. Null and unsupported types give 0 instead of an error.
  /// </summary>
  public static int Length(object a) {
    LispString str = a as LispString;
    if (str != null) {
      return str.Length;
    }
    object[] array = a as object[];
    if (array != null) {
      return array.Length;
    }
    LispList sequ = a as LispList;
    if (sequ != null) {
      return sequ.Count;
    }
    return 0;
  }

  /// <summary>
  /// Indexes strings, object arrays and lists alike. Any other value, null included, yields nil.
  /// </summary>
  public static object GetValue(object a, int i) {
    LispString str = a as LispString;
    if (str != null) {
      return str[i];
    }
    object[] array = a as object[];
    if (array != null) {
      return array[i];
    }
    LispList sequ = a as LispList;
    if (sequ != null) {
      return sequ[i];
    }
    return null;
  }

  /// <summary>
  /// A string element must be given a char, because the cast fails for other values. Values of
  /// unsupported types are left unchanged, with no error.
  /// </summary>
  public static void SetValue(object a, int i, object b) {
     LispString str = a as LispString;
     if (str != null) {
       str[i] = (char)b;
       return;
     }
     object[] array = a as object[];
     if (array != null) {
       array[i] = b;
       return;
     }
     LispList sequ = a as LispList;
     if (sequ != null) {
       sequ[i] = b;
     }
  }

  /// <summary>
  /// A (quote ...) form going through SysEvaluate is answered by its own quote check before this
  /// delegate. This version also requires exactly one argument.
  /// </summary>
  public static object Quote(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: quote", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.cdr == null) {
      return list1.car;
    } else {
      throw new LispException(context, "ERROR: quote", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Requires exactly a symbol and a value form. The value is evaluated in the current context and
  /// stored through AddVar, and the symbol is returned.
  /// </summary>
  public static object Defglobal(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: defglobal", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.Count == 2) {
      LispSymbol varName = list1.car as LispSymbol;
      if (varName == null) {
        throw new LispException(context, "ERROR: defglobal", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
      }
      object v = SysEvaluate(list1[1], context);
      context.symbols.AddVar(varName.name, v, false);
      return varName;
    } else {
      throw new LispException(context, "ERROR: defglobal", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }

  /// <summary>
  /// Same shape as defglobal, but the value is stored through AddDynamic, into the table that
  /// becomes the base of each root dynamic stack.
  /// </summary>
  public static object Defdynamic(object args1, LispContext context) {
    LispList list1 = args1 as LispList;
    if (list1 == null) {
      throw new LispException(context, "ERROR: defdynamic", 0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
    }
    if (list1.Count == 2) {
      LispSymbol varName = list1.car as LispSymbol;
      if (varName == null) {
        throw new LispException(context, "ERROR: defdynamic", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
      }
      object v = SysEvaluate(list1[1], context);
      context.symbols.AddDynamic(varName.name, v);
      return varName;
    } else {
      throw new LispException(context, "ERROR: defdynamic", 0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list1));
    }
  }
}
}
