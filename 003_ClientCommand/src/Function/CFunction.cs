/*
 * Declares CFunction as a subclass of CCustomFunction that adds nothing beyond an empty
 * constructor.
 */
using System.Windows.Forms;
using Resource;
using ApplicationLog;
using CustomFunction;

namespace Function
{
    internal class CFunction : CCustomFunction
    {      
        public CFunction(){
            
        }                 
    }
}
