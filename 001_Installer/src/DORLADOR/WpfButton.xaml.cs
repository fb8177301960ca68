using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Media = System.Windows.Media;

namespace Installer.DORLADOR
{
	/// <summary>
	/// A button with custom colors and content.
	/// </summary>
	public partial class WpfButton:UserControl, IDisposable
	{
		/// <summary>
		/// The caption of the button.
		/// </summary>
		public string Caption {
			get => lblCaption.Text;
			set {
				lblCaption.Text = value;
				if(String.IsNullOrEmpty(value)) {
					CustomContent.HorizontalAlignment = HorizontalAlignment.Center;
					lblCaption.Visibility = Visibility.Collapsed;
				} else {
					// Set Image before Caption: this alignment and left margin are computed only
					// when the caption is set, not when the image changes.
					CustomContent.HorizontalAlignment = (Image == null) ? HorizontalAlignment.Center : HorizontalAlignment.Stretch;
					lblCaption.Visibility = Visibility.Visible;
					lblCaption.Margin = new Thickness((Image == null) ? 4 : 0, 4, 4, 4);
				}
			}
		}
		/// <summary>
		/// The margin of the caption.
		/// </summary>
		public Thickness CaptionMargin {
			get => lblCaption.Margin;
			set => lblCaption.Margin = value;
		}
		/// <summary>
		/// The base color of the button.
		/// </summary>
		public Media::Color BaseColor {
			get => BaseStyle.Color;
			set {
				// Text is the base color darkened by 25%.
                TextStyle.Color = System.Windows.Forms.ControlPaint.Dark(System.Drawing.Color.FromArgb(value.ToArgb()), 0.25f).ToWpf();
                BaseStyle.Color = BorderStyle.Color = value;
			}
		}
		/// <summary>
		/// The color of the border.
		/// </summary>
		public Media::Color CustomBorderColor {
			get => BaseStyle.Color;
			set {
				// Offset 1 moves the base stop to the bottom, so the white-to-base gradient spans
				// the full height. Setting BaseColor afterwards resets the border to the base
				// color.
				BorderStyle.Color = System.Windows.Forms.ControlPaint.Dark(System.Drawing.Color.FromArgb(value.ToArgb()), 0.05f).ToWpf();
				BaseStyle.Color = value;
				BaseStyle.Offset = 1;
			}
		}

		/// <summary>
		/// The image.
		/// </summary>
		public ImageSource Image { 
			get => CustomDraw.Source; 
			set { 
				CustomDraw.Source = value; 
				CustomDraw.Visibility = (value == null) ? Visibility.Collapsed : Visibility.Visible; 
			} 
		}
		/// <summary>
		/// The margin of the image.
		/// </summary>
		public Thickness ImageMargin {
			get => CustomDraw.Margin;
			set => CustomDraw.Margin = value;
		}
		/// <summary>
		/// The stretch mode for the image.
		/// </summary>
		public Stretch ImageStretch {
			get => CustomDraw.Stretch;
			set => CustomDraw.Stretch = value;
		}

		/// <summary>
		/// The border radius.
		/// </summary>
		public double BorderRadius {
			get => Body.RadiusX;
			// Body and the disabled overlay share one radius so the overlay covers exactly the
			// rounded face.
			set => Body.RadiusX = DisabledStyle.RadiusX = Body.RadiusY = DisabledStyle.RadiusY = value;
		}
		/// <summary>
		/// The border opacity.
		/// </summary>
		public double BorderOpacity {
			get => Body.Opacity;
			set => Body.Opacity = DisabledStyle.Opacity = value;
		}

		/// <summary>
		/// The ContentPanel of the button.
		/// </summary>
		public Grid ContentPanel {
			get => ContentGrid;
		}

		/// <summary>
		/// A custom ID to make the button more easier to recognize.
		/// </summary>
		public string CustomID { get; set; }
		public object Tag2 { get; set; }

		private bool disposed;

		public WpfButton()
		{
			InitializeComponent();
			BaseColor = Media::Colors.Black;
			ImageMargin = new Thickness(2);
			IsEnabledChanged += OnEnabledChanged;
		}
		~WpfButton() {
			Dispose();
		}
		public void Dispose() {
			if(!disposed) {
				disposed = true;
				// From the finalizer this runs off the UI thread, where CheckAccess is false, so
				// only the flag is set.
				if(CheckAccess())
					CustomDraw.Source = null;
			}
		}
		protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e) {
			e.Handled = true;
			base.OnMouseDown(e);
		}
		private void OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// With a fully transparent border, enabling or disabling changes nothing.
			if(BorderOpacity == 0)
				return;
			if((bool)e.NewValue) {
				DisabledStyle.Visibility = Visibility.Hidden;
				TextStyle.Color = System.Windows.Forms.ControlPaint.Dark(System.Drawing.Color.FromArgb(BaseColor.ToArgb()), 0.25f).ToWpf();
				Opacity = 1;
			} else {
				DisabledStyle.Visibility = Visibility.Visible;
				TextStyle.Color = Media::Colors.Black;
				Opacity = 0.5;
			}
		}

	}
}
