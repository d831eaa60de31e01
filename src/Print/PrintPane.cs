using System.Drawing;

namespace Print
{
    
    /// <summary>
    /// Base for panes that draw onto a Graphics of size Width by Height.
    /// </summary>
    public abstract class PrintPane
    {
        public int Width { get; set; }
        public int Height { get; set; }

  

        public abstract void paintAllNotBackground(Graphics g);


    }

}
