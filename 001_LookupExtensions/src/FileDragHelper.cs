using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  [ComVisible(true)]
  [Guid("7C8C3A09-8AA0-478E-A911-0CE2B7DC85E3")]
  [ClassInterface(ClassInterfaceType.None)]
  public class FileDragHelper : IFileDragHelper
  {
    /// <summary>
    /// The hidden list box only serves as the control that starts the drag operation.
    /// </summary>
    private ListBox listBox = new ListBox();
    private List<String> files = new List<String>();

    public FileDragHelper()
    {
    }

    public void AddFile(string file)
    {
      files.Add(file);
    }

    public void Execute()
    {
      string[] fileNames = new string[files.Count];
      int count = 0;
      foreach (string file in files)
      {
        fileNames[count] = file;
        count++;
      }

      // Only DataObject objects can be dropped on a target; Mono starts no drag from a control without a handle
      listBox.CreateControl();
      listBox.DoDragDrop(new DataObject(DataFormats.FileDrop, fileNames), DragDropEffects.Copy);

      // The list is emptied after each drag, so files must be added again before the next one.
      files.Clear();
    }
  }
}
