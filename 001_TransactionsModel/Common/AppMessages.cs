using System.Windows;

namespace GarreDor.Common
{
    /// <summary>The message boxes of the entry screens.</summary>
    public static class AppMessages
    {
        public enum AlertMessageType { Information = 1, Warning = 2, Error = 3 }

        public static void DisplayAlertMessage(string message)
        {
            DisplayAlertMessage(null, message, AlertMessageType.Warning);
        }

        public static void DisplayAlertMessage(string title, string message)
        {
            DisplayAlertMessage(title, message, AlertMessageType.Warning);
        }

        public static void DisplayAlertMessage(string title, string message, int type)
        {
            DisplayAlertMessage(title, message, (AlertMessageType)type);
        }

        public static void DisplayAlertMessage(string title, string message, AlertMessageType type)
        {
            MessageBox.Show(message, title ?? type.ToString(), MessageBoxButton.OK, type == AlertMessageType.Error ? MessageBoxImage.Error : type == AlertMessageType.Information ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }

        public static void DisplayMessage(string type, string title, string message)
        {
            MessageBox.Show(message, title);
        }
    }
}
