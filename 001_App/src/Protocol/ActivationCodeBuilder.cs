using System;
using App.Devices;
using App.Resources2;

namespace App.Protocol
{
    /// <summary>
    /// Builds an activation code from SerialNumber and TokenKey by combining hex fields with XOR
    /// and CRC16.
    /// </summary>
    public class ActivationCodeBuilder
    {
        public string SerialNumber;
        public string TokenKey;
        public string GeneratedCode;

        public string BuildCode()
        {
            KeySegments key = new KeySegments();
            key.SerialKey = this.SerialNumber;
            TokenSegments token = new TokenSegments();
            token.TokenText = this.TokenKey;
            string code, part;
            long keyPart, tokenPart;
            // Token characters 0-7 are read as a hex number and XORed with key characters 6-13 and
            // key characters 2-5.
            long tokenHead = ValueHelper.HexToUInt32(token.Quad1() + token.Quad2());
            long keyMiddle = ValueHelper.HexToUInt32(key.Part3());
            long keyHead = ValueHelper.HexToUInt32(key.Part2());
            // The first field is the CRC16 of that XOR result after formatting, so every input
            // character feeds into it.
            code = String.Format(StringTable.GetString12(), ValueHelper.ComputeCrc16(String.Format(StringTable.GetString12(), tokenHead ^ keyMiddle ^ keyHead)));
            part = key.Part5();
            keyPart = ValueHelper.HexToUInt32(part);
            part = token.LastQuad();
            tokenPart = ValueHelper.HexToUInt32(part);
            // Only the low 16 bits are kept; for example 0x1234 XOR 0x0000ABCD gives 0xB9F9.
            code += String.Format(StringTable.GetString12(), (tokenPart ^ keyPart) & 0xFFFF);
            RegisterUnion registers = new RegisterUnion();
            uint seed = (uint)ValueHelper.HexToUInt32(token.Quad1() + token.Quad2());
            byte mask = 0;
            // The mask is the byte written by the last two hex characters of SerialNumber.
            if (key.SerialKey.Length >= 2)
                mask = ValueHelper.HexStringToBytes(this.SerialNumber.Substring(this.SerialNumber.Length - 2, 2))[0];
            registers.ObjectId = 0;
            registers.Version = 0;
            registers.LengthHigh = 0;
            registers.LengthLow = 0;
            // The byte fields are cleared before Value is set, so the XORs that follow act on bytes
            // that overlap the seed in RegisterUnion.
            registers.Value = seed;
            registers.ObjectId = (byte)(registers.ObjectId ^ mask);
            registers.Version = (byte)(registers.Version ^ mask);
            registers.LengthHigh = (byte)(registers.LengthHigh ^ mask);
            registers.LengthLow = (byte)(registers.LengthLow ^ mask);
            code += String.Format(StringTable.GetString13(), registers.Value);
            // The final field is a CRC16 over everything built so far, so it must stay the last
            // field appended.
            code += String.Format(StringTable.GetString12(), ValueHelper.ComputeCrc16(code));
            this.GeneratedCode = code;
            return code;
        }
    }
}
