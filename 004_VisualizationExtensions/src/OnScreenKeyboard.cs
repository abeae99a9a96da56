/*
 * Drives a touch keyboard whose keys are player actions: BuildKeyboard labels the character keys
 * from one line of the configured character sets, and KeyPressed turns presses into edits on the
 * text box held in TouchedTextBox. Shift is one-shot, as every other key clears it. Characters are
 * delivered as text input events on the target, so they arrive as typed text.
 */
using System;
using System.Windows.Documents;
using System.Windows.Input;

namespace VisualizationExtensions
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class OnScreenKeyboard
  {
    private static OnScreenKeyboard instance;
    /// <summary>
    /// Created on first access and shared afterwards.
    /// </summary>
    public static OnScreenKeyboard Instance { get { if (instance == null) instance = new OnScreenKeyboard(); return instance; } }
    /// <summary>
    /// Line of KeyboardCharSets currently shown; kept across rebuilds and clamped to the last line
    /// if the list gets shorter.
    /// </summary>
    private int charSetIndex = 0;  // Remember the index
    private bool shiftDown = false;
    private TouchTextBox touchedTextBox = null;

    public void BuildKeyboard()
    {
      string[] charSetList = GetCharSetList();
      if (charSetList.Length == 0)
        return; // Can't build keyboard yet

      if (!(charSetIndex < charSetList.Length)) // Keep it within range
        charSetIndex = charSetList.Length - 1;

      string charSet = charSetList[charSetIndex];  // Character of the line

      string key;

      // Fills 27 consecutive action types starting at Key_C1 from one character-set line. Example:
      // with "abc", the first three keys show A, B and C, and the other 24 are blank.
      int actionIndex = (int)PlayerActionType.Key_C1;
      for (int keyIndex=0; keyIndex < 27; keyIndex++)
      {
        if (keyIndex < charSet.Length)
          key = charSet[keyIndex].ToString();
        else
          key = "";
        PlayerAction playerAction = PlayerActionManager.Instance.GetAction((PlayerActionType)actionIndex);
        playerAction.Text = key.ToUpper();  // To handle the shift stuff later or the localized stuff won't work
        actionIndex++;
      }
    }
    private static string[] GetCharSetList()
    {
      // Lines may be separated by CRLF or LF; CRLF is reduced to LF before splitting.
      string[] charSetList = PlayerActionManager.Instance.KeyboardCharSets.Replace("\r\n", "\n").Split('\n');
      return charSetList;
    }

    public void ChangeCharSet()
    {
      string[] charSetList = GetCharSetList();
      charSetIndex++;
      if (charSetIndex >= charSetList.Length || charSetIndex > 2)
        charSetIndex = 0;

      PlayerAction playerAction = PlayerActionManager.Instance.GetAction(PlayerActionType.Key_ChangeCharSet);
      playerAction.StateIndex = charSetIndex;
      BuildKeyboard();
    }

    /// <summary>
    /// Ignores presses when no text box or target is set. Labels are upper case, so a character key
    /// sends its label lowercased unless Shift was pressed just before.
    /// </summary>
    public void KeyPressed(PlayerAction playerAction)
    {
      if (touchedTextBox == null || touchedTextBox.Target == null) return; // Nobody to feed

      switch (playerAction.Type)
      {
        case PlayerActionType.Key_BackSpace:
          shiftDown = false;
          EditingCommands.Backspace.Execute(null, touchedTextBox.Target);
          break;
        case PlayerActionType.Key_Shift:
          shiftDown = !shiftDown;
          break;
        case PlayerActionType.Key_Enter:
          shiftDown = false;
          if (touchedTextBox != null)
           touchedTextBox.ExecuteAction();
          break;
        case PlayerActionType.Key_Space:
          shiftDown = false;
          SendKey(" ");
          break;
        case PlayerActionType.Key_Clear:
          shiftDown = false;
          if (touchedTextBox != null)
           touchedTextBox.Text = String.Empty;
          break;
        case PlayerActionType.Key_ChangeCharSet:
          shiftDown = false;
          ChangeCharSet();
          break;
        default:
          string key;
          if (shiftDown)
            key = playerAction.Text.ToUpper();
          else 
            key = playerAction.Text.ToLower();
          shiftDown = false;
          SendKey(key);
          break;
      }
      // Keeps the Shift key's checked state in step with shiftDown after every press.
      VisualizationExtensions.PlayerActionManager.Instance.GetAction(VisualizationExtensions.PlayerActionType.Key_Shift).Checked = shiftDown;
    }
    /// <summary>
    /// Raises TextInput with a new TextComposition directly on the target, as if the text came from
    /// the keyboard; callers must make sure touchedTextBox and its Target are set.
    /// </summary>
    private void SendKey(string key)
    {
      // Send the text with the right stuff included
      touchedTextBox.Target.RaiseEvent(new TextCompositionEventArgs(Keyboard.PrimaryDevice, 
        new TextComposition(InputManager.Current, touchedTextBox.Target, key ))
      { RoutedEvent = TextCompositionManager.TextInputEvent});
    }
    public TouchTextBox TouchedTextBox { get { return touchedTextBox; } set { touchedTextBox = value; } }
  }

}
