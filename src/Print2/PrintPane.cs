using System.Drawing;

namespace Print2
{
    
    /// <summary>
    /// Base for panes that draw onto a Graphics of size graphWidth by graphHeight.
    /// </summary>
    public abstract class PrintPane
    {
        public int graphWidth { get; set; }
        public int graphHeight { get; set; }

  

        public abstract void paintAllNotBackground(Graphics g);


    }

}
