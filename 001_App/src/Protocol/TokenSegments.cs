using App.Resources2;

namespace App.Protocol
{
    /// <summary>
    /// Cuts TokenText into 4-character groups; null or short text yields the StringTable default.
    /// </summary>
    public class TokenSegments
    {
        public string TokenText;

        public string Quad1()
        {
            string segment = StringTable.GetString11();
            if (this.TokenText != null && this.TokenText.Length >= 4)
            {
                segment = this.TokenText.Substring(0, 4);
            }
            return segment;
        }

        /// <summary>
        /// Characters 4-7; Quad1 and Quad2 together form the 8 hex digits used as a 32-bit value.
        /// </summary>
        public string Quad2()
        {
            string segment = StringTable.GetString11();
            if (this.TokenText != null && this.TokenText.Length >= 8)
            {
                segment = this.TokenText.Substring(4, 4);
            }
            return segment;
        }

        public string Quad3()
        {
            string segment = StringTable.GetString11();
            if (this.TokenText != null && this.TokenText.Length >= 12)
            {
                segment = this.TokenText.Substring(8, 4);
            }
            return segment;
        }

        public string Quad4()
        {
            string segment = StringTable.GetString11();
            if (this.TokenText != null && this.TokenText.Length >= 16)
            {
                segment = this.TokenText.Substring(12, 4);
            }
            return segment;
        }

        /// <summary>
        /// An alias for Quad4, characters 12-15.
        /// </summary>
        public string LastQuad()
        {
            return this.Quad4();
        }
    }
}
