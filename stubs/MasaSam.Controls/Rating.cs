// Stand-in for the MasaSam.Controls library's Rating control that NPSPrompt's window names:
// a row of five stars the user clicks.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MasaSam.Controls
{
    /// <summary>
    /// The event data of RatingChanged; the new value is the control's Value.
    /// </summary>
    public class RatingChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Five stars in a row; clicking the n-th star sets Value to n and raises RatingChanged.
    /// </summary>
    public class Rating : UserControl
    {
        private const int StarCount = 5;
        private readonly TextBlock[] stars = new TextBlock[StarCount];
        private int value;

        public event EventHandler<RatingChangedEventArgs> RatingChanged;

        public Rating()
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            for (int i = 0; i < StarCount; i++)
            {
                int starValue = i + 1;
                stars[i] = new TextBlock { FontSize = 28, Cursor = Cursors.Hand, Text = "\u2606" };
                stars[i].MouseLeftButtonUp += (s, e) => Value = starValue;
                row.Children.Add(stars[i]);
            }
            Content = row;
        }

        public int Value
        {
            get { return value; }
            set
            {
                if (value == this.value)
                {
                    return;
                }
                this.value = value;
                for (int i = 0; i < StarCount; i++)
                {
                    stars[i].Text = i < value ? "\u2605" : "\u2606";
                }
                RatingChanged?.Invoke(this, new RatingChangedEventArgs());
            }
        }
    }
}
