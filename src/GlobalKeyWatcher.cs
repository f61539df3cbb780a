using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace MaskShot
{
    /// <summary>
    /// Watches the keyboard globally: a background thread polls the key states and raises
    /// OnShiftSDPressed once each time Shift, S and D are down together. The event is raised on
    /// that thread.
    /// </summary>
    public class GlobalKeyWatcher : IDisposable
    {
        private const int VK_SHIFT = 0x10;
        private const int VK_S = 0x53;
        private const int VK_D = 0x44;

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        private volatile bool running;

        public event Action OnShiftSDPressed;

        public void Start()
        {
            running = true;
            new Thread(Watch) { IsBackground = true }.Start();
        }

        private void Watch()
        {
            bool wasDown = false;
            while (running)
            {
                bool down = IsKeyDown(VK_SHIFT) && IsKeyDown(VK_S) && IsKeyDown(VK_D);
                // Holding the keys raises the event only once; they must be released first.
                if (down && !wasDown)
                {
                    OnShiftSDPressed?.Invoke();
                }
                wasDown = down;
                Thread.Sleep(50);
            }
        }

        private static bool IsKeyDown(int vKey)
        {
            return (GetAsyncKeyState(vKey) & 0x8000) != 0;
        }

        public void Dispose()
        {
            running = false;
        }
    }
}
