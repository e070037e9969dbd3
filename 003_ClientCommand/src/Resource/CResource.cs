/*
 * Looks up strings in the resources of a given type, defaulting to CResource itself, and returns
 * them with each literal backslash-n turned into a line break.
 */
using System.ComponentModel;

namespace Resource
{
    public class CResource
    {
        protected ComponentResourceManager Resources;
 
        public CResource()
        {            
            Resources = new ComponentResourceManager(typeof(CResource));            
        }                        
        public CResource(System.Type Class)
        {
            Resources = new ComponentResourceManager(Class);

        }
        public string GetString(string Name)
        {
            // A missing or empty resource yields a single space, so callers never receive null.
            string Result = " ";
            Result = Resources.GetString(Name);
            if (Result != null && Result.Length > 0)
            {
                Result = Result.Replace("\\n", "\n");
            }
            else
            {
                Result = " ";
            }
            return Result;
        }       
    }           
}
