using System.Drawing;

namespace Target_Reboot
{
	/// <summary>
	/// Images of the add-in's dialogs. The art is a blank placeholder.
	/// </summary>
	internal class icons
	{
		internal static Bitmap Connecting
		{
			// Each get makes a new blank 206 by 46 bitmap for the caller to dispose.
			get { return new Bitmap(206, 46); }
		}
	}
}
