/*
 * Records and judges finger strokes for the DrawBar item. open_touches sizes the native per-finger
 * stroke lists to the touch container's capacity, empties them, restarts the timer and paints a
 * clean buffer, with a grey band for the frame test. update_touches_tab reads one device frame,
 * scales each contact from panel units to window pixels, appends it to that finger's list and
 * paints it. ten_touches_check calls update_touches_tab each step and judges the strokes when
 * every finger lifts, advancing, passing or failing. m_Touches, m_prevTouches, DrawingBuffer and
 * trackedTouchesGfxCopy must exist before open_touches runs, and open_touches must run before the
 * other two.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using cttrktch;

namespace testprogram.testitem
{
    public unsafe partial class DrawBar : TestItem
    {
        // Path band and frame margin in millimetres.
        public int m_PathWidth = 10;
        /// <summary>
        /// At 0 the grey band starts right at the window edge.
        /// </summary>
        public int m_FrameWidth = 0;
        // The window the strokes are drawn in and the panel resolution, in pixels.
        public int touchWindowWidth;
        /// <summary>
        /// open_touches replaces these with the form's client size, while the resolution below
        /// keeps the screen size; their ratio scales millimetre widths to the window.
        /// </summary>
        public int touchWindowHeight;
        public int m_MaxResolutionWidth;
        public int m_MaxResolutionHeight;
        // Panel size in millimetres, filled from the device in open_touches.
        public int* m_physicalWidth;
        /// <summary>
        /// Unmanaged ints allocated and zeroed in the constructor, so they read 0 until
        /// open_touches copies the device's sizes in.
        /// </summary>
        public int* m_physicalHeight;
        // One stroke list per finger id; line_tail holds each list's last node.
        public coordinate** line_head;
        /// <summary>
        /// Keeps appends O(1) without walking a list; a finger with no stroke has both head and
        /// tail null.
        /// </summary>
        private coordinate** line_tail;
        /// <summary>
        /// Slot count of both arrays. It is 0 until open_touches allocates them, so ClearStrokes
        /// does nothing while line_head is still null.
        /// </summary>
        private int m_LineSlots;

        public Bitmap DrawingBuffer;
        public Graphics trackedTouchesGfxCopy;
        public int ScreenWidth;
        public int ScreenHeight;

        /// <summary>
        /// Raised by update_touches_tab to the largest contact count seen in one frame.
        /// </summary>
        public int m_MaxTouches;
        public ct_device.TouchesContainer m_Touches;
        /// <summary>
        /// Contacts of the previous frame, used to tell whether a finger is still down and should
        /// be joined to its last point.
        /// </summary>
        public ct_device.TouchesContainer m_prevTouches;
        // Fingers tracked and, in the ten-finger test, fingers that must draw the lap.
        public int m_BarTouches = 10;
        /// <summary>
        /// 1 makes open_touches paint the frame band.
        /// </summary>
        public int m_DrawType;
        public bool m_FreeTest;
        public int PaintThickness = 1;
        public int m_FingerCount;
        /// <summary>
        /// Set by update_touches_tab to the highest finger id seen plus one; ten_touches_check
        /// overwrites it with the number of fingers that must draw.
        /// </summary>
        public int m_NbOfFingerTest;

        public bool m_CrossPassOrFail;
        public bool m_CrossPass;
        public bool m_CrossFail;
        /// <summary>
        /// Nodes appended since the last open_touches.
        /// </summary>
        public int m_pointcount;
        /// <summary>
        /// Stage the next stroke is judged from; check_clockwise_one_stage returns 4 for a full
        /// lap.
        /// </summary>
        public int m_DrawTestStage;
        public int m_DrawTestLineCnt;
        public bool m_CheckLineInArea;
        /// <summary>
        /// Last countdown value painted, so the number is only redrawn when the whole second
        /// changes.
        /// </summary>
        public int m_tempCountDownTime;
        /// <summary>
        /// Clock reading from Module1.cun(0) taken in open_touches; cun(m_IniTime) gives the
        /// seconds elapsed since then.
        /// </summary>
        public double m_IniTime;
        public int m_TenFingerContinuousCount;
        public bool m_flagOutOfPath;
        public bool m_flagRetry;
        public bool m_flagNext;
        public bool m_flagDrawCancel;
        public bool m_OutOfPathFlag;
        public bool m_AnyFingerRemoveFlag;
        /// <summary>
        /// Frames in a row with contact; the first empty frame after a positive count ends the
        /// stroke and triggers the judgement.
        /// </summary>
        public int m_TouchStillComing;
        public int m_DoNotUseAlertWindow;
        public int m_TestTime;
        public int m_ContinuousCount;
        /// <summary>
        /// Above 0, ten_touches_check paints the seconds left.
        /// </summary>
        public int m_CountdownAndShowFail;

        /// <summary>
        /// Every size starts at the primary screen's bounds; open_touches narrows the window size
        /// to the form's client area.
        /// </summary>
        public DrawBar()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            ScreenWidth = bounds.Width;
            ScreenHeight = bounds.Height;
            touchWindowWidth = ScreenWidth;
            touchWindowHeight = ScreenHeight;
            m_MaxResolutionWidth = ScreenWidth;
            m_MaxResolutionHeight = ScreenHeight;
            m_physicalWidth = (int*)Marshal.AllocHGlobal(sizeof(int));
            m_physicalHeight = (int*)Marshal.AllocHGlobal(sizeof(int));
            *m_physicalWidth = 0;
            *m_physicalHeight = 0;
        }

        /// <summary>
        /// Starts a drawing pass: sizes the touch window to the full-screen form, forgets the old
        /// strokes and shows a clean buffer, with the frame band drawn for the frame test.
        /// </summary>
        public void open_touches(bool free)
        {
            // Drawing targets the shared full-screen form of the device.
            FullScreen form = m_SelsatiaDevice.m_FullScreen;
            // Clears an Esc left over from an earlier pass so it does not end this one at once.
            form.m_PressEsc = false;
            // Takes the keyboard back for Esc, also after a message box has closed.
            form.Focus();
            // A zero-sized client area is ignored, keeping the previous size instead of scaling
            // every point to 0.
            if (form.ClientSize.Width > 0 && form.ClientSize.Height > 0)
            {
                touchWindowWidth = form.ClientSize.Width;
                touchWindowHeight = form.ClientSize.Height;
            }
            *m_physicalWidth = m_SelsatiaDevice.m_Device.PhysicalWidthMm;
            *m_physicalHeight = m_SelsatiaDevice.m_Device.PhysicalHeightMm;

            // Reallocates only when the container's capacity changed. ClearStrokes must run before
            // m_LineSlots changes, because it frees nodes using the old slot count.
            if (m_LineSlots != m_Touches.Capacity)
            {
                ClearStrokes();
                if (line_head != null)
                {
                    Marshal.FreeHGlobal((IntPtr)line_head);
                    Marshal.FreeHGlobal((IntPtr)line_tail);
                }
                m_LineSlots = m_Touches.Capacity;
                line_head = (coordinate**)Marshal.AllocHGlobal(m_LineSlots * sizeof(coordinate*));
                line_tail = (coordinate**)Marshal.AllocHGlobal(m_LineSlots * sizeof(coordinate*));
                for (int i = 0; i < m_LineSlots; i++)
                    line_head[i] = line_tail[i] = null;
            }
            // Every pass starts with empty strokes, also when the arrays were kept.
            ClearStrokes();
            // No finger counts as still down from the previous pass.
            m_prevTouches.Count = 0;
            m_NbOfFingerTest = 0;
            m_pointcount = 0;
            m_DrawTestStage = 0;
            m_DrawTestLineCnt = 0;
            m_TenFingerContinuousCount = 0;
            m_TouchStillComing = 0;
            // Starts the pass timer that ten_touches_check counts down from.
            m_IniTime = Module1.cun(0);

            trackedTouchesGfxCopy.Clear(Color.White);
            if (m_DrawType == 1)
            {
                // 3.779527559055 is 96/25.4, pixels per millimetre at 96 DPI, scaled by window
                // over screen size. Example: 10 mm on a window the size of the screen gives
                // (int)37.8 = 37 px.
                int pathX = (int)(m_PathWidth * 3.779527559055 * ((double)touchWindowWidth / m_MaxResolutionWidth));
                int pathY = (int)(m_PathWidth * 3.779527559055 * ((double)touchWindowHeight / m_MaxResolutionHeight));
                int frameX = (int)(m_FrameWidth * 3.779527559055 * ((double)touchWindowWidth / m_MaxResolutionWidth));
                int frameY = (int)(m_FrameWidth * 3.779527559055 * ((double)touchWindowHeight / m_MaxResolutionHeight));
                using (Brush band = new SolidBrush(Color.LightGray))
                {
                    // A grey rectangle inset by the frame, then a white one inset by frame plus
                    // path, leave a grey band path-wide. Example: 1024x768, frame 0, path 37
                    // leaves white from (37,37) sized 950x694.
                    trackedTouchesGfxCopy.FillRectangle(band, frameX, frameY, touchWindowWidth - 2 * frameX, touchWindowHeight - 2 * frameY);
                    trackedTouchesGfxCopy.FillRectangle(Brushes.White, frameX + pathX, frameY + pathY, touchWindowWidth - 2 * (frameX + pathX), touchWindowHeight - 2 * (frameY + pathY));
                }
            }
            if (free)
                trackedTouchesGfxCopy.DrawString("Press Esc to finish", SystemFonts.DefaultFont, Brushes.Black, touchWindowWidth / 2 - 60, touchWindowHeight / 2);
            // The buffer is the form's background, so invalidating repaints all strokes.
            form.BackgroundImage = DrawingBuffer;
            form.Invalidate();
        }

        /// <summary>Ends a drawing pass; the recorded strokes stay for the checks.</summary>
        public void close_touches()
        {
            // Neither the next pass's first point nor its stroke judgement can pick up contacts
            // from this pass.
            m_prevTouches.Count = 0;
            m_TouchStillComing = 0;
            m_SelsatiaDevice.m_FullScreen.Refresh();
        }

        /// <summary>
        /// Reads the current contacts, appends each tracked finger's point to its stroke and paints
        /// it, joined to the finger's last point while the finger stays down.
        /// </summary>
        public void update_touches_tab(int maxFingers)
        {
            // The return value is ignored; a used-up source sets Count to 0, which reads as every
            // finger lifted.
            m_SelsatiaDevice.m_Device.ReadTouches(m_Touches);
            // Ids outside 0 to fingers-1 are skipped, which also keeps every index inside the slot
            // arrays.
            int fingers = Math.Min(maxFingers, m_LineSlots);
            using (Pen pen = new Pen(Color.Blue, PaintThickness))
            {
                for (int i = 0; i < m_Touches.Count; i++)
                {
                    ct_touch touch = m_Touches[i];
                    if (touch.Id < 0 || touch.Id >= fingers)
                        continue;
                    // The long product cannot overflow before the division. Example: X 985 on a
                    // 1000-unit panel, window 1024 wide, gives 985*1024/1000 = 1008.
                    int x = (int)((long)touch.X * touchWindowWidth / m_SelsatiaDevice.m_Device.LogicalWidth);
                    int y = (int)((long)touch.Y * touchWindowHeight / m_SelsatiaDevice.m_Device.LogicalHeight);
                    coordinate* node = (coordinate*)Marshal.AllocHGlobal(sizeof(coordinate));
                    node->X = x;
                    node->Y = y;
                    node->next = null;
                    coordinate* tail = line_tail[touch.Id];
                    // A finger is still down only if its id was in the previous frame.
                    bool stillDown = false;
                    for (int j = 0; j < m_prevTouches.Count; j++)
                        if (m_prevTouches[j].Id == touch.Id)
                            stillDown = true;
                    // A finger that lifted and touched again gets a dot, not a line across the
                    // gap, but its points stay in the same list.
                    if (tail != null && stillDown)
                        trackedTouchesGfxCopy.DrawLine(pen, tail->X, tail->Y, x, y);
                    else
                        trackedTouchesGfxCopy.FillEllipse(Brushes.Blue, x - PaintThickness / 2, y - PaintThickness / 2, PaintThickness + 1, PaintThickness + 1);
                    // The first node becomes the head; later ones hang off the old tail.
                    if (tail == null)
                        line_head[touch.Id] = node;
                    else
                        tail->next = node;
                    line_tail[touch.Id] = node;
                    m_pointcount++;
                    if (touch.Id + 1 > m_NbOfFingerTest)
                        m_NbOfFingerTest = touch.Id + 1;
                }
            }
            if (m_Touches.Count > m_FingerCount)
                m_FingerCount = m_Touches.Count;
            if (m_Touches.Count > m_MaxTouches)
                m_MaxTouches = m_Touches.Count;
            // Saved for the still-down check of the next call.
            m_Touches.CopyTo(m_prevTouches);
            if (m_Touches.Count > 0)
                m_SelsatiaDevice.m_FullScreen.Invalidate();
        }

        /// <summary>
        /// Frame test step: records the contacts, and when every finger is lifted checks the strokes
        /// from the current corner. A full lap, as many times in a row as the config asks, passes;
        /// reaching a later corner moves the start there; anything else, or the time running out,
        /// fails and asks the operator to retry, go next or cancel.
        /// </summary>
        public void ten_touches_check(int maxFingers)
        {
            update_touches_tab(maxFingers);
            // How many fingers must draw, capped by the slot count; check_clockwise_one_stage
            // reads this.
            m_NbOfFingerTest = Math.Min(maxFingers, m_LineSlots);
            if (m_Touches.Count > 0)
            {
                m_TouchStillComing++;
            }
            else if (m_TouchStillComing > 0)
            {
                m_TouchStillComing = 0;
                m_AnyFingerRemoveFlag = true;
                // Cast is valid because coordinate_head holds a single coordinate*, the same
                // layout as a line_head entry.
                int reached = check_clockwise_one_stage((coordinate_head*)line_head, m_DrawTestStage);
                m_DrawTestLineCnt++;
                if (reached == 4)
                {
                    m_TenFingerContinuousCount++;
                    // Max(1, ...) makes a count of 0 still need one lap. Example: count 2 needs
                    // two full laps; the first resets to stage 0 and clears the strokes.
                    if (m_TenFingerContinuousCount >= Math.Max(1, m_ContinuousCount))
                    {
                        m_CrossPass = true;
                        m_flagNext = true;
                        return;
                    }
                    m_DrawTestStage = 0;
                    ClearStrokes();
                }
                else if (reached > m_DrawTestStage)
                {
                    // Moving the start to the reached corner and clearing the strokes lets the
                    // next stroke be judged only from there.
                    m_DrawTestStage = reached;
                    ClearStrokes();
                }
                else
                {
                    // No progress past the current stage fails the pass.
                    m_flagOutOfPath = true;
                    m_OutOfPathFlag = true;
                    Fail("Draw Line Is Out Of Path");
                    return;
                }
            }

            // Whole seconds left, elapsed time truncated. Example: m_TestTime 60 and 12.7 s
            // elapsed give 48.
            int left = m_TestTime - (int)Module1.cun(m_IniTime);
            if (m_CountdownAndShowFail > 0 && left != m_tempCountDownTime)
            {
                m_tempCountDownTime = left;
                trackedTouchesGfxCopy.FillRectangle(Brushes.White, touchWindowWidth / 2 - 40, touchWindowHeight / 2 - 60, 80, 40);
                // Max keeps the shown value from going below 0.
                trackedTouchesGfxCopy.DrawString(Math.Max(left, 0).ToString(), SystemFonts.DefaultFont, Brushes.Red, touchWindowWidth / 2 - 10, touchWindowHeight / 2 - 48);
                m_SelsatiaDevice.m_FullScreen.Invalidate();
            }
            // Reached only when no stroke verdict returned earlier in this call.
            if (left <= 0)
                Fail("Ten Fingers Test Time Out");
        }

        /// <summary>
        /// Records the failure, resets the lap count and asks the operator. Yes sets retry, No sets
        /// next, and any other answer, Cancel included, sets cancel.
        /// </summary>
        private void Fail(string message)
        {
            m_CrossFail = true;
            m_TenFingerContinuousCount = 0;
            m_ErrorCode = 1705;
            m_ErrorMsg = message;
            m_Console = m_Console + message + Environment.NewLine;
            DialogResult result = MessageBox.Show(m_myForm, message + ". Retry? (Yes=Retry / No=Next / Cancel=Cancel)", "SelsaTia GUI - Message",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
                m_flagRetry = true;
            else if (result == DialogResult.No)
                m_flagNext = true;
            else
                m_flagDrawCancel = true;
        }

        /// <summary>
        /// Frees every node of every slot and leaves each head and tail null; the loop bound is the
        /// current m_LineSlots.
        /// </summary>
        private void ClearStrokes()
        {
            for (int i = 0; i < m_LineSlots; i++)
            {
                coordinate* node = line_head[i];
                while (node != null)
                {
                    coordinate* next = node->next;
                    Marshal.FreeHGlobal((IntPtr)node);
                    node = next;
                }
                line_head[i] = line_tail[i] = null;
            }
        }
    }
}
