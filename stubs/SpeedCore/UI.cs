// Stand-in for the SpeedRunner host's UI helpers (assembly SpeedCore): only what the plugins use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace taltetix.SpeedRunner.Core.UI
{
    public static class UIExtensions
    {
        /// <summary>
        /// Queues the action on the dispatcher; a failure is logged instead of ending the host.
        /// </summary>
        public static DispatcherOperation BeginInvokeSafe(this Dispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            return dispatcher.BeginInvoke(priority, (Action)(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    CoreTools.WriteErrorLog(ex);
                }
            }));
        }

        /// <summary>
        /// The nearest visual ancestor of type T, or null.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (T)parent;
        }

        public static void MarkHandled(this RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public static void SetMessageText(this TextBlock textBlock, string text)
        {
            textBlock.Text = text;
        }
    }

    /// <summary>
    /// Plain drawn 16x16 icons.
    /// </summary>
    public static class WpfIcons
    {
        public static readonly ImageSource Up = Draw("M2,11 L8,5 L14,11", Brushes.DimGray);
        public static readonly ImageSource Down = Draw("M2,5 L8,11 L14,5", Brushes.DimGray);
        public static readonly ImageSource Edit = Draw("M3,13 L4,10 L11,3 L13,5 L6,12 Z", Brushes.SteelBlue);
        public static readonly ImageSource Add = Draw("M8,2 L8,14 M2,8 L14,8", Brushes.SeaGreen);
        public static readonly ImageSource Delete = Draw("M3,3 L13,13 M3,13 L13,3", Brushes.IndianRed);
        public static readonly ImageSource Ok = Draw("M2,8 L6,12 L14,4", Brushes.SeaGreen);
        public static readonly ImageSource Cancel = Draw("M14,8 L3,8 M7,4 L3,8 L7,12", Brushes.DimGray);

        private static ImageSource Draw(string path, Brush brush)
        {
            // The transparent square keeps every icon 16x16 and makes all of it take clicks.
            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 16, 16))));
            drawing.Children.Add(new GeometryDrawing(null, new Pen(brush, 2), Geometry.Parse(path)));
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}

namespace taltetix.SpeedRunner.Core.UI.Windows
{
    public static class MsgBox
    {
        public enum Icons
        {
            Error = (int)MessageBoxImage.Error
        }

        public static void Show(string text, string caption, Icons icon)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, (MessageBoxImage)icon);
        }
    }
}
