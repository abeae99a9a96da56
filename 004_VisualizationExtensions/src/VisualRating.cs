/*
 * A COM-visible rating component that adds no members of its own and passes its header flag
 * straight to the VisualComponent constructor.
 */
using System;
using LookupExtensions;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    [Guid("ED89B3A5-DE69-436B-9EB7-0312A582EE05")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class VisualRating : VisualComponent, IVisualRating, INotifyPropertyChanged
    {
        public VisualRating(bool isHeader) : base(isHeader)
        {            
        }                
    }
}
