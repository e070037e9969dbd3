/*
 * Gives the four sensor modes fixed decimal values: 16, 19, 23 and 26.
 */
namespace App.Commands
{
    public enum SensorMode : int
    {
        Extended = 26, Standard = 23, Compact = 16, Legacy = 19,
    }
}
