/*
 * Builds snackbar content: each helper wraps the text in a padded Border with white text, whose
 * background colour marks success, warning or error. Each call builds a new element, because a WPF
 * element can sit under only one parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SierraStep.Helpers
{
    public static class SnackbarContent
    {
        public static object Success(string message) => Create(message, Brushes.SeaGreen);

        public static object Warning(string message) => Create(message, Brushes.DarkOrange);

        public static object Error(string message) => Create(message, Brushes.Firebrick);

        private static object Create(string message, Brush background)
        {
            return new Border
            {
                Background = background,
                Padding = new Thickness(12, 8, 12, 8),
                Child = new TextBlock { Text = message, Foreground = Brushes.White }
            };
        }
    }
}
