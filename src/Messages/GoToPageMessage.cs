/*
 * Carries the name of a page to navigate to.
 */
using System;

namespace Lomolizer2.Messages
{
    public class GoToPageMessage
    {
        public String PageName { get; set; }
    }
}
