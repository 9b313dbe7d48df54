namespace GameLibrary.Common.Classes
{
    /// <summary>
    /// A colour that is saved with the library.
    /// </summary>
    public class SerializableColor
    {
        public static SerializableColor Empty => new SerializableColor();

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        /// <summary>
        /// The colour as "#RRGGBB".
        /// </summary>
        public string ToHex()
        {
            return $"#{R:X2}{G:X2}{B:X2}";
        }
    }
}
