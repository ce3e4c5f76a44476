using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using Microsoft.Ink;
using System.Reflection;

namespace Handwriting_Identification
{
	static partial class Program
	{
		public partial class Form1 : System.Windows.Forms.Form
		{
			private System.Windows.Forms.Panel    m_pnlInput;
			private System.Windows.Forms.Button   m_btnReco;
			private System.Windows.Forms.Label    m_labelReco;
			private System.Windows.Forms.Label    m_labelSupported;
			private System.Windows.Forms.Label    m_labelProperites;

			private InkOverlay            m_inkOverlay;
			private System.Windows.Forms.TextBox  m_textStrokes;

			/// <summary>
			/// The main entry point for the application.
			/// </summary>
			static void Main()
			{
				Application.Run(new Form1());
			}

			public Form1()
			{
				this.SuspendLayout();

				m_pnlInput = new System.Windows.Forms.Panel();

				// Set up for input
				m_pnlInput.BorderStyle = BorderStyle.Fixed3D;
				m_pnlInput.BackColor = Color.White;
				m_pnlInput.Location = new System.Drawing.Point(8,8);
				m_pnlInput.Size = new System.Drawing.Size(352,192);

				// Set up for recognizer
				m_btnReco = new System.Windows.Forms.Button();
				m_btnReco.Location = new System.Drawing.Point(8, 204);
				m_btnReco.Size = new System.Drawing.Size(100, 24);
				m_btnReco.Text = "Recognize";
				m_btnReco.Click += new System.EventHandler(this.BtnRecoClick);

				m_labelReco = new System.Windows.Forms.Label();
				m_labelReco.Location = new System.Drawing.Point(120, 204);
				m_labelReco.Size = new System.Drawing.Size(230, 24);
				m_labelReco.Text = "(press Recognize to interpret ink)";

				m_textStrokes = new System.Windows.Forms.TextBox();
				m_textStrokes.Multiline = true;
				m_textStrokes.AcceptsReturn = true;
				m_textStrokes.AcceptsTab = true;
				m_textStrokes.ReadOnly = true;
				m_textStrokes.ScrollBars = ScrollBars.Both;
				m_textStrokes.Location = new System.Drawing.Point(8,232);
				m_textStrokes.Size = new System.Drawing.Size(352,200);
				
				// Initialize the label for listing supported properties and the label of properites values
				m_labelSupported = new System.Windows.Forms.Label();
				m_labelSupported.Location = new System.Drawing.Point(8, 436);
				m_labelSupported.Size = new System.Drawing.Size(352, 24);
				m_labelSupported.Text = "Properties supported: ";

				m_labelProperites = new System.Windows.Forms.Label();
				m_labelProperites.Location = new System.Drawing.Point(8, 464);
				m_labelProperites.Size = new System.Drawing.Size(352, 16);


				//
				// Form1
				//
				this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
				this.ClientSize = new System.Drawing.Size(368, 488);
        this.Controls.AddRange(new System.Windows.Forms.Control[] {m_pnlInput, m_btnReco, m_labelReco, m_labelSupported, m_textStrokes, m_labelProperites});
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
				this.MaximizeBox = false;
				this.Text = "Test";
				this.ResumeLayout(false);

				// The overlay attaches to the panel's window handle, so it is created only after
				// the panel exists; reading Handle creates that handle if needed.
				m_inkOverlay = new InkOverlay(m_pnlInput.Handle);

				m_inkOverlay.EraserMode = InkOverlayEraserMode.PointErase;
				// Make the eraser pretty big for easy erasing.
				m_inkOverlay.EraserWidth = 200;
			
				// Find the default installed Tablet
				Tablet theTablet = new Tablets().DefaultTablet;

				// Collect ink only from this tablet.
				m_inkOverlay.SetSingleTabletIntegratedMode(  theTablet );


				// Loop through to find all the fields on the PacketProperty class, grab 
				// the value which represents a GUID for that packet type, and find out if they are
				// supported by the tablet.  This is done with reflection.
				FieldInfo [] fieldInfoArray = typeof(PacketProperty).GetFields();
				// Field order from GetFields is not guaranteed, so the listed order may vary.
				foreach(FieldInfo fieldInfo in fieldInfoArray)
				{
					// Only public static fields of PacketProperty are read, each cast to Guid; a
					// field of another type would make the cast throw.
					if(fieldInfo.IsStatic && fieldInfo.IsPublic)
					{
						// Get the static field's value.  In this case, the field value is a GUID
						Guid propertyGuid = (Guid)fieldInfo.GetValue(fieldInfo);
						// Each supported name is followed by ", ", so the text always ends with a
						// trailing separator.
						if(true == theTablet.IsPacketPropertySupported(propertyGuid))
							m_labelSupported.Text += fieldInfo.Name + ", ";
					}
				}

				// Set up the packet description such that we retrieve the X, Y, Normal Pressure,
				// Timer and X Tilt Orientation.
				Guid[] guid = 
					{
						PacketProperty.X, 
						PacketProperty.Y, 
						PacketProperty.NormalPressure, 
						PacketProperty.TimerTick, 
						PacketProperty.XTiltOrientation
					};
				// The packet description is set before Enabled is set to true below.
				m_inkOverlay.DesiredPacketDescription = guid;

				// Set up Notification
				m_inkOverlay.NewPackets += new InkCollectorNewPacketsEventHandler(handleNewPackets);
				m_inkOverlay.Enabled = true;
			}

			private void BtnRecoClick(object sender, System.EventArgs e)
			{
				// Interpret the collected ink; its Strokes give their recognized text.
				m_labelReco.Text = m_inkOverlay.Ink.Strokes.ToString();
			}

			private void handleNewPackets(object sender, InkCollectorNewPacketsEventArgs e)
			{
				string text = "";
				// Each element is one value in the desired-property order, X, Y, pressure, timer,
				// tilt; one event may carry several packets, so for two packets the line lists ten
				// values. A property the tablet lacks may be left out of the data.
				for(int i=0; i<e.PacketData.Length; i++)
				{
					text += (e.PacketData[i].ToString()+", ");
				} 
				// NewPackets is raised off the UI thread, so the label is written on the UI thread.
				// Each event replaces the label, so only the latest batch is shown.
				BeginInvoke(new MethodInvoker(delegate { m_labelProperites.Text = text; }));
			}
		}
	}
}
