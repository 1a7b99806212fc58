using System.Text;

namespace Modbus.DAL.Contracts
{
    /// <summary>
    /// Way to read and write/File
    /// </summary>
    internal interface IFileStorage
    {
        /// <summary>
        /// Store new device date
        /// </summary>
        /// <param name="json">Device(model) data</param>
        /// <param name="path">file path</param>
        /// <param name="encoding">Content encoding</param>
        void Save(string json, string path, Encoding? encoding = default);

        /// <summary>
        /// Load content
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="encoding">Content encoding</param>
        /// <returns></returns>
        string Load(string path, Encoding? encoding = default);

        /// <summary>
        /// Delete file
        /// </summary>
        /// <param name="path">file path</param>
        void Delete(string path);

        /// <summary>
        /// Checks if file exists
        /// </summary>
        /// <param name="path">file path</param>
        bool Exists(string path);
    }
}
