/*
 * An MVC filter attribute that carries a list of property names, given as one comma-separated
 * string.
 */
using System;
using System.Web.Mvc;

namespace MELVABEX.Utils
{
    public class IgnoreTypeValidateAttribute : FilterAttribute
    {
        private string[] props;
        public IgnoreTypeValidateAttribute(string props)
        {
            // Null or empty input leaves Props null. Split keeps spaces, so "a, b" yields "a" and
            // " b".
            if (string.IsNullOrEmpty(props))
            {
                return;
            }
            this.Props = props.Split(',');
        }

        public string[] Props
        {
            get
            {
                return props;
            }
            private set
            {
                props = value;
            }
        }
    }
}
