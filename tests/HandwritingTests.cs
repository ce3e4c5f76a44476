/*
 * Drives the handwriting forms with left-button drags sent through Control's protected mouse
 * handlers, which the stub InkOverlay turns into ink. Private form fields are reached by
 * reflection. The tests check the text box, the CSV rows written to the given stream, the stroke
 * and letter statistics, and the test form's packet and recognition labels.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Handwriting_Identification;
using Microsoft.Ink;
using Xunit;

// The forms need a display: run under xvfb-run where there is no screen.
public class HandwritingTests
{
	static T Field<T>(object form, string name)
	{
		return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	static void Raise(Control control, string name, int x, int y)
	{
		// Calls Control's protected OnMouseDown, OnMouseMove or OnMouseUp, which raise the events
		// the InkOverlay stub listens to; the button is always Left, since the stub's mouseDown
		// ignores other buttons.
		typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
	}

	// Drags the left button through the points, as the mouse does on the panel.
	static void Drag(Control control, params int[] xy)
	{
		// Even positions are x and odd ones y: the first pair presses, the rest move, and the last
		// pair also releases, so Drag(panel, 8, 20, 32, 20) makes a two-packet stroke.
		for (int i = 0; i < xy.Length; i += 2)
			Raise(control, i == 0 ? "OnMouseDown" : "OnMouseMove", xy[i], xy[i + 1]);
		Raise(control, "OnMouseUp", xy[xy.Length - 2], xy[xy.Length - 1]);
	}

	[Fact]
	public void CollectsLettersIntoTheCsv()
	{
		string csv = Path.GetTempFileName();
		// The 3 reappears as the last column of every data row, checked below.
		hIdentifier form = new hIdentifier("the quick brown fox jumps over", 3, new FileStream(csv, FileMode.Create));
		form.Show();
		Panel panel = Field<Panel>(form, "m_pnlInput");
		Button next = Field<Button>(form, "m_btnOutput");
		TextBox text = Field<TextBox>(form, "m_textStrokes");
		Drag(panel, 20, 10, 20, 40, 20, 70);
		Drag(panel, 8, 20, 32, 20);
		Drag(panel, 45, 10, 60, 70);
		// A tablet may send two packets (x, y, pressure, tick each) in one event: both count.
		int ink = (int)Math.Round(130 * 2540 / panel.CreateGraphics().DpiX);
		Raise(panel, "OnMouseDown", 130, 20);
		form.GetType().GetMethod("handleNewPackets", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(form, new object[] { null, new InkCollectorNewPacketsEventArgs { PacketData = new[] { ink, ink, 100, 5, ink, ink, 200, 9 } } });
		Raise(panel, "OnMouseUp", 130, 20);
		next.PerformClick();
		Assert.StartsWith("Character: (p) s ( ) | (0 strokes)", text.Text);
		Assert.Equal(25, text.Lines.Count(l => l.StartsWith("Character:")));
		Assert.Contains("Character: ( ) t (h) | (2 strokes)", text.Text);
		Drag(panel, 50, 20, 70, 60);
		// The last group has 5 letters: a stroke in a blank cell after them belongs to none.
		Drag(panel, 300, 20, 300, 60);
		next.PerformClick();
		Assert.StartsWith("Character: (e) r ( ) | (0 strokes)", text.Text);
		next.PerformClick();
		Assert.Equal(30, text.Lines.Count(l => l.StartsWith("Character:")));
		form.Close();

		string[][] rows = File.ReadAllLines(csv).Select(l => l.Split(',')).ToArray();
		Assert.Equal(31, rows.Length);
		Assert.All(rows, r => Assert.Equal(248, r.Length));
		// Row 1 is t, between a space and h: its two strokes span x 8 to 32 and y 10 to 70.
		Assert.Equal(new[] { " ", "t", "h", "8", "10", "32", "70", "2" }, rows[1].Take(8));
		// Row 27 is the o after the space: the drag from (50, 20) to (70, 60) has centre x 60, in
		// cell 1 starting at 40, so it is stored as x 10 to 30.
		Assert.Equal(new[] { " ", "o", "v", "10", "20", "30", "60", "1" }, rows[27].Take(8));
		Assert.Equal(new[] { "100", "255", "185", "555" }, rows[4].Skip(11).Take(4));
		Assert.All(rows.Skip(1), r => Assert.Equal("3", r[247]));
	}

	[Fact]
	public void QuotesCsvCharactersAndStopsAfterTheLastLetter()
	{
		string csv = Path.GetTempFileName();
		hIdentifier form = new hIdentifier("he said \"hi, you\" to them", 3, new FileStream(csv, FileMode.Create));
		form.Show();
		Button next = Field<Button>(form, "m_btnOutput");
		next.PerformClick();
		// 25 letters fill one group, so the next Next finds none and leaves the ink alone.
		Drag(Field<Panel>(form, "m_pnlInput"), 20, 10, 20, 60);
		next.PerformClick();
		Assert.Single(Field<InkOverlay>(form, "m_inkOverlay").Ink.Strokes);
		form.Close();

		string[] rows = File.ReadAllLines(csv);
		Assert.Equal(26, rows.Length);
		// Row 9 is the quotation mark after a space, written as a quoted, doubled quote; row 12 is
		// the comma after i, written quoted.
		Assert.StartsWith(" ,\"\"\"\",h,", rows[9]);
		Assert.StartsWith("i,\",\", ,", rows[12]);
		// The pattern turns each quoted field into one token so its commas do not split it; every
		// row still has 248 fields.
		Assert.All(rows, r => Assert.Equal(248, Regex.Replace(r, "\"(\"\"|[^\"])*\"", "q").Split(',').Length));
	}

	[Fact]
	public void StrokeShiftsIntoItsCellAndSumsItsPressures()
	{
		hIdentifier.stroke s = new hIdentifier.stroke();
		s.addPacket(85, 20, 2);
		s.addPacket(110, 67, 4);
		s.finalize(new ArrayList(), 50);
		// The centre x 97 lies in cell 2, which starts at 80.
		Assert.Equal(2, s.cell);
		Assert.Equal(new[] { 5, 20, 30, 67 }, s.boundries);
		Assert.Equal(new[] { 20, 63 }, Enumerable.Range(0, 200).Where(i => s.grid[i]));
		// first, last, min, max, average, sum, population deviation
		Assert.Equal(new double[] { 2, 4, 2, 4, 3, 6, 1 }, s.pressureStats);
	}

	[Fact]
	public void LetterCombinesItsStrokes()
	{
		hIdentifier.stroke a = new hIdentifier.stroke(), b = new hIdentifier.stroke();
		a.addPacket(5, 10, 1);
		a.addPacket(20, 30, 1);
		b.addPacket(15, 25, 4);
		b.addPacket(30, 70, 4);
		a.finalize(new ArrayList(), 30);
		b.finalize(new ArrayList(), 20);
		hIdentifier.letter l = new hIdentifier.letter('a', 'b', 'c');
		l.addStroke(a);
		l.addStroke(b);
		// Both strokes lie in cell 0, so the letter takes their union: x from 5 to 30 and y from
		// 10 to 70, a size of 25 by 60.
		Assert.Equal(new[] { 5, 10, 30, 70 }, l.boundries);
		Assert.Equal(new[] { 25, 60 }, l.size);
		Assert.Equal(2, l.numStrokes);
		// The second arguments of finalize, 30 and 20, add up to the duration.
		Assert.Equal(50, l.duration);
		// Over all four packets, with pressures 1, 1, 4 and 4: min 1, max 4, average 2.5, sum 10,
		// population deviation 1.5; there is no first or last here.
		Assert.Equal(new double[] { 1, 4, 2.5, 10, 1.5 }, l.pressureStats);
	}

	[Fact]
	public void TestFormShowsPacketsAndRecognizesInk()
	{
		Form form = (Form)Activator.CreateInstance(Type.GetType("Handwriting_Identification.Program+Form1, InkTest"));
		form.Show();
		Panel panel = Field<Panel>(form, "m_pnlInput");
		Button recognize = Field<Button>(form, "m_btnReco");
		string supported = Field<Label>(form, "m_labelSupported").Text;
		Assert.All(new[] { " X,", " Y,", " NormalPressure,", " TimerTick," }, name => Assert.Contains(name, supported));
		Assert.DoesNotContain("XTiltOrientation", supported);
		recognize.PerformClick();
		// With no strokes, the stub's Strokes.ToString returns an empty string without running
		// tesseract.
		Assert.Equal("", Field<Label>(form, "m_labelReco").Text);

		// H and I in block capitals
		Drag(panel, 60, 40, 60, 100, 60, 160);
		Drag(panel, 130, 40, 130, 100, 130, 160);
		Drag(panel, 60, 100, 95, 100, 130, 100);
		Drag(panel, 180, 40, 210, 40, 240, 40);
		Drag(panel, 210, 40, 210, 100, 210, 160);
		Drag(panel, 180, 160, 240, 160);
		Application.DoEvents(); // the label is written on the UI thread
		// The latest packet: x and y in ink space (2540 to the inch), pressure, tick.
		int[] packet = Field<Label>(form, "m_labelProperites").Text.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
		float dpi = panel.CreateGraphics().DpiX;
		Assert.Equal(4, packet.Length);
		// The last drag ends at (240, 160); converting the ink coordinates back gives that pixel,
		// and the pressure is the stub's fixed 255.
		Assert.Equal(new[] { 240, 160, 255 }, new[] { (int)Math.Round(packet[0] * dpi / 2540), (int)Math.Round(packet[1] * dpi / 2540), packet[2] });
		recognize.PerformClick();
		Assert.Equal("HI", Field<Label>(form, "m_labelReco").Text);
		form.Close();
	}
}
