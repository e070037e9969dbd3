using App.Resources2;

namespace App.Protocol
{
    /// <summary>
    /// Cuts CodeText into 4-character groups; a null CodeText throws, and a short text yields the
    /// StringTable default.
    /// </summary>
    public class CodeSegments
    {
        public string CodeText;

        public string FirstQuad()
        {
            string segment = StringTable.GetString11();
            if (this.CodeText.Length >= 4)
            {
                segment = this.CodeText.Substring(0, 4);
            }
            return segment;
        }

        /// <summary>
        /// Returns the same slice as FirstQuad.
        /// </summary>
        public string FirstQuadAlt()
        {
            string segment = StringTable.GetString11();
            if (this.CodeText.Length >= 4)
            {
                segment = this.CodeText.Substring(0, 4);
            }
            return segment;
        }

        /// <summary>
        /// Characters 4-7.
        /// </summary>
        public string SecondQuad()
        {
            string segment = StringTable.GetString11();
            if (this.CodeText.Length >= 8)
            {
                segment = this.CodeText.Substring(4, 4);
            }
            return segment;
        }

        /// <summary>
        /// Characters 8-11.
        /// </summary>
        public string ThirdQuad()
        {
            string segment = StringTable.GetString11();
            if (this.CodeText.Length >= 12)
            {
                segment = this.CodeText.Substring(8, 4);
            }
            return segment;
        }

        /// <summary>
        /// Characters 12-15.
        /// </summary>
        public string FourthQuad()
        {
            string segment = StringTable.GetString11();
            if (this.CodeText.Length >= 16)
            {
                segment = this.CodeText.Substring(12, 4);
            }
            return segment;
        }

        /// <summary>
        /// Characters 16-19; a 20-character text fills all five groups.
        /// </summary>
        public string FifthQuad()
        {
            string segment = StringTable.GetString11();
            if (this.CodeText.Length >= 20)
            {
                segment = this.CodeText.Substring(16, 4);
            }
            return segment;
        }
    }
}
