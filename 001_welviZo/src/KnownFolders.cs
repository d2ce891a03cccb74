using System;
using System.IO;

namespace welviZo
{
    public enum KnownFolder
    {
        Downloads
    }

    public static class KnownFolders
    {
        /// <summary>The user's folder of that kind (Downloads: the Downloads folder in the user's profile).</summary>
        public static string GetPath(KnownFolder folder)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folder.ToString());
        }
    }
}
