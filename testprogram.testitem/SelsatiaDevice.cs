/*
 * Holds the touch device, opened on first need, and the borderless full-screen form the strokes
 * are painted on. The form sets m_PressEsc when Esc is pressed, and DrawBar clears it at the start
 * of each pass.
 */
using System.Drawing;
using System.Windows.Forms;
using cttrktch;

namespace testprogram.testitem
{
    /// <summary>The touch panel under test and the full-screen window the strokes are drawn on.</summary>
    public class SelsatiaDevice
    {
        public ct_device m_Device;
        public int nTouchesMax;
        public FullScreen m_FullScreen = new FullScreen();

        public bool OpenDevice()
        {
            // Opens only once; later calls reuse the device.
            if (m_Device == null)
                m_Device = ct_device.Open();
            // Still null means the touch file is missing.
            if (m_Device == null)
                return false;
            nTouchesMax = m_Device.MaxTouches;
            return true;
        }

        public void ResetHidTouchTouchPacketList()
        {
            m_Device.ResetPackets();
        }
    }

    public class FullScreen : Form
    {
        public bool m_PressEsc;

        public FullScreen()
        {
            Text = "DrawBar";
            FormBorderStyle = FormBorderStyle.None;
            Bounds = Screen.PrimaryScreen.Bounds;
            WindowState = FormWindowState.Maximized;
            BackColor = Color.White;
            BackgroundImageLayout = ImageLayout.None;
            // The form sees Esc even while a child control has focus.
            KeyPreview = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                m_PressEsc = true;
            base.OnKeyDown(e);
        }
    }
}
