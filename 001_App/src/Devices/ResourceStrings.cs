using System;

namespace App.Devices
{
    #region ModFileLanguageTemplate
    public class ResourceStrings
    {
        protected System.ComponentModel.ComponentResourceManager resources;

        public ResourceStrings()
        {
            this.resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceStrings));
        }
        public ResourceStrings(Type source)
        {
            this.resources = new System.ComponentModel.ComponentResourceManager(source);
        }
        /// <summary>
        /// Returns an empty string for a missing or empty resource. Literal "\r\n" escape text in a
        /// resource is turned into a real line break.
        /// </summary>
        public string Localize(string tag)
        {
            string value = string.Empty;
            value = this.resources.GetString(tag);
            if ((value != null) &&
                (value.Length > 0))
            {
                value = value.Replace("\\r\\n", "\r\n");
            }
            else
            {
                value = string.Empty;
            }
            return value;
        }
    }
    #endregion
}
