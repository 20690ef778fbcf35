using System.Windows.Forms;

namespace testprogram.testitem
{
    public enum t_TState
    {
        T_PASS,
        T_FAIL
    }

    /// <summary>
    /// Base of every test item: the config string, limits and device handed in by the program, and
    /// the result, error and console text the item leaves behind.
    /// </summary>
    public class TestItem
    {
        public int m_ErrorCode;
        public string m_ErrorMsg = "";
        public int m_Result;
        public t_TState m_TestState = t_TState.T_FAIL;
        public string StrValue = "";
        public double m_HighLimit;
        public double m_LowLimit;
        public string m_Console = "";
        public Form m_myForm;
        public SelsatiaDevice m_SelsatiaDevice;
        public int m_Progress;

        /// <summary>Returns 0 when the touch device is open, 1 when it cannot be opened.</summary>
        public int CheckModel()
        {
            if (m_SelsatiaDevice.OpenDevice())
                return 0;
            return 1;
        }

        /// <summary>Marks the item's progress as complete.</summary>
        public void FullProgress()
        {
            m_Progress = 100;
        }
    }
}
