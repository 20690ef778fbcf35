/*
 * Judges touch-panel drawing tests from recorded strokes and runs two interactive test sessions.
 * check_clockwise_one_stage and CheckFirstPointLastPoint read the stroke lists in line_head. Each
 * stroke is a linked list of coordinate points, and both methods test it against corner boxes
 * whose size and margin are scaled from m_PathWidth and m_FrameWidth into window pixels.
 * FreeDrawTest and TenFingersTest check the device with CheckModel, allocate the touch containers
 * and read settings from the ';'-separated StrValue. They then pump touch updates between
 * open_touches and close_touches until a timeout, Esc or a flag ends the round. Each session turns
 * m_Result into m_TestState and then disposes the containers it created.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using cttrktch;

namespace testprogram.testitem
{
    public partial class DrawBar : TestItem
    {
        /// <summary>
        /// Traces every one of the m_NbOfFingerTest strokes in line_head clockwise, starting from
        /// the corner named by Stage: 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left. A
        /// stroke's stage grows by one at each next corner box reached, up to 4 on its return to
        /// top-left. The method returns the lowest stage any finger reached. It returns -1 when a
        /// stroke is missing, when a stroke starts outside the Stage corner, or when no progress
        /// was made past Stage. Any out-of-path point caps the result at the stage that finger was
        /// in at that point.
        /// </summary>
        public unsafe int check_clockwise_one_stage(coordinate_head* Line_Head, int Stage)
        {
            int FrameX, FrameY, Reached_Stage;
            int stage;
            int rtn;

            int PathX = 0;
            int PathY = 0;
            int Out_Stage = -1;
            // Keeps the lowest stage at which any finger left the path. 10 is above every
            // reachable stage, so this value lowers the result only if some point actually went
            // out.
            int CloseLine_OutPutFail = 10;
            stage = 0;
            rtn = 0;
            Reached_Stage = 0;
            int i;

            // m_PathWidth is converted to pixels at 96 per mm, scaled by the window size over the
            // maximum resolution, and truncated. Example: m_PathWidth 10, window width 1920 and
            // m_MaxResolutionWidth 1920 give PathX = (int)37.795 = 37.
            PathX = (int)(m_PathWidth * 3.779527559055 * ((double)touchWindowWidth / m_MaxResolutionWidth));
            PathY = (int)(m_PathWidth * 3.779527559055 * ((double)touchWindowHeight / m_MaxResolutionHeight));
            // FrameX/FrameY is the frame margin measured from the window edge, and PathX/PathY is
            // the band width inside it. A corner box is therefore [Frame, Frame + Path] measured
            // in from each edge.
            FrameX = (int)(m_FrameWidth * 3.779527559055 * ((double)touchWindowWidth / m_MaxResolutionWidth));
            // With m_FrameWidth 5 at the same scale, FrameX is 18. The left boxes then span x
            // 18..55 and, in a 1920-wide window, the right boxes span x 1865..1902.
            FrameY = (int)(m_FrameWidth * 3.779527559055 * ((double)touchWindowHeight / m_MaxResolutionHeight));

            // Each case starts the strokes at a different corner and only checks the transitions
            // still ahead of it. A Stage outside 0..3 matches no case, so Reached_Stage stays 0
            // and the method returns 0.
            switch (Stage)
            {
                case 0:
                    // 10 is above any stage a stroke can reach, so the first finger that gets
                    // through replaces it. With m_NbOfFingerTest at 0 the loop is skipped and the
                    // method returns 10.
                    Reached_Stage = 10;
                    stage = 0;
                    // Every finger's stroke must pass, and Reached_Stage keeps the worst (lowest)
                    // stage reached by any finger.
                    for (i = 0; i < m_NbOfFingerTest; i++)
                    {
                        coordinate* pPt;
                        // Each finger walks the corners from the start stage again.
                        stage = Stage;
                        // line_head holds one list head per finger index. A null head means that
                        // finger drew nothing, and the whole check fails at once without looking
                        // at the remaining fingers.
                        pPt = *(line_head + i);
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
                            // The first point must lie inside the top-left box, inclusive on both
                            // bounds. Otherwise the method returns -1 immediately.
                            if ((stX < FrameX) || (stX > FrameX + PathX) || (stY < FrameY) || (stY > PathY + FrameY))
                            {
                                rtn = -1;
                                return rtn;
                            }
                            // Walks the stroke's points in list order. stage only ever moves
                            // forward, so leaving a corner again does not undo progress.
                            while (pPt->next != null)
                            {
                                // Out-of-path test in two nested parts. A point counts as out when
                                // its X lies in neither the left nor the right column band and its
                                // Y lies in neither the top nor the bottom row band. It also
                                // counts as out when it lies beyond the outer frame margin on any
                                // side. A point inside any one band passes, even far from a
                                // corner.
                                if (((pPt->X > FrameX + PathX) || (pPt->X < FrameX)) && ((pPt->X < (touchWindowWidth - (FrameX + PathX)) || pPt->X > touchWindowWidth - FrameX)) || ((pPt->Y > touchWindowHeight - FrameY) || (pPt->Y < FrameY)))
                                {
                                    if (((pPt->Y > FrameY + PathY) || (pPt->Y < FrameY)) && ((pPt->Y < (touchWindowHeight - (FrameY + PathY))) || pPt->Y > touchWindowHeight - FrameY) || ((pPt->X > touchWindowWidth - FrameX) || (pPt->X < FrameX)))
                                    {
                                        // Records the stage the finger was in before this point's
                                        // own corner checks below. For example, straying between
                                        // top-left and top-right in case 0 records 0.
                                        Out_Stage = stage;
                                        if (Out_Stage < CloseLine_OutPutFail)
                                            CloseLine_OutPutFail = Out_Stage;
                                    }
                                }
                                // The four corner ifs are sequential, not else-if. One point that
                                // falls in several corner boxes at once, which can happen when the
                                // boxes overlap in a narrow or short window, can advance the stage
                                // more than once.
                                if (stage == 0)
                                {
                                    // 0 to 1: the point is in the top-right box, with x in [W -
                                    // (FrameX + PathX), W - FrameX] and y in [FrameY, FrameY +
                                    // PathY].
                                    if (((pPt->X >= touchWindowWidth - (FrameX + PathX)) && (pPt->X <= (touchWindowWidth - FrameX))) && ((pPt->Y >= FrameY) && (pPt->Y <= (PathY + FrameY))))
                                    {
                                        stage = 1;

                                    }
                                }
                                if (stage == 1)
                                {
                                    // 1 to 2: the point is in the bottom-right box, both
                                    // coordinates measured in from the right and bottom edges.
                                    if (((pPt->X >= touchWindowWidth - (FrameX + PathX)) && (pPt->X <= (touchWindowWidth - FrameX))) && ((pPt->Y >= (touchWindowHeight - (PathY + FrameY))) && (pPt->Y <= (touchWindowHeight - FrameY))))
                                    {
                                        stage = 2;

                                    }
                                }
                                if (stage == 2)
                                {
                                    // 2 to 3: the point is in the bottom-left box.
                                    if (((pPt->X >= FrameX) && (pPt->X <= (FrameX + PathX))) && ((pPt->Y >= (touchWindowHeight - (PathY + FrameY))) && (pPt->Y <= (touchWindowHeight - FrameY))))
                                    {
                                        stage = 3;
                                    }
                                }
                                if (stage == 3)
                                {
                                    // 3 to 4: the point is back in the top-left box, closing the
                                    // loop. The start point already lies there, but it only counts
                                    // once stage 3 has been reached.
                                    if (((pPt->X >= FrameX) && (pPt->X <= (FrameX + PathX))) && ((pPt->Y >= FrameY) && (pPt->Y <= (PathY + FrameY))))
                                    {
                                        stage = 4;

                                    }
                                }
                                pPt = pPt->next;
                            }
                            // Finished strokes reduce Reached_Stage to the smallest stage reached, so
                            // one slow finger lowers the result for all of them.
                            if (stage <= Reached_Stage)
                                Reached_Stage = stage;
                        }
                    }
                    // If the slowest finger never got past its start corner, the round is a fail.
                    // Example: fingers ending at 4 and 0 give a minimum of 0, which becomes -1.
                    if (Reached_Stage == 0)
                        Reached_Stage = -1;
                    break;
                // Repeats case 0 with top-right as the start corner and only the transitions from
                // there onward, so a finished stroke still ends at 4.
                case 1:
                    Reached_Stage = 10;
                    stage = 1;
                    for (i = 0; i < m_NbOfFingerTest; i++)
                    {
                        coordinate* pPt;
                        stage = Stage;
                        pPt = *(line_head + i);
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
                            // The start point must be in the top-right box, x within [W - (FrameX
                            // + PathX), W - FrameX] and y within [FrameY, FrameY + PathY].
                            if ((stX < (touchWindowWidth - (FrameX + PathX))) || (stX > (touchWindowWidth - FrameX)) || (stY < (FrameY)) || (stY > (PathY + FrameY)))
                            {
                                rtn = -1;
                                return rtn;
                            }
                            while (pPt->next != null)
                            {
                                if ((((pPt->X > FrameX + PathX) || (pPt->X < FrameX)) && ((pPt->X < (touchWindowWidth - (FrameX + PathX)) || pPt->X > touchWindowWidth - FrameX))) || ((pPt->Y > touchWindowHeight - FrameY) || (pPt->Y < FrameY)))
                                {
                                    if (((pPt->Y > FrameY + PathY) || (pPt->Y < FrameY)) && ((pPt->Y < (touchWindowHeight - (FrameY + PathY))) || pPt->Y > touchWindowHeight - FrameY) || (((pPt->X > touchWindowWidth - FrameX) || (pPt->X < FrameX))))
                                    {
                                        Out_Stage = stage;
                                        if (Out_Stage < CloseLine_OutPutFail)
                                            CloseLine_OutPutFail = Out_Stage;
                                    }
                                }
                                if (stage == 1)
                                {
                                    if (((pPt->X >= touchWindowWidth - (FrameX + PathX)) && (pPt->X <= touchWindowWidth - FrameX)) && ((pPt->Y >= (touchWindowHeight - (PathY + FrameY))) && (pPt->Y <= (touchWindowHeight - FrameY))))
                                    {
                                        stage = 2;

                                    }
                                }
                                if (stage == 2)
                                {
                                    if (((pPt->X >= FrameX) && (pPt->X <= (FrameX + PathX))) && ((pPt->Y >= (touchWindowHeight - (PathY + FrameY))) && (pPt->Y <= (touchWindowHeight - FrameY))))
                                    {
                                        stage = 3;
                                    }
                                }
                                if (stage == 3)
                                {
                                    if (((pPt->X >= FrameX) && (pPt->X <= (FrameX + PathX))) && ((pPt->Y >= FrameY) && (pPt->Y <= (PathY + FrameY))))
                                    {
                                        stage = 4;

                                    }
                                }
                                pPt = pPt->next;
                            }
                            if (stage <= Reached_Stage)
                                Reached_Stage = stage;
                        }
                    }
                    // No progress past start stage 1 maps to -1, as in case 0.
                    if (Reached_Stage == 1)
                        Reached_Stage = -1;
                    break;
                // Starts at bottom-right, so only bottom-left and then top-left remain.
                case 2:
                    Reached_Stage = 10;
                    stage = 2;
                    for (i = 0; i < m_NbOfFingerTest; i++)
                    {
                        coordinate* pPt;
                        stage = Stage;
                        pPt = *(line_head + i);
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
                            // The start point must be in the bottom-right box.
                            if ((stX < (touchWindowWidth - (FrameX + PathX))) || (stX > touchWindowWidth - FrameX) || (stY < (touchWindowHeight - (FrameY + PathY))) || (stY > (touchWindowHeight - FrameY)))
                            {
                                rtn = -1;
                                return rtn;
                            }
                            while (pPt->next != null)
                            {
                                if ((((pPt->X > FrameX + PathX) || (pPt->X < FrameX)) && ((pPt->X < (touchWindowWidth - (FrameX + PathX)) || pPt->X > touchWindowWidth - FrameX))) || ((pPt->Y > touchWindowHeight - FrameY) || (pPt->Y < FrameY)))
                                {
                                    if (((pPt->Y > FrameY + PathY) || (pPt->Y < FrameY)) && ((pPt->Y < (touchWindowHeight - (FrameY + PathY))) || pPt->Y > touchWindowHeight - FrameY) || (((pPt->X > touchWindowWidth - FrameX) || (pPt->X < FrameX))))
                                    {
                                        Out_Stage = stage;
                                        if (Out_Stage < CloseLine_OutPutFail)
                                            CloseLine_OutPutFail = Out_Stage;
                                    }
                                }
                                if (stage == 2)
                                {
                                    if (((pPt->X >= FrameX) && (pPt->X <= (FrameX + PathX))) && ((pPt->Y >= (touchWindowHeight - (PathY + FrameY))) && (pPt->Y <= (touchWindowHeight - FrameY))))
                                    {
                                        stage = 3;
                                    }
                                }
                                if (stage == 3)
                                {
                                    if (((pPt->X >= FrameX) && (pPt->X <= (FrameX + PathX))) && ((pPt->Y >= FrameY) && (pPt->Y <= (PathY + FrameY))))
                                    {
                                        stage = 4;
                                    }
                                }
                                pPt = pPt->next;
                            }
                            if (stage <= Reached_Stage)
                                Reached_Stage = stage;
                        }
                    }
                    if (Reached_Stage == 2)
                        Reached_Stage = -1;
                    break;
                // Starts at bottom-left, so only the return to top-left remains.
                case 3:
                    Reached_Stage = 10;
                    stage = 3;
                    for (i = 0; i < m_NbOfFingerTest; i++)
                    {
                        coordinate* pPt;
                        stage = Stage;
                        pPt = *(line_head + i);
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
                            // The start point must be in the bottom-left box.
                            if ((stX < FrameX) || (stX > (FrameX + PathX)) || (stY < (touchWindowHeight - (FrameY + PathY))) || (stY > (touchWindowHeight - FrameY)))
                            {
                                rtn = -1;
                                return rtn;
                            }
                            while (pPt->next != null)
                            {
                                if ((((pPt->X > FrameX + PathX) || (pPt->X < FrameX)) && ((pPt->X < (touchWindowWidth - (FrameX + PathX)) || pPt->X > touchWindowWidth - FrameX))) || ((pPt->Y > touchWindowHeight - FrameY) || (pPt->Y < FrameY)))
                                {
                                    if (((pPt->Y > FrameY + PathY) || (pPt->Y < FrameY)) && ((pPt->Y < (touchWindowHeight - (FrameY + PathY))) || pPt->Y > touchWindowHeight - FrameY) || (((pPt->X > touchWindowWidth - FrameX) || (pPt->X < FrameX))))
                                    {
                                        Out_Stage = stage;
                                        if (Out_Stage < CloseLine_OutPutFail)
                                            CloseLine_OutPutFail = Out_Stage;
                                    }
                                }
                                if (stage == 3)
                                {
                                    if (((pPt->X >= FrameX) && (pPt->X <= (FrameX + PathX))) && ((pPt->Y >= FrameY) && (pPt->Y <= (PathY + FrameY))))
                                    {
                                        stage = 4;
                                    }
                                }
                                pPt = pPt->next;
                            }
                            if (stage <= Reached_Stage)
                                Reached_Stage = stage;
                        }
                    }
                    if (Reached_Stage == 3)
                        Reached_Stage = -1;
                    break;
            }
            // The cap runs after the -1 mapping, so a capped result can equal the start Stage.
            // Example: with Stage 0, fingers reaching 4 and 3 give 3, but if one of them strayed
            // while at stage 1 the method returns 1. A -1 is never raised by the cap, because
            // every recorded stage is at least Stage.
            if (CloseLine_OutPutFail < Reached_Stage)
                Reached_Stage = CloseLine_OutPutFail;
            rtn = Reached_Stage;
            return rtn;
        }

        /// <summary>
        /// Runs the free drawing test and lets the operator judge it in a dialog. In free mode a
        /// round lasts until Esc, and Cancel starts another round. Otherwise a round lasts
        /// m_HighLimit * 1000 ticks or until Esc, and a single Yes/No answer ends the test. The
        /// verdict goes into m_TestState, and m_ErrorCode/m_ErrorMsg hold any failure reason.
        /// </summary>
        public void FreeDrawTest()
        {
            string[] value = null;
            bool closetest;
            int free;
            System.Diagnostics.Stopwatch sw = null;

            m_MaxTouches = 0;
            // Each run draws into a fresh screen-sized bitmap through trackedTouchesGfxCopy.
            DrawingBuffer = new System.Drawing.Bitmap(ScreenWidth, ScreenHeight);
            trackedTouchesGfxCopy = System.Drawing.Graphics.FromImage(DrawingBuffer);

            m_ErrorCode = 0;
            m_ErrorMsg = "";
            #region "    cases : CheckModel and Open Device                    "
            // A positive CheckModel result is treated as a device-open failure and sets error
            // 1001. The method returns before the touch containers are created, so the Dispose
            // calls at the end do not run and m_TestState is not set here.
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";

                FullProgress();


                return;
            }
            #endregion

            // 999 stays the failing result unless a Yes answer sets 100.
            m_Result = 999;
            // Both containers are sized to the device's maximum touch count and are disposed at
            // the end of the method.
            m_Touches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);
            m_prevTouches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);

            //Read Config
            PaintThickness = 1;
            // StrValue holds up to three ';'-separated integers: draw type, free-test flag and
            // paint thickness. A missing or unparsable field falls back to 0, 0 and 1
            // respectively. Example: "1;1;3" gives draw type 1, free mode and thickness 3, while
            // "2" gives draw type 2, timed mode and thickness 1.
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
            // Any positive second field enables free mode. Zero or a negative number keeps the
            // timed mode.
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
                // Each round, including a retry after Cancel, reopens touch capture and starts a
                // new timeout.
                open_touches(m_FreeTest);

                System.Windows.Forms.DialogResult result;
                uint timeOut;
                // timeOut marks the start of the round. The elapsed value is an unsigned
                // difference, so it stays correct if the tick counter wraps between the two reads.
                timeOut = Module1.GetTickCount();

                m_FingerCount = 0;
                // In free mode this condition never turns false, so only Esc ends the round. In
                // timed mode either Esc or the m_HighLimit * 1000 tick limit ends it.
                while (Module1.GetTickCount() - timeOut < m_HighLimit * 1000 || m_FreeTest == true)
                {
                    // While the full-screen window is minimized, neither Esc nor touches are
                    // checked and the loop only keeps pumping messages.
                    if (m_SelsatiaDevice.m_FullScreen.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                    {
                        if (m_SelsatiaDevice.m_FullScreen.m_PressEsc == true)
                            break;
                        update_touches_tab(m_BarTouches);
                    }

                    // Pumping messages on every pass keeps the form responsive while the loop
                    // polls.
                    System.Windows.Forms.Application.DoEvents();
                }

                // Pairs with the open_touches call at the start of the same round.
                close_touches();


                if (m_FreeTest == true)
                {
                    // Yes passes and No fails with 1704. Cancel, which is also what closing this
                    // dialog returns, keeps closetest true, so the outer loop runs another round.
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
                        m_Result = 999;
                        closetest = true;
                    }
                }
                else
                {
                    m_FingerCount = (int)m_LowLimit;
                    if (m_FingerCount == m_LowLimit)
                    {
                        // Timed mode asks only once. Yes passes, and No fails with 1702 and
                        // appends the message to m_Console. closetest is cleared afterwards in
                        // every case, so there is no retry.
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
            // Only a final 100 passes. m_Result is then cleared to 0, leaving m_TestState to carry
            // the verdict.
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
        /// Runs the ten-finger test. It clears the state used during the round, reads the time and
        /// count settings, then calls ten_touches_check on every pass until a flag is raised or Esc
        /// is pressed. A retry flag restarts the round with cleared verdicts, and the next or
        /// cancel flag ends it. The test passes only when m_CrossPass is set and m_CrossFail is
        /// not.
        /// </summary>
        public void TenFingersTest()
        {
            string[] value = null;

            // Clearing the verdict and control flags first keeps a previous run's values from
            // deciding this run.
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
            m_TenFingerContinuousCount = 0;

            m_flagOutOfPath = false;
            m_flagRetry = false;
            m_flagNext = false;
            m_flagDrawCancel = false;

            m_OutOfPathFlag = false;

            m_AnyFingerRemoveFlag = false;
            m_TouchStillComing = 0;

            m_DoNotUseAlertWindow = 1;



            // As in FreeDrawTest, each run gets a fresh screen-sized drawing buffer.
            DrawingBuffer = new System.Drawing.Bitmap(ScreenWidth, ScreenHeight);
            trackedTouchesGfxCopy = System.Drawing.Graphics.FromImage(DrawingBuffer);

            m_ErrorCode = 0;
            m_ErrorMsg = "";
            #region "    cases : CheckModel and Open Device                    "
            // Same device check as FreeDrawTest: error 1001 and an early return, before the
            // containers are created and before m_TestState is set.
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

            // free is fixed at 1, so m_FreeTest is always true below and the round has no timeout.
            // It ends only on Esc or a flag.
            int free = 1;
            uint timeOut;

            // Draw type and paint thickness are fixed here instead of being read from StrValue.
            m_DrawType = 1;
            PaintThickness = 1;

            //Read Config
            value = StrValue.Split(';');
            // The StrValue fields here are test time, continuous count and the countdown-and-fail
            // option, defaulting to 60, 0 and 0 when missing or unparsable. Example: "30;5" gives
            // 30, 5 and 0.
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
                if (!int.TryParse(value[1], out m_ContinuousCount))
                    m_ContinuousCount = 0;
            }
            else
            {
                m_ContinuousCount = 0;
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
                // closetest is cleared before each round, so leaving the inner loop by Esc ends
                // the test. Only the retry branch sets it back to true.
                closetest = false;
                while (Module1.GetTickCount() - timeOut < m_HighLimit * 1000 || m_FreeTest == true)
                {
                    if (m_SelsatiaDevice.m_FullScreen.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                    {
                        if (m_SelsatiaDevice.m_FullScreen.m_PressEsc == true)
                            break;
                        // After each ten_touches_check call, the flags below decide whether the
                        // round goes on.
                        ten_touches_check(m_BarTouches);

                        // A retry clears the verdict flags and the error and replaces
                        // m_prevTouches with a fresh container of the same size. It then leaves
                        // the inner loop with closetest true, so capture is closed and reopened
                        // for a new round.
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
            // A fail flag wins over a pass flag. Having neither flag set, for example after Esc
            // with no verdict, also counts as a fail.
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
            // m_Result is reset after its value has been copied into m_TestState, as in
            // FreeDrawTest.
            m_Result = 0;

            if (m_Touches != null)
                m_Touches.Dispose();
            if (m_prevTouches != null)
                m_prevTouches.Dispose();

        }

        /// <summary>
        /// Checks where one stroke starts and ends. SubType 1 sizes boxes from physical
        /// width/height, and SubType 2 uses millimetre-to-pixel scaling. FrameX/FrameY is the frame
        /// margin and PathX/PathY the box size, so a box spans [Frame, Frame + Path] from an edge. Returns
        /// false for a missing stroke or any unhandled SubType/TestType/Stage combination.
        /// </summary>
        public unsafe bool CheckFirstPointLastPoint(int SubType, int TestType, int LineIndex, int Stage)
        {
            // Path and frame stay 0 for any SubType other than 1 or 2, and neither branch below
            // runs, so the method returns false.
            int PathX = 0, PathY = 0;
            bool rtn = false;
            int FrameX = 0, FrameY = 0;

            if(SubType == 1)
            {
                // Scales by window pixels per unit of the physical size read through
                // m_physicalWidth/m_physicalHeight. Example: m_PathWidth 10, window width 1920 and
                // physical width 344 give PathX = (int)(10 * 5.581) = 55.
                PathX = (int)(m_PathWidth * ((double)touchWindowWidth / (*m_physicalWidth)));
                PathY = (int)(m_PathWidth * ((double)touchWindowHeight / (*m_physicalHeight)));
                FrameX = (int)(m_FrameWidth * ((double)touchWindowWidth / (*m_physicalWidth)));
                FrameY = (int)(m_FrameWidth * ((double)touchWindowHeight / (*m_physicalHeight)));
            }
            else if(SubType == 2)
            {
                // Uses the same 96/25.4 pixels-per-mm scaling as check_clockwise_one_stage.
                PathX = (int)(m_PathWidth * 3.779527559055 * ((double)touchWindowWidth / m_MaxResolutionWidth));
                PathY = (int)(m_PathWidth * 3.779527559055 * ((double)touchWindowHeight / m_MaxResolutionHeight));
                FrameX = (int)(m_FrameWidth * 3.779527559055 * ((double)touchWindowWidth / m_MaxResolutionWidth));
                FrameY = (int)(m_FrameWidth * 3.779527559055 * ((double)touchWindowHeight / m_MaxResolutionHeight));
            }
            

            if (SubType == 1)
            {
                coordinate* p1;
                int firstX, firstY, lastX, lastY;
                bool startTrace, topRightTrace, bottomRightTrace, bottomLeftTrace, endTrace = false;

                // LineIndex picks the stroke. A null head returns false.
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
                    // Walks to the tail so the edge checks below can compare only the first and
                    // last points.
                    while (p1->next != null)
                    {
                        p1 = p1->next;
                    }
                    lastX = p1->X;
                    lastY = p1->Y;
                    // TestType 0 checks one edge per Stage: 0 runs top-left to top-right, 1
                    // top-right to bottom-right, 2 top-left to bottom-left, and 3 bottom-left to
                    // bottom-right. Any other Stage, and TestType 1 under SubType 1, falls through
                    // to false.
                    if (TestType == 0)
                    {

                        switch (Stage)
                        {
                            case 0:
                                // Boxes are inclusive on both bounds. Example with FrameX 18 and
                                // PathX 37 in a 1920-wide window: the first x must be 18..55 and
                                // the last x 1865..1902, each with y in FrameY..FrameY + PathY.
                                if ((firstX >= FrameX && firstX <= FrameX + PathX && firstY >= FrameY && firstY <= FrameY + PathY)
                                    && (lastX >= touchWindowWidth - (FrameX + PathX) && lastX <= touchWindowWidth - FrameX && lastY >= FrameY && lastY <= FrameY + PathY))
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
                                if ((firstX >= touchWindowWidth - (FrameX + PathX) && firstX <= touchWindowWidth - FrameX && firstY >= FrameY && firstY <= FrameY + PathY)
                                    && (lastX >= touchWindowWidth - (FrameX + PathX) && lastX <= touchWindowWidth - FrameX && lastY >= touchWindowHeight - (FrameY + PathY) && lastY <= touchWindowHeight - FrameY))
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
                                if ((firstX >= FrameX && firstX <= FrameX + PathX && firstY >= FrameY && firstY <= FrameY + PathY)
                                    && (lastX >= FrameX && lastX <= FrameX + PathX && lastY >= touchWindowHeight - (FrameY + PathY) && lastY <= touchWindowHeight - FrameY))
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
                                if (firstX >= FrameX && firstX <= FrameX + PathX && firstY >= touchWindowHeight - (FrameY + PathY) && firstY <= touchWindowHeight - FrameY
                                    && (lastX >= touchWindowWidth - (FrameX + PathX) && lastX <= touchWindowWidth - FrameX && lastY >= touchWindowHeight - (FrameY + PathY) && lastY <= touchWindowHeight - FrameY))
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
                        // TestType 2 wants one stroke that goes all the way round. It must start
                        // in top-left, then pass top-right, bottom-right and bottom-left in that
                        // order, and end back in top-left.
                        startTrace = false;
                        bottomRightTrace = false;
                        topRightTrace = false;
                        bottomLeftTrace = false;
                        endTrace = false;
                        // The walk restarts from the head, and this time the last point is
                        // included.
                        p1 = *(line_head + LineIndex);
                        if (firstX >= FrameX && firstX <= FrameX + PathX && firstY >= FrameY && firstY <= FrameY + PathY)
                        {
                            startTrace = true;
                        }

                        while (p1 != null)
                        {
                            // Each corner flag can only be set after the one before it, so corners
                            // visited out of order do not count. Example: a stroke TL, BL, BR, TR,
                            // TL sets only startTrace and topRightTrace, and fails. One point
                            // inside overlapping boxes can set several flags in the same pass.
                            if (topRightTrace == false && startTrace == true && p1->X >= touchWindowWidth - (FrameX + PathX) && p1->X <= touchWindowWidth - FrameX
                            && p1->Y >= FrameY && p1->Y <= FrameY + PathY)
                            {
                                if (startTrace == false)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    topRightTrace = true;
                                }
                            }

                            if (bottomRightTrace == false && topRightTrace == true && p1->X >= touchWindowWidth - (FrameX + PathX) && p1->X <= touchWindowWidth - FrameX
                                && p1->Y >= touchWindowHeight - (FrameY + PathY) && p1->Y <= touchWindowHeight - FrameY)
                            {
                                if (topRightTrace == false)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    bottomRightTrace = true;
                                }
                            }

                            if (bottomLeftTrace == false && bottomRightTrace == true && p1->X >= FrameX && p1->X <= FrameX + PathX
                                && p1->Y >= touchWindowHeight - (FrameY + PathY) && p1->Y <= touchWindowHeight - FrameY)
                            {
                                if (bottomRightTrace == false)
                                {
                                    rtn = false;
                                    return rtn;
                                }
                                else
                                {
                                    bottomLeftTrace = true;
                                    // The walk stops at the first bottom-left hit. The end point
                                    // is judged from lastX/lastY, which were read earlier.
                                    break;
                                }
                            }
                            p1 = p1->next;
                        }

                        // Ending in top-left before bottom-left was reached returns false at once.
                        // Ending anywhere else leaves endTrace false, so the final check fails as
                        // well.
                        if (lastX >= FrameX && lastX <= FrameX + PathX && lastY >= FrameY && lastY <= FrameY + PathY)
                        {
                            if (bottomLeftTrace == false)
                            {
                                rtn = false;
                                return rtn;
                            }
                            else
                            {
                                endTrace = true;
                            }
                        }

                        // All five flags are needed: a correct start, the three corners in order,
                        // and the end back in top-left.
                        if (startTrace == true && topRightTrace == true && bottomRightTrace == true && bottomLeftTrace == true && endTrace == true)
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

                // Same stroke lookup as SubType 1, with a null head returning false.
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
                    // TestType 0 and 1 share the same checks, written as rejections where any
                    // first or last coordinate outside its box returns false. Stages 0 to 3 match
                    // the SubType 1 edges, 4 is the diagonal from top-left to bottom-right, and 5
                    // the diagonal from top-right to bottom-left. A Stage above 5 falls through to
                    // false.
                    if (TestType == 0 || TestType == 1)
                    {
                        switch (Stage)
                        {
                            case 0:
                                if (firstX > FrameX + PathX || firstX < FrameX || firstY > FrameY + PathY || firstY < FrameY
                                    || lastX < touchWindowWidth - (FrameX + PathX) || lastX > touchWindowWidth - FrameX
                                    || lastY > FrameY + PathY || lastY < FrameY)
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
                                if (firstX < touchWindowWidth - (FrameX + PathX) || firstX > touchWindowWidth - FrameX || firstY < FrameY || firstY > FrameY + PathY
                                    || lastX < touchWindowWidth - (FrameX + PathX) || lastX > touchWindowWidth - FrameX || lastY < touchWindowHeight - (FrameY + PathY) || lastY > touchWindowHeight - FrameY)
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
                                if (firstX > FrameX + PathX || firstX < FrameX || firstY > FrameY + PathY || firstY < FrameY
                                    || lastX > FrameX + PathX || lastX < FrameX || lastY < touchWindowHeight - (FrameY + PathY) || lastY > touchWindowHeight - FrameY)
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
                                if (firstX > FrameX + PathX || firstX < FrameX || firstY < touchWindowHeight - (FrameY + PathY) || firstY > touchWindowHeight - FrameY
                                    || lastX < touchWindowWidth - (FrameX + PathX) || lastX > touchWindowWidth - FrameX || lastY < touchWindowHeight - (FrameY + PathY) || lastY > touchWindowHeight - FrameY)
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
                                // Stage 4: the first point is in top-left and the last point in
                                // bottom-right.
                                if (firstX > FrameX + PathX || firstX < FrameX || firstY > FrameY + PathY || firstY < FrameY
                                    || lastX < touchWindowWidth - (FrameX + PathX) || lastX > touchWindowWidth - FrameX || lastY < touchWindowHeight - (FrameY + PathY) || lastY > touchWindowHeight - FrameY)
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
                                // Stage 5: the first point is in top-right and the last point in
                                // bottom-left.
                                if (firstX < touchWindowWidth - (FrameX + PathX) || firstX > touchWindowWidth - FrameX ||
                                    firstY > FrameY + PathY || firstY < FrameY || lastX > FrameX + PathX || lastX < FrameX ||
                                    lastY < touchWindowHeight - (FrameY + PathY) || lastY > touchWindowHeight - FrameY)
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
                        // Only Stages 0 and 1 are handled, and any other Stage returns false.
                        switch (Stage)
                        {
                            case 0:
                                // TestType 2 uses boxes of size Frame measured from the raw window
                                // edges, with PathX/PathY unused. Stage 0 runs from top-left
                                // to bottom-right, and stage 1 from top-right to bottom-left.
                                if (firstX > FrameX || firstX < 0 || firstY > FrameY || firstY < 0 || lastX < (touchWindowWidth - FrameX) || lastX > touchWindowWidth || lastY > touchWindowHeight || lastY < (touchWindowHeight - FrameY))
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
                                // Example with W 1920 and FrameX 18: the first x must be
                                // 1902..1920 and the last x 0..18, with the matching y ranges at
                                // the top and the bottom.
                                if (firstX < (touchWindowWidth - FrameX) || firstX > touchWindowWidth || firstY < 0 || firstY > FrameY || lastX < 0 || lastX > FrameX || lastY < (touchWindowHeight - FrameY) || lastY > touchWindowHeight)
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

            // Reached only when no case returned, which leaves rtn at false.
            return rtn;
        }
    }
}
