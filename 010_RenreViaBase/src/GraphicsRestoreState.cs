/*
 * Saves a Graphics state on construction and restores it on Dispose, so transform and clip changes
 * made inside the using block are undone afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RenreVia.Base
{
    // helper for using using() 
    internal class GraphicsRestoreState : IDisposable
    {
        private readonly Graphics _graphics;
        private readonly GraphicsState _state;

        public GraphicsRestoreState(Graphics graphics)
        {
            _graphics = graphics;
            _state = graphics.Save();
        }

        public void Dispose()
        {
            _graphics.Restore(_state);
        }
    }
}
