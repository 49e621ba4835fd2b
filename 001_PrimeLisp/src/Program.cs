using System;
using System.Windows.Forms;


namespace PrimeLisp
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>

		public static LispEditor lispEditor;
		
		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(lispEditor = new LispEditor());
		}

	} // Program
} // end of namespace
