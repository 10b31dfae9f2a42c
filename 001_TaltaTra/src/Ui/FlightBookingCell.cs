/*
 * Builds a list cell that shows one booking: price, take-off date and status on the top row, a
 * large list image on the left, the take-off and landing places with small icons beside them, and
 * the flight kind and airline line at the bottom. The constructor calls PrepareContentInternal
 * once to build the whole view tree. Its labels and images bind to paths under the context's
 * Flight object, except Status, which is read from the context itself. CellHeight gives list code
 * a row height based on the screen. On Android, OnParentSet hooks the owning page's Disappearing
 * event so that, once the cell has left that page, the three image views kept in fields are
 * unbound and dropped, followed by the whole view.
 */
using Xamarin.Forms;
using TaltaTra.Ui.Default;
using System;

namespace TaltaTra.Ui
{
    /// <summary>
    /// Besides the binding context, the only state a cell keeps is the three image wrappers the
    /// Disappearing handler must reach later.
    /// </summary>
    class FlightBookingCell : ViewCell
    {
        /// <summary>
        /// Height request shared by the date, status and place labels. Device.OnPlatform takes the
        /// iOS, Android and Windows Phone values in that order, so only the last of those gets 60.
        /// </summary>
        static int textHeight = Device.OnPlatform<int>(50, 50, 60);
        const int DateHeight = 30;
        const int SeparatorHeight = 0; 
        public FlightBookingCell()
        {
            View = PrepareContentInternal();
        }

        /// <summary>
        /// Lower bound for CellHeight, so very short screens still get 50-unit rows.
        /// </summary>
        static int cellHeightDefault = 50;

        /// <summary>
        /// One fifth of ScreenHeight() divided by Density(), rounded up and never below 50. For
        /// example, a height of 1920 at density 3 gives 640, and 640 / 5 = 128. A height of 200 at
        /// density 1 gives 40, so 50 is returned instead. The hook is fetched on every read as a
        /// global instance, so an IDeviceHook implementation must be registered before the first
        /// read.
        /// </summary>
        internal static int CellHeight
        {
            get
            {
                var deviceHook = DependencyService.Get<Platform.IDeviceHook>(DependencyFetchTarget.GlobalInstance);
                return Math.Max(cellHeightDefault, (int)Math.Ceiling(deviceHook.ScreenHeight() / deviceHook.Density() / 5f));
            }
        }

        /// <summary>
        /// Builds the 4x4 grid, places each child by column and row, and wraps the grid in a gray
        /// frame. Grid.Children.Add with four numbers takes left, right, top and bottom, with the
        /// right and bottom edges exclusive, so (1, 3, 0, 1) covers columns 1 and 2 of row 0. With
        /// two numbers it takes the column, then the row.
        /// </summary>
        internal Frame PrepareContentInternal()
        {
            var grid = new GridDefault
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = UiConstants.DefaultListItemBackgroundColor

            };
            // Three equal star rows are for the date line, the take-off place and the landing place.
            // The auto row at the bottom grows to fit the flight kind and airline text.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

