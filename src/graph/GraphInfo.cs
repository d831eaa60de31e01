using System.Drawing;

namespace GALTAVEX.graph
{
    /// <summary>
    /// Describes how a curve is shown in the menu and when it is first loaded. bFromFile selects
    /// between dot marks and joined lines in Graph and changes the Y autoscaling.
    /// </summary>
    public class GraphInfo
    {
        public string strGrapName;      // used in menu
        public string strGraphUnit;     // needed when used with showing point info
        public bool bDefaultVisible;    // need at load
        public bool bFromFile;          // there are differences in Y-scaling depending on measurements from file or live
        public Color graphColor;        // for menu- item color

        public GraphInfo(string strGrapName, string strGraphUnit, bool bDefaultVisible, bool bFromFile, Color graphColor)
        {
            this.strGrapName = strGrapName;
            this.strGraphUnit = strGraphUnit;
            this.bDefaultVisible = bDefaultVisible;
            this.bFromFile = bFromFile;
            this.graphColor = graphColor;
        }

    }
}
