using System.Collections.Generic;
using System.Windows;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// What the error page shows, and where its buttons lead.
    /// </summary>
    public class ErrorPageInfo
    {
        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Whether "Try again" goes back to the page that reported the error.
        /// </summary>
        public bool IsRepeatable { get; set; }

        /// <summary>
        /// Whether Messages are listed under the message.
        /// </summary>
        public bool IsManyMessages { get; set; }

        public List<MessageStruct> Messages { get; set; }

        public string AdditionalButtonName { get; set; }

        public RoutedEventHandler AdditionalButtonAction { get; set; }
    }
}
