using System.Windows.Forms;
using System.Collections.Generic;
using PrimeLisp_DLL;
using System.Threading;

namespace PrimeLisp {
    internal class ShowFormThread:  SysClass {
        public LispGraph form;
        Thread display;

        public void DisplayForm()
        {
            // The form is shown on the editor's UI thread, which owns every window; it is not
            // modal, so the editor and the console go on taking input.
            Program.lispEditor.forms.Add(form);
            Program.lispEditor.Invoke(new MethodInvoker(form.Show));
        }

        public static void Initialise()
        {
            SysMethods d = new SysMethods();
            d["close"] = LispGraphics.Window1Close;
            d["line"] = LispGraphics.Window1Line;
            d["text"] = LispGraphics.Window1Text;
            d["fill-rectangle"] = LispGraphics.Window1Fill_Rectangle;
            d["fill-ellipse"] = LispGraphics.Window1Fill_Ellipse;
            d["rectangle"] = LispGraphics.Window1Rectangle;
            d["ellipse"] = LispGraphics.Window1Ellipse;
            d["fill-pie"] = LispGraphics.Window1Fill_Pie;
            d["arc"] = LispGraphics.Window1Arc;
            d["mouse-position"] = LispGraphics.Window1Mouse_Position;
            method_dict[typeof(ShowFormThread)] = d;
        }

        public ShowFormThread(LispGraph form1)
        {
            form = form1;
            // Displaying here means the form is shown as soon as this object is built.
            DisplayForm();
        }

        public void Refresh()
        {
            // Controls may only be touched on their own thread, so calls from elsewhere are
            // marshalled through Invoke.
            if(form.InvokeRequired == true) {
                form.Invoke(new MethodInvoker(Refresh));
            } else {
                form.Refresh();
            }
        }

        /// <summary>
        /// The form is closed on its own thread, through LispGraphics.CloseForm.
        /// </summary>
        public void Close()
        {
            LispGraphics.CloseForm(form);
            Program.lispEditor.forms.Remove(form);
        }
    }

}
