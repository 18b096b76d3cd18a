namespace AudioRecorderFree.Classes.Editor
{
    /// <summary>
    /// Editor layout and timing constants. Time values are in seconds.
    /// </summary>
    class TrackConstants
    {
        /// <summary>
        /// timeline values in seconds: 0.01
        /// </summary>
        public static readonly double TrackValueInterval = 0.01;

        public static readonly double HeaderPanelHeight = 40;
        public static readonly double TrackRowHeightDistance = 10;
        /// <summary>
        /// The gap between adjacent tracks is 0.001 s.
        /// </summary>
        public static readonly double TrackDistance = 0.001; // 0.001 ~ 1 ms

        public static readonly double CutDeleteDistanceToHeaderPanel = 2;
        public static readonly double CutDeleteDistanceToCutMarker = 4;

        public static readonly double CutMoveIconHeight = 16;
        public static readonly double CutMoveIconWidth = 16;

        /// <summary>
        /// the snap delta defines the tolerance in which the mouse event on a cuttingmarker is valid
        /// </summary>
        public static readonly double SnapDelta = 10;
    }
}
