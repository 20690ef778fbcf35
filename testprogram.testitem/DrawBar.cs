using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using cttrktch;
using testprogram.testitem;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// Checks one clockwise lap of the frame for every finger stroke, starting from corner
        /// Stage (0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left). Returns the lowest
        /// corner index that every stroke reached (4 means a full lap back to top-left), -1 if a
        /// stroke is missing, starts outside its corner, or never left its starting corner, or the
        /// first stage at which any stroke strayed off the frame band if that is lower.
        /// </summary>
        public unsafe int check_clockwise_one_stage(coordinate_head* Line_Head, int Stage)
        {
            int CornerX, CornerY, In_Out;
            int stage;
            int rtn;

            int mXad = 0;
            int mYad = 0;
            int Out_Stage = -1;
            // 10 is above any reachable stage, so it stays 10 unless some point leaves the frame
            // band.
            int CloseLine_OutPutFail = 10;
            stage = 0;
            rtn = 0;
            In_Out = 0;
            int i2;

            // The factor 3.779527559055 is 96/25.4, pixels per millimetre at 96 DPI, so the
            // millimetre widths become pixels at the panel's resolution and are then scaled to the
            // touch window. For example, a 10 mm path on a 1920 px screen with a 960 px window
            // gives 10 * 3.78 * 0.5 = 18 px.
            mXad = (int)(((double)m_PathWidth) * 3.779527559055 * ((double)touchWindowWidth / (double)m_MaxResolutionWidth));
            mYad = (int)(((double)m_PathWidth) * 3.779527559055 * ((double)touchWindowHeight / (double)m_MaxResolutionHeight));
            // CornerX/CornerY is the frame margin measured from the window edge, and mXad/mYad is
            // the band width inside it. A corner box is therefore [Corner, Corner + ad] measured
            // in from each edge.
            CornerX = (int)(((double)m_FrameWidth) * 3.779527559055 * ((double)touchWindowWidth / (double)m_MaxResolutionWidth));
            CornerY = (int)(((double)m_FrameWidth) * 3.779527559055 * ((double)touchWindowHeight / (double)m_MaxResolutionHeight));

            switch (Stage)
            {
                case 0:
                    In_Out = 10;
                    stage = 0;
                    // Every finger's stroke must pass, and In_Out keeps the worst (lowest) stage
                    // reached by any finger.
                    for (i2 = 0; i2 < m_NbOfFingerTest; i2++)
                    {
                        coordinate* pPt;
                        // Each finger walks the corners from the start stage again.
                        stage = Stage;
                        // Reads the field line_head, not the Line_Head parameter, so the argument
                        // has no effect on which strokes are checked.
                        pPt = *(line_head + i2);
                        if (pPt == null)
                        {
                            rtn = -1;
                            return rtn;
                        }
                        else
                        {
                            int stX;
                            int stY;
                            stX = pPt->X;
                            stY = pPt->Y;
                            // The stroke must begin inside the top-left corner box, or the whole
                            // check fails right away.
                            if ((stX < CornerX) || (stX > CornerX + mXad) || (stY < CornerY) || (stY > mYad + CornerY))
                            {
                                rtn = -1;
                                return rtn;
                            }
                            // The final node is never examined because the loop stops when next is
                            // null. A stroke of one point only gets its start check.
                            while (pPt->next != null)
                            {
                                // A point counts as off-path only if it lies outside both vertical
                                // side bands (or beyond the top/bottom edges) and also outside
                                // both horizontal bands (or beyond the left/right edges). That is,
                                // it is in the interior or outside the frame.
                                if (((pPt->X > CornerX + mXad) || (pPt->X < CornerX)) && ((pPt->X < (touchWindowWidth - (CornerX + mXad)) || pPt->X > touchWindowWidth - CornerX)) || ((pPt->Y > touchWindowHeight - CornerY) || (pPt->Y < CornerY)))
                                {
                                    if (((pPt->Y > CornerY + mYad) || (pPt->Y < CornerY)) && ((pPt->Y < (touchWindowHeight - (CornerY + mYad))) || pPt->Y > touchWindowHeight - CornerY) || ((pPt->X > touchWindowWidth - CornerX) || (pPt->X < CornerX)))
                                    {
                                        // Records the stage in progress when the stroke first
                                        // strayed, keeping the earliest such stage across all
                                        // fingers.
                                        Out_Stage = stage;
                                        if (Out_Stage < CloseLine_OutPutFail)
                                            CloseLine_OutPutFail = Out_Stage;
                                    }
                                }
                                // These stage checks run in sequence on the same point, so a point
                                // in an overlapping box can advance more than one stage at once.
                                // This can only happen when the corner boxes overlap on a small
                                // window.
                                if (stage == 0)
                                {
                                    if (((pPt->X >= touchWindowWidth - (CornerX + mXad)) && (pPt->X <= (touchWindowWidth - CornerX))) && ((pPt->Y >= CornerY) && (pPt->Y <= (mYad + CornerY))))
                                    {
                                        stage = 1;

                                    }
                                }
                                if (stage == 1)
                                {
                                    if (((pPt->X >= touchWindowWidth - (CornerX + mXad)) && (pPt->X <= (touchWindowWidth - CornerX))) && ((pPt->Y >= (touchWindowHeight - (mYad + CornerY))) && (pPt->Y <= (touchWindowHeight - CornerY))))
                                    {
                                        stage = 2;

                                    }
                                }
                                if (stage == 2)
                                {
                                    if (((pPt->X >= CornerX) && (pPt->X <= (CornerX + mXad))) && ((pPt->Y >= (touchWindowHeight - (mYad + CornerY))) && (pPt->Y <= (touchWindowHeight - CornerY))))
                                    {
                                        stage = 3;
                                    }
                                }
                                if (stage == 3)
                                {
                                    if (((pPt->X >= CornerX) && (pPt->X <= (CornerX + mXad))) && ((pPt->Y >= CornerY) && (pPt->Y <= (mYad + CornerY))))
                                    {
                                        stage = 4;

                                    }
                                }
                                pPt = pPt->next;
                            }
                            // Finished strokes reduce In_Out to the smallest stage reached, so one
                            // slow finger lowers the result for all of them.
                            if (stage <= In_Out)
                                In_Out = stage;
                        }
                    }
                    // A result equal to the starting stage means no corner was reached, so it is
                    // reported as -1.
                    if (In_Out == 0)
                        In_Out = -1;
                    break;
                case 1:
                    In_Out = 10;
                    stage = 1;
                    for (i2 = 0; i2 < m_NbOfFingerTest; i2++)
                    {
                        coordinate* pPt;
                        stage = Stage;
                        pPt = *(line_head + i2);
                        if (pPt == null)
                        {
                            rtn = -1;
                            return rtn;
                        }
                        else
                        {
                            int stX;
                            int stY;
                            stX = pPt->X;
                            stY = pPt->Y;
                            // The stroke must begin in the top-right corner box.
                            if ((stX < (touchWindowWidth - (CornerX + mXad))) || (stX > (touchWindowWidth - CornerX)) || (stY < (CornerY)) || (stY > (mYad + CornerY)))
                            {
                                rtn = -1;
                                return rtn;
                            }
                            while (pPt->next != null)
                            {
                                if ((((pPt->X > CornerX + mXad) || (pPt->X < CornerX)) && ((pPt->X < (touchWindowWidth - (CornerX + mXad)) || pPt->X > touchWindowWidth - CornerX))) || ((pPt->Y > touchWindowHeight - CornerY) || (pPt->Y < CornerY)))
                                {
                                    if (((pPt->Y > CornerY + mYad) || (pPt->Y < CornerY)) && ((pPt->Y < (touchWindowHeight - (CornerY + mYad))) || pPt->Y > touchWindowHeight - CornerY) || (((pPt->X > touchWindowWidth - CornerX) || (pPt->X < CornerX))))
                                    {
                                        Out_Stage = stage;
                                        if (Out_Stage < CloseLine_OutPutFail)
                                            CloseLine_OutPutFail = Out_Stage;
                                    }
                                }
                                if (stage == 1)
                                {
                                    if (((pPt->X >= touchWindowWidth - (CornerX + mXad)) && (pPt->X <= touchWindowWidth - CornerX)) && ((pPt->Y >= (touchWindowHeight - (mYad + CornerY))) && (pPt->Y <= (touchWindowHeight - CornerY))))
                                    {
                                        stage = 2;

                                    }
                                }
                                if (stage == 2)
                                {
                                    if (((pPt->X >= CornerX) && (pPt->X <= (CornerX + mXad))) && ((pPt->Y >= (touchWindowHeight - (mYad + CornerY))) && (pPt->Y <= (touchWindowHeight - CornerY))))
                                    {
                                        stage = 3;
                                    }
                                }
                                if (stage == 3)
                                {
                                    if (((pPt->X >= CornerX) && (pPt->X <= (CornerX + mXad))) && ((pPt->Y >= CornerY) && (pPt->Y <= (mYad + CornerY))))
                                    {
                                        stage = 4;

                                    }
                                }
                                pPt = pPt->next;
                            }
                            if (stage <= In_Out)
                                In_Out = stage;
                        }
                    }
                    // Stage 1 start: no progress is reported as -1.
                    if (In_Out == 1)
                        In_Out = -1;
                    break;
                case 2:
                    In_Out = 10;
                    stage = 2;
                    for (i2 = 0; i2 < m_NbOfFingerTest; i2++)
                    {
                        coordinate* pPt;
                        stage = Stage;
                        pPt = *(line_head + i2);
                        if (pPt == null)
                        {
                            rtn = -1;
                            return rtn;
                        }
                        else
                        {
                            int stX;
                            int stY;
                            stX = pPt->X;
                            stY = pPt->Y;
                            // The stroke must begin in the bottom-right corner box.
                            if ((stX < (touchWindowWidth - (CornerX + mXad))) || (stX > touchWindowWidth - CornerX) || (stY < (touchWindowHeight - (CornerY + mYad))) || (stY > (touchWindowHeight - CornerY)))
                            {
                                rtn = -1;
                                return rtn;
                            }
                            while (pPt->next != null)
                            {
                                if ((((pPt->X > CornerX + mXad) || (pPt->X < CornerX)) && ((pPt->X < (touchWindowWidth - (CornerX + mXad)) || pPt->X > touchWindowWidth - CornerX))) || ((pPt->Y > touchWindowHeight - CornerY) || (pPt->Y < CornerY)))
                                {
                                    if (((pPt->Y > CornerY + mYad) || (pPt->Y < CornerY)) && ((pPt->Y < (touchWindowHeight - (CornerY + mYad))) || pPt->Y > touchWindowHeight - CornerY) || (((pPt->X > touchWindowWidth - CornerX) || (pPt->X < CornerX))))
                                    {
                                        Out_Stage = stage;
                                        if (Out_Stage < CloseLine_OutPutFail)
                                            CloseLine_OutPutFail = Out_Stage;
                                    }
                                }
                                if (stage == 2)
                                {
                                    if (((pPt->X >= CornerX) && (pPt->X <= (CornerX + mXad))) && ((pPt->Y >= (touchWindowHeight - (mYad + CornerY))) && (pPt->Y <= (touchWindowHeight - CornerY))))
                                    {
                                        stage = 3;
                                    }
                                }
                                if (stage == 3)
                                {
                                    if (((pPt->X >= CornerX) && (pPt->X <= (CornerX + mXad))) && ((pPt->Y >= CornerY) && (pPt->Y <= (mYad + CornerY))))
                                    {
                                        stage = 4;
                                    }
                                }
                                pPt = pPt->next;
                            }
                            if (stage <= In_Out)
                                In_Out = stage;
                        }
                    }
                    if (In_Out == 2)
                        In_Out = -1;
                    break;
                case 3:
                    In_Out = 10;
                    stage = 3;
                    for (i2 = 0; i2 < m_NbOfFingerTest; i2++)
                    {
                        coordinate* pPt;
                        stage = Stage;
                        pPt = *(line_head + i2);
                        if (pPt == null)
                        {
                            rtn = -1;
                            return rtn;
                        }
                        else
                        {
                            int stX;
                            int stY;
                            stX = pPt->X;
                            stY = pPt->Y;
                            // The stroke must begin in the bottom-left corner box. The only
                            // remaining target is top-left, which gives stage 4.
                            if ((stX < CornerX) || (stX > (CornerX + mXad)) || (stY < (touchWindowHeight - (CornerY + mYad))) || (stY > (touchWindowHeight - CornerY)))
                            {
                                rtn = -1;
                                return rtn;
                            }
                            while (pPt->next != null)
                            {
                                if ((((pPt->X > CornerX + mXad) || (pPt->X < CornerX)) && ((pPt->X < (touchWindowWidth - (CornerX + mXad)) || pPt->X > touchWindowWidth - CornerX))) || ((pPt->Y > touchWindowHeight - CornerY) || (pPt->Y < CornerY)))
                                {
                                    if (((pPt->Y > CornerY + mYad) || (pPt->Y < CornerY)) && ((pPt->Y < (touchWindowHeight - (CornerY + mYad))) || pPt->Y > touchWindowHeight - CornerY) || (((pPt->X > touchWindowWidth - CornerX) || (pPt->X < CornerX))))
                                    {
                                        Out_Stage = stage;
                                        if (Out_Stage < CloseLine_OutPutFail)
                                            CloseLine_OutPutFail = Out_Stage;
                                    }
                                }
                                if (stage == 3)
                                {
                                    if (((pPt->X >= CornerX) && (pPt->X <= (CornerX + mXad))) && ((pPt->Y >= CornerY) && (pPt->Y <= (mYad + CornerY))))
                                    {
                                        stage = 4;
                                    }
                                }
                                pPt = pPt->next;
                            }
                            if (stage <= In_Out)
                                In_Out = stage;
                        }
                    }
                    if (In_Out == 3)
                        In_Out = -1;
                    break;
            }
            // An off-path stage lower than the reached corner overrides it, so straying at stage 1
            // caps the result at 1 even after a full lap.
            if (CloseLine_OutPutFail < In_Out)
                In_Out = CloseLine_OutPutFail;
            rtn = In_Out;
            return rtn;
        }

        /// <summary>
        /// Free-draw test. Config string "type;free;thickness" is split on ';'. A missing or
        /// unparsable field falls back to 0, 0 and 1. A free value above 0 lets the operator retry
        /// via Cancel.
        /// </summary>
        public void FreeDrawTest()
        {
            string[] value = null;
            bool closetest;
            int free;
            System.Diagnostics.Stopwatch sw = null;

            m_MaxTouches = 0;
            DrawingBuffer = new System.Drawing.Bitmap(ScreenWidth, ScreenHeight);
            trackedTouchesGfxCopy = System.Drawing.Graphics.FromImage(DrawingBuffer);

            m_ErrorCode = 0;
            m_ErrorMsg = "";
            #region "    cases : CheckModel and Open Device                    "
            // Stops before any touch containers are created, so the cleanup at the end is not
            // reached on this path.
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";

                FullProgress();


                return;
            }
            #endregion

            // Starts as fail (999), and only an operator Yes sets 100.
            m_Result = 999;
            m_Touches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);
            m_prevTouches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);

            //Read Config
            PaintThickness = 1;
            value = StrValue.Split(';');
            if (value.Length > 0)
            {
                if (!int.TryParse(value[0], out m_DrawType))
                    m_DrawType = 0;
            }
            else
            {
                m_DrawType = 0;
            }
            if (value.Length > 1)
            {
                if (!int.TryParse(value[1], out free))
                    free = 0;
            }
            else
            {
                free = 0;
            }
            m_FreeTest = false;
            if (free > 0)
                m_FreeTest = true;
            if (value.Length > 2)
            {
                if (!int.TryParse(value[2], out PaintThickness))
                    PaintThickness = 1;
            }
            else
            {
                PaintThickness = 1;
            }
            System.Windows.Forms.Application.DoEvents();
            closetest = true;
            m_SelsatiaDevice.ResetHidTouchTouchPacketList();
            sw = new System.Diagnostics.Stopwatch();
            sw.Reset(); sw.Start();
            while (closetest)
            {
                open_touches(m_FreeTest);

                System.Windows.Forms.DialogResult result;
                uint timeOut;
                timeOut = Module1.GetTickCount();

                m_FingerCount = 0;
                // With m_FreeTest set, the time limit never ends the loop. Only Esc (while the
                // full-screen form is not minimized) exits it. Otherwise it runs for m_HighLimit
                // seconds.
                while (Module1.GetTickCount() - timeOut < m_HighLimit * 1000 || m_FreeTest == true)
                {
                    if (m_SelsatiaDevice.m_FullScreen.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                    {
                        if (m_SelsatiaDevice.m_FullScreen.m_PressEsc == true)
                            break;
                        update_touches_tab(m_BarTouches);
                    }

                    // Keeps the UI pumping so touches, painting and the Esc key are processed
                    // inside this busy loop.
                    System.Windows.Forms.Application.DoEvents();
                }

                close_touches();


                if (m_FreeTest == true)
                {
                    result = System.Windows.Forms.MessageBox.Show(m_myForm, "Do you consider this test as PASS? (Yes=PASS / No=FAIL / Cancel=Retry)", "SelsaTia GUI - Message",
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        m_Result = 100;
                        closetest = false;
                    }
                    else if (result == System.Windows.Forms.DialogResult.No)
                    {
                        m_Result = 999;
                        m_ErrorCode = 1704;
                        m_ErrorMsg = "Free Test Is Error";
                        closetest = false;
                    }
                    else
                    {
                        // Cancel keeps closetest true, so touches are reopened and the drawing is
                        // repeated.
                        m_Result = 999;
                        closetest = true;
                    }
                }
                else
                {
                    // Assigning m_LowLimit and then comparing it to itself always takes the first
                    // branch whenever m_LowLimit is a whole number.
                    m_FingerCount = (int)m_LowLimit;
                    if (m_FingerCount == m_LowLimit)
                    {
                        result = System.Windows.Forms.MessageBox.Show(m_myForm, "Do you consider this test as PASS? (Yes=PASS / No=FAIL)", "SelsaTia GUI - Message",
                            System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                        if (result == System.Windows.Forms.DialogResult.Yes)
                        {
                            m_Result = 100;
                        }
                        else
                        {
                            m_Console = m_Console + "Draw Line Is Error" + Environment.NewLine;
                            m_Result = 999;
                            m_ErrorCode = 1702;
                            m_ErrorMsg = "Draw Line Is Error";
                        }
                    }
                    else
                    {
                        m_Console = m_Console + "Test Fingers Is Error" + Environment.NewLine;
                        m_Result = 999;
                        m_ErrorCode = 1703;
                        m_ErrorMsg = "Test Fingers Is Error";
                    }
                    closetest = false;

                }
            }
            // The pass/fail outcome is moved into m_TestState, and m_Result is then reset to 0.
            if (m_Result == 100)
                m_TestState = t_TState.T_PASS;
            else
                m_TestState = t_TState.T_FAIL;
            m_Result = 0;

            if (m_Touches != null)
                m_Touches.Dispose();
            if (m_prevTouches != null)
                m_prevTouches.Dispose();
        }


        /// <summary>
        /// Multi-finger test. Config string "time;continuous count;countdown flag" has defaults 60,
        /// 0 and 0. free is fixed at 1, so the loop is ended only by Esc, retry, next or cancel,
        /// and never by the time limit.
        /// </summary>
        public void TenFingersTest()
        {
            string[] value = null;

            // All cross/retry/next flags are cleared here because ten_touches_check reads and sets
            // them during the run.
            m_CrossPassOrFail = false;
            m_CrossPass = false;
            m_CrossFail = false;
            m_pointcount = 0;

            m_DrawTestStage = 0;
            m_DrawTestLineCnt = 0;
            m_MaxTouches = 0;
            m_CheckLineInArea = true;
            m_tempCountDownTime = -1;


            m_IniTime = Module1.cun(0);
            m_TenFingerCountinuousCount = 0;

            m_flagOutOfPath = false;
            m_flagRetry = false;
            m_flagNext = false;
            m_flagDrawCancel = false;

            m_OutOfPathFlag = false;

            m_AnyFingerRemoveFlag = false;
            m_TouchStillComing = 0;

            m_DoNotUseAlertWindow = 1;



            DrawingBuffer = new System.Drawing.Bitmap(ScreenWidth, ScreenHeight);
            trackedTouchesGfxCopy = System.Drawing.Graphics.FromImage(DrawingBuffer);

            m_ErrorCode = 0;
            m_ErrorMsg = "";
            #region "    cases : CheckModel and Open Device                    "
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";

                FullProgress();

                return;
            }
            #endregion

            m_Result = 999;
            m_Touches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);
            m_prevTouches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);

            int free = 1;
            uint timeOut;

            m_DrawType = 1;
            PaintThickness = 1;

            //Read Config
            value = StrValue.Split(';');
            if (value.Length > 0)
            {
                if (!int.TryParse(value[0], out m_TestTime))
                    m_TestTime = 60;
            }
            else
            {
                m_TestTime = 60;
            }
            if (value.Length > 1)
            {
                if (!int.TryParse(value[1], out m_CountinuousCount))
                    m_CountinuousCount = 0;
            }
            else
            {
                m_CountinuousCount = 0;
            }
            if (value.Length > 2)
            {
                if (!int.TryParse(value[2], out m_CountdownAndShowFail))
                    m_CountdownAndShowFail = 0;
            }
            else
            {
                m_CountdownAndShowFail = 0;
            }
            m_FreeTest = false;
            if (free > 0)
                m_FreeTest = true;
            System.Windows.Forms.Application.DoEvents();
            bool closetest;
            closetest = true;
            m_SelsatiaDevice.ResetHidTouchTouchPacketList();
            while (closetest)
            {
                open_touches(m_FreeTest);
                timeOut = Module1.GetTickCount();

                m_FingerCount = 0;
                closetest = false;
                while (Module1.GetTickCount() - timeOut < m_HighLimit * 1000 || m_FreeTest == true)
                {
                    if (m_SelsatiaDevice.m_FullScreen.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                    {
                        if (m_SelsatiaDevice.m_FullScreen.m_PressEsc == true)
                            break;
                        ten_touches_check(m_BarTouches);

                        // On retry, results and errors are cleared, and the previous-touch buffer
                        // and packet list are rebuilt, so the next pass starts without old
                        // contacts. Then the outer loop reopens touches.
                        if (m_flagRetry == true)
                        {
                            Module1.ConsoleShow("DrawBar::Execute()");
                            m_CrossPassOrFail = false;
                            m_CrossPass = false;
                            m_CrossFail = false;
                            m_flagRetry = false;
                            m_flagNext = false;
                            m_ErrorCode = 0;
                            m_ErrorMsg = "";
                            // The old container is disposed before it is replaced, so no handle is
                            // left open.
                            if (m_prevTouches != null)
                                m_prevTouches.Dispose();
                            m_prevTouches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);
                            closetest = true;
                            m_SelsatiaDevice.ResetHidTouchTouchPacketList();
                            break;
                        }
                        else if (m_flagNext == true || m_flagDrawCancel == true)
                        {
                            closetest = false;
                            break;
                        }
                    }
                    System.Windows.Forms.Application.DoEvents();
                }

                close_touches();
            }
            // A pass needs m_CrossPass set and m_CrossFail clear. Neither set, as after Esc with
            // no verdict, counts as fail.
            if (m_CrossFail == true)
            {
                m_CrossPassOrFail = false;
            }
            else if (m_CrossFail == false && m_CrossPass == false)
            {
                m_CrossPassOrFail = false;
            }
            else
            {
                m_CrossPassOrFail = true;
            }
            if (m_CrossPassOrFail == true)
            {
                m_Result = 100;
            }
            else
            {
                m_Result = 999;
            }

            if (m_Result == 100)
                m_TestState = t_TState.T_PASS;
            else
                m_TestState = t_TState.T_FAIL;
            m_Result = 0;

            if (m_Touches != null)
                m_Touches.Dispose();
            if (m_prevTouches != null)
                m_prevTouches.Dispose();

        }

        /// <summary>
        /// Checks where one stroke starts and ends. SubType 1 sizes boxes from physical
        /// width/height, and SubType 2 uses millimetre-to-pixel scaling. h1/h2 is the frame margin
        /// and CornerX/CornerY the box size, so a box spans [h, h + Corner] from an edge. Returns
        /// false for a missing stroke or any unhandled SubType/TestType/Stage combination.
        /// </summary>
        public unsafe bool CheckFirstPointLastPoint(int SubType, int TestType, int LineIndex, int Stage)
        {
            int CornerX = 0, CornerY = 0;
            bool rtn = false;
            int h1 = 0, h2 = 0;

            if(SubType == 1)
            {
                // Requires m_physicalWidth and m_physicalHeight to point at non-zero values. A
                // zero gives an infinite double that is then cast to int.
                CornerX = (int)(((double)m_PathWidth) * ((double)touchWindowWidth / (double)(*m_physicalWidth)));
                CornerY = (int)(((double)m_PathWidth) * ((double)touchWindowHeight / (double)(*m_physicalHeight)));
                h1 = (int)(((double)m_FrameWidth) * ((double)touchWindowWidth / (double)(*m_physicalWidth)));
                h2 = (int)(((double)m_FrameWidth) * ((double)touchWindowHeight / (double)(*m_physicalHeight)));
            }
            else if(SubType == 2)
            {
                // Uses the same 96/25.4 pixels-per-mm scaling as check_clockwise_one_stage.
                CornerX = (int)(((double)m_PathWidth) * 3.779527559055 * ((double)touchWindowWidth / (double)m_MaxResolutionWidth));
                CornerY = (int)(((double)m_PathWidth) * 3.779527559055 * ((double)touchWindowHeight / (double)m_MaxResolutionHeight));
                h1 = (int)(((double)m_FrameWidth) * 3.779527559055 * ((double)touchWindowWidth / (double)m_MaxResolutionWidth));
                h2 = (int)(((double)m_FrameWidth) * 3.779527559055 * ((double)touchWindowHeight / (double)m_MaxResolutionHeight));
            }
            

            if (SubType == 1)
            {
                coordinate* p1;
                int firstX, firstY, lastX, lastY;
                bool ptneqTrace, pt1Trace, ptLTrace, pt2Trace, pt = false;

                p1 = *(line_head + LineIndex);
                if (p1 == null)
                {
                    rtn = false;
                    return rtn;
                }
                else
                {
                    firstX = p1->X;
                    firstY = p1->Y;
                    while (p1->next != null)
                    {
                        p1 = p1->next;
                    }
                    lastX = p1->X;
                    lastY = p1->Y;
                    if (TestType == 0)
                    {

                        switch (Stage)
                        {
                            // Stage 0: top-left to top-right. Stage 1: top-right to bottom-right.
                            // Stage 2: top-left to bottom-left. Stage 3: bottom-left to
                            // bottom-right.
                            case 0:
                                if ((firstX >= h1 && firstX <= h1 + CornerX && firstY >= h2 && firstY <= h2 + CornerY)
                                    && (lastX >= touchWindowWidth - (h1 + CornerX) && lastX <= touchWindowWidth - h1 && lastY >= h2 && lastY <= h2 + CornerY))
                                {
                                    rtn = true;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = false;
                                    return rtn;
                                }
                            case 1:
                                if ((firstX >= touchWindowWidth - (h1 + CornerX) && firstX <= touchWindowWidth - h1 && firstY >= h2 && firstY <= h2 + CornerY)
                                    && (lastX >= touchWindowWidth - (h1 + CornerX) && lastX <= touchWindowWidth - h1 && lastY >= touchWindowHeight - (h2 + CornerY) && lastY <= touchWindowHeight - h2))
                                {
                                    rtn = true;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = false;
                                    return rtn;
                                }
                            case 2:
                                if ((firstX >= h1 && firstX <= h1 + CornerX && firstY >= h2 && firstY <= h2 + CornerY)
                                    && (lastX >= h1 && lastX <= h1 + CornerX && lastY >= touchWindowHeight - (h2 + CornerY) && lastY <= touchWindowHeight - h2))
                                {
                                    rtn = true;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = false;
                                    return rtn;
                                }
                            case 3:
                                if (firstX >= h1 && firstX <= h1 + CornerX && firstY >= touchWindowHeight - (h2 + CornerY) && firstY <= touchWindowHeight - h2
                                    && (lastX >= touchWindowWidth - (h1 + CornerX) && lastX <= touchWindowWidth - h1 && lastY >= touchWindowHeight - (h2 + CornerY) && lastY <= touchWindowHeight - h2))
                                {
                                    rtn = true;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = false;
                                    return rtn;
                                }
                        }

                    }
                    else if (TestType == 2)
                    {
                        // TestType 2 requires a full clockwise lap. The stroke starts top-left,
                        // then touches top-right, bottom-right and bottom-left in order, and ends
                        // back at top-left.
                        ptneqTrace = false;
                        ptLTrace = false;
                        pt1Trace = false;
                        pt2Trace = false;
                        pt = false;
                        // Rewinds to the stroke head, because the earlier walk to find the last
                        // point left p1 at the tail.
                        p1 = *(line_head + LineIndex);
                        if (firstX >= h1 && firstX <= h1 + CornerX && firstY >= h2 && firstY <= h2 + CornerY)
                        {
                            ptneqTrace = true;
                        }

                        while (p1 != null)
                        {
                            // Each flag can only be set once its predecessor is set, which
                            // enforces the corner order. The inner false checks can never fire.
                            if (pt1Trace == false && ptneqTrace == true && p1->X >= touchWindowWidth - (h1 + CornerX) && p1->X <= touchWindowWidth - h1
                            && p1->Y >= h2 && p1->Y <= h2 + CornerY)
                            {
                                if (ptneqTrace == false)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    pt1Trace = true;
                                }
                            }

                            if (ptLTrace == false && pt1Trace == true && p1->X >= touchWindowWidth - (h1 + CornerX) && p1->X <= touchWindowWidth - h1
                                && p1->Y >= touchWindowHeight - (h2 + CornerY) && p1->Y <= touchWindowHeight - h2)
                            {
                                if (pt1Trace == false)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    ptLTrace = true;
                                }
                            }

                            if (pt2Trace == false && ptLTrace == true && p1->X >= h1 && p1->X <= h1 + CornerX
                                && p1->Y >= touchWindowHeight - (h2 + CornerY) && p1->Y <= touchWindowHeight - h2)
                            {
                                if (ptLTrace == false)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    pt2Trace = true;
                                    // The walk stops at bottom-left. Only the recorded last point
                                    // is then tested against top-left.
                                    break;
                                }
                            }
                            p1 = p1->next;
                        }

                        if (lastX >= h1 && lastX <= h1 + CornerX && lastY >= h2 && lastY <= h2 + CornerY)
                        {
                            if (pt2Trace == false)
                            {
                                rtn = false;
                                return rtn;
                            }
                            else
                            {
                                pt = true;
                            }
                        }

                        if (ptneqTrace == true && pt1Trace == true && ptLTrace == true && pt2Trace == true && pt == true)
                        {
                            rtn = true;
                            return rtn;

                        }
                        else
                        {
                            rtn = false;
                            return rtn;

                        }

                    }
                }
            }
            else if(SubType == 2)
            {
                coordinate* p1;
                int firstX, firstY, lastX, lastY;

                p1 = (*(line_head + LineIndex));
                if (p1 == null)
                {
                    rtn = false;
                    return rtn;
                }

                else
                {
                    firstX = p1->X;
                    firstY = p1->Y;
                    while (p1->next != null)
                    {
                        p1 = p1->next;
                    }
                    lastX = p1->X;
                    lastY = p1->Y;
                    // Stages 4 and 5 are the diagonals: top-left to bottom-right, and top-right to
                    // bottom-left.
                    if (TestType == 0 || TestType == 1)
                    {
                        switch (Stage)
                        {
                            case 0:
                                if (firstX > h1 + CornerX || firstX < h1 || firstY > h2 + CornerY || firstY < h2
                                    || lastX < touchWindowWidth - (h1 + CornerX) || lastX > touchWindowWidth - h1
                                    || lastY > h2 + CornerY || lastY < h2)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = true;
                                    return rtn;
                                }
                            case 1:
                                if (firstX < touchWindowWidth - (h1 + CornerX) || firstX > touchWindowWidth - h1 || firstY < h2 || firstY > h2 + CornerY
                                    || lastX < touchWindowWidth - (h1 + CornerX) || lastX > touchWindowWidth - h1 || lastY < touchWindowHeight - (h2 + CornerY) || lastY > touchWindowHeight - h2)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = true;
                                    return rtn;
                                }
                            case 2:
                                if (firstX > h1 + CornerX || firstX < h1 || firstY > h2 + CornerY || firstY < h2
                                    || lastX > h1 + CornerX || lastX < h1 || lastY < touchWindowHeight - (h2 + CornerY) || lastY > touchWindowHeight - h2)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = true;
                                    return rtn;
                                }
                            case 3:
                                if (firstX > h1 + CornerX || firstX < h1 || firstY < touchWindowHeight - (h2 + CornerY) || firstY > touchWindowHeight - h2
                                    || lastX < touchWindowWidth - (h1 + CornerX) || lastX > touchWindowWidth - h1 || lastY < touchWindowHeight - (h2 + CornerY) || lastY > touchWindowHeight - h2)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = true;
                                    return rtn;
                                }
                            case 4:
                                if (firstX > h1 + CornerX || firstX < h1 || firstY > h2 + CornerY || firstY < h2
                                    || lastX < touchWindowWidth - (h1 + CornerX) || lastX > touchWindowWidth - h1 || lastY < touchWindowHeight - (h2 + CornerY) || lastY > touchWindowHeight - h2)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = true;
                                    return rtn;
                                }
                            case 5:
                                if (firstX < touchWindowWidth - (h1 + CornerX) || firstX > touchWindowWidth - h1 ||
                                    firstY > h2 + CornerY || firstY < h2 || lastX > h1 + CornerX || lastX < h1 ||
                                    lastY < touchWindowHeight - (h2 + CornerY) || lastY > touchWindowHeight - h2)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = true;
                                    return rtn;
                                }
                        }
                    }
                    else if (TestType == 2)
                    {
                        switch (Stage)
                        {
                            case 0:
                                // TestType 2 uses boxes of size h measured from the raw window
                                // edges, with CornerX/CornerY unused. Stage 0 runs from top-left
                                // to bottom-right, and stage 1 from top-right to bottom-left.
                                if (firstX > h1 || firstX < 0 || firstY > h2 || firstY < 0 || lastX < (touchWindowWidth - h1) || lastX > touchWindowWidth || lastY > touchWindowHeight || lastY < (touchWindowHeight - h2))
                                {
                                    rtn = false;
                                    return rtn;

                                }
                                else
                                {
                                    rtn = true;
                                    return rtn;

                                }
                            case 1:
                                if (firstX < (touchWindowWidth - h1) || firstX > touchWindowWidth || firstY < 0 || firstY > h2 || lastX < 0 || lastX > h1 || lastY < (touchWindowHeight - h2) || lastY > touchWindowHeight)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    rtn = true;
                                    return rtn;
                                }
                        }


                    }
                }
            }

            return rtn;
        }
    }
}
