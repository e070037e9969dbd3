/*
 * Reports progress as a current count against a total, with a message.
 */
namespace App.Files
{
    public delegate void FileCallback(object sender, int current, int total, string message);
}
