/*
 * Lists scale modes; None is 0, so a default ScaleType value is None.
 */
using BLSoft.Graphics;
using NormeVex;
using Brush = System.Windows.Media.Brush;
using Colors = System.Windows.Media.Colors;
using Pen = System.Windows.Media.Pen;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Ace.GraphicSDK
{
    /// <summary>
    /// SizeToFit gets 1 and Stretch 2 implicitly; only SizeToFit carries a spaced display
    /// description.
    /// </summary>
    public enum ScaleType { None = 0, [System.ComponentModel.Description("Size To Fit")] SizeToFit, Stretch }
}
