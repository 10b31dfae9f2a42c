/*
 * Builds a list cell for one flight, laid out like the booking cell: price, take-off date and
 * available seats on the top row, a list image on the left, the take-off and landing places with
 * icons, and the flight kind and airline at the bottom. Here every binding path reads straight
 * from the context, and both the frame's outline and its background bind to the context's
 * OutlineColor. The constructor builds the view once through PrepareContentInternal, and
 * CellHeight sizes rows from the screen. On Android, OnParentSet hooks the owning page's
 * Disappearing event to release the images and the view once the cell has left that page.
 */
using Xamarin.Forms;
using TaltaTra.Ui.Default;
using System;

namespace TaltaTra.Ui
{
    /// <summary>
    /// Besides the binding context, the only state a cell keeps is the three image wrappers that
    /// the Disappearing handler releases.
    /// </summary>
    internal class FlightCell : ViewCell
    {
        /// <summary>
        /// Height request shared by the date, seats and place labels. Device.OnPlatform takes the
        /// iOS, Android and Windows Phone values in that order, so only the last of those gets 60.
        /// </summary>
        static int textHeight = Device.OnPlatform<int>(50, 50, 60);
        const int DateHeight = 30;
        const int SeparatorHeight = 0; 
        public FlightCell()
        {
            View = PrepareContentInternal();
        }

		/// <summary>
		/// Lower bound for CellHeight, so short screens still get 50-unit rows.
		/// </summary>
		static int cellHeightDefault = 50;

		/// <summary>
		/// One seventh of ScreenHeight() divided by Density(), rounded up and at least 50, so these
		/// rows come out shorter than booking rows on the same screen. With 1920 / 3 = 640, 640 / 7
		/// is about 91.4, which rounds up to 92. With 300 / 1, the result is 43, which is raised to
		/// 50. An IDeviceHook implementation must be registered before the first read.
		/// </summary>
		public static int CellHeight
		{
			get
			{
				var deviceHook = DependencyService.Get<Platform.IDeviceHook>(DependencyFetchTarget.GlobalInstance);
				return Math.Max(cellHeightDefault, (int)Math.Ceiling(deviceHook.ScreenHeight() / deviceHook.Density() / 7f));
			}
		}

        /// <summary>
        /// Builds the 4x4 grid and wraps it in a frame. Grid.Children.Add with four numbers takes
        /// left, right, top and bottom, with the right and bottom edges exclusive, so (1, 4, 3, 4)
        /// covers columns 1 to 3 of row 3. With two numbers it takes the column, then the row.
        /// </summary>
        internal Frame PrepareContentInternal()
        {
            var grid = new GridDefault
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = UiConstants.DefaultListItemBackgroundColor

            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

			// The fixed 28-unit column holds the take-off and landing icons, and the star columns
			// share the rest 1.5 : 2 : 1.5. On a grid 328 wide, that gives columns of 90, 28, 120
			// and 90.
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(28, GridUnitType.Absolute) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });


            // The image view is created here but only set up and placed after the price label. It
            // has to exist before the setup below uses it.
            image = new CachedImageViewDefault
            {
                Padding = new Thickness(1),
            };


			// Price sits top-left above the list image, two points larger than the other list text
			// and pushed to the bottom of its row.
			var priceLabel = new LabelViewDefault
			{
				Padding = UiConstants.SmallTextPadding,
			};
			priceLabel.Label.FontSize = UiConstants.DefaultListItemTextSize + 2;
			priceLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			priceLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			priceLabel.Label.VerticalTextAlignment = TextAlignment.End;
			priceLabel.Label.FontAttributes = FontAttributes.Bold;
			priceLabel.Label.SetBinding(Label.TextProperty, new Binding("PriceText"));
			grid.Children.Add(priceLabel, 0, 1, 0, 1);


