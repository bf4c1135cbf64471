/*
 * Runs the interpolation form as the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace InterpolationTest
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new InterpolationForm());
        }
    }
}
