using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    /// <summary>
    /// A text item that is drawable by the graph, a list of these is passes to the graph
    /// that tells it where in its paining environment the item should be and how it should
    /// be rendered.
    /// </summary>
    public class TextItem : IDisposable
    {
        /// <summary>
        /// Upper-left logical pixel position of the text item
        /// </summary>
        public Point pt;

        /// <summary>
        /// id of the text item, used by the pin/unpin feature of the advanced marker reference.
        /// </summary>
        public int id;

        /// <summary>
        /// flags the text item to say that the text item size will be used to
        /// scale the height of the text
        /// </summary>
        public double textRatio;

        /// <summary>
        /// foreground color of the text item
        /// </summary>
        public Color foreColor;

        /// <summary>
        /// inverts the colors of the text item
        /// </summary>
        public bool isInvertColors;

        /// <summary>
        /// puts borders around the text item
        /// </summary>
        public bool isBorder;

        /// <summary>
        /// text to draw, \n is supported for multi-line text
        /// </summary>
        public String text;

        /// <summary>
        /// resultant bounding rect of the drawn text item in logical pixels.
        /// </summary>
        public Rect rcText;

        /// <summary>
        /// Creates a text item at the origin with default settings.
        /// </summary>
        public TextItem()
        {
            // Defaults are placed at the origin, with a ratio of 1, white text, no inversion and
            // no border.
            pt = new Point(0, 0);
            textRatio = 1;
            id = 0;
            isInvertColors = false;
            // The text and bounding rect are left unset, so text is null until the caller assigns
            // it.
            foreColor = Colors.White;
            isBorder = false;
        }

        /// <summary>
        /// Releases resources held by the text item.
        /// </summary>
        /// <param name="disposing">true when called from Dispose</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Releases resources held by the text item.
        /// </summary>
        public void Dispose()
        {
            // Dispose holds no resources of its own; it calls the virtual overload for subclasses
            // and suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
