namespace Tortabex.Common
{
    /// <summary>
    /// Heights of the float panel with and without the QR column (mode 0 / mode 1).
    /// </summary>
    public static class FloatWindowValue
    {
        public static double HasQRHeight = 330;
        public static double NoQRHeight = 290;
    }
}

namespace Tortabex.Template
{
    /// <summary>
    /// QR card sizing against the screen height: a card is at most screen height / ScaleFactor
    /// high, its width ItemHToW less than that and its image ItemHToImage less.
    /// </summary>
    public static class QRItemValue
    {
        public static double ScaleFactor = 2;
        public static double ItemHToW = 62;
        public static double ItemHToImage = 102;
    }

    public enum Orientation
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
    }
}
