/*
 * Holds two process-wide string-keyed registries, one of panels and one of forms, whose properties
 * recreate a dictionary if its public backing field was set to null.
 */
using System.Collections.Generic;
using System.Windows.Forms;


namespace GameBrowser
{
    public class OBJDictionary
    {
        public static Dictionary<string, Panel> _GET_SUBFORM = new Dictionary<string, Panel>();

        public static Dictionary<string, Panel> GET_SUBFORM => _GET_SUBFORM ??
                                                               (_GET_SUBFORM = new Dictionary<string, Panel>());

        public static Dictionary<string, Form> _SUBFORM = new Dictionary<string, Form>();
        public static Dictionary<string, Form> SUBFORM => _SUBFORM ?? (_SUBFORM = new Dictionary<string, Form>());
    }
}
