/*
 * Holds one static, settable Form reference that any code in the process can read.
 */
using System.Windows.Forms;

namespace GenLib.Forms
{
	public static class Main
	{
		public static Form MainForm;
	}
}
