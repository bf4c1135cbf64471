// Stand-in for WPF's System.Windows.Input.Keyboard and Key (PresentationCore/WindowsBase), which Mono lacks.
// Only the members the project calls. It reports the real key state of the running Windows Forms
// program: a message filter notes each WM_KEYDOWN and WM_KEYUP that reaches the application.
using System.Collections.Generic;
using System.Windows.Forms;

namespace System.Windows.Input
{
    /// <summary>
    /// Values are Windows Forms key codes, unlike WPF's Key, which numbers keys differently.
    /// </summary>
    public enum Key
    {
        Up       = (int)Keys.Up,
        Down     = (int)Keys.Down,
        Left     = (int)Keys.Left,
        Right    = (int)Keys.Right,
        PageUp   = (int)Keys.PageUp,
        PageDown = (int)Keys.PageDown
    }

    public static class Keyboard
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP   = 0x101;

        private static HashSet<int> keysDown = new HashSet<int>();

        static Keyboard()
        {
            Application.AddMessageFilter(new KeyFilter());
        }

        public static bool IsKeyDown(Key key)
        {
            return keysDown.Contains((int)key);
        }

        private class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                int key = (int)m.WParam & 0xFFFF;
                if (m.Msg == WM_KEYDOWN)
                {
                    keysDown.Add(key);
                }
                else if (m.Msg == WM_KEYUP)
                {
                    keysDown.Remove(key);
                }
                return false;
            }
        }
    }
}
