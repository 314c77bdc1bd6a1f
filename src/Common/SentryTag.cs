/*
 * Holds a tag name, empty by default, and a log4net IRawLayout, both as plain get/set properties
 * without validation.
 */
using log4net.Layout;

namespace BelsaRen.Common
{
    public class SentryTag
    {
        public SentryTag()
        {
        }
        private string name = string.Empty;
        public string Name
        {
            get
            {
                return name;

            }
            set
            {
                 name = value;
            }
        }

        /// <summary>
        /// Null until assigned.
        /// </summary>
        private IRawLayout layout;

        public IRawLayout Layout
        {
            get
            {
                return layout;
            }
            set
            {
                layout = value;
            }
        }
    }

}