            // Finishes setting up the image created earlier. It fills column 0 across rows 1 to 3,
            // below the price.
            image.Image.Aspect = Aspect.AspectFit;
            image.Image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("ImageForList"));
            grid.Children.Add(image, 0, 1, 1, 4);

			var takeOffDateTime = new LabelViewDefault
			{
				HeightRequest = textHeight,
				Padding = UiConstants.SmallTextPadding,
			};
			takeOffDateTime.Label.FontSize = UiConstants.DefaultListItemTextSize;
			takeOffDateTime.Label.TextColor = UiConstants.DefaultListItemTextColor;
			takeOffDateTime.Label.HorizontalTextAlignment = TextAlignment.Start;
			takeOffDateTime.Label.VerticalTextAlignment = TextAlignment.End;
			takeOffDateTime.Label.FontAttributes = FontAttributes.Italic;
			takeOffDateTime.Label.SetBinding(Label.TextProperty, new Binding("TakeOffDate"));
			grid.Children.Add(takeOffDateTime, 1, 3, 0, 1);


			// Seats text is right-aligned in the last column of the top row, across from the
			// take-off date in columns 1 and 2.
			var availableSeats = new LabelViewDefault
			{
				HeightRequest = textHeight,
				Padding = UiConstants.SmallTextPadding,
			};
			availableSeats.Label.FontSize = UiConstants.DefaultListItemTextSize;
			availableSeats.Label.TextColor = UiConstants.DefaultListItemTextColor;
			availableSeats.Label.HorizontalTextAlignment = TextAlignment.End;
			availableSeats.Label.VerticalTextAlignment = TextAlignment.End;
			availableSeats.Label.FontAttributes = FontAttributes.Italic;
			availableSeats.Label.SetBinding(Label.TextProperty, new Binding("AvailableSeatsFormatted"));
			grid.Children.Add(availableSeats, 3, 0);


            // Icon in the narrow column beside the take-off place. The landing icon uses the same
            // column one row lower.
            takeOffImageView = new ImageViewDefault
            {
                Padding = new Thickness(2),
            };
            takeOffImageView.Image.Aspect = Aspect.AspectFit;
            takeOffImageView.Image.SetBinding(Image.SourceProperty, new Binding("ImageForTakeOff"));
            grid.Children.Add(takeOffImageView, 1, 1);

            var takeOffPlaceLabel = new LabelViewDefault
            {
                HeightRequest = textHeight,
                Padding = UiConstants.SmallTextPadding,
            };
            takeOffPlaceLabel.Label.FontSize = UiConstants.DefaultListItemTextSize;
            takeOffPlaceLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
            takeOffPlaceLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
            takeOffPlaceLabel.Label.VerticalTextAlignment = TextAlignment.Center;
            takeOffPlaceLabel.Label.FontAttributes = FontAttributes.Bold;
            takeOffPlaceLabel.Label.SetBinding(Label.TextProperty, new Binding("StartFormatted"));
            grid.Children.Add(takeOffPlaceLabel, 2, 4, 1, 2);

            landingImageView = new ImageViewDefault
            {
                Padding = new Thickness(2),
            };
            landingImageView.Image.Aspect = Aspect.AspectFit;
            landingImageView.Image.SetBinding(Image.SourceProperty, new Binding("ImageForLanding"));
            grid.Children.Add(landingImageView, 1, 2);

            var landingPlaceLabel = new LabelViewDefault
            {
                HeightRequest = textHeight,
                Padding = UiConstants.SmallTextPadding,
            };
            landingPlaceLabel.Label.FontSize = UiConstants.DefaultListItemTextSize;
            landingPlaceLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
            landingPlaceLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
            landingPlaceLabel.Label.VerticalTextAlignment = TextAlignment.Center;
            landingPlaceLabel.Label.FontAttributes = FontAttributes.Bold;
            landingPlaceLabel.Label.SetBinding(Label.TextProperty, new Binding("EndFormatted"));
            grid.Children.Add(landingPlaceLabel, 2, 4, 2, 3);

            // Spans columns 1 to 3 of the auto-height bottom row, so it sits under the icons and
            // places while column 0 stays with the list image.
            var FlightKindAndCompanyInfoLabel = new LabelViewDefault
			{
				Padding = UiConstants.SmallTextPadding,
			};
			FlightKindAndCompanyInfoLabel.Label.FontSize = UiConstants.DefaultListItemSmallTextSize;
			FlightKindAndCompanyInfoLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			FlightKindAndCompanyInfoLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			FlightKindAndCompanyInfoLabel.Label.VerticalTextAlignment = TextAlignment.Start;
			FlightKindAndCompanyInfoLabel.Label.FontAttributes = FontAttributes.Italic;
			FlightKindAndCompanyInfoLabel.Label.SetBinding(Label.TextProperty, new Binding("FlightKindAndCompany"));
            grid.Children.Add(FlightKindAndCompanyInfoLabel, 1, 4, 3, 4);

			// The 2-unit padding shows the frame's background as a thin ring around the grid.
			// IsClippedToBounds keeps the grid's content inside it.
			var frame = new Frame
			{
				Content = grid,
				OutlineColor = Color.Gray,
				BackgroundColor = Color.Gray,
				Padding = 2.0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				IsClippedToBounds = true
			};
			// Both colors are bound to the same OutlineColor value, so each item's ring and
			// outline share one color in place of the gray set above.
			frame.SetBinding(Frame.OutlineColorProperty, new Binding("OutlineColor"));
			frame.SetBinding(Frame.BackgroundColorProperty, new Binding("OutlineColor"));
			return frame;
		}


        /// <summary>
        /// These are fields so that the Disappearing handler can reach the image views after
        /// construction. Only their inner Image is cleared, not the fields.
        /// </summary>
        CachedImageViewDefault image;
		ImageViewDefault takeOffImageView;
        ImageViewDefault landingImageView;


		/// <summary>
		/// On Android, this finds the owning Page and frees image memory once the cell is no longer
		/// on it. A handler is added on every parent change and is never unsubscribed.
		/// </summary>
		protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Device.OS == TargetPlatform.Android)
            {
                // Walks up through Parent until a Page is found. If there is no Page ancestor, the
                // loop ends at null and nothing is subscribed.
                Page page = null;
                Element p = this;
                while (page == null && p != null)
                {
                    page = p as Page;
                    if (page == null && p != null)
                    {
                        p = p.Parent;
                    }
                }
                if (page != null)
                {
                    page.Disappearing += (sender, e) =>
                    {
                        // A page only covered by another one shows its cells again on return,
                        // so only a cell no longer on the page lets go of its view.
                        for (Element shown = Parent; shown != null; shown = shown.Parent)
                        {
                            if (shown == page)
                            {
                                return;
                            }
                        }

                        // More than one handler may fire for the same cell. After the first run
                        // each Image is null, so these checks make the later runs skip the
                        // release. Each binding is removed before Source is cleared so the context
                        // cannot set the image again.
                        if (image != null && image.Image != null)
                        {
                            image.Image.RemoveBinding(FFImageLoading.Forms.CachedImage.SourceProperty);
                            image.Image.Source = null;
                            image.Image = null;
                        }

						if (takeOffImageView != null && takeOffImageView.Image != null)
						{
							takeOffImageView.Image.RemoveBinding(Image.SourceProperty);
							takeOffImageView.Image.Source = null;
							takeOffImageView.Image = null;
						}

						if (landingImageView != null && landingImageView.Image != null)
						{
							landingImageView.Image.RemoveBinding(Image.SourceProperty);
							landingImageView.Image.Source = null;
							landingImageView.Image = null;
						}

                        // After this the cell has no data and no view.
                        BindingContext = null;
                        View = null;

                    };
                }
            }
        }
    }
}
