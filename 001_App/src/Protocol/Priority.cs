/*
 * Codes four priorities as consecutive bytes from 0xF1 to 0xF4.
 */
namespace App.Protocol
{
    public enum Priority : byte
    {
        Low = 0xF1,		// 241
		Normal = 0xF2,		// 242
		High = 0xF3,		// 243
        Critical = 0xF4,		// 244
    }
}
