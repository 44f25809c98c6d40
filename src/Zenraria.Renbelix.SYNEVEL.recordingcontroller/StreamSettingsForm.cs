using System;
using System.Windows.Forms;

namespace Streamer
{
	/// <summary>
	/// Settings dialog of a local streamer.
	/// </summary>
	internal class StreamSettingsForm : Form
	{
		#region Constructors
		/// <summary>
		/// Create the settings dialog of the given streamer.
		/// </summary>
		/// <param name="a_Streamer">Streamer</param>
		public StreamSettingsForm(StreamerContainer a_Streamer)
		{
			TextBox address = new TextBox();
			address.ReadOnly = true;
			// Read once while the form is built; the box does not follow later changes of the
			// address.
			address.Text = a_Streamer.Streamer.GetMmsURLIP();
			address.SetBounds(12, 12, 260, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(197, 44, 75, 23);
			Text = "Stream settings";
			ClientSize = new System.Drawing.Size(284, 79);
			// Added first, since callers read the address from Controls[0].
			Controls.Add(address);
			Controls.Add(ok);
			AcceptButton = ok;
		}
		#endregion
	}
}
