// Stand-in for the Tablet PC Ink API (Microsoft.Ink): a tablet is a device, so here the mouse
// is the pen. It holds only the members that the programs call. A mouse has no pressure sensor:
// NormalPressure is one full value (255) while the button is down. Strokes.ToString() recognizes
// the ink with Debian's tesseract-ocr.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Ink
{
	public static class PacketProperty {
		/// <summary>
		/// Each GUID here is new on every run, unlike Microsoft.Ink, whose PacketProperty GUIDs are
		/// fixed values; compare them only with these fields.
		/// </summary>
		public static readonly Guid X = Guid.NewGuid();
		public static readonly Guid Y = Guid.NewGuid();
		public static readonly Guid NormalPressure = Guid.NewGuid();
		public static readonly Guid TimerTick = Guid.NewGuid();
		public static readonly Guid XTiltOrientation = Guid.NewGuid();
	}

	public class Tablet {
		/// <summary>
		/// This stub answers from a fixed list, unlike Microsoft.Ink, which asks the tablet
		/// hardware: XTiltOrientation and any other GUID give false.
		/// </summary>
		public bool IsPacketPropertySupported(Guid property) {
			return property == PacketProperty.X || property == PacketProperty.Y
				|| property == PacketProperty.NormalPressure || property == PacketProperty.TimerTick;
		}
	}

	public class Tablets {
		public Tablet DefaultTablet { get; } = new Tablet();
	}

	public class Recognizers {
	}

	public enum InkOverlayEraserMode { PointErase }

	public class DrawingAttributes {
		public Color Color = Color.Black;
	}

	public class Stroke {
		internal List<Point> Points = new List<Point>(); // ink space

		// Each segment between two packets as a cubic with its control points at the thirds.
		public Point[] BezierPoints {
			get {
				List<Point> result = new List<Point> { Points[0] };
				for(int i=1;i < Points.Count;i++) {
					Point a = Points[i-1], b = Points[i];
					result.Add(new Point(a.X + (b.X - a.X) / 3, a.Y + (b.Y - a.Y) / 3));
					result.Add(new Point(a.X + 2 * (b.X - a.X) / 3, a.Y + 2 * (b.Y - a.Y) / 3));
					result.Add(b);
				}
				return result.ToArray();
			}
		}
	}

	public class Strokes : List<Stroke> {
		// The recognized text: the strokes drawn black on white and read as one line by
		// Debian's tesseract-ocr.
		public override string ToString() {
			if(Count == 0) return "";
			List<Point[]> lines = ConvertAll(s => s.Points.Select(p => new Point(p.X * 96 / 2540, p.Y * 96 / 2540)).ToArray());
			int left = lines.Min(l => l.Min(p => p.X)) - 40, top = lines.Min(l => l.Min(p => p.Y)) - 40;
			string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			using(Bitmap bitmap = new Bitmap(lines.Max(l => l.Max(p => p.X)) - left + 40, lines.Max(l => l.Max(p => p.Y)) - top + 40))
			using(Graphics g = Graphics.FromImage(bitmap))
			using(Pen pen = new Pen(Color.Black, Math.Max(3, (bitmap.Height - 80) / 8)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round }) {
				g.Clear(Color.White);
				g.TranslateTransform(-left, -top);
				foreach(Point[] line in lines) {
					if(line.Length > 1) g.DrawLines(pen, line);
					else g.FillEllipse(Brushes.Black, line[0].X - pen.Width / 2, line[0].Y - pen.Width / 2, pen.Width, pen.Width);
				}
				bitmap.Save(image, ImageFormat.Png);
			}
			ProcessStartInfo start = new ProcessStartInfo("tesseract", "\"" + image + "\" stdout --psm 7") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using(Process tesseract = Process.Start(start)) {
				string text = tesseract.StandardOutput.ReadToEnd();
				tesseract.WaitForExit();
				File.Delete(image);
				return text.Trim();
			}
		}
	}

	public class Ink {
		public Strokes Strokes { get; } = new Strokes();

		public void DeleteStrokes() {
			Strokes.Clear();
		}
	}

	// Ink space is HIMETRIC: 2540 units to the inch.
	public class Renderer {
		/// <summary>
		/// This stub scales by the Graphics DPI alone, with none of the view or object transforms
		/// that Microsoft.Ink's Renderer applies.
		/// </summary>
		public void InkSpaceToPixel(Graphics g, ref Point pt) {
			pt = new Point((int)Math.Round(pt.X * g.DpiX / 2540), (int)Math.Round(pt.Y * g.DpiY / 2540));
		}

		public void InkSpaceToPixel(Graphics g, ref Point[] pts) {
			for(int i=0;i < pts.Length;i++)
				InkSpaceToPixel(g, ref pts[i]);
		}
	}

	public class InkCollectorCursorDownEventArgs : EventArgs {
	}

	public class InkCollectorNewPacketsEventArgs : EventArgs {
		public int[] PacketData;
	}

	public class InkCollectorStrokeEventArgs : EventArgs {
		public Stroke Stroke;
	}

	public delegate void InkCollectorCursorDownEventHandler(object sender, InkCollectorCursorDownEventArgs e);
	public delegate void InkCollectorNewPacketsEventHandler(object sender, InkCollectorNewPacketsEventArgs e);
	public delegate void InkCollectorStrokeEventHandler(object sender, InkCollectorStrokeEventArgs e);

	/// <summary>
	/// Collects ink from the left mouse button on the control of the handle, and draws it there.
	/// </summary>
	public class InkOverlay {
		private Control control;
		private Tablet tablet = new Tablets().DefaultTablet;
		private Stroke current;
		private Stopwatch clock = new Stopwatch();

		public bool Enabled;
		public InkOverlayEraserMode EraserMode;
		public int EraserWidth;
		public Guid[] DesiredPacketDescription = { PacketProperty.X, PacketProperty.Y, PacketProperty.NormalPressure };
		public DrawingAttributes DefaultDrawingAttributes = new DrawingAttributes();
		public Ink Ink = new Ink();
		public Renderer Renderer = new Renderer();

		public event InkCollectorCursorDownEventHandler CursorDown;
		public event InkCollectorNewPacketsEventHandler NewPackets;
		public event InkCollectorStrokeEventHandler Stroke;

		public InkOverlay(IntPtr handle) {
			control = Control.FromHandle(handle);
			control.MouseDown += mouseDown;
			control.MouseMove += mouseMove;
			control.MouseUp += mouseUp;
			control.Paint += (sender, e) => { foreach(Stroke s in Ink.Strokes) draw(e.Graphics, s); };
		}

		public void SetSingleTabletIntegratedMode(Tablet tablet) {
			this.tablet = tablet;
		}

		private void mouseDown(object sender, MouseEventArgs e) {
			if(!Enabled || e.Button != MouseButtons.Left) return;
			current = new Stroke();
			clock.Restart();
			CursorDown?.Invoke(this, new InkCollectorCursorDownEventArgs());
			addPacket(e.Location);
		}

		private void mouseMove(object sender, MouseEventArgs e) {
			if(current != null) addPacket(e.Location);
		}

		private void mouseUp(object sender, MouseEventArgs e) {
			if(current == null) return;
			Stroke stroke = current;
			current = null;
			Ink.Strokes.Add(stroke);
			Stroke?.Invoke(this, new InkCollectorStrokeEventArgs { Stroke = stroke });
		}

		private void addPacket(Point pixel) {
			Point ink;
			using(Graphics g = control.CreateGraphics()) {
				ink = new Point((int)Math.Round(pixel.X * 2540 / g.DpiX), (int)Math.Round(pixel.Y * 2540 / g.DpiY));
				current.Points.Add(ink);
				draw(g, current);
			}
			List<int> data = new List<int>();
			foreach(Guid property in DesiredPacketDescription) {
				if(!tablet.IsPacketPropertySupported(property)) continue;
				if(property == PacketProperty.X) data.Add(ink.X);
				else if(property == PacketProperty.Y) data.Add(ink.Y);
				else if(property == PacketProperty.NormalPressure) data.Add(255);
				else data.Add((int)clock.ElapsedMilliseconds);
			}
			NewPackets?.Invoke(this, new InkCollectorNewPacketsEventArgs { PacketData = data.ToArray() });
		}

		/// <summary>
		/// Every stroke is drawn 2 pixels wide in the default colour, while Microsoft.Ink draws
		/// each stroke with its own DrawingAttributes.
		/// </summary>
		private void draw(Graphics g, Stroke s) {
			Point[] points = s.Points.ToArray();
			Renderer.InkSpaceToPixel(g, ref points);
			using(Pen pen = new Pen(DefaultDrawingAttributes.Color, 2))
				if(points.Length > 1) g.DrawLines(pen, points);
		}
	}
}
