/*
 * Builds a fixed grid that shows one flight. Each label and image is bound by property name (for
 * example "PriceText" or "ImageForTakeOff") to whatever object is set as BindingContext, so the
 * panel only renders and holds no flight data of its own. Clicks on the previous and next buttons
 * are forwarded to the PreviousFlightClicked and NextFlightClicked actions that the owner assigns.
 * Dispose undoes the three image bindings, clears their sources and then drops the BindingContext.
 */
using System;
using Xamarin.Forms;

namespace TaltaTra.Ui
{
	internal class FlightInformationPanel : Grid
	{
		#region Constants

		private const int DateHeight = 30;

		private const int SeparatorHeight = 0;

		#endregion

		#region Variables

		/// <summary>
		/// Requested height of the date, seats, start and end labels, chosen with OnPlatform's iOS,
		/// Android, WinPhone argument order: 50, 50 and 60.
		/// </summary>
		private static int textHeight = Device.OnPlatform<int> (50, 50, 60);

		private Ui.Default.CachedImageViewDefault image;
		private Ui.Default.ImageViewDefault takeOffImageView;
		private Ui.Default.ImageViewDefault landingImageView;

		private Button previousFlight;
		private Button nextFlight;

		private StackLayout stackPreviousNext;
				
		#endregion

		#region Events

		/// <summary>
		/// Invoked with no arguments when the next-flight button is clicked; while it is null,
		/// clicks are ignored.
		/// </summary>
		public Action NextFlightClicked { get; set; }

		public Action PreviousFlightClicked { get; set; }

		#endregion

		#region Constructors

