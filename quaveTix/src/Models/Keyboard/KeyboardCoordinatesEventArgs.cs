/*
 * Event arguments carrying an X and Y coordinate pair as doubles; the constructor fills both, and
 * the setters still allow changing them afterwards.
 */
using System;

namespace quaveTix.Models.Keyboard
{
    public class KeyboardCoordinatesEventArgs : EventArgs
    {
        double x;
        double y;

        public KeyboardCoordinatesEventArgs(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get => x; set => x = value; }
        public double Y { get => y; set => y = value; }
    }
}
