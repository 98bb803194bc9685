namespace Ixtarex.Engine
{
    /// <summary>
    /// Describes the keyboard layout that should be used.
    /// </summary>
    public class KeyboardEventArgs
    {
        /// <summary>Visible width of the screen</summary>
        public int ScreenWidth { get; set; }
        /// <summary>Visible height of the screen</summary>
        public int ScreenHeight { get; set; }
        /// <summary>X Position of keyboard in screen</summary>
        public int KeyboardX { get; set; }
        /// <summary>Y Position of keyboard in screen</summary>
        public int KeyboardY { get; set; }
        /// <summary>Width of keyboard</summary>
        public int KeyboardWidth { get; set; }
        /// <summary>Height of keyboard</summary>
        public int KeyboardHeight { get; set; }
        /// <summary>Ratio of width of keyboard versus width of screen</summary>
        public float KeyboardXRatio { get; set; }
        /// <summary>Ratio of height of keyboard versus height of screen</summary>
        public float KeyboardYRatio { get; set; }
    }
}
