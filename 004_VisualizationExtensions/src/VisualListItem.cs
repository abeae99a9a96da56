/*
 * Holds the state of one menu or selection-list entry: whether it is pinned, the host's cell
 * handle, its collection type and type name, and a page name. Each setter stores the new value and
 * raises PropertyChanged with the property's own name, but only when the value differs from the
 * stored one, so bound views refresh once per real change.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// An entry of a menu or a selection list (collections, pages, Auto DJ artists); a pinned one is marked as chosen.
    /// </summary>
    [Guid("CF0EBB2C-80DC-4485-B99B-CAFA6E5D4C80")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class VisualListItem : VisualComponent, IVisualListItem, INotifyPropertyChanged
    {
        private bool isPinned;
        private IntPtr cellAction = IntPtr.Zero;
        private CollectionType collectionType;
        private string collectionTypeName;
        private string pageName;

        /// <summary>
        /// An entry is always built with false for the base constructor's flag, while VisualSong
        /// passes its own isHeader value.
        /// </summary>
        public VisualListItem() : base(false)
        {
        }

        public bool IsPinned
        {
            get { return isPinned; }
            set
            {
                // Setting the same value again raises nothing, so setting IsPinned to true twice
                // notifies only once.
                if (isPinned != value)
                {
                    isPinned = value;
                    NotifyPropertyChanged("IsPinned");
                }
            }
        }

        /// <summary>
        /// The host's handle for this entry, passed through unchanged.
        /// </summary>
        public IntPtr CellAction
        {
            get { return cellAction; }
            set
            {
                // Only the handle's value is compared and stored; nothing here opens, keeps or
                // frees what it refers to.
                if (cellAction != value)
                {
                    cellAction = value;
                    NotifyPropertyChanged("CellAction");
                }
            }
        }

        public CollectionType CollectionType
        {
            get { return collectionType; }
            set
            {
                if (collectionType != value)
                {
                    collectionType = value;
                    NotifyPropertyChanged("CollectionType");
                }
            }
        }

        public string CollectionTypeName
        {
            get { return collectionTypeName; }
            set
            {
                // String != compares contents, not references, and a change from null to an empty
                // string still counts as a change and notifies.
                if (collectionTypeName != value)
                {
                    collectionTypeName = value;
                    NotifyPropertyChanged("CollectionTypeName");
                }
            }
        }

        public string PageName
        {
            get { return pageName; }
            set
            {
                if (pageName != value)
                {
                    pageName = value;
                    NotifyPropertyChanged("PageName");
                }
            }
        }
    }
}
