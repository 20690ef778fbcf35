/*
 * End-to-end tests write a touch file, start the item through DrawBarRunner.Start and check the
 * state, error code, message and recorded strokes it leaves. Other tests build stroke lists
 * straight in native memory to call the stage check and the first/last point check directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using testprogram.testitem;

/// <summary>
/// Runs DrawBar through DrawBarRunner.Start on a 1024x768 Xvfb screen, fed by a touch file for a
/// 1000x1000 panel. The operator is played by a timer that presses keys with xdotool: the message
/// box answers, and Esc on the drawing window.
/// </summary>
public static unsafe class DrawBarTests
{
    /// <summary>
    /// Yes is the message box's default button, so Return picks it; each Tab moves focus one button
    /// on.
    /// </summary>
    const string Yes = "Return", No = "Tab Return", Cancel = "Tab Tab Return";
    /// <summary>
    /// Corners sit 15 units in from the edges of the 1000-unit panel.
    /// </summary>
    static readonly int[] TL = { 15, 15 }, TR = { 985, 15 }, BR = { 985, 985 }, BL = { 15, 985 }, Middle = { 500, 500 };

    /// <summary>Frames in which the fingers move together through the points, then lift.</summary>
    static string Stroke(int fingers, params int[][] points)
    {
        // Each segment gets 10 steps in integer maths. Example: TL to TR gives x = 15 +
        // 970*step/10, that is 15, 112, 209 and so on up to 888, then the end point twice, so 12
        // frames per finger.
        List<int[]> path = new List<int[]>();
        for (int p = 0; p + 1 < points.Length; p++)
            for (int step = 0; step < 10; step++)
                path.Add(new[] { points[p][0] + (points[p + 1][0] - points[p][0]) * step / 10, points[p][1] + (points[p + 1][1] - points[p][1]) * step / 10 });
        // The end point twice: the stage check never looks at a stroke's last point.
        path.Add(points[points.Length - 1]);
        path.Add(points[points.Length - 1]);
        // Every finger gets the same position in a frame, and the closing "-" frame lifts them
        // all.
        return string.Join("\n", path.Select(xy => string.Join(" ", Enumerable.Range(0, fingers).Select(id => id + ":" + xy[0] + "," + xy[1])))) + "\n-\n";
    }

    static void Key(string window, string keys)
    {
        // Waits so key presses sent on successive ticks never overlap.
        Process.Start("xdotool", "search --name \"" + window + "\" windowfocus key " + keys).WaitForExit();
    }

    /// <summary>Runs the item; touches null means no touch file. Esc is pressed from tick escTick on.</summary>
    static DrawBar Run(string kind, string config, double low, double high, int escTick, string touches, params string[] answers)
    {
        string file = null;
        if (touches != null)
        {
            file = Path.GetTempFileName();
            File.WriteAllText(file, "panel 1000 1000 344 194 10\n" + touches);
        }
        // Setting null removes the variable, so the device cannot open.
        Environment.SetEnvironmentVariable("CTTRKTCH_TOUCH_FILE", file);
        Queue<string> pending = new Queue<string>(answers);
        int ticks = 0;
        using (Timer timer = new Timer())
        {
            // Each tick answers an open message box with the next queued answer, or No once the
            // queue is empty. Otherwise, from tick escTick on, it presses Esc, for example after
            // about 1.2 s at tick 3.
            timer.Interval = 400;
            timer.Tick += (sender, e) =>
            {
                ticks++;
                if (Application.OpenForms.Cast<Form>().Any(form => form.Text == "SelsaTia GUI - Message"))
                    Key("SelsaTia GUI", pending.Count > 0 ? pending.Dequeue() : No);
                else if (ticks >= escTick)
                    Key("DrawBar", "Escape");
            };
            timer.Start();
            // Ticks arrive only while this thread pumps messages, as the modal message box does.
            return DrawBarRunner.Start(kind, config, low, high);
        }
    }

    static string Result(DrawBar item)
    {
        return item.m_TestState + " " + item.m_ErrorCode + " " + item.m_ErrorMsg;
    }

    public static void FreeDrawRecordsAndPaintsStrokeAndPassesOnYes()
    {
        // The third config field sets the thickness. 12 points come from one finger's 12 frames,
        // and the window ends, 1008 and 11, follow from scaling 985 and 15 onto 1024x768.
        DrawBar item = Run("free", "0;1;3", 0, 0, 3, Stroke(1, TL, TR), Yes);
        Harness.Equal("T_PASS 0 ", Result(item), "result");
        Harness.Equal(12, item.m_pointcount, "points");
        coordinate* first = item.line_head[0], last = first;
        while (last->next != null)
            last = last->next;
        Harness.Equal("15,11 1008,11", first->X + "," + first->Y + " " + last->X + "," + last->Y, "stroke in window pixels");
        Harness.Equal(Color.Blue.ToArgb(), item.DrawingBuffer.GetPixel(512, 11).ToArgb(), "painted");
        Harness.Equal(3, item.PaintThickness, "thickness from config");
    }

    public static void FreeDrawCancelRetriesAndNoFails()
    {
        // The first box is answered Cancel and the second No. 0 points show that the later pass
        // recorded nothing, since the frames were used up.
        DrawBar item = Run("free", "0;1", 0, 0, 3, Stroke(2, TL, BR), Cancel, No);
        Harness.Equal("T_FAIL 1704 Free Test Is Error", Result(item), "result");
        Harness.Equal(0, item.m_pointcount, "the retry pass starts clean");
    }

    public static void TimedDrawJudgesTheLowLimit()
    {
        // Unparseable config fields must fall back to the defaults checked below.
        DrawBar item = Run("free", "x;y;z", 2, 0.5, 100, Stroke(2, TL, BR), No);
        Harness.Equal("T_FAIL 1702 Draw Line Is Error", Result(item), "whole low limit asks");
        Harness.Equal("0 False 1", item.m_DrawType + " " + item.m_FreeTest + " " + item.PaintThickness, "config defaults");
        item = Run("free", "", 2.5, 0.5, 100, "");
        Harness.Equal("T_FAIL 1703 Test Fingers Is Error", Result(item), "fractional low limit");
        Harness.Equal("Test Fingers Is Error" + Environment.NewLine, item.m_Console, "console");
    }

    public static void TenFingersPassOnFullLap()
    {
        // Esc only from tick 60, so the pass verdict has to come from the lap.
        DrawBar item = Run("ten", "60;1;1", 0, 0, 60, Stroke(10, TL, TR, BR, BL, TL));
        Harness.Equal("T_PASS 0 ", Result(item), "result");
    }

    public static void TenFingersMovesOnByCornerAndCountsConsecutiveLaps()
    {
        // Stage 1 after TL to TR, then a lap from TR back to TL ends a first lap, then a full lap
        // makes two: three strokes judged.
        string touches = Stroke(10, TL, TR) + Stroke(10, TR, BR, BL, TL) + Stroke(10, TL, TR, BR, BL, TL);
        DrawBar item = Run("ten", "60;2;0", 0, 0, 60, touches);
        Harness.Equal("T_PASS 0 ", Result(item), "result");
        Harness.Equal("3 2", item.m_DrawTestLineCnt + " " + item.m_TenFingerContinuousCount, "strokes and laps");
    }

    public static void TenFingersRetryAfterStrayStroke()
    {
        // The stray stroke fails, Yes retries, and the full lap then passes.
        DrawBar item = Run("ten", "60;1;0", 0, 0, 60, Stroke(10, Middle, TR) + Stroke(10, TL, TR, BR, BL, TL), Yes);
        Harness.Equal("T_PASS 0 ", Result(item), "result");
    }

    public static void TenFingersFailsWhenAFingerIsMissingAndNextIsChosen()
    {
        // Finger 9 never draws, so the lap cannot count.
        DrawBar item = Run("ten", "60;1;0", 0, 0, 60, Stroke(9, TL, TR, BR, BL, TL), No);
        Harness.Equal("T_FAIL 1705 Draw Line Is Out Of Path", Result(item), "result");
        Harness.Equal(true, item.m_CrossFail && !item.m_CrossPass, "cross flags");
    }

    public static void TenFingersTimeOutAndEscWithoutVerdictFail()
    {
        // A one-second limit with no touches times out.
        DrawBar item = Run("ten", "1;1;1", 0, 0, 60, "", Cancel);
        Harness.Equal("T_FAIL 1705 Ten Fingers Test Time Out", Result(item), "time out");
        // Esc before any verdict leaves T_FAIL with error code 0.
        item = Run("ten", "", 0, 0, 2, "");
        Harness.Equal("T_FAIL 0 ", Result(item), "Esc");
        Harness.Equal("60 0 0", item.m_TestTime + " " + item.m_ContinuousCount + " " + item.m_CountdownAndShowFail, "config defaults");
    }

    public static void NoTouchDeviceGivesOpenDeviceError()
    {
        // A null touch file must end both kinds with the open error.
        Harness.Equal("T_FAIL 1001 Open Device Error", Result(Run("free", "0;1", 0, 0, 1, null)), "free");
        Harness.Equal("T_FAIL 1001 Open Device Error", Result(Run("ten", "", 0, 0, 1, null)), "ten");
    }

    /// <summary>A DrawBar on a 1000x1000 window whose strokes are the given x,y,x,y... lists.</summary>
    static DrawBar Strokes(params int[][] strokes)
    {
        DrawBar item = new DrawBar();
        item.touchWindowWidth = item.touchWindowHeight = item.m_MaxResolutionWidth = item.m_MaxResolutionHeight = 1000;
        // Ten slots, bypassing the device; the 1000-pixel window and resolution make the
        // millimetre scale ratio 1.
        item.line_head = (coordinate**)Marshal.AllocHGlobal(10 * sizeof(coordinate*));
        for (int finger = 0; finger < 10; finger++)
        {
            item.line_head[finger] = null;
            // next points at the slot, then at each new node's next field, so nodes are appended
            // without a tail pointer.
            coordinate** next = item.line_head + finger;
            // Slots beyond the given strokes stay null.
            for (int i = 0; finger < strokes.Length && i < strokes[finger].Length; i += 2)
            {
                coordinate* node = (coordinate*)Marshal.AllocHGlobal(sizeof(coordinate));
                node->X = strokes[finger][i];
                node->Y = strokes[finger][i + 1];
                node->next = null;
                *next = node;
                next = &node->next;
            }
        }
        item.m_NbOfFingerTest = strokes.Length;
        return item;
    }

    static int Stage(int stage, params int[][] strokes)
    {
        DrawBar item = Strokes(strokes);
        return item.check_clockwise_one_stage((coordinate_head*)item.line_head, stage);
    }

    public static void ClockwiseStagesFollowTheFrameBand()
    {
        // Corners and side midpoints at 10 and 990, ending with 10,10 twice because a stroke's
        // last point is not looked at.
        int[] lap = { 10, 10, 500, 10, 990, 10, 990, 500, 990, 990, 500, 990, 10, 990, 10, 500, 10, 10, 10, 10 };
        Harness.Equal(4, Stage(0, lap), "full lap");
        Harness.Equal(2, Stage(0, new[] { 10, 10, 990, 10, 990, 990, 990, 990 }), "to bottom-right");
        // The second finger only reaches the first corner, and the result is 1, the least progress
        // of the fingers.
        Harness.Equal(1, Stage(0, lap, new[] { 10, 10, 990, 10, 990, 10 }), "slowest finger");
        Harness.Equal(-1, Stage(0, new[] { 500, 10, 990, 10, 990, 10 }), "starts outside the corner");
        Harness.Equal(-1, Stage(0, new[] { 10, 10, 500, 10, 500, 10 }), "no corner reached");
        Harness.Equal(1, Stage(0, new[] { 10, 10, 990, 10, 500, 500, 990, 990, 10, 990, 10, 10, 10, 10 }), "strays at stage 1");
        Harness.Equal(4, Stage(3, new[] { 10, 990, 10, 500, 10, 10, 10, 10 }), "last side");
        DrawBar twoFingers = Strokes(lap);
        twoFingers.m_NbOfFingerTest = 2;
        // Two fingers are required and a null list pointer is passed; -1 is expected.
        Harness.Equal(-1, twoFingers.check_clockwise_one_stage(null, 0), "missing finger");
    }

    public static void FirstAndLastPointBoxes()
    {
        // Five strokes: a top side, a lap, a lap skipping bottom-right, and the two diagonals.
        DrawBar item = Strokes(new[] { 50, 50, 500, 50, 950, 50 }, new[] { 50, 50, 950, 50, 950, 950, 50, 950, 50, 50 }, new[] { 50, 50, 950, 50, 50, 950, 50, 50 },
            new[] { 20, 20, 980, 980 }, new[] { 980, 20, 20, 980 });
        *item.m_physicalWidth = *item.m_physicalHeight = 100;
        // SubType 1: 10 mm on a 100 mm panel is a 100 px box.
        Harness.Equal(true, item.CheckFirstPointLastPoint(1, 0, 0, 0), "top side");
        Harness.Equal(false, item.CheckFirstPointLastPoint(1, 0, 0, 1), "not the right side");
        Harness.Equal(true, item.CheckFirstPointLastPoint(1, 2, 1, 0), "lap");
        // The stroke that skips bottom-right must not count as a lap.
        Harness.Equal(false, item.CheckFirstPointLastPoint(1, 2, 2, 0), "lap skipping bottom-right");
        // SubType 2: 10 mm at 96 DPI is a 37 px box.
        Harness.Equal(true, item.CheckFirstPointLastPoint(2, 0, 3, 4), "diagonal down");
        Harness.Equal(true, item.CheckFirstPointLastPoint(2, 1, 4, 5), "diagonal up");
        Harness.Equal(false, item.CheckFirstPointLastPoint(2, 1, 3, 5), "wrong diagonal");
        Harness.Equal(false, item.CheckFirstPointLastPoint(2, 0, 0, 0), "outside the 37 px box");
        // With m_FrameWidth 0 there is no box for this check, so it is expected to fail.
        Harness.Equal(false, item.CheckFirstPointLastPoint(2, 2, 3, 0), "no frame, no box");
        item.m_FrameWidth = 10;
        // A 10 mm frame gives a box measured from the window edges, and the same stroke passes.
        Harness.Equal(true, item.CheckFirstPointLastPoint(2, 2, 3, 0), "frame-sized box from the edges");
        Harness.Equal(false, item.CheckFirstPointLastPoint(2, 0, 5, 0), "missing stroke");
        // Subtype 3 is expected to fail.
        Harness.Equal(false, item.CheckFirstPointLastPoint(3, 0, 0, 0), "unknown subtype");
    }
}
