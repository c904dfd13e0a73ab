using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    // Only Program.fs3 names it, and nothing wires fs3.
    class Form3 : Form
    {
    }
}