		public FlightInformationPanel ()
		{			
			VerticalOptions  = LayoutOptions.Start;
			HorizontalOptions = LayoutOptions.Start;
			
			Padding  = new Thickness (0);
			
			RowSpacing = 0;
			ColumnSpacing = 0;
			// Three star rows share the height equally, after the last Auto row has taken the
			// height of the flight kind and company label.
			RowDefinitions = new RowDefinitionCollection () {
				new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) }, 
				new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) }, 
				new RowDefinition () { Height = new GridLength (1, GridUnitType.Star) }, 
				new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto) }, 
			};

			// The 28-unit column holds the take-off and landing icons; the three star columns
			// split the remaining width 1.5:2:1.5, so 300 units left gives 90, 120 and 90.
			ColumnDefinitions = new ColumnDefinitionCollection () {
				new ColumnDefinition () { Width = new GridLength (1.5, GridUnitType.Star) },
				new ColumnDefinition () { Width = new GridLength (28, GridUnitType.Absolute) },
				new ColumnDefinition () { Width = new GridLength (2, GridUnitType.Star) },
				new ColumnDefinition () { Width = new GridLength (1.5, GridUnitType.Star) },
			};

			Ui.Default.LabelViewDefault priceLabel = new Ui.Default.LabelViewDefault () { Padding = UiConstants.SmallTextPadding };
			priceLabel.Label.FontSize = UiConstants.DefaultListItemTextSize + 2;
			priceLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			priceLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			priceLabel.Label.VerticalTextAlignment = TextAlignment.End;	
			priceLabel.Label.FontAttributes = FontAttributes.Bold;
			priceLabel.Label.SetBinding (Label.TextProperty, "PriceText");
			// The four-number Add takes left, right, top and bottom, with right and bottom
			// exclusive, so (0, 1, 0, 1) is the single cell at column 0, row 0.
			Children.Add (priceLabel, 0, 1, 0, 1);

			Ui.Default.LabelViewDefault dateLabel = new Ui.Default.LabelViewDefault () { HeightRequest = textHeight, Padding = UiConstants.SmallTextPadding };
			dateLabel.Label.FontSize = UiConstants.DefaultListItemTextSize;
			dateLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			dateLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			dateLabel.Label.VerticalTextAlignment = TextAlignment.End;
			dateLabel.Label.FontAttributes = FontAttributes.Italic;
			dateLabel.Label.SetBinding (Label.TextProperty, "TakeOffDate");
			// Spans columns 1 and 2 of the top row, over the icon column and the middle text
			// column.
			Children.Add (dateLabel, 1, 3, 0, 1);

			Ui.Default.LabelViewDefault seatsLabel = new Ui.Default.LabelViewDefault () { HeightRequest = textHeight, Padding = UiConstants.SmallTextPadding };
			seatsLabel.Label.FontSize = UiConstants.DefaultListItemTextSize;
			seatsLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			seatsLabel.Label.HorizontalTextAlignment = TextAlignment.End;
			seatsLabel.Label.VerticalTextAlignment = TextAlignment.End;
			seatsLabel.Label.FontAttributes = FontAttributes.Italic;
			seatsLabel.Label.SetBinding (Label.TextProperty, "AvailableSeatsFormatted");
			// The two-number Add takes column then row, so this is column 3 of the top row.
			Children.Add (seatsLabel, 3, 0);


			image = new Ui.Default.CachedImageViewDefault (){ Padding = new Thickness (1)};
			image.Image.Aspect = Aspect.AspectFit;
			// Bound through the FFImageLoading CachedImage source property, not
			// Image.SourceProperty, and Dispose removes it through that same property.
			image.Image.SetBinding (FFImageLoading.Forms.CachedImage.SourceProperty, "ImageForList");
			// Covers column 0 in rows 1 to 3, beside the icons and the start, end and company
			// texts.
			Children.Add (image, 0, 1, 1, 4);

			takeOffImageView = new Ui.Default.ImageViewDefault (){ Padding = new Thickness (2) };
			takeOffImageView.Image.Aspect = Aspect.AspectFit;
			takeOffImageView.Image.SetBinding (Image.SourceProperty, "ImageForTakeOff");
			// The take-off icon sits in the narrow column at row 1, level with the start text.
			Children.Add (takeOffImageView, 1, 1);

			Ui.Default.LabelViewDefault startLabel = new Ui.Default.LabelViewDefault () { HeightRequest = textHeight, Padding = UiConstants.SmallTextPadding } ;
			startLabel.Label.FontSize = UiConstants.DefaultListItemTextSize;
			startLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			startLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			startLabel.Label.VerticalTextAlignment = TextAlignment.Start;	
			startLabel.Label.FontAttributes = FontAttributes.Bold;
			startLabel.Label.SetBinding (Label.TextProperty, "StartFormatted");
			// The start text spans columns 2 and 3 of row 1.
			Children.Add (startLabel, 2, 4, 1, 2);

			landingImageView = new Ui.Default.ImageViewDefault () { Padding = new Thickness (2)} ;
			landingImageView.Image.Aspect = Aspect.AspectFit;
			landingImageView.Image.SetBinding (Image.SourceProperty, "ImageForLanding");
			// The landing icon sits in the narrow column at row 2, level with the end text.
			Children.Add (landingImageView, 1, 2);

			Ui.Default.LabelViewDefault endLabel = new Ui.Default.LabelViewDefault () { HeightRequest = textHeight, Padding = UiConstants.SmallTextPadding } ;
			endLabel.Label.FontSize = UiConstants.DefaultListItemTextSize;
			endLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			endLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			endLabel.Label.VerticalTextAlignment = TextAlignment.Start;	
			endLabel.Label.FontAttributes = FontAttributes.Bold;
			endLabel.Label.SetBinding (Label.TextProperty, "EndFormatted");
			Children.Add (endLabel, 2, 4, 2, 3);
		
			Ui.Default.LabelExtendedViewDefault flightKindCompanyLabel = new Ui.Default.LabelExtendedViewDefault (1) { Padding = UiConstants.SmallTextPadding } ;
			flightKindCompanyLabel.Label.FontSize = UiConstants.DefaultListItemTextSize;
			flightKindCompanyLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
			flightKindCompanyLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
			flightKindCompanyLabel.Label.VerticalTextAlignment = TextAlignment.Start;
			flightKindCompanyLabel.Label.FontAttributes = FontAttributes.Italic;
			flightKindCompanyLabel.Label.SetBinding (Label.TextProperty, "FlightKindAndCompany");
			// Fills columns 1 to 3 of the Auto row, so this label's height decides that row's
			// height.
			Children.Add (flightKindCompanyLabel, 1, 4, 3, 4);

			previousFlight = new Button () { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
			// Width 30 on iOS and 50 on Android and WinPhone; the next button copies this value so
			// both buttons match.
			previousFlight.WidthRequest = Device.OnPlatform<int> (30, 50, 50);
			previousFlight.Text = "<-";
			previousFlight.Clicked += PreviousFlight_Clicked;

			nextFlight = new Button () { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
			nextFlight.WidthRequest = previousFlight.WidthRequest;
			nextFlight.Text = "->";
			nextFlight.Clicked += NextFlight_Clicked;

			stackPreviousNext = new StackLayout () { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Spacing = 0 };
			// The button stack covers column 3 across rows 1 and 2, on top of the right part of
			// the start and end labels.
			Children.Add (stackPreviousNext, 3, 4, 1, 3);

		}

		#endregion

		#region Events

		private void NextFlight_Clicked (object sender, EventArgs e)
		{
			// The null check lets the panel exist with no subscriber without throwing on click.
			if (NextFlightClicked != null) {
				NextFlightClicked ();
			}
		}

		private void PreviousFlight_Clicked (object sender, EventArgs e)
		{
			if (PreviousFlightClicked != null) {
				PreviousFlightClicked ();
			}
		}

		#endregion

		#region Methods

		internal void EnablePreviousNext (bool isPreviousEnabled, bool isNextEnabled)
		{
			// Removes every view from the button stack.
			stackPreviousNext.Children.Clear ();
		}

		/// <summary>
		/// Releases the image sources and the data object. Each image view is handled in the same
		/// order: remove the binding, clear the source, then drop the inner image.
		/// </summary>
		internal void Dispose ()
		{
			if (image != null) {
				// Removing the binding first means the Source cleared next is not written again
				// from the bound data.
				image.Image.RemoveBinding (FFImageLoading.Forms.CachedImage.SourceProperty);
				image.Image.Source = null;
				image.Image = null;
			}
			if (takeOffImageView != null) {
				takeOffImageView.Image.RemoveBinding (Image.SourceProperty);
				takeOffImageView.Image.Source = null;
				takeOffImageView.Image = null;
			}
			if (landingImageView != null) {
				landingImageView.Image.RemoveBinding (Image.SourceProperty);
				landingImageView.Image.Source = null;
				landingImageView.Image = null;
			}
			// Clearing BindingContext last detaches the label bindings, which are not removed one
			// by one, from the flight object.
			BindingContext = null;			
		}


		#endregion
	}
}
