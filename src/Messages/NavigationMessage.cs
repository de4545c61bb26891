/*
 * Tells view models which app lifecycle event has just happened.
 */
namespace Lomolizer2.Messages
{
    public class NavigationMessage
    {
        public enum NavigationType
        {
            Activate,
            Launch,
            Deactivate
        };

        public NavigationType TypeOfNavigation { get; set; }
        /// <summary>
        /// App sends Activate and Deactivate with this constructor.
        /// </summary>
        public NavigationMessage(NavigationType TypeOfNavigation)
        {
            this.TypeOfNavigation = TypeOfNavigation;
        }
    }
}
