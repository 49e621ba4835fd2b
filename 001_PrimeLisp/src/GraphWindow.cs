using System.Collections.Generic;
using PrimeLisp_DLL;

namespace PrimeLisp
{
	/// <summary>
	/// Shows each graph form on the editor's UI thread, not modally, and keeps every window in
	/// the static list.
	/// </summary>
	public class GraphWindow : SysClass
	{
		public System.Threading.Thread s;
		public FunctionGraph f;

		public GraphWindow(FunctionGraph start)
		{
			f = start;
			GraphRun(start);
			list.Add(this);
		}

		public static void GraphRun(object g)
		{
			FunctionGraph gr = g as FunctionGraph;
			Program.lispEditor.Invoke(new System.Windows.Forms.MethodInvoker(gr.Show));
		}

		delegate void SimpleDelegate();

		public void Close()
		{

			// The form belongs to the editor's UI thread, so a close from another thread is
			// marshalled onto it.
			if (f.InvokeRequired)
			{
				f.Invoke(new SimpleDelegate(Close));
				return;
			}

			f.Shut();
		}

		public static void Initialise()
		{
			SysMethods window_methods = new SysMethods();

			window_methods["close"] = new StandardMethod(GraphWindowClose);

			SysClass.method_dict[typeof(GraphWindow)] = window_methods;
		}

		/// <summary>
		/// Returns nil when w is not a graph window, and true after closing it.
		/// </summary>
		public static object GraphWindowClose(object w, object args1, LispContext context)
		{
			GraphWindow win = w as GraphWindow;

			if (win == null)
				return null;

			win.Close();

			return SystemSymbols.TrueSymbol;
		}

		public static List<GraphWindow> list = new List<GraphWindow>();

	} // GraphWindow

}
