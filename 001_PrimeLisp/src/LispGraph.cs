/*
 * Provides a top-level window that the Lisp graphics commands draw into, plus an optional readout
 * that maps a mouse position on a plotted grid back to data values. Plot and MousePosition may be
 * called from any thread; each re-invokes itself on the form's thread and there adds Paint
 * handlers that stay attached, so every shape plotted so far is redrawn on each repaint. Draw
 * turns one named command into GDI+ calls. Unless the window is a fixed dialog, it scales from the
 * logical size set at construction to the current client size. Pens, brushes and fonts are built
 * from packed colour values and font specs, and are cached by key.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace PrimeLisp
{
    public class LispGraph : Form
    {
        /// <summary>
        /// Set between a mouse-down and the following mouse-up; only while it is set do moves
        /// update the readout and Paint draw it.
        /// </summary>
        public bool mousePressed = false;
        /// <summary>
        /// Pixel position of the last press or drag, used to place the readout and the area to
        /// invalidate; -1 when that position was off the grid.
        /// </summary>
        private int posX = 0;
        private int posY = 0;
        /// <summary>
        /// Data values computed by Show for the cursor position.
        /// </summary>
        private float showX = 0;
        private float showY = 0;
        /// <summary>
        /// Eight values set by MousePosition: grid bounds x1, x2, y1, y2 in logical coordinates,
        /// then the data range X1, X2, Y1, Y2 they map to.
        /// </summary>
        private float[] points;
        private Font font;
        private Brush brush;
        /// <summary>
        /// The size the caller draws in; Draw and Show scale between it and the client area.
        /// </summary>
        private int logicalWidth = 0;
        private int logicalHeight = 0;

        public LispGraph( string title, int x0, int y0, int width, int height,
            Color background, MainMenu menu, Form parent, bool scaled )
        {
            // A null title leaves the caption text unset and removes the control box instead.
            if(title == null) {                
                ControlBox = false;
            } else {
                Text = title;
            }
            Owner = parent;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x0,y0);
            Icon = (System.Drawing.Icon)
                (resources.GetObject("$this.Icon"));
            Width = width;
            Height = height;
            // The requested outer size becomes the logical coordinate space for all later drawing.
            logicalWidth = width;
            logicalHeight = height;
            BackColor = background;

            Menu = menu;

            // Unscaled windows get a fixed border; Draw and Show test this border style to decide
            // whether to scale.
            if(!scaled) {
                FormBorderStyle = FormBorderStyle.FixedDialog;
            } 

        }
            
        public void Draw( System.Drawing.Graphics g, string name, uint[] colors, 
                int[] points, string font_name, int font_size, int orientation,
                    string text)
        {

            // Maps logical coordinates onto the current client area, e.g. logical width 400 in an
            // 800-pixel-wide client gives an x factor of 2.
            if(FormBorderStyle != FormBorderStyle.FixedDialog) {
                float w = this.ClientRectangle.Width;
                float h = this.ClientRectangle.Height;
                g.Transform = new Matrix(w/logicalWidth,  0f, 0f, h/logicalHeight,
                                0f, 0f);
             }


            // The name selects the shape; an unknown name draws nothing.
            if(name == "line") {		// line	 
                // Draws a polyline through consecutive x,y pairs: with six values the first call
                // joins (p0,p1)-(p2,p3) and the loop at k=2 joins (p2,p3)-(p4,p5).
                Pen p = GetPenFromColor(colors[0]);
                g.DrawLine(p, (int) points[0], (int) points[1],
                    (int) points[2], (int) points[3]);
                for (int k = 2; k < points.Length - 2; k += 2) {
                    g.DrawLine(p, (int) points[k], (int) points[k + 1],
                        (int) points[k + 2], (int) points[k + 3]);
                }

            } else if(name == "text") {		// text
                Font f = GetFontFromString(font_name,font_size);
                // The transform is saved and restored so the translation and rotation apply only
                // to this string; rotation is prepended so the text turns about its anchor point
                // by orientation degrees.
                Matrix h = g.Transform;
                g.TranslateTransform(points[0],points[1]);
                g.RotateTransform((float) orientation, MatrixOrder.Prepend);
                g.DrawString(text, f, GetBrushFromColor(colors[0]),0,0);
                g.Transform = h;
            } else if(name == "fill_rectangle") {		// fill-rectangle	
                Brush b = GetBrushFromColor(colors[0]);
                g.FillRectangle(b, points[0], points[1],
                    points[2], points[3]);

            } else if(name == "fill_ellipse") {		// fill-ellipse	        
                Brush b = GetBrushFromColor(colors[0]);
                g.FillEllipse(b, points[0], points[1],
                    points[2], points[3]);
            } else if(name == "ellipse") {		// ellipse
                Pen p = GetPenFromColor(colors[0]);
                g.DrawEllipse(p, points[0], points[1],
                    points[2], points[3]);
            } else if(name == "rectangle") {		// rectangle
                Pen p = GetPenFromColor(colors[0]);
                g.DrawRectangle(p, points[0], points[1],
                    points[2], points[3]);
            } else if(name == "fill_pie") {		// fill-pie
                // The last two values are the start and sweep angles in degrees.
                Brush b = GetBrushFromColor(colors[0]);
                g.FillPie(b, points[0], points[1],
                    points[2], points[3],points[4],points[5]);
            } else if(name == "arc") {		// arc
                Pen p = GetPenFromColor(colors[0]);
                g.DrawArc(p, points[0], points[1], points[2],points[3],
                    points[4],points[5]);
            } 


        }

        /// <summary>
        /// Caches keyed by the full packed value, so one colour with two widths yields two pens.
        /// </summary>
        public System.Collections.Generic.Dictionary<uint,Pen> pens =
             new System.Collections.Generic.Dictionary<uint, Pen>();
        public System.Collections.Generic.Dictionary<uint,Brush> 
            brushes = new System.Collections.Generic.Dictionary<uint,Brush>();
        public System.Collections.Generic.Dictionary<string,Font>
            fonts = new System.Collections.Generic.Dictionary<string,Font>();

        /// <summary>
        /// Unpacks c as width byte, red, green, blue from high to low: 0x02FF8000 gives a pen of
        /// colour (255,128,0) and width 3.
        /// </summary>
        public  Pen GetPenFromColor(uint c) {
            Pen result;
            if(!(pens.TryGetValue(c,out result))) {
                int iColor = (int) c;
                int r = (iColor >> 16) & 0xff;
                int gr = (iColor >> 8) & 0xff;	
                int b = (iColor & 0xff);		
                int th = ((iColor >> 24) & 0xff)+1; // 0 must not appear as width
                result = new Pen(Color.FromArgb(r,gr, b),th);
                pens[c] = result;
            }
            return result;
        }

        /// <summary>
        /// Same layout as the pen, but the top byte is ignored.
        /// </summary>
        public Brush GetBrushFromColor(uint c) {
            Brush result;
            if(!(brushes.TryGetValue(c, out result))) {
                int iColor = (int) c;
                int r = (iColor >> 16) & 0xff;
                int gr = (iColor >> 8) & 0xff;	
                int b = (iColor & 0xff);
                result = new SolidBrush(Color.FromArgb(r,gr, b));
                brushes[c] = result;
            }
            return result;
        }

        /// <summary>
        /// The spec is a font name optionally followed by a colon and style words: "Arial:bold
        /// italic" at size 12 is cached under "Arial:bold italic12" and gives Arial, bold and
        /// italic. Style words are searched for in the whole spec, name included.
        /// </summary>
        public Font GetFontFromString(string spec, int size) {
            string key = spec + size;
            Font result;
            if(fonts.TryGetValue(key,out result)) {
                return result;
            }

            int i = spec.IndexOf(":");
            string name = spec;
            if(i != -1) {
                name = spec.Substring(0,i);
            }

            FontStyle style= FontStyle.Regular;

            if(spec.IndexOf("italic") != -1) {
                style |= FontStyle.Italic;
            }
            if(spec.IndexOf("bold") != -1) {
                style |= FontStyle.Bold;
            }

            result = new Font(name,(float) size,style);
            fonts[key] = result;
            return result;
        }

        /// <summary>
        /// Converts a pixel position into data values through the grid in points and records it for
        /// the readout.
        /// </summary>
        private void Show(int X, int Y) {
            float x1 = points[0];
            float x2 = points[1];
            float y1 = points[2];
            float y2 = points[3];
            float X1 = points[4];
            float X2 = points[5];
            float Y1 = points[6];
            float Y2 = points[7];

            float w = this.ClientRectangle.Width;
            float h = this.ClientRectangle.Height;

            // Turns the mouse position in client pixels back into logical coordinates, undoing the
            // scaling in Draw; fixed-dialog windows are drawn unscaled.
            bool fixedSize = FormBorderStyle == FormBorderStyle.FixedDialog;
            // Undoes Draw's scaling: with logical width 400 and client width 800, pixel 400 maps
            // back to logical 200.
            float realX = fixedSize ? X : X * logicalWidth/w;
            float realY = fixedSize ? Y : Y * logicalHeight/h;
            
            // Erases the old readout before its position changes.
            this.Invalidate(new Rectangle(posX-100, posY+15, 200, 50));
            if(realX >= x1 && realX <= x2 && realY >= y1 && realY <=y2) {
                // Linear interpolation: grid x 100..300 mapped to data 0..10 turns logical x 200
                // into 5.
                showX = (X2-X1)*(realX-x1)/(x2-x1)+X1;
                showY = (Y2-Y1)*(realY-y1)/(y2-y1)+Y1;
                posX = X;
                posY = Y;
                this.Invalidate(new Rectangle(posX-100, posY+15, 200, 50));
            } else {		// cursor off the grid area
                // Paint skips the readout while the position is -1.
                posX = -1;
                posY = -1;
            }
        }

        /// <summary>
        /// Sets up the click-and-drag readout; each call adds another set of mouse and paint
        /// handlers to the form.
        /// </summary>
        public void MousePosition(uint color, string font_name, int font_size, float[] points)
        {
            // The form is touched only on the editor's UI thread, like ShowFormThread.Refresh.
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => MousePosition(color, font_name, font_size, points)));
                return;
            }
            // Brush and font are resolved once here and reused by every Paint.
            brush = GetBrushFromColor(color);
            font = GetFontFromString(font_name,font_size);
            this.points = points;
            MouseDown += new MouseEventHandler((object o, MouseEventArgs e) => {
                mousePressed = true;
                Show(e.X,e.Y);
                return;
            });

            MouseUp += new MouseEventHandler((object o, MouseEventArgs e) => {
                mousePressed = false;
                return;
            });

            MouseMove += new MouseEventHandler((object o, MouseEventArgs e) => {
                if(mousePressed == true) {
                    Show(e.X,e.Y);
                }
                return;
            });
            Paint += new PaintEventHandler((object o, PaintEventArgs arg) => {
                Graphics g = arg.Graphics;
                // Resets any scaling so the readout is placed in pixel coordinates, matching posX
                // and posY.
                g.Transform = new Matrix(1f, 0f, 0f, 1f,
                    0f, 0f);
                if(mousePressed && posX != -1) {
                    g.DrawString(string.Format("{0:F4}={1:F4}",showX,showY),
                        font,brush,posX-40,posY+50);
                } 
                return;
                });
       }

        /// <summary>
        /// Records one shape: its handler redraws it on every paint, and Invalidate queues the
        /// first paint.
        /// </summary>
        public void Plot(string name, uint[] colors, int[] points,
                string font_name = null, int font_size = 0, int orientation = 0, string text = null)
        {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => Plot(name, colors, points, font_name, font_size, orientation, text)));
                return;
            }
            Paint += new PaintEventHandler((object o, PaintEventArgs arg) => {
                Graphics g = arg.Graphics;
                Draw(g,name, colors,points,font_name,font_size,orientation, text);
                return;
                });
            Invalidate();
        }

        /// <summary>
        /// Source of the window icon loaded in the constructor.
        /// </summary>
        private System.ComponentModel.ComponentResourceManager resources =
            new System.ComponentModel.ComponentResourceManager(typeof(LispGraph));

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new 
                 System.ComponentModel.ComponentResourceManager(typeof(LispGraph));
            this.SuspendLayout();
            // 
            // LispGraph
            // 
            this.ClientSize = new System.Drawing.Size(292, 268);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LispGraph";
            this.ResumeLayout(false);

        }
    }
}
