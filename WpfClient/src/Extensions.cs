/*
 * Converts a System.Drawing color to a WPF color, copying all four channels.
 */
using System.Windows.Media;

namespace WpfClient
{
	internal static class Extensions
	{
		internal static Color ToWpfColor(this System.Drawing.Color color)
		{
			return Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
