/*
 * Numbers the file stages from Idle (0) to Failed (9).
 */
namespace App.Files
{
    public enum Stage : int
    {
        Idle = 0, Opening = 1, Reading = 2, Writing = 3, Checking = 4,
        Compressing = 5, Saving = 6, Closing = 7, Finished = 8, Failed = 9
    }
}
