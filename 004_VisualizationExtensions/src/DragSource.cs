/*
 * Observable holder for the component being dragged and for whether the drag carries a multiple
 * selection. Each setter raises PropertyChanged only when the value actually changes.
 */
using System.ComponentModel;

namespace VisualizationExtensions
{
    public class DragSource : INotifyPropertyChanged
    {
        private VisualComponent component = null;
        public VisualComponent Component
        {
            get { return component; }
            set
            {
                if (component != value)
                {
                    component = value;
                    NotifyPropertyChanged("Component");
                }
            }
        }

        private bool isMultiselect = false;
        public bool IsMultiselect
        {
            get { return isMultiselect; }
            set
            {
                if (isMultiselect != value)
                {
                    isMultiselect = value;
                    NotifyPropertyChanged("IsMultiselect");
                }
            }
        }

        /// <summary>
        /// Raised with the property name after the new value is stored, so listeners that read the
        /// property see the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }



    }
}
