/*
 * Wraps a slider as an integer picker with a caption: the label shows Text, a text box echoes the
 * slider's value, and Value, Minimum and Maximum pass through to the slider, truncating its
 * doubles to whole numbers.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfSimpleLifeSimulation
{
    /// <summary>
    /// A user interface that allows a user to select an integer value using a slider.
    /// </summary>
    public partial class ValueSelector : UserControl
    {
        public ValueSelector()
        {
            InitializeComponent();
            // Keeps the text box in step with every slider change, including changes made through
            // Value.
            this.slider.ValueChanged += slider_ValueChanged;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            textBox.Text = ((int)e.NewValue).ToString();
        }

        public string Text
        {
            get
            {
                return label.Content.ToString();
            }
            set
            {
                label.Content = value;
            }
        }

        /// <summary>
        /// The cast truncates, so a slider at 3.7 reads as 3.
        /// </summary>
        public int Value
        {
            get
            {
                return (int)slider.Value;
            }
            set
            {
                slider.Value = value;
            }
        }

        public int Minimum
        {
            get
            {
                return (int)slider.Minimum;
            }
            set
            {
                slider.Minimum = value;
            }
        }

        public int Maximum
        {
            get
            {
                return (int)slider.Maximum;
            }
            set
            {
                slider.Maximum = value;
            }
        }
    }
}
