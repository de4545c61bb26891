/*
 * Carries a photo stream and its file name to the editor.
 */
using System;
using System.IO;

namespace Lomolizer2.Messages
{
    public class InitializePhotoMessage
    {
        public Stream PhotoStream { get; set; }
        public String OriginalFileName { get; set; }
    }
}
