using App.Resources2;

namespace App.Protocol
{
    /// <summary>
    /// Cuts SerialKey into fixed slices; a key too short for a slice yields the default string from
    /// StringTable instead.
    /// </summary>
    public class KeySegments
    {
        public string SerialKey;

        /// <summary>
        /// Characters 0-1; null is checked here, unlike in Head8 through LastSix.
        /// </summary>
        public string Part1()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey != null && this.SerialKey.Length >= 2)
            {
                segment = this.SerialKey.Substring(0, 2);
            }
            return segment;
        }

        /// <summary>
        /// Characters 2-5, the 4 characters after Part1.
        /// </summary>
        public string Part2()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey != null && this.SerialKey.Length >= 6)
            {
                segment = this.SerialKey.Substring(2, 4);
            }
            return segment;
        }

        /// <summary>
        /// Characters 6-13, read as eight hex digits by ActivationCodeBuilder.
        /// </summary>
        public string Part3()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey != null && this.SerialKey.Length >= 14)
            {
                segment = this.SerialKey.Substring(6, 8);
            }
            return segment;
        }

        /// <summary>
        /// Characters 14-17.
        /// </summary>
        public string Part4()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey != null && this.SerialKey.Length >= 18)
            {
                segment = this.SerialKey.Substring(14, 4);
            }
            return segment;
        }

        /// <summary>
        /// Characters 18-25; a 26-character key is the minimum that fills all five parts.
        /// </summary>
        public string Part5()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey != null && this.SerialKey.Length >= 26)
            {
                segment = this.SerialKey.Substring(18, 8);
            }
            return segment;
        }

        /// <summary>
        /// Characters 0-7 of a second layout over the same key; a null SerialKey throws here.
        /// </summary>
        public string Head8()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey.Length >= 8)
            {
                segment = this.SerialKey.Substring(0, 8);
            }
            return segment;
        }

        /// <summary>
        /// Characters 8-13.
        /// </summary>
        public string Middle6()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey.Length >= 14)
            {
                segment = this.SerialKey.Substring(8, 6);
            }
            return segment;
        }

        /// <summary>
        /// Characters 14-19.
        /// </summary>
        public string TailSix()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey.Length >= 20)
            {
                segment = this.SerialKey.Substring(14, 6);
            }
            return segment;
        }

        /// <summary>
        /// Characters 20-25, so this layout also needs 26 characters.
        /// </summary>
        public string LastSix()
        {
            string segment = StringTable.GetString11();
            if (this.SerialKey.Length >= 26)
            {
                segment = this.SerialKey.Substring(20, 6);
            }
            return segment;
        }
    }
}
