/*
 * Command-line start of the DrawBar item. It builds a SelsatiaDevice, shows its full-screen form,
 * hands a DrawBar that form, the config string and both limits, and runs the free or ten-finger
 * test. It closes the form afterwards and prints the item's state, error code, message and console
 * text.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace testprogram.testitem
{
    /// <summary>
    /// Shortest start of the DrawBar item: DrawBarRunner.exe free|ten "&lt;StrValue&gt;" [low] [high].
    /// Opens the full-screen window, runs the test and prints its outcome.
    /// </summary>
    public static class DrawBarRunner
    {
        public static DrawBar Start(string kind, string strValue, double low, double high)
        {
            SelsatiaDevice device = new SelsatiaDevice();
            device.m_FullScreen.Show();
            // Lets the window appear before the test starts.
            Application.DoEvents();
            DrawBar item = new DrawBar();
            item.m_SelsatiaDevice = device;
            item.m_myForm = device.m_FullScreen;
            item.StrValue = strValue;
            item.m_LowLimit = low;
            item.m_HighLimit = high;
            // Any kind other than "free" runs the ten-finger test.
            if (kind == "free")
                item.FreeDrawTest();
            else
                item.TenFingersTest();
            device.m_FullScreen.Close();
            return item;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "free" && args[0] != "ten"))
            {
                Console.WriteLine("usage: DrawBarRunner.exe free|ten \"<StrValue>\" [low] [high]");
                return 2;
            }
            // Invariant culture makes "0.5" parse the same on every locale.
            double low = args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 0;
            double high = args.Length > 3 ? double.Parse(args[3], CultureInfo.InvariantCulture) : 0;
            DrawBar item = Start(args[0], args[1], low, high);
            Console.WriteLine("m_TestState=" + item.m_TestState);
            Console.WriteLine("m_ErrorCode=" + item.m_ErrorCode);
            Console.WriteLine("m_ErrorMsg=" + item.m_ErrorMsg);
            Console.Write(item.m_Console);
            // 0 whatever the verdict; the outcome is in the printed lines.
            return 0;
        }
    }
}
