/*
 * Reads and writes whole text files, defaulting to UTF-8 when no encoding is given, and offers an
 * existence check and a delete that tolerates missing files.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.Properties;
using System.Text;

namespace Modbus.DAL.Storage
{
    /// <summary>
    /// FileStorage is an implementation of the IFileStorage interface that provides methods for saving, loading, deleting, and checking the existence of text files.
    /// It uses the System.IO namespace to perform file operations and the System.Text namespace for encoding.
    /// </summary>
    internal class FileStorage : IFileStorage
    {
        public void Save(string textContent, string filePath, Encoding? encoding = null)
        {
            if (encoding == null) encoding = Encoding.UTF8;

            // Creates the parent folder first, so writing to a new path such as "out/tags.csv"
            // does not fail; a bare file name has no directory and skips this step.
            string? dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            File.WriteAllText(filePath, textContent, encoding);
        }

        public string Load(string filePath, Encoding? encoding = null)
        {
            // Fails with a formatted message instead of letting ReadAllText throw its own
            // file-not-found error.
            if (!File.Exists(filePath))
                throw new Exception(string.Format(ExceptionMessages.FilePathNotFound, filePath));

            if (encoding == null) encoding = Encoding.UTF8;

            return File.ReadAllText(filePath, encoding);
        }

        public void Delete(string filePath)
        {
            // Deleting a path that does not exist does nothing.
            if (File.Exists(filePath)) File.Delete(filePath);
        }

        public bool Exists(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
