using System.IO;
namespace FunClass
{
    public class DirectoryLength
    {
        /// <summary>The bytes of all files under path, sub-folders included; a missing folder throws.</summary>
        public static long GetDirectorySpace(string path)
        {
            long size = 0;
            foreach (FileInfo file in new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories))
            {
                size += file.Length;
            }
            return size;
        }
    }
}
