/*
 * A Windows Forms window that plots each row of fn as one series over a plotting box, either as
 * joined line segments or as filled bars. The constructor stores the bounds and labels and builds
 * one pen and brush per entry of fore, so row pl is drawn with pens[pl] and brushes[pl]; fore
 * needs at least as many entries as fn has rows. Paint rebuilds the whole picture from
 * ClientRectangle each time. Resize and mouse handlers only set fields and invalidate. Holding a
 * mouse button down shows the data coordinates under the pointer until it is released.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrimeLisp
{
  public class FunctionGraph : System.Windows.Forms.Form
  {
    /// <summary>
    ///     Required designer variable.
    ///    Actually plot an array fn given the bounds x1,x2,y1,y2, 
    ///    using pens in pens array and brushes in brushes array
    ///    bkground colour bkbrush, fore colour forePen wbrush
    /// </summary>
    /// 
    private System.ComponentModel.IContainer components = null;
    public double[,] fn;
    public double x1, x2, y1, y2;
    private Pen[] pens;
    private Brush[]brushes;
    private Pen forePen;
    private Brush wbrush;
    private Brush bkbrush;
    private bool show_coords;
    private int x_pos, y_pos;
    private string x_text;
    private string y_text;

    private bool drawBar;
    private Font fnt = new Font("Courier New", 8);

    public FunctionGraph(string title, string tx, string ty,
               double xx1, double xx2, double yy1, double yy2,
                   double[,] fn1, bool bar, int bkColor, int frColor, int[] fore)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      this.x_text = tx;
      this.y_text = ty;
      this.drawBar = bar;
      x1 = xx1; x2 = xx2;
      y1 = yy1; y2 = yy2;
      fn = fn1;
      this.BackColor = IntToColor(bkColor);
      bkbrush = new SolidBrush(IntToColor(bkColor));
      pens = new Pen[fore.Length];
      brushes = new SolidBrush[fore.Length];
      forePen = new Pen(IntToColor(frColor));
      wbrush = new SolidBrush(IntToColor(frColor));

      for (int i = 0; i < fore.Length; i++)
      {
        pens[i] = new Pen(IntToColor(fore[i]));
        brushes[i] = new SolidBrush(IntToColor(fore[i]));
      }
      this.Text = title;
    }


    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FunctionGraph));
      this.SuspendLayout();
      // 
      // FunctionGraph
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(543, 288);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "FunctionGraph";
      this.Text = "LispGraph_NET";
      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.LispGraph_MouseUp);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.LispGraph_Paint);
      this.Resize += new System.EventHandler(this.Graph_Resize);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LispGraph_MouseDown);
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
        // The pens and brushes were created in the constructor and belong to this form, so they
        // are released here along with the font.
        foreach (Pen p in pens) p.Dispose();
        foreach (Brush b in brushes) b.Dispose();
        forePen.Dispose(); wbrush.Dispose(); bkbrush.Dispose(); fnt.Dispose();
      }
      base.Dispose(disposing);
    }

    public static System.Drawing.Color IntToColor(int c)
    {
      // Reads c as 0xRRGGBB; bits above 24 are ignored and the colour is opaque, e.g. 0xFF8000
      // gives red 255, green 128, blue 0.
      return Color.FromArgb((c >> 16) & 255, (c >> 8) & 255, c & 255);
    }

    private void LispGraph_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      Rectangle r = this.ClientRectangle;
      int width = r.Width,
          height = r.Height;
      Graphics g = e.Graphics;
      // The plotting box runs from x=120 to edge_x and from edge_y at the bottom up to y=20 at the
      // top; every data-to-pixel mapping below uses these four edges.
      int edge_x = width - 50,
          edge_y = height - 100;

      g.DrawLine(this.forePen, 120, edge_y, 120, 20);
      g.DrawLine(this.forePen, 120, edge_y, edge_x, edge_y);
      int x_pos;

      // The number of x-axis ticks grows in steps with the width of the graph window,
      // down to 5

      int nx_ticks = 10 * ((edge_x - 120) / 600);
      // Integer division makes the count grow in steps of 10 per 600 pixels (400 for y). In the
      // default 543x288 client, edge_x is 493, so 373/600 is 0 and the clamp below raises it to 5,
      // with xs = 373/5 = 74 pixels.
      int ny_ticks = 10 * ((edge_y - 20) / 400);

      if (nx_ticks < 5)
        nx_ticks = 5;

      if (ny_ticks < 5)
        ny_ticks = 5;

      // size of tick is fixed fraction of width (for x, height for y)
      int xs = (edge_x - 120) / nx_ticks,
          ys;

      // draw x axis
      double x_tick_unit = (x2 - x1) / nx_ticks,
           x_pos_value = this.x1;

      x_pos = 120;

      int i;
      string s;

      for (i = 0; i <= nx_ticks; i++)
      {
        g.DrawLine(forePen, x_pos, edge_y, x_pos, edge_y + 5);
        // Values above 1000 get four significant digits; all others get three fixed decimals.
        if (x_pos_value > 1E3)
          s = string.Format("{0:G4}", x_pos_value);
        else
          s = string.Format("{0:F3}", x_pos_value);
        g.DrawString(s, fnt, wbrush, x_pos - xs / 4, edge_y + 10);
        x_pos += xs;
        x_pos_value += x_tick_unit;
      }

      double y_pos_value = y1,
             y_tick_unit = (y2 - y1) / ny_ticks;

      // x_pos is reused here as the pixel row of each y tick, starting at the bottom edge.
      x_pos = edge_y;

      // ys is negative, so each step moves up the window; at height 288, edge_y is 188 and ys is
      // -168/5 = -33.
      ys = (20 - edge_y) / ny_ticks;

      int y_axis = 0;

      for (i = 0; i <= ny_ticks; i++)
      {
        g.DrawLine(forePen, 115, x_pos, 120, x_pos);
        if (y_pos_value > 1E3)
          s = string.Format("{0:G4}", y_pos_value);
        else
          s = string.Format("{0:F3}", y_pos_value);

        // Only a tick whose value is exactly zero records the row of the horizontal zero line
        // here.
        if (y_pos_value == 0)
          y_axis = x_pos;

        // Left-pads the label to ten characters so the y labels line up on the right.
        if (s.Length < 10)
          s = ("          ").Substring(0,10-s.Length)+s;

        g.DrawString(s, fnt, wbrush, 20, x_pos + ys / 4);

        x_pos += ys;
        y_pos_value += y_tick_unit;
      }

      if (x1 < 0 && 0 <= x2)
      {
        // Maps x=0 to a pixel column; with x1=-2, x2=2 and edge_x 493 this is 120 + 373*2/4,
        // truncated to 306.
        int y_axlin = (int)(120 + (edge_x - 120) * (0 - x1) / (x2 - x1));
        g.DrawLine(forePen, y_axlin, edge_y, y_axlin, 20);
      }


      if (y1 < 0 && 0 <= y2)
      {
        // A y_axis of 0 means no tick hit zero. Bars use y_axis as their base, so when every
        // value is below 0 they start from pixel row 0, and when every value is above it, from
        // the x axis.
        if (y_axis == 0)
          y_axis = (int)(edge_y + (20 - edge_y) * (0 - y1) / (y2 - y1) + 0.5);
        g.DrawLine(forePen, 120, y_axis, edge_x, y_axis);
      }
      else if (0 < y1)
        y_axis = edge_y;

      // A row with n+1 samples spreads them evenly over x1..x2 in n steps, so 11 columns over
      // 0..10 give a step of 1.
      int fn_argc = fn.GetLength(1) - 1;

      for (int pl = 0; pl < fn.GetLength(0); pl++)
      {
        x_pos_value = x1;
        double x_inc = (x2 - x1) / fn_argc,
               x2_pos = x_pos_value + x_inc;

        y_pos_value = fn[pl, 0];

        double _y_pos_value = fn[pl, 1];


        // Starts at 1 and shifts samples at the end of the body. Lines join every sample up to
        // fn_argc; bars stop one sample short, as Bar_Graph adds a sample beyond the requested
        // bars at each end of the range.
        for (int x = 1; x < fn_argc + (drawBar ? 0 : 1); x++)
        {
          // A segment or bar is drawn only when both of its samples lie within y1..y2; anything
          // partly outside is skipped, not clipped.
          if ((y1 <= y_pos_value && y_pos_value <= y2) &&
              (y1 <= _y_pos_value && _y_pos_value <= y2))
          {
            int y_from = (int)(edge_y + (20 - edge_y) * (y_pos_value - y1) / (y2 - y1)),
                y_to = (int)(edge_y + (20 - edge_y) * (_y_pos_value - y1) / (y2 - y1)),
                 x_from = (int)(120 + (edge_x - 120) * (x_pos_value - x1) / (x2 - x1)),
                 x_to = (int)(120 + (edge_x - 120) * (x2_pos - x1) / (x2 - x1));
            if (!drawBar)
            {
              g.DrawLine(pens[pl], x_from, y_from, x_to, y_to);
            }
            else
            {
              int y1_pos = y_axis,
                  y2_pos = y_to;
              // Swaps the ends so the rectangle always has a non-negative height, whether the
              // value lies above or below the base line.
              if (y2_pos < y1_pos)
              {
                y1_pos = y_to;
                y2_pos = y_axis;
              }
              double cx = (x_pos_value + x2_pos) / 2;
              // The bar starts 2 pixels right of the midpoint between the two samples and is 4
              // pixels narrower than a step, which centres it on x2_pos, the sample whose value
              // y_to gives its height.
              int xb_pos = (int)(120 + (edge_x - 120) * (cx - x1) / (x2 - x1)),
                  td = x_to - x_from - 4;

              g.FillRectangle(brushes[pl], xb_pos + 2, y1_pos, td, y2_pos - y1_pos);
              g.DrawRectangle(forePen, xb_pos + 2, y1_pos, td, y2_pos - y1_pos);

            }
          }
          x_pos_value = x_pos_value + x_inc;
          x2_pos = x_pos_value + x_inc;
          y_pos_value = fn[pl, x];
          // Math.Min keeps the index inside the row on the last iteration, when x + 1 would pass
          // fn_argc.
          _y_pos_value = fn[pl, Math.Min(x + 1, fn_argc)];

        }
      }

      if (this.show_coords)
      {
        // Convert mouse coordinates to maths co-ordinates
        double x, _y;

        // Inverts the data-to-pixel mapping used above, turning the stored mouse position back
        // into x and y values.
        x = (this.x_pos - 120) * (x2 - x1) / (edge_x - 120) + x1;

        _y = (this.y_pos - (edge_y)) * (y2 - y1) / (20 - edge_y) + this.y1;

        string ss = string.Format("{0:G4};{1:G4}", x, _y);

        // Paints a background patch first so the label stays readable over the plot.
        g.FillRectangle(this.bkbrush, this.x_pos - 5, this.y_pos - 55, 100, 40);
        g.DrawString(ss, fnt, wbrush, this.x_pos, this.y_pos - 40);
      }

      g.DrawString(this.x_text, fnt, this.wbrush, width / 2, height - 40);
      g.TranslateTransform(5, height / 2);
      // Prepending the rotation after the translation makes the y label read bottom to top along
      // the left edge.
      g.RotateTransform(-90, System.Drawing.Drawing2D.MatrixOrder.Prepend);
      g.DrawString(this.y_text, fnt, this.wbrush, 0, 0);
    }

    private void Graph_Resize(object sender, System.EventArgs e)
    {
      this.Invalidate();
    }

    private void LispGraph_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      this.show_coords = true;
      this.x_pos = e.X;
      this.y_pos = e.Y;
      this.Invalidate();
    }

    private void LispGraph_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      this.show_coords = false;
      this.Invalidate();
    }
    public delegate void SimpleDelegate();
    public void Shut()
    {
      if (this.InvokeRequired)
      {
        // When called from another thread, Invoke runs Shut again on the form's own thread before
        // Close is reached.
        this.Invoke(new SimpleDelegate(Shut));
        return;
      }

      this.Close();
    }
  }
}
