/*
 * Turns clicks and drags on the canvas named ColorCanvas into a hue and saturation, and from those
 * into the bindable Red, Green and Blue bytes. A left press on that canvas captures the mouse, so
 * moves keep updating the colour even outside it until the button is released. The horizontal
 * position maps to hue 0 to 360 and the vertical to saturation, 100 at the top down to 0 at the
 * bottom, and HSBToRGB always works at full brightness.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace SelneTra.PartialView.Customs
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first so it cannot turn null between the check and the
        /// call.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Full-scale channel value; each channel ends between (1 - chroma) times this value and
        /// the value itself.
        /// </summary>
        private byte MaxValueLow = 255;

        /// <summary>
        /// The three channels are dependency properties defaulting to 0, so they can be bound to;
        /// within this class only HSBToRGB sets them.
        /// </summary>
        public static readonly DependencyProperty red = DependencyProperty.Register("Red", typeof(byte), typeof(ColorPicker), new PropertyMetadata((byte)0));

        public static readonly DependencyProperty green = DependencyProperty.Register("Green", typeof(byte), typeof(ColorPicker), new PropertyMetadata((byte)0));

        public static readonly DependencyProperty blue = DependencyProperty.Register("Blue", typeof(byte), typeof(ColorPicker), new PropertyMetadata((byte)0));

        public byte Red
        {
            get { return (byte)this.GetValue(red); }
            set { this.SetValue(red, value); }
        }

        public byte Green
        {
            get { return (byte)this.GetValue(green); }
            set { this.SetValue(green, value); }
        }

        public byte Blue
        {
            get { return (byte)this.GetValue(blue); }
            set { this.SetValue(blue, value); }
        }

        /// <summary>
        /// Hue in degrees, set from the mouse's horizontal position; Saturation below is a
        /// percentage from its vertical position.
        /// </summary>
        public int Hue { get; set; }

        private int Saturation { get; set; }

        /// <summary>
        /// At full brightness the largest channel is 255, the smallest (1 - chroma) times 255, and
        /// the middle one x plus that base, where x falls off linearly towards the edges of each
        /// 60-degree sector. Example: hue 90 and saturation 100 give chroma 1, middle 0.5, x 0.5
        /// and minus 0, so sector 1 yields red 127, green 255 and blue 0.
        /// </summary>
        private void HSBToRGB()
        {
            try
            {
                double chroma = this.Saturation / 100.0;
                double middle = ((this.Hue / 60.0) % 2) - 1;
                if (middle < 0) { middle *= -1; }
                double xPercent = chroma * (1 - middle);
                double minus = 1 - chroma;
                // The sector is the integer part of hue over 60; hue 360 gives sector 6, handled
                // like sector 0, so red stays at full.
                switch (Hue / 60)
                {
                    case (0):
                    case (6):
                        {
                            Red = MaxValueLow;
                            Green = (byte)((xPercent + minus) * MaxValueLow);
                            Blue = (byte)((0 + minus) * MaxValueLow);
                        }
                        break;
                    case (1):
                        {
                            Red = (byte)((xPercent + minus) * MaxValueLow);
                            Green = MaxValueLow;
                            Blue = (byte)((0 + minus) * MaxValueLow);
                        }
                        break;
                    case (2):
                        {
                            Red = (byte)((0 + minus) * MaxValueLow);
                            Green = MaxValueLow;
                            Blue = (byte)((xPercent + minus) * MaxValueLow);
                        }
                        break;
                    case (3):
                        {
                            Red = (byte)((0 + minus) * MaxValueLow);
                            Green = (byte)((xPercent + minus) * MaxValueLow);
                            Blue = MaxValueLow;
                        }
                        break;
                    case (4):
                        {
                            Red = (byte)((xPercent + minus) * MaxValueLow);
                            Green = (byte)((0 + minus) * MaxValueLow);
                            Blue = MaxValueLow;
                        }
                        break;
                    case (5):
                        {
                            Red = MaxValueLow;
                            Green = (byte)((0 + minus) * MaxValueLow);
                            Blue = (byte)((xPercent + minus) * MaxValueLow);
                        }
                        break;
                }
            }
            catch (Exception c)
            {
            }
        }

        public ColorPicker()
        {
            this.InitializeComponent();
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Canvas && (e.OriginalSource as Canvas).Name.Equals("ColorCanvas"))
            {
                try
                {
                    // Capture keeps move events coming to this canvas after the pointer leaves it,
                    // until the button goes up.
                    Mouse.Capture((e.OriginalSource as Canvas));
                    Point MousePosition = e.GetPosition((e.OriginalSource as Canvas));
                    // On a canvas 200 wide, x 50 gives hue 90.
                    this.Hue = (int)((MousePosition.X / (e.OriginalSource as Canvas).ActualWidth) * 360);
                    // On a canvas 100 high, a click at y 25 gives saturation 75.
                    this.Saturation = (byte)(100 - (MousePosition.Y / ((e.OriginalSource as Canvas).ActualHeight / 100)));
                    HSBToRGB();
                }
                catch (Exception c)
                {
                    //Wenn man außerhalb vom Canvas klickt
                }
            }
            // The press is marked handled whether or not it hit the colour canvas, so the matching
            // bubbling event is not raised for ordinary handlers.
            e.Handled = true;
        }

        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            IInputElement captured = Mouse.Captured;
            if (captured != null && captured is Canvas)
            {
                try
                {
                    Point MousePosition = e.GetPosition((captured) as Canvas);
                    // Positions outside the captured canvas are clamped: below 0 to 0, beyond the
                    // size to one less than it, so x 250 on a 200-wide canvas becomes 199.
                    if (MousePosition.X < 0) { MousePosition.X = 0; }
                    else if (MousePosition.X > (captured as Canvas).ActualWidth) { MousePosition.X = (captured as Canvas).ActualWidth - 1; }
                    if (MousePosition.Y < 0) { MousePosition.Y = 0; }
                    else if (MousePosition.Y > (captured as Canvas).ActualHeight) { MousePosition.Y = (captured as Canvas).ActualHeight - 1; }
                    if ((captured as Canvas).Name.Equals("ColorCanvas"))
                    {
                        //ColorCanvas
                        this.Hue = (int)((MousePosition.X / ((e.OriginalSource) as Canvas).ActualWidth) * 360);
                        this.Saturation = (byte)(100 - (MousePosition.Y / (((e.OriginalSource) as Canvas).ActualHeight / 100)));
                        HSBToRGB();
                    }
                }
                catch (Exception c)
                {
                    //Wenn man außerhalb vom Canvas klickt
                }
            }
            e.Handled = true;
        }

        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture ends the drag, so later moves no longer change the colour.
            Mouse.Capture(null);
            e.Handled = true;
        }

    }
}
