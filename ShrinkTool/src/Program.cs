/*
 * Runs Form1 as the main window on a single-threaded apartment thread, with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace ShrinkTool;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new Form1());
    }
}
