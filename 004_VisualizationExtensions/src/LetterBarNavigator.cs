/*
 * Fills a vertical strip with one capital letter per text line, each read from the sort name of
 * the item at an evenly spaced scroll position of the attached ComponentScrollPanel. A TextBlock
 * set before initialization is adopted as a child and receives the letters; without it nothing is
 * filled. FillLetterBar rebuilds the text on every resize and on every CollectionChanged from the
 * attached panel, finding items through GetNearestComponent. It hides the strip when the list is
 * unsorted, no letter bar is requested, or no letter was found.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LetterBarNavigator : Grid
    {
        private TextBlock ownedTextBlock = null;

		public TextBlock TextBlock
		{
			get { return (TextBlock)GetValue(TextBlockProperty); }
			set { SetValue(TextBlockProperty, value); }
		}

        public static DependencyProperty TextBlockProperty = DependencyProperty.RegisterAttached("TextBlock",
                                                                       typeof(System.Windows.Controls.TextBlock),
                                                                       typeof(LetterBarNavigator), new UIPropertyMetadata((PropertyChangedCallback)null));

		public ComponentScrollPanel ComponentScrollPanel
		{
			get { return (ComponentScrollPanel)GetValue(ComponentScrollPanelProperty); }
			set { SetValue(ComponentScrollPanelProperty, value); }
		}

        public static readonly DependencyProperty ComponentScrollPanelProperty = DependencyProperty.RegisterAttached("ComponentScrollPanel",
                                                                      typeof(ComponentScrollPanel),
                                                                      typeof(LetterBarNavigator),
                                                                      new UIPropertyMetadata(null, new PropertyChangedCallback(OnComponentScrollPanelChanged)));


        public double LetterSpacing
        {
            get { return (double)GetValue(LetterSpacingProperty); }
            set { SetValue(LetterSpacingProperty, value); }
        }

        public static readonly DependencyProperty LetterSpacingProperty = DependencyProperty.RegisterAttached("LetterSpacing",
                                                                      typeof(double),
                                                                      typeof(LetterBarNavigator),
                                                                      new UIPropertyMetadata(0.0));

        private static void OnComponentScrollPanelChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            LetterBarNavigator lbn = target as LetterBarNavigator;
            if (lbn != null)
            {
                // Delegates made from the same instance method compare equal, so this removes the
                // handler that was added for the old panel. Assigning a panel does not refill the
                // bar; that waits for the next resize or collection change.
                ComponentScrollPanel oldCsp = (ComponentScrollPanel)e.OldValue;
                if (oldCsp != null)
                    oldCsp.CollectionChanged -= new EventHandler(lbn.ComponentScrollPanel_CollectionChanged);
                ComponentScrollPanel csp = (ComponentScrollPanel)e.NewValue;
                if (csp != null)
                {
                    // Only the panel assigned now calls back into this navigator.
                    csp.CollectionChanged += new EventHandler(lbn.ComponentScrollPanel_CollectionChanged);
                }
            }
        }


        public LetterBarNavigator()
        {
            SizeChanged += new SizeChangedEventHandler(LetterBarNavigator_SizeChanged);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (TextBlock != null)
            {
                // BlockLineHeight makes every line exactly LineHeight tall, which FillLetterBar
                // relies on to split the height into equal slots.
                ownedTextBlock = TextBlock;
                ownedTextBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                ownedTextBlock.TextAlignment = TextAlignment.Center;
                Children.Add(ownedTextBlock);
            }
        }

        private void ComponentScrollPanel_CollectionChanged(object sender, EventArgs e)
        {
            FillLetterBar();
        }

        private void LetterBarNavigator_SizeChanged(object sender, SizeChangedEventArgs e)
        {
			FillLetterBar();
        }

        /// <summary>
        /// Set while FillLetterBar runs, so a call that arrives while a fill is in progress returns
        /// at once.
        /// </summary>
        private bool busy = false;

        private void FillLetterBar()
        {
            if (busy || ownedTextBlock == null)
                return;
            
            busy = true;
            ComponentScrollPanel scrollPanel = ComponentScrollPanel;
            if (scrollPanel != null && scrollPanel.KineticScrollPanel.ContentPanel != null && IsOrdered() && scrollPanel.LetterBarRequested)
            {
                ownedTextBlock.LineHeight = ownedTextBlock.FontSize + LetterSpacing;
                StringBuilder sb = new StringBuilder();
                // Printed until the first item is found; if it is still set after the loop, the
                // strip is hidden.
                string last_letter = "-";
                // Example: ActualHeight 210, FontSize 12 and LetterSpacing 8 give a line height of
                // 20 and 10 lines. The line height is then stretched to 21 so the lines fill the
                // whole height.
                int maximal_size = (int)(ActualHeight / ownedTextBlock.LineHeight);
                // At least two lines are needed because the sample spacing divides by maximal_size
                // - 1; with fewer, the text stays empty and the strip is hidden.
                if (maximal_size > 1)
                {
                    ownedTextBlock.LineHeight = ActualHeight / maximal_size;
                    // Passed by reference so each search resumes at the row of the previous hit,
                    // which works because sample positions only increase.
                    int nearestRowIndex = 0;
                 
                    int keyColumnIndex = 0;
                    // When every item starts with the same letter, the second character is shown
                    // instead so the bar still varies. Like the bar, this skips headers and items
                    // without a sort name.
                    var keyColumnsFirstItems = scrollPanel.CurrentComponentList.Components.Where(component => !component.IsHeader && !String.IsNullOrEmpty(component.SortName)).Select(component => component.SortName.Substring(0,1).ToUpper()).GroupBy(component => component).Count();
                    if (keyColumnsFirstItems == 1)
                        keyColumnIndex = 1;

                    for (int i = 0; i < maximal_size; i++)
                    {
                        // With 10 lines, line i samples i/9 of the scrollable size, so the first
                        // line reads the top and the last line reads the very end.
                        double relativePos = (double)i / (double)(maximal_size - 1);
                        double scrollPos = scrollPanel.KineticScrollPanel.ScrollViewerScrollableSize * relativePos;
                        VisualComponent vc = GetNearestComponent(ref nearestRowIndex, scrollPos);
                        // If no item is found, or its sort name is too short for the chosen
                        // character, the previous letter is repeated on this line.
                        if (vc != null && vc.SortName != null && vc.SortName.Length > keyColumnIndex)
                        {
                            last_letter = vc.SortName.Substring(keyColumnIndex, 1).ToUpper();
                        }
                        sb.Append(last_letter);
                        sb.AppendLine();
                    }

                }
                ownedTextBlock.Text = sb.ToString();
                if (last_letter != "-")
                    Visibility = Visibility.Visible;
                else
                    Visibility = Visibility.Hidden;
            }
            else
            {
                ownedTextBlock.Text = String.Empty;
                Visibility = Visibility.Hidden;
            }
            busy = false;
        }

        /// <summary>
        /// Scans rows from rowIndex and returns the item in the first column of the first row
        /// placed at or below pos, provided that item is not a header and has a non-empty sort
        /// name. The matching row is stored back into rowIndex. Rows without columns are skipped,
        /// and null means no such row remains.
        /// </summary>
        protected VisualComponent GetNearestComponent(ref int rowIndex, double pos)
        {
            int rowCount = ComponentScrollPanel.Rows.Count;

            for (int index = rowIndex; index < rowCount; index++)
            {
                var row = ComponentScrollPanel.Rows[index];
                if (row.Columns.Count > 0)
                {
                    var gridItem = row.Columns[0];
                    double itemPos = gridItem.Position.Y;
                    if (itemPos >= pos)
                    {
                        VisualComponent vc = gridItem.VisualComponent;
                        if (vc != null && !vc.IsHeader && !String.IsNullOrEmpty(vc.SortName))
                        {
                            rowIndex = index;
                            return vc;
                        }
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Checks that non-header sort names never decrease under String.Compare, starting from an
        /// empty string. Since that method sorts null before any string, a non-header item with a
        /// null sort name makes this return false.
        /// </summary>
        protected bool IsOrdered()
        {
            string compare = "";

            foreach (VisualComponent vc in ComponentScrollPanel.CurrentComponentList.Components)
            {
                if (!vc.IsHeader)
                {
                    if (String.Compare(compare, vc.SortName) > 0)
                        return false;

                    compare = vc.SortName;
                }
            }
            return true;
        }
    }
}
