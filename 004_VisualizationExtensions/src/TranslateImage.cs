/*
 * A Grid that shows one lazily created Image child and lays it out from Source, Stretch and
 * VerticalPosition. Changes to Source, Stretch, ActualWidth or ActualHeight call UpdatePosition,
 * which resets the child's size, alignment and margin. With UniformToFill and an image relatively
 * narrower than the panel, the image fills the width and its overflowing height is shifted by
 * VerticalPosition: 0 shows the top and 1 the bottom. Other cases centre the image and let the
 * Image apply the stretch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VisualizationExtensions
{
	public class TranslateImage : Grid
	{
		/// <summary>
		/// Fraction of the vertical overflow hidden above the panel; the default 0.5 centres the
		/// image.
		/// </summary>
		public static readonly DependencyProperty VerticalPositionProperty = DependencyProperty.RegisterAttached("VerticalPosition", typeof(double), typeof(TranslateImage),
				new FrameworkPropertyMetadata(0.5));
		public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source", typeof(ImageSource), typeof(TranslateImage),
				new FrameworkPropertyMetadata(default(ImageSource), OnSourceChanged));
		public static readonly DependencyProperty StretchProperty = DependencyProperty.RegisterAttached("Stretch", typeof(Stretch), typeof(TranslateImage),
				new FrameworkPropertyMetadata(Stretch.None, OnStretchChanged));
		/// <summary>
		/// Created on the first UpdatePosition and reused afterwards.
		/// </summary>
		private Image image;

		public double VerticalPosition
		{
			get { return (double)GetValue(VerticalPositionProperty); }
			set { SetValue(VerticalPositionProperty, value); }
		}
		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}
		public Stretch Stretch
		{
			get { return (Stretch)GetValue(StretchProperty); }
			set { SetValue(StretchProperty, value); }
		}
		private static void OnSourceChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var translateImage = target as TranslateImage;
			if (translateImage != null)
			{
				translateImage.UpdatePosition();
			}
		}
		private static void OnStretchChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var translateImage = target as TranslateImage;
			if (translateImage != null)
			{
				translateImage.UpdatePosition();
			}
		}
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == ActualHeightProperty || e.Property == ActualWidthProperty)
			{
				UpdatePosition();
			}
		}
		private void UpdatePosition()
		{
			if (image == null)
			{
				image = new Image();
				Children.Add(image);
			}
			image.Source = Source;
			// Clipping hides the parts that UniformToFill pushes outside the panel.
			ClipToBounds = true;
			if (image.Source != null)
			{
				if (Stretch == Stretch.UniformToFill)
				{
					var sourceAspect = Source.Width / Source.Height;
					// Compares the width the image would have at panel height with the panel
					// width. For example, a 400x300 source (aspect 1.33) in an 800x400 panel gives
					// 533 < 800, so this branch runs.
					if ((sourceAspect * ActualHeight < ActualWidth))
					{
						// put it "maximized" in the width and the height is then equal or larger
						// the image is translated along the Y - axis
						image.Stretch = Stretch.Fill;
						image.VerticalAlignment = VerticalAlignment.Top;
						image.HorizontalAlignment = HorizontalAlignment.Center;
						image.Width = ActualWidth;
						image.Height = ActualWidth / sourceAspect;
						var heightAdjustment = image.Height - ActualHeight;
						// Continuing the example: height 600 gives an overflow of 200, and
						// VerticalPosition 0.5 gives a top margin of -100, showing the middle
						// band.
						image.Margin = new Thickness(0, -heightAdjustment * VerticalPosition, 0, 0);
					}
					else
					{
						// put it in the middle, clip the edges
						image.Width = Double.NaN;
						image.Height = Double.NaN;
						image.VerticalAlignment = VerticalAlignment.Center;
						image.HorizontalAlignment = HorizontalAlignment.Center;
						image.Stretch = Stretch;
						image.Margin = new Thickness(0, 0, 0, 0);
					}
				}
				else
				{
					// Other stretch modes, Stretch.None by default, are handed to the Image
					// unchanged.
					image.Width = Double.NaN;
					image.Height = Double.NaN;
					image.VerticalAlignment = VerticalAlignment.Center;
					image.HorizontalAlignment = HorizontalAlignment.Center;
					image.Stretch = Stretch;
					image.Margin = new Thickness(0, 0, 0, 0);

				}
			}
		}
	}
}