			// The 28-unit column holds the small take-off and landing icons, and the star columns
			// split the rest 1.5 : 2 : 1.5. On a grid 328 wide, 300 remain, so the columns get 90,
			// 28, 120 and 90.
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(28, GridUnitType.Absolute) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });



			// Price sits in the top-left cell above the list image, two points larger than the
			// other list text and pushed to the bottom of its row.
			var priceLabel = new LabelViewDefault
			{
				Padding = UiConstants.SmallTextPadding,
			};
			priceLabel.Label.FontSize = UiConstants.DefaultListItemTextSize + 2;
			priceLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			priceLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			priceLabel.Label.VerticalTextAlignment = TextAlignment.End;
			priceLabel.Label.FontAttributes = FontAttributes.Bold;
			priceLabel.Label.SetBinding(Label.TextProperty, new Binding("Flight.PriceText"));
			grid.Children.Add(priceLabel, 0, 1, 0, 1);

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
			takeOffDateTime.Label.SetBinding(Label.TextProperty, new Binding("Flight.TakeOffDate"));
			grid.Children.Add(takeOffDateTime, 1, 3, 0, 1);

			// Status is right-aligned in the last column of the top row, opposite the take-off
			// date, which spans the two middle columns.
			var isSold = new LabelViewDefault
			{
				HeightRequest = textHeight,
				Padding = UiConstants.SmallTextPadding,
			};
			isSold.Label.FontSize = UiConstants.DefaultListItemTextSize;
			isSold.Label.TextColor = UiConstants.DefaultListItemTextColor;
			isSold.Label.HorizontalTextAlignment = TextAlignment.End;
			isSold.Label.VerticalTextAlignment = TextAlignment.End;
			isSold.Label.FontAttributes = FontAttributes.Italic;
			isSold.Label.SetBinding(Label.TextProperty, new Binding("Status"));
			grid.Children.Add(isSold, 3, 0);

            // Assigned to a field rather than a local so the Disappearing handler can release it
            // later. It fills column 0 across rows 1 to 3, beneath the price.
            image = new CachedImageViewDefault
            {
                Padding = new Thickness(1),
            };
            image.Image.Aspect = Aspect.AspectFit;
            image.Image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Flight.ImageForList"));
            grid.Children.Add(image, 0, 1, 1, 4);

            // Icon in the narrow column next to the take-off place. The landing icon goes in the
            // same column one row lower.
            takeOffImageView = new ImageViewDefault
            {
                Padding = new Thickness(2),
            };
            takeOffImageView.Image.Aspect = Aspect.AspectFit;
            takeOffImageView.Image.SetBinding(Image.SourceProperty, new Binding("Flight.ImageForTakeOff"));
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
            takeOffPlaceLabel.Label.SetBinding(Label.TextProperty, new Binding("Flight.StartFormatted"));
            // Places span columns 2–3 so long place names can reach the right edge.
            grid.Children.Add(takeOffPlaceLabel, 2, 4, 1, 2);

            landingImageView = new ImageViewDefault
            {
                Padding = new Thickness(2),
            };
            landingImageView.Image.Aspect = Aspect.AspectFit;
            landingImageView.Image.SetBinding(Image.SourceProperty, new Binding("Flight.ImageForLanding"));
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
            landingPlaceLabel.Label.SetBinding(Label.TextProperty, new Binding("Flight.EndFormatted"));
            grid.Children.Add(landingPlaceLabel, 2, 4, 2, 3);

            // Spans columns 1 to 3 of the auto-height bottom row, so it lines up under the icons
            // and places and leaves column 0 to the list image.
            var FlightKindAndCompanyInfoLabel = new LabelViewDefault
			{
				Padding = UiConstants.SmallTextPadding,
			};
			FlightKindAndCompanyInfoLabel.Label.FontSize = UiConstants.DefaultListItemSmallTextSize;
			FlightKindAndCompanyInfoLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			FlightKindAndCompanyInfoLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			FlightKindAndCompanyInfoLabel.Label.VerticalTextAlignment = TextAlignment.Start;
			FlightKindAndCompanyInfoLabel.Label.FontAttributes = FontAttributes.Italic;
			FlightKindAndCompanyInfoLabel.Label.SetBinding(Label.TextProperty, new Binding("Flight.FlightKindAndCompany"));
            grid.Children.Add(FlightKindAndCompanyInfoLabel, 1, 4, 3, 4);

			// The 2-unit padding over a gray background shows as a gray border around the grid's
			// own background color. IsClippedToBounds keeps the grid's content inside that border.
			var frame = new Frame
			{
				Content = grid,
				OutlineColor = Color.Gray,
				BackgroundColor = Color.Gray,
				Padding = 2f,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				IsClippedToBounds = true
			};
			return frame;
		}


        /// <summary>
        /// The handler clears the Image inside each of these wrappers but never sets the wrapper
        /// fields themselves to null.
        /// </summary>
        CachedImageViewDefault image;
		ImageViewDefault takeOffImageView;
        ImageViewDefault landingImageView;


		/// <summary>
		/// On Android, this walks up from the cell to its enclosing Page and hooks Disappearing so
		/// image memory is released once the cell is no longer on the page. Each parent change adds
		/// another handler, and the handler is never removed.
		/// </summary>
		protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Device.OS == TargetPlatform.Android)
            {
                // Walks up from the cell through Parent until it reaches a Page. If no ancestor is
                // a Page, as when the parent has just been cleared, the loop ends at null and no
                // handler is added.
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

                        // Each handler runs once per Disappearing, and more than one may be
                        // attached. After the first run every Image is null, so these checks make
                        // later runs skip the release. The binding is removed before Source is
                        // cleared so the context cannot push an image back in.
                        if (image != null && image.Image != null)
                        {
                            image.Image.RemoveBinding(FFImageLoading.Forms.CachedImage.SourceProperty);
                            image.Image.Source = null;
                            // Nulling the Image property cuts the wrapper's hold on the image
                            // view.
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

                        // With a null binding context the remaining label bindings no longer read
                        // from the item, and setting View to null lets go of the whole frame and
                        // grid.
                        BindingContext = null;
                        View = null;

                    };
                }
            }
        }
    }
}
