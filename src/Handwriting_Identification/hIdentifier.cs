using Microsoft.Ink;
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace Handwriting_Identification
{
	public partial class hIdentifier : Form { //this is the main application
		private static Recognizers recognizers = new Recognizers();
		private Panel m_pnlInput;
		private Label m_labelReco;
		private InkOverlay m_inkOverlay;
		private TextBox m_textStrokes;
		private Button m_btnOutput;
		private Graphics pnlInputGfx;
		
		private FileStream fileStream;
		private StreamWriter sw;
		
		private stroke curStroke; //stroke which is being written now
		private ArrayList strokes; //ArrayList containing strokes that are about to finished
		private int curIndex; //position in fullStirng that we are up to
		
		private int totalTime; //timetick counter, total time haddover how many milliseconds, based on real-time application
		private string fullString; //original Collection text
		private int curUser;

		private char[] fullStringArray; //original Collection Text, but split into individual chars

		static void Main(string[] args) { //args: collection text, user number, CSV path
			Application.Run(new hIdentifier(args[0], int.Parse(args[1]), new FileStream(args[2], FileMode.Create)));
		}

		public hIdentifier(string collectText, int user, FileStream fs) { //constructor
			Control.CheckForIllegalCrossThreadCalls = false;
			
			//init components
			SuspendLayout();
			m_pnlInput = new Panel();
			m_pnlInput.BorderStyle = BorderStyle.Fixed3D;
			m_pnlInput.BackColor = System.Drawing.Color.DarkGray;
			m_pnlInput.Location = new System.Drawing.Point(8, 8);
			m_pnlInput.Size = new System.Drawing.Size(1000, 80);
			m_pnlInput.Paint += new PaintEventHandler(drawGrid);

			m_btnOutput = new Button();
			m_btnOutput.Location = new System.Drawing.Point(907, 93);
			m_btnOutput.Size = new System.Drawing.Size(100, 20);
			m_btnOutput.Text = "Next";
			m_btnOutput.Click += new EventHandler(process);

			m_labelReco = new Label();
			m_labelReco.Location = new System.Drawing.Point(112, 194);
			m_labelReco.Size = new System.Drawing.Size(896, 24);
			
			m_textStrokes = new TextBox();
			m_textStrokes.Multiline = true;
			m_textStrokes.AcceptsReturn = true;
			m_textStrokes.AcceptsTab = true;
			m_textStrokes.ReadOnly = true;
			m_textStrokes.ScrollBars = ScrollBars.Both;
			m_textStrokes.Location = new System.Drawing.Point(8, 119);
			m_textStrokes.Size = new System.Drawing.Size(1000, 216);

			// Form
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScale = false; // the layout is in pixels: the 40-px cells must not grow with the font
			this.ClientSize = new System.Drawing.Size(1017, 344);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
								  m_pnlInput, m_textStrokes, m_btnOutput});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Text = "Handwriting Identification";
			this.FormClosing += new FormClosingEventHandler(hIdentifier_Close);

			this.ResumeLayout(false);
			//init ink overlay
			m_inkOverlay = new InkOverlay(m_pnlInput.Handle);
			m_inkOverlay.EraserMode = InkOverlayEraserMode.PointErase;
			m_inkOverlay.EraserWidth = 200;

			// Set the integration mode

			Tablet tablet = new Tablets().DefaultTablet;
			m_inkOverlay.SetSingleTabletIntegratedMode(tablet);
			//set desired packet descriptions
			Guid[] packetDesc = new Guid[4];
			packetDesc[0] = PacketProperty.X;
			packetDesc[1] = PacketProperty.Y;
			packetDesc[2] = PacketProperty.NormalPressure;
			packetDesc[3] = PacketProperty.TimerTick;
			m_inkOverlay.DesiredPacketDescription = packetDesc; //this sets the variables which are returned, and the order in which they are returned. the default includes X, Y, and Pressure in this order

			m_inkOverlay.DefaultDrawingAttributes.Color = Color.White;
			//hook events from overlay
			m_inkOverlay.CursorDown += new InkCollectorCursorDownEventHandler(handleCursorDown);
			m_inkOverlay.Stroke += new InkCollectorStrokeEventHandler(handleStroke);
			m_inkOverlay.NewPackets += new InkCollectorNewPacketsEventHandler(handleNewPackets);

			curIndex = 1;
			// Padding with a space at both ends gives every real letter a previous and a next
			// character. Position j uses j-1 and j+1, and curIndex starts at 1 to skip the leading
			// space.
			fullString = " "+collectText+" "; //adding the spaces at the begginning and end of the string, these will be used when creating the letters
			curUser = user;
			strokes = new ArrayList();
			fullStringArray = fullString.ToCharArray();
			pnlInputGfx = m_pnlInput.CreateGraphics();

			fileStream = fs;
			// The form writes through this stream and closes it in hIdentifier_Close.
			sw = new StreamWriter(fileStream);
			initCSV();

			m_inkOverlay.Enabled = true;
		}

		/// <summary>
		/// A single pen-down-to-up trace. Its bounds hold panel pixels until finalize, then x is
		/// relative to its 40-px cell.
		/// </summary>
		public class stroke { //define what is expected of a stroke and the functions that go with them
			public bool[] grid; //boolean array that represents a grid
			public ArrayList pressures; //arraylist of the pressures that go with the points in the stroke
			public double[] pressureStats; //array containing statistical data about the pressures in the strokes, such as average
			public int duration; //how long the stroke took from beginning to end
			public int[] boundries; //bounding box, in order of TopX,TopY,BottomX,BottomY
			public ArrayList breziers;
			public ArrayList points; //ArrayList containing points acquired from the tablet
			public int cell; //the letter cell in which the strokes fits within

			public stroke() { //default constructor
				grid = new bool[200];
				for(int i=0;i < 200;i++) {
					grid[i] = false;
				}
				pressures = new ArrayList();
				points = new ArrayList();
				pressureStats = new double[7];
				duration = 0;
				boundries = new int[4];
				// The bounds start inverted at the panel size (1000x80), so the first packet sets
				// both min and max.
				boundries[0] = 1000;
				boundries[1] = 80;
				boundries[2] = 0;
				boundries[3] = 0;
				breziers = new ArrayList();
				cell = 0;
			}

			public void addPacket(int x, int y, int p) { //adda data from a packet to stroke
				if(x < boundries[0]) { boundries[0] = x; }
				if(y < boundries[1]) { boundries[1] = y; }
				if(x > boundries[2]) { boundries[2] = x; }
				if(y > boundries[3]) { boundries[3] = y; }
				points.Add(new Point(x, y));
				pressures.Add(p);
			}
			private void writeToGrid() { //rounds units of point to its decile
				Point[] pointsArray = (Point[])points.ToArray(typeof(Point));
				foreach(Point p in pointsArray) {
					// Each 10x10 px block maps to one of 200 slots, ten per row. For example,
					// (23,47) gives 2 + 4*10 = 42. Indexes outside 0..199 are dropped.
					int cellNum = ((p.X/10) + ((p.Y/10)*10));
					if(cellNum <= 199 && cellNum >= 0) {
						grid[cellNum] = true;
					}
				}
			}
			private void calcStats() { //volia! almost like microsoft but in C#!

				//adjust cell X boundaries to include current cell, put boundaries on a relative scale (between 0 and 40)

				int meanx = (boundries[2]+boundries[0])/2;
				// The cell is the one holding the horizontal centre of the stroke. For x 85..110,
				// meanx is 97, giving cell 2 and relative bounds 5..30.
				cell = meanx/40;
				boundries[0] = boundries[0] - (40*cell);
				boundries[2] = boundries[2] - (40*cell);

				ArrayList newPoints = new ArrayList();
				Point[] pointsx = (Point[])points.ToArray(typeof(Point));
				foreach(Point p in pointsx) {
					newPoints.Add(new Point(p.X-(40*cell),p.Y));
				}
				points = newPoints;
				// The grid is written after the shift, so it is relative to the stroke's own cell.
				writeToGrid();

				//begin pressure calculations
				int pressureSum = 0;
				int min,max;
				int[] pressuresArray = (int[])pressures.ToArray(typeof(int));
				
				// This needs at least one pressure packet; an empty stroke throws here.
				min = pressuresArray[0];
				max = pressuresArray[0];
				foreach(int pressure in pressuresArray) {
					pressureSum += pressure;
					if(pressure > max) {
						max = pressure;
					}
					if(pressure < min) {
						min = pressure;
					}
				}
				double average = (double)pressureSum / pressuresArray.Length;
				double stddev = 0;
				foreach(int pressure in pressuresArray) {
					stddev += Math.Pow((average - pressure),2);
				}
				// This is the population standard deviation (divides by n). For pressures 2 and 4:
				// avg 3, squares sum 2, sqrt(2/2) = 1.
				double stddevr = Math.Sqrt(1.0/pressuresArray.Length * stddev);

				pressureStats[0] = pressuresArray[0];	//beginning
				pressureStats[1] = pressuresArray[pressuresArray.Length-1]; // end
				pressureStats[2] = min; //minimum
				pressureStats[3] = max; //max
				pressureStats[4] = average; //average
				pressureStats[5] = pressureSum; //sum
				pressureStats[6] = stddevr; //stddev
				//end pressure calculations
			}
			public void finalize(ArrayList beziers, int t) { //clean up stroke data
				this.breziers = beziers;
				// calcStats shifts the bounds and points by the cell offset, so finalize must run
				// only once per stroke.
				duration = t;
				calcStats();
			}
			public string ToString() { //returns text representation of stroke and its stats
				string ret = "Stroke: ("+boundries[0]+", "+boundries[1]+"), ("+boundries[2]+", "+boundries[3]+")"+" of cell "+cell+Environment.NewLine;
				ret = ret + "     Pressure Statistics: " + pressureStats[2] + "(min) " + pressureStats[3] + "(max) " + pressureStats[4] + "(avg) " + pressureStats[5] + "(sum) " + pressureStats[6] + "(stddev)" + Environment.NewLine;
				return ret;
			}
		}
		/// <summary>
		/// The data for one character cell, built from all strokes whose centre fell in that cell.
		/// </summary>
		public class letter { //definition of a letter, contains variables for the letter data and the letter functions
			public int[] grid; //for each stroke, counts how many strokes cover each cell of stroke.grid
			public double[] pressureStats; //cumulitive stats, same as stroke.pressureStats
			public char[] letters; //held as prev, this, next. prev and next are used for context
			public int[] boundries;
			public ArrayList breziers; //arraylist of all points that make up the curves, which are the creator for svm bezier points
			public ArrayList pressures; //ArrayList of all the pressures from all strokes in the selected frame
			public int numStrokes; //how many strokes are in this letter
			public int[] size; //width, height measurement of character, same values as boundries, just formatted differently
			public int duration; //how long it took to enter all strokes

			public letter(char pc, char tc, char nc) { //constructor
				grid = new int[200];
				for(int i=0;i < 200;i++) {
					grid[i] = 0;
				}
				pressureStats = new double[5];
				letters = new char[3];
				letters[0] = pc;
				letters[1] = tc;
				letters[2] = nc;
				breziers = new ArrayList();
				pressures = new ArrayList();
				boundries = new int[4];
				// The bounds start inverted at one cell's size (40x80). A letter with no strokes
				// keeps 40,80,0,0, size 0x0 and all-zero pressure stats.
				boundries[0] = 40;
				boundries[1] = 80;
				boundries[2] = 0;
				boundries[3] = 0;
				size = new int[2];
				size[0] = 0;
				size[1] = 0;
				numStrokes = 0;
				duration = 0;
			}
			public void addStroke(stroke s) { //add the incoming stroke's data to the letter
				duration += s.duration;
				numStrokes += 1;
				if(s.boundries[0] < boundries[0]) {
					boundries[0] = s.boundries[0];
				}
				if(s.boundries[1] < boundries[1]) {
					boundries[1] = s.boundries[1];
				}
				if(s.boundries[2] > boundries[2]) {
					boundries[2] = s.boundries[2];
				}
				if(s.boundries[3] > boundries[3]) {
					boundries[3] = s.boundries[3];
				}
				// Size comes from the combined bounds. For example, bounds (5,10)-(30,70) give
				// 25x60.
				size[0] = boundries[2]-boundries[0];
				size[1] = boundries[3]-boundries[1];
				for(int i=0;i<200; i++) {
					if(s.grid[i]) {
						grid[i] += 1;
					}
				}
					breziers.AddRange(s.breziers);
					pressures.AddRange(s.pressures);

				// Stats are recomputed over every pressure gathered so far, so after the last
				// stroke they cover the whole letter.
				int[] pressuresArray = (int[])pressures.ToArray(typeof(int));
				int min,max;
				int pressureSum = 0;

				min = pressuresArray[0];
				max = pressuresArray[0];
				foreach(int pressure in pressuresArray) {
					if(pressure > max) {
						max = pressure;
					}
					if(pressure < min) {
						min = pressure;
					}
					pressureSum += pressure;
				}
				double average = (double)pressureSum / pressuresArray.Length;
				double stddev = 0;
				foreach(int pressure in pressuresArray) {
					stddev += Math.Pow((average - pressure),2);
				}
				double stddevr = Math.Sqrt(1.0/pressuresArray.Length * stddev);

				pressureStats[0] = min;
				pressureStats[1] = max;
				pressureStats[2] = average;
				pressureStats[3] = pressureSum;
				pressureStats[4] = stddevr;

			}
			public string ToString() { //text representation of all the letter data
				string retStr = "Character: ("+letters[0]+") "+letters[1]+" ("+letters[2]+") | ("+numStrokes+" strokes)"+Environment.NewLine;
				retStr = retStr + "     Pressure Statistics: " + pressureStats[0] + "(min) " + pressureStats[1] + "(max) " + pressureStats[2] + "(avg) " + pressureStats[3] + "(sum) " + pressureStats[4] + "(stddev)" + Environment.NewLine;
				retStr = retStr + "     Boundry: ("+boundries[0]+", "+boundries[1]+"), ("+boundries[2]+", "+boundries[3]+")"+Environment.NewLine;
				retStr = retStr + "     Size: " + size[0] + "x" + size[1] + Environment.NewLine;
				retStr = retStr + "     Duration: " + duration + Environment.NewLine;
				return retStr;
			}
		}
		private void drawGrid(object sender, PaintEventArgs e) { //draws the grid in which the user is writing in to visually separate letters
			Graphics gfx = e.Graphics;
			
			// 1000 px / 25 = 40 px per cell. stroke.calcStats hard-codes the same 40, so the panel
			// width and the 25 must change together.
			int segment = m_pnlInput.Width / 25;
			int height = m_pnlInput.Height;
			System.Drawing.Font drawFont = new System.Drawing.Font(System.Drawing.FontFamily.GenericSerif,9);
			for(int i=0;i < 25;i++) {
				// Length-1 leaves out the trailing padding space, so a short last group leaves its
				// remaining cells blank.
				if(curIndex+i < fullString.Length-1) {
					gfx.DrawString(fullStringArray[i+curIndex].ToString(),drawFont,Brushes.White,i*segment+2,0);
				}
				gfx.DrawLine(Pens.White,(i+1)*segment,0,(i+1)*segment,height);
			}
			drawFont.Dispose();
		}


		private void handleCursorDown(object sender, InkCollectorCursorDownEventArgs e) { //initializes stroke when cursor goes down
			curStroke = new stroke();
			// A fresh stroke starts on every pen-down, so packets before the first pen-down would
			// find curStroke null.
			totalTime = 0;
		}
		private void handleNewPackets(object sender, InkCollectorNewPacketsEventArgs e) { //add the packets to the current stroke
			// One event may carry several packets, each 4 values in the order set in
			// DesiredPacketDescription.
			for(int i=0;i+3 < e.PacketData.Length;i+=4) {
				Point point = new Point(e.PacketData[i], e.PacketData[i+1]);
				// Packets arrive in ink space. Converting to panel pixels makes them comparable with
				// the 40-px cells and the 1000x80 bounds.
				m_inkOverlay.Renderer.InkSpaceToPixel(pnlInputGfx, ref point);
				curStroke.addPacket(point.X, point.Y, e.PacketData[i+2]);
				totalTime = e.PacketData[i+3]; //this indicates how long the stroke has taken, I didn't use it and used stroke class data instead
			}
		}

		private void handleStroke(object sender, InkCollectorStrokeEventArgs e) { //finishes the stroke when the pen comes up
			Point[] beziers = e.Stroke.BezierPoints;
			m_inkOverlay.Renderer.InkSpaceToPixel(pnlInputGfx, ref beziers);
			curStroke.finalize(new ArrayList(beziers), totalTime);
			strokes.Add(curStroke);
		}

		private void initCSV() { //this function and onward are used for outputting data correctly in .CSV file
			// The header has 17 + 15*2 + 200 + 1 = 248 columns. Each row in outputCSV must write
			// the same count in the same order.
			sw.Write("PrevChar,ThisChar,NextChar,MinX,MinY,MaxX,MaxY,NumStrokes,Width,Height,Duration,MinPressure,MaxPressure,AvgPressure,TotPressure,StdDevPressure,NumBreziers");

			for(int i=0;i<15;i++) {
				sw.Write(",BrezierX"+i+",BrezierY"+i);
			} //ouput strings representing breziers empty, to begin with
			
			for(int i=0;i< 200;i++) {
				sw.Write(",Grid"+i);
			}
			// User is the last column, so the newline follows it with no trailing comma.
			sw.Write(",User"+Environment.NewLine); //since there is no data in the final column, must write the new line character here
		}

		private void outputCSV(letter[] letters) { //outputs letter data in .csv format to be added to rest of data
			foreach(letter l in letters) { 
				for(int i=0;i < 3;i++) {
					// A character that would break the columns is quoted, with its quotes doubled.
					string c = l.letters[i].ToString();
					if(c.IndexOfAny(new char[] {',', '"', '\r', '\n'}) >= 0) {
						c = "\"" + c.Replace("\"", "\"\"") + "\"";
					}
					sw.Write(c+",");
				} //output preceding, current, and following characters
				for(int i=0;i < 4;i++) {
					sw.Write(l.boundries[i].ToString()+",");
				} //output boundaries
				sw.Write(l.numStrokes.ToString()+","+l.size[0].ToString()+","+l.size[1].ToString()+","+l.duration.ToString()+","); //output # of strokes, f(bounds)=> (w,h), duration taken to complete letter
				for(int i=0;i<5;i++) {
					// These are five stats in the header order Min, Max, Avg, Tot, StdDev.
					sw.Write(l.pressureStats[i].ToString()+",");
				} //output pressure statistics
				// This is the full count, though only the first 15 points are written below.
				sw.Write(l.breziers.Count.ToString()+","); //output number of points in bezier
				Point[] breziers = (Point[])l.breziers.ToArray(typeof(Point)); //convert arraylist into array
				int j=0;
				// Exactly 15 X,Y pairs are written, padded with 0,0, so every row keeps the
				// header's width.
				while(j < 15) {
					if(j < breziers.Length) { //sometimes the bezier array is empty or has less than X number of points
						sw.Write(breziers[j].X.ToString()+","+breziers[j].Y.ToString()+",");
					}
					else {
						sw.Write("0,0,"); //ouput 0s
					}
					j++;
				}
				for(int i=0;i < 200;i++) {
					sw.Write(l.grid[i].ToString()+",");
				}
				// The row ends with the user number instead of a comma.
				sw.Write(curUser.ToString()+Environment.NewLine); //write user from this collection session


			}
		}

		private void outputSVM() {

		}

		private void process(object sender, EventArgs e) { //layer to combine strokes into letters, grab letter data as well
			if(curIndex < fullString.Length-1) { //the trailing padding space is no letter
				int spanSize = 25;
				// This counts the letters left, excluding the trailing space. For "abc" the padded
				// length is 5, and 5-1-1 = 3 letters.
				if(fullString.Length - curIndex - 1 < 25) {
					spanSize = fullString.Length - curIndex - 1;
				}
				//init letter sizes to either 25 or less, if less it means that it is the last group of letters in the collection text
				letter[] letters = new letter[spanSize];
				for(int j=curIndex;j < (curIndex+spanSize);j++) { //init letters from collection text
					letters[j-curIndex] = new letter(fullStringArray[j-1],fullStringArray[j],fullStringArray[j+1]);
				}
				//combine strokes into letters
				stroke[] strokesArray = (stroke[])strokes.ToArray(typeof(stroke));
				foreach(stroke s in strokesArray) {
					// s.cell is the index into this group. A stroke whose centre falls in a blank
					// cell after a short group belongs to no letter.
					if(s.cell < spanSize) {
						letters[s.cell].addStroke(s);
					}
				}
				//text representation of output
				foreach(letter l in letters) {
						// Each letter is prepended, so the newest group shows at the top, with its
						// letters in reverse order.
						m_textStrokes.Text = l.ToString() + m_textStrokes.Text;
				}
				// This always advances by 25, even after a short group, so curIndex passes the end
				// and later clicks do nothing.
				curIndex += 25;
				//clean things up for next selection of 25
				strokes = new ArrayList();
				// Ink is cleared and the grid repainted with the next 25 letters before new
				// strokes arrive.
				m_inkOverlay.Ink.DeleteStrokes();
				m_pnlInput.Refresh();
				//output csv data
				outputCSV(letters);
			}
		}

		private void hIdentifier_Close(object sender, EventArgs e) { //upon the program closing
			// Closing the writer flushes buffered rows. Without it the CSV can lose its last
			// group.
			sw.Close();
			fileStream.Close();
		}
	}
}
