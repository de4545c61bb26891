// Stand-in for the phone's media library: pictures go into the folder that MEDIA_LIBRARY names,
// else the user's Pictures folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        public void SavePicture(string name, Stream source)
        {
            var folder = Environment.GetEnvironmentVariable("MEDIA_LIBRARY");
            if (String.IsNullOrEmpty(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create);

            Directory.CreateDirectory(folder);
            using (var target = File.Create(Path.Combine(folder, name)))
            {
                source.CopyTo(target);
            }
        }
    }
}
