using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace AltShift_VSTO
{
    /// <summary>
    /// What Visual Studio generates for an add-in project: the add-in's host item and the Globals
    /// class through which the rest of the code reaches it.
    /// </summary>
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        /// <summary>読み込まれた先の PowerPoint</summary>
        public PowerPoint.Application Application { get; }

        /// <summary>
        /// PowerPoint's loader creates the add-in for the application it is loaded into, then raises
        /// Startup and asks for the ribbon.
        /// </summary>
        public ThisAddIn(PowerPoint.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
            InternalStartup();
        }
    }

    public static partial class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }
}
