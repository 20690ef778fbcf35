namespace testprogram.testitem
{
    /// <summary>One recorded point of a finger's stroke, in touch-window pixels.</summary>
    public unsafe struct coordinate
    {
        public int X;
        public int Y;
        public coordinate* next;
    }

    /// <summary>Head of one finger's stroke list; laid out like the coordinate* it holds.</summary>
    public unsafe struct coordinate_head
    {
        public coordinate* head;
    }
}
