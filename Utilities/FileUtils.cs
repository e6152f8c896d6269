using System.IO;

namespace Utilities
{
    public static class FileUtils
    {
        /// <summary>
        /// A missing file reads as null.
        /// </summary>
        public static string ReadFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void WriteInFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }
    }
}
