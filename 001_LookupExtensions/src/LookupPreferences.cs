/*
 * Holds a set of lookup form settings: a filter, a minimum image size, a form position and size,
 * and a hide-when-in-collection flag. These settings are exposed to COM through
 * ILookupPreferences. Every property reads and writes a static field, so all instances share one
 * set of values, and Instance returns a lazily created object over that same state. Values stay at
 * zero and false until something sets them.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace LookupExtensions {
    /// <summary>
    /// COM sees a fixed class identifier and no generated class interface, so COM clients reach the
    /// class only through the interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("3C149207-A261-43CD-8C92-625D0C2B17D3")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LookupPreferences : ILookupPreferences {
        /// <summary>
        /// Static, so a value set through any instance is seen through every other instance and
        /// through Instance.
        /// </summary>
        private static int formSettingFilter;
        private static int formSettingMinImageWidth;
        private static int formSettingMinImageHeight;
        private static int formSettingLeft;
        private static int formSettingTop;
        private static int formSettingWidth;
        private static int formSettingHeight;
        private static bool formSettingHideWhenInCollection;

        private static LookupPreferences instance;

        public static LookupPreferences Instance {
            get {
                // Created on the first read; later reads return the same object.
                if ( instance == null ) {
                    instance = new LookupPreferences();
                }

                return instance;
            }
        }

        /// <summary>
        /// Setters store values exactly as given, with no range checks, so zero or negative sizes
        /// are kept.
        /// </summary>
        public int FormSettingFilter {
            get { return formSettingFilter; }
            set { formSettingFilter = value; }
        }

        public int FormSettingMinImageWidth {
            get { return formSettingMinImageWidth; }
            set { formSettingMinImageWidth = value; }
        }

        public int FormSettingMinImageHeight {
            get { return formSettingMinImageHeight; }
            set { formSettingMinImageHeight = value; }
        }

        public int FormSettingLeft {
            get { return formSettingLeft; }
            set { formSettingLeft = value; }
        }

        public int FormSettingTop {
            get { return formSettingTop; }
            set { formSettingTop = value; }
        }

        public int FormSettingWidth {
            get { return formSettingWidth; }
            set { formSettingWidth = value; }
        }

        public int FormSettingHeight {
            get { return formSettingHeight; }
            set { formSettingHeight = value; }
        }

        public bool FormSettingHideWhenInCollection {
            get { return formSettingHideWhenInCollection; }
            set { formSettingHideWhenInCollection = value; }
        }
    }
}
