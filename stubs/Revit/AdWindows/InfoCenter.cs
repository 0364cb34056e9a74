// Stand-in for Revit's AdWindows (host program, not rebuilt): the InfoCenter balloon, printed to the console.
using System;
using Autodesk.Internal.InfoCenter;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static InfoCenterPaletteManager InfoCenterPaletteManager { get; } = new InfoCenterPaletteManager();
    }
}

namespace Autodesk.Internal.InfoCenter
{
    public class ResultItem
    {
        public string Title { get; set; }
    }

    public class InfoCenterConfiguration
    {
        /// <summary> Seconds the balloon stays. </summary>
        public int BalloonDisplayPeriod { get; set; }
        public int BalloonTransparency { get; set; }
    }

    public class InfoCenterPaletteManager
    {
        public InfoCenterConfiguration Configuration { get; } = new InfoCenterConfiguration();

        public void ShowBalloon(ResultItem resultItem) =>
            Console.WriteLine($"[InfoCenter] {resultItem.Title} ({Configuration.BalloonDisplayPeriod} s)");
    }
}
