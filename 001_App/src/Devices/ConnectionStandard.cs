using System.ComponentModel;


namespace App.Devices
{
    /// <summary>
    /// Description text is what is shown for each standard.
    /// </summary>
    public enum ConnectionStandard : int
    {

        [Description("Non-standard (Bell, HST)")]
        NonStandard = 0x01,

        [Description("Standard")]
        Standard = 0x02,

        // Auto (neither standard forced) is not in the code; 0 was chosen here.
        Auto = 0x00,

        
    }
}
