/*
 * Plain data holder for one display: main flag, name, resolution, position and per-axis DPI.
 */
using System.Drawing;

namespace IxneVia.Client.CommonUtils.SharedFramework {
    public class MonitorInfo
    {
        public bool IsMain;
        public string Name;
        public Size Resolution;
        public Point Location;
        public int Dpix, Dpiy;
    }

    
}
